/// <summary>
/// Definitions for every monster, both the ones the player can own and raid enemies.
/// </summary>
public class CharacterDatabase : SerializableDatabase<CharacterDefinition>
{
    /// <summary>
    /// Resources path without extension, relative to a Resources folder.
    /// </summary>
    public const string ResourcesDataFile = "Data/CharacterDatabase";
}
