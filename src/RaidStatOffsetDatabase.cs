using UnityEngine;

/// <summary>
/// Definitions for raid stats offset
/// </summary>
public class RaidStatOffsetDatabase : SerializableDatabase<RaidStatOffsetDefinition>
{
    /// <summary>
    /// Resources path without extension, relative to a Resources folder.
    /// </summary>
    public const string ResourcesDataFile = "Data/RaidStatOffsetDatabase";

    /// <summary>
    /// Only the first row's multiplier is read; an absent or empty table gives 0.
    /// </summary>
    public float RaidAttackerLevelMultiplier
    {
        get
        {
            if(m_definitions == null || m_definitions.Count == 0)
            {
                return 0.0f;
            }
            return m_definitions[0].RaidAttackerLevelMultiplier;
        }
    }

    /// <summary>
    /// Rows must be sorted by ascending threshold. The first row whose threshold is at least
    /// powerLevel wins, and anything above every threshold gets the last row. An empty table
    /// throws.
    /// </summary>
    public RaidStatOffsetDefinition GetOffsetForPowerLevel(float powerLevel)
    {
        for (int i = 0; i < m_definitions.Count; i++)
        {
            if (powerLevel <= m_definitions[i].LifeTimePrestigeGained)
            {
                return m_definitions[i];
            }
        }
        // if we couldn't find a reasonable level choose the last one
        return m_definitions[m_definitions.Count - 1];
    }
}
