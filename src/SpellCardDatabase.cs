using UnityEngine;

/// <summary>
/// Definitions for spell cards.
/// </summary>
public class SpellCardDatabase : SerializableDatabase<SpellCardDefinition>
{
    /// <summary>
    /// Resources path without extension, relative to a Resources folder.
    /// </summary>
    public const string ResourcesDataFile = "Data/SpellCardDatabase";
}
