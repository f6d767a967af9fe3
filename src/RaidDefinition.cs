/*
 * Serializable raid data row holding a raid id, a location id, a looping flag, chest ids for the
 * loop, a delay and a list of raiders. Each raider has its own name, base level and delay. Fields
 * are private and read through properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RaidDefinition : DatabaseDefinition
{
    [Serializable]
    public class RaidCharacterDefinition
    {
        [SerializeField] private string m_name;
        [SerializeField] private int    m_baseLevel;
        [SerializeField] private float  m_timeDelaySeconds;

        public string  Id { get { return m_name; } }
        public int     Level { get { return m_baseLevel; } }
        public float   DelaySeconds { get { return m_timeDelaySeconds; } }
    }

    public override string ID { get { return m_raidId; } }
    public string LocationId { get { return m_locationUnlock; } }
    public bool IsLooping { get { return m_looping; } }
    public float DelaySeconds { get { return m_raidDelayTimeSeconds; } }

    public List<string> ChestLoopIds { get { return m_chestLoop; } }
    public List<RaidCharacterDefinition> RaiderDefinitions { get { return m_raider; } }

    /// <summary>
    /// Names the fields that CSV columns fill; the list fields m_chestLoop and m_raider carry a '|'
    /// marker, and the raider entries add the RaidCharacterDefinition field each one fills.
    /// </summary>
    public static string[] CSVMappings = { "m_raidId", "m_locationUnlock", "m_looping", "m_chestLoop|", "m_raidDelayTimeSeconds", "m_raider|/m_name", "m_raider|/m_baseLevel", "m_raider|/m_timeDelaySeconds"};

    [SerializeField] private string m_raidId;
    [SerializeField] private string m_locationUnlock;
    [SerializeField] private bool   m_looping;
    [SerializeField] private List<string> m_chestLoop;
    [SerializeField] private float  m_raidDelayTimeSeconds;
    [SerializeField] private List<RaidCharacterDefinition> m_raider;
}
