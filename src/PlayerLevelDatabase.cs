/// <summary>
/// Database of PlayerLevelDefinition entries; ResourcesDataFile names its data path.
/// </summary>
public class PlayerLevelDatabase : SerializableDatabase<PlayerLevelDefinition>
{
	// Data file path
	public const string ResourcesDataFile = "Data/PlayerLevelDatabase";
}
