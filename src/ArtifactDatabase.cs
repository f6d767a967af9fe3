/// <summary>
/// A database of relic definitions; ResourcesDataFile names the data file it is kept in.
/// </summary>
public class ArtifactDatabase : SerializableDatabase<ArtifactDefinition>
{
	public const string	ResourcesDataFile = "Data/ArtifactDatabase";
}
