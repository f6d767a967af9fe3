/// <summary>
/// Database of energy refill cost rows; ResourcesDataFile names its resources path.
/// </summary>
public class EnergyCostDatabase : SerializableDatabase<EnergyCostDefinition>
{
    public const string ResourcesDataFile = "Data/EnergyCostDatabase";
}
