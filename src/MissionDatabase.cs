/// <summary>
/// Database of MissionDefinition rows loaded from the Resources path below.
/// </summary>
public class MissionDatabase : SerializableDatabase<MissionDefinition>
{
	// Data file path
	public const string ResourcesDataFile = "Data/MissionDatabase";
}
