using UnityEngine;

/// <summary>
/// Definitions for spell cards.
/// </summary>
public class SpellCardUnlockDatabase : SerializableDatabase<SpellCardUnlockDefinition>
{
    /// <summary>
    /// Resources path without extension, relative to a Resources folder.
    /// </summary>
    public const string ResourcesDataFile = "Data/SpellCardUnlockDatabase";
}
