/*
 * Describes one present: its type, spawn weight, reward, spell ID, slot and spell type.
 * Definitions order by comparing their IDs.
 */
using System;
using UnityEngine;

[Serializable]
public class PresentDefinition : DatabaseDefinition, IComparable<PresentDefinition>
{
    public enum Type
    {
        None,
        Basic,
        Ivi,
    }

    public enum IVISpellType
    {
        None,
        TapDamageDefense,
        TapDamageOffense,
        GoldProductionSpeed,
        GoldProduction,
    }

    /// <summary>
    /// There are six names, one for each field above m_iviSpellType; that field has no entry here.
    /// The strings are not checked against the field names by the compiler.
    /// </summary>
    public static string[] CSVMappings =
        new [] {"m_presentID",
                "m_presentType",
                "m_weight",
                "m_rewardID",
                "m_iviSpellID",
                "m_slot"};

    [SerializeField] private string m_presentID;
    [SerializeField] private Type m_presentType;
    [SerializeField] private float m_weight;
    [SerializeField] private string m_rewardID;
    [SerializeField] private string m_iviSpellID;
    [SerializeField] private int m_slot;
    [SerializeField] private IVISpellType m_iviSpellType;

    public override string ID
    {
        get { return m_presentID; }
    }

    public Type PresentType
    {
        get { return m_presentType; }
    }

    /// <summary>
    /// The stored float is returned unchanged, and nothing here limits its range.
    /// </summary>
    public float SpawnWeight
    {
        get { return m_weight; }
    }

    public string RewardID
    {
        get { return m_rewardID; }
    }

    public string IVISpellID
    {
        get { return m_iviSpellID; }
    }

    public int Slot
    {
        get { return m_slot; }
    }

    public IVISpellType SpellType
    {
        get { return m_iviSpellType; }
    }

    /// <summary>
    /// string.CompareTo orders by the current culture. A null ID on this side, or a null other,
    /// throws NullReferenceException.
    /// </summary>
    public int CompareTo(PresentDefinition other)
    {
        return ID.CompareTo(other.ID);
    }
}
