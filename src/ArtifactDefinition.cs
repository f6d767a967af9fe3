/*
 * Holds one relic's data row: its id, passive spell, unlock weight, level cap, base power level
 * and multiplier, a relic-count prerequisite and a per-level upgrade cost list. Getters expose all
 * of it read-only. CSVMappings names the serialized fields for import, and CompareTo lets
 * definitions be sorted by ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ArtifactDefinition : DatabaseDefinition, IComparable<ArtifactDefinition>
{
    [SerializeField] private string m_relicId;
    [SerializeField] private string m_passiveSpellId;
    [SerializeField] private int m_unlockWeight;
    [SerializeField] private int m_maxLevel;
    [SerializeField] private float m_baseRelicPowerLevel;
    [SerializeField] private float m_relicPowerLevelMultiplier;
    [SerializeField] private int m_relicCountPrerequisite;
    [SerializeField] private List<int> m_upgradeCostLevel;

    public override string ID
    {
        get { return m_relicId; }
    }

    public string SpellID
    {
        get { return m_passiveSpellId; }
    }

    public int UnlockWeight
    {
        get { return m_unlockWeight; }
    }

    public int MaxLevel
    {
        get { return m_maxLevel; }
    }

    public float BasePowerLevel
    {
        get { return m_baseRelicPowerLevel; }
    }

    public float RelicPowerLevelMultiplier
    {
        get { return m_relicPowerLevelMultiplier; }
    }

    public int RelicCountPrerequisite
    {
        get { return m_relicCountPrerequisite; }
    }

    public List<int> UpgradeCostPerLevel
    {
        get { return m_upgradeCostLevel; }
    }

    /// <summary>
    /// Entries must match the serialized field names above; the last entry is written with a
    /// trailing '|'.
    /// </summary>
    public static string[] CSVMappings =
    {
        "m_relicId",
        "m_passiveSpellId",
        "m_unlockWeight",
        "m_maxLevel",
        "m_baseRelicPowerLevel",
        "m_relicPowerLevelMultiplier",
        "m_relicCountPrerequisite",
        "m_upgradeCostLevel|"
    };

    /// <summary>
    /// Uses culture-sensitive string.CompareTo on the IDs; a null other or null ID throws.
    /// </summary>
    public int CompareTo(ArtifactDefinition other)
    {
        return ID.CompareTo(other.ID);
    }
}
