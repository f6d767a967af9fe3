/// <summary>
/// Database of LocationRarityDefinition entries; ResourcesDataFile names its data path.
/// </summary>
public class LocationRarityDatabase : SerializableDatabase<LocationRarityDefinition>
{
	// Data file path
	public const string ResourcesDataFile = "Data/LocationRarityDatabase";
}
