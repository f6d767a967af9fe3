/// <summary>
/// Database of PVPKeyChestDefinition entries; ResourcesDataFile names its data path.
/// </summary>
public class PVPKeyChestDatabase : SerializableDatabase<PVPKeyChestDefinition>
{
	// Data file path
    public const string ResourcesDataFile = "Data/PVPKeyChestDatabase";
}
