using UnityEngine;

/// <summary>
/// Definitions for triggered spells.
/// </summary>
public class SpellTriggeredDatabase : SerializableDatabase<SpellTriggeredDefinition>
{
    /// <summary>
    /// Fixed file name under persistentDataPath; this class defines no Resources path.
    /// </summary>
    public static string StoragePath
    {
        get { return Application.persistentDataPath + "/SpellTriggeredDatabase.db"; }
    }
}
