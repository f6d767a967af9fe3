/// <summary>
/// Prestige kinds with explicit values spaced ten apart; Unknown is zero.
/// </summary>
public enum PrestigeType
{
	Unknown = 0,
	Fire_1 = 10,
	Flood_1 = 20
}
