/// <summary>
/// Database of gem-to-gold conversion rows; ResourcesDataFile names its resources path.
/// </summary>
public class GemToGoldDatabase : SerializableDatabase<GemToGoldDefinition>
{
    public const string ResourcesDataFile = "Data/GemToGoldDatabase";
}
