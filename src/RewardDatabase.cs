using UnityEngine;

/// <summary>
/// Definitions for rewards.
/// </summary>
public class RewardDatabase : SerializableDatabase<RewardDefinition>
{
    /// <summary>
    /// Resources path without extension, relative to a Resources folder.
    /// </summary>
    public const string ResourcesDataFile = "Data/RewardDatabase";
}
