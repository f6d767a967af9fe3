/// <summary>
/// Where each monster unlocks, with its chest weights.
/// </summary>
public class CharacterUnlockDatabase : SerializableDatabase<CharacterUnlockDefinition>
{
    /// <summary>
    /// Resources path without extension, relative to a Resources folder.
    /// </summary>
    public const string ResourcesDataFile = "Data/CharacterUnlockDatabase";
}
