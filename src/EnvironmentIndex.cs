/// <summary>
/// Raid environments; the trailing Count equals five, the number of environments before it.
/// </summary>
public enum EnvironmentIndex
{
	HeadQuarters,
	ChillsVille,
	FireFortuna,
	FloatingIsles,
	Boggington,
	Count
}
