/// <summary>
/// Relic prices by slot: entry N is the cost of the relic bought when N are already owned.
/// </summary>
public class ArtifactStoreDatabase : SerializableDatabase<ArtifactStoreDefinition>
{
	/// <summary>
	/// Path under a Resources folder, without extension.
	/// </summary>
	public const string	ResourcesDataFile = "Data/ArtifactStoreDatabase";
}
