/*
 * Indexes raid definitions by environment name. TransposeData files each definition under every
 * location name contained in its ID, keeping list order, and also files looping ones in a second
 * dictionary. FindRaidDefinition reads these, so TransposeData must run first; the dictionaries
 * are null until then. Indices past the end of an environment's list wrap around, through the
 * looping raids when that environment has any.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Definitions for raids.
/// </summary>
public class RaidDatabase : SerializableDatabase<RaidDefinition>
{
    public const string ResourcesDataFile = "Data/RaidDatabase";

    // Dictionary of environt id to raids
    [NonSerialized]
    private Dictionary<string, List<RaidDefinition>> m_raidsByEnvironment;
    /// <summary>
    /// Holds only the raids flagged as looping, in the same order as the full per-environment
    /// lists.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, List<RaidDefinition>> m_loopingRaidsByEnvironment;

    // ------------------------------------------------------------------------
    public void TransposeData(List<string> locationNames)
    {
        // A null list leaves both dictionaries as they were, which is null if no earlier call
        // built them.
        if (locationNames == null)
        {
            DKCLog.Error("Empty list given");
            return;
        }

        // Both dictionaries are rebuilt from scratch, so a later call replaces the previous index.
        m_raidsByEnvironment = new Dictionary<string, List<RaidDefinition>>();
        m_loopingRaidsByEnvironment = new Dictionary<string, List<RaidDefinition>>();
        for (var i = 0; i < m_definitions.Count; ++i)
        {
            if (m_definitions[i] == null)
            {
            continue;
            }

            for(int k = 0; k < locationNames.Count; k++)
            {
                // This is a substring match. An ID containing two location names is filed under
                // both, and a name such as "Cave" also matches an ID containing "CaveDeep".
                if(m_definitions[i].ID.Contains(locationNames[k]))
                {
                    if (!m_raidsByEnvironment.ContainsKey(locationNames[k]))
                    {
                        m_raidsByEnvironment[locationNames[k]] = new List<RaidDefinition>();
                    }
                    m_raidsByEnvironment[locationNames[k]].Add(m_definitions[i]);

                    if(m_definitions[i].IsLooping)
                    {
                        if (!m_loopingRaidsByEnvironment.ContainsKey(locationNames[k]))
                        {
                            m_loopingRaidsByEnvironment[locationNames[k]] = new List<RaidDefinition>();
                        }
                        m_loopingRaidsByEnvironment[locationNames[k]].Add(m_definitions[i]);
                    }
                }
            }
        }
    }

    // ------------------------------------------------------------------------
    public RaidDefinition FindRaidDefinition(string envId, int raidIndex)
    {
        RaidDefinition raidDefinition = null;
        if (!m_raidsByEnvironment.ContainsKey(envId))
        {
            DKCLog.Error("No raids in environment {0}", envId);
            return null;
        }
        // In-range indices map straight to the full list; with 5 raids, index 3 returns the
        // fourth.
        if (raidIndex < m_raidsByEnvironment[envId].Count)
        {
            raidDefinition = m_raidsByEnvironment[envId][raidIndex];
        }
        else
        {
            // If loop data is available use that
            if(m_loopingRaidsByEnvironment != null && m_loopingRaidsByEnvironment.ContainsKey(envId))
            {
                // Wraps over looping raids only; with 3 looping raids, index 7 gives 7 % 3 = 1,
                // the second looping raid.
                raidIndex = raidIndex % m_loopingRaidsByEnvironment[envId].Count;
                raidDefinition = m_loopingRaidsByEnvironment[envId][raidIndex];
            }
            else
            {
                // Without looping raids the full list wraps instead; with 4 raids, index 6 gives
                // the third.
                raidIndex = raidIndex % m_raidsByEnvironment[envId].Count;
                raidDefinition = m_raidsByEnvironment[envId][raidIndex];
            }
        }

        if (raidDefinition == null)
        {
            DKCLog.Error("No raids in environment {0}", envId);
            return null;
        }

        return raidDefinition;
    }
}
