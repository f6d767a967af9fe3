/// <summary>
/// Database of PresentDefinition rows loaded from the Resources path below.
/// </summary>
public class PresentDatabase : SerializableDatabase<PresentDefinition>
{
    // Data file path
    public const string ResourcesDataFile = "Data/PresentDatabase";
}
