/*
 * Serializable data row pairing a power level threshold with a raid attacker level increase and
 * multiplier. Every row returns an empty ID, so rows are told apart only by their position in the
 * database.
 */
using System;
using UnityEngine;
/// <summary>
/// Definitions for the stats given ingame based on powerlevel.
/// </summary>
[Serializable]
public class RaidStatOffsetDefinition : DatabaseDefinition
{
    [SerializeField]
    private int m_dungeonPowerLevelThreshold;

    public int LifeTimePrestigeGained
    {
        // Returns the power level threshold despite the property name. RaidStatOffsetDatabase
        // picks the first row whose value is at least the given power level.
        get { return m_dungeonPowerLevelThreshold; }
    }

    [SerializeField]
    private int m_raidAttackerLevelIncrease;
    public int RaidAttackerLevelIncrease
    {
        get { return m_raidAttackerLevelIncrease; }
    }

    [SerializeField]
    private float m_currentRaidAttackerLevelMultiplier;
    public float RaidAttackerLevelMultiplier
    {
        get { return m_currentRaidAttackerLevelMultiplier; }
    }

    public override string ID
    {
        get { return string.Empty; }
    }
}
