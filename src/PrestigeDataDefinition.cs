/*
 * Serializable set of prestige multipliers and raid bonuses, with separate values for ordinary
 * raids and PvP raids, all exposed read-only.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PrestigeDataDefinition : DatabaseDefinition, IComparable<PrestigeDataDefinition>
{
    [SerializeField]
    private double m_ptcMultiplierPerRoom;

    [SerializeField]
    private double m_ptcMultiplierPerStar;

    [SerializeField]
    private double m_ptcMultiplierPerRaid;

    [SerializeField]
    private double m_baseMultiplier;

    [SerializeField]
    private double m_ptcBonusPerRaid;

    [SerializeField]
    private double m_ptcMultiplierPerPvpRaid;

    [SerializeField]
    private double m_ptcBonusPerPvpRaid;

    public override string ID
    {
        get
        {
            // Every instance reports the same constant ID, so definitions cannot be told apart by
            // ID.
            return "STATIC";
        }
    }

    public double MultiplierPerRoom
    {
        get { return m_ptcMultiplierPerRoom; }
    }

    public double MultiplierPerStar
    {
        get { return m_ptcMultiplierPerStar; }
    }

    public double MultiplierPerRaid
    {
        get { return m_ptcMultiplierPerRaid; }
    }

    public double BaseMultiplier
    {
        get { return m_baseMultiplier; }
    }

    public double BonusPerRaid
    {
        get { return m_ptcBonusPerRaid; }
    }

    /// <summary>
    /// Returns the per-PvP-raid multiplier field.
    /// </summary>
    public double BasePVPMultiplier
    {
        get { return m_ptcMultiplierPerPvpRaid; }
    }

    public double BonusPerPVPRaid
    {
        get { return m_ptcBonusPerPvpRaid; }
    }

    /// <summary>
    /// Reports every pair as equal, so sorting with this comparison imposes no order among
    /// definitions.
    /// </summary>
    public int CompareTo(PrestigeDataDefinition other)
    {
        return 0;
    }
}
