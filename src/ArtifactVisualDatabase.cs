/// <summary>
/// A database of relic sprites keyed by relic ID; ResourcesDataFile names its data file.
/// </summary>
public class ArtifactVisualDatabase : SerializableDatabase<ArtifactVisualDefinition>
{
	public const string	ResourcesDataFile = "Data/ArtifactVisualDatabase";
}
