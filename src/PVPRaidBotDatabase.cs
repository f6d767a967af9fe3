using UnityEngine;

/// <summary>
/// Definitions for raids.
/// </summary>
public class PVPRaidBotDatabase : SerializableDatabase<PVPRaidBotDefinition>
{
    /// <summary>
    /// Resources path without extension, relative to a Resources folder.
    /// </summary>
    public const string ResourcesDataFile = "Data/PVPRaidBotDatabase";
}
