/*
 * Serializable data row for one spell card level, keyed by the level number as a string. It holds
 * the cost of the next level for common, rare and epic cards, plus multipliers for spell damage
 * range, health and power level.
 */
using System;
using UnityEngine;

/// <summary>
/// Metadata for spell cards.
/// </summary>
[Serializable]
public class SpellCardLevelDefinition : DatabaseDefinition
{
    [SerializeField]
    private int         m_spellCardLevel;

    /// <summary>
    /// The next-level cost is split by card rarity, with separate fields for common, rare and epic
    /// only.
    /// </summary>
    [SerializeField]
    private int         m_nextLevelCostCommon;

    [SerializeField]
    private int         m_nextLevelCostRare;

    [SerializeField]
    private int         m_nextLevelCostEpic;

    /// <summary>
    /// Damage has separate minimum and maximum multipliers; nothing here checks their order.
    /// </summary>
    [SerializeField]
    private float       m_spellDamageMinMultiplier;

    [SerializeField]
    private float       m_spellDamageMaxMultiplier;

    [SerializeField]
    private float       m_spellHealthMultiplier;

    [SerializeField]
    private float       m_powerLevelMultiplier;

    public override string ID
    {
        // The string form of Level, for example "3". Lookups by string ID and
        // SpellCardLevelDatabase.GetDataForLevel, which compares Level, both reach this row.
        get { return m_spellCardLevel.ToString(); }
    }

    public int Level
    {
        get { return m_spellCardLevel; }
    }

    public int NextLevelCostCommon
    {
        get { return m_nextLevelCostCommon; }
    }

    public int NextLevelCostRare
    {
        get { return m_nextLevelCostRare; }
    }

    public int NextLevelCostEpic
    {
        get { return m_nextLevelCostEpic; }
    }

    public float SpellDamageMinMultiplier
    {
        get { return m_spellDamageMinMultiplier; }
    }

    public float SpellDamageMaxMultiplier
    {
        get { return m_spellDamageMaxMultiplier; }
    }

    public float SpellHealthMultiplier
    {
        get { return m_spellHealthMultiplier; }
    }

    public float PowerLevelMultiplier
    {
        get { return m_powerLevelMultiplier; }
    }

}
