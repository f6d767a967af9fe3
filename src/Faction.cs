/// <summary>Denotes the faction of a given Monster</summary>
/// <remarks>Null is used to indicate faction independent, Tiger is for attackers and the various defenders.</remarks>
public enum Faction
{
	/// <summary>
	/// Null is 0, so a faction left unset reads as faction independent.
	/// </summary>
	Null,
	Tiger,
	Crane,
	Monkey
}
