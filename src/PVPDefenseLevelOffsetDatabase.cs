/// <summary>
/// Database of PVPDefenseLevelOffsetDefinition entries; ResourcesDataFile names its data path.
/// </summary>
public class PVPDefenseLevelOffsetDatabase : SerializableDatabase<PVPDefenseLevelOffsetDefinition>
{
	// Data file path
	public const string ResourcesDataFile = "Data/PVPDefenseLevelOffsetDatabase";
}
