/// <summary>
/// Rarity tiers from Common to Epic; None comes first and MAX trails the list.
/// </summary>
public enum Rarity
{
	None,
	Common,
	Rare,
	Epic,
	MAX
}
