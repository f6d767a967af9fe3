/// <summary>
/// Mine tiers from Bronze up to Platinum, with None as the default.
/// </summary>
public enum MineType
{
	None,
	Bronze,
	Silver,
	Gold,
	Platinum
}
