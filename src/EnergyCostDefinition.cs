/*
 * One energy refill price row, keyed by refill count, with the gem cost, key maximum and key
 * bonus.
 */
using UnityEngine;
using System;

[Serializable]
public class EnergyCostDefinition : DatabaseDefinition
{
    [SerializeField] private int m_raidEnergyRefillCount;  // Each raid costs 1 energy, this is the cost of X refills of energy
    [SerializeField] private int m_refillGemCost;
    [SerializeField] private int m_keysMax;
    [SerializeField] private int m_keyBonus;

    public EnergyCostDefinition() { }
    /// <summary>
    /// The index argument becomes the refill count and therefore also the ID; for example, index 3
    /// gives ID "3".
    /// </summary>
    public EnergyCostDefinition(int index, int refillCost, int maxKeys, int bonusKeys)
    {
        m_raidEnergyRefillCount = index;
        m_refillGemCost = refillCost;
        m_keysMax = maxKeys;
        m_keyBonus = bonusKeys;
    }

    public override string ID
    {
        get { return m_raidEnergyRefillCount.ToString(); }
    }

    public int RefillCount
    {
        get { return m_raidEnergyRefillCount; }

    }

    public int RefillCost
    {
        get { return m_refillGemCost; }
    }

    public int MaxKeys
    {
        get { return m_keysMax; }
    }

    public int BonusKeys
    {
        get { return m_keyBonus; }
    }
}
