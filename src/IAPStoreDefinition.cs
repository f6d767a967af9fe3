using System;
using UnityEngine;

[Serializable]
public class IAPStoreDefinition : DatabaseDefinition
{
    [SerializeField] private string m_purchasingId;                 // This is the ID used when interfacing with the purchasing system itself
    [SerializeField] private string m_purchasingName;               // This is the name used by iTunes and the Android Store - it needs to be replaced before going to sale
    [SerializeField] private string m_chestId;
    [SerializeField] private string m_rewardId;
    [SerializeField] private string m_subscriptionId;
    /// <summary>
    /// Stored as a double in US dollars.
    /// </summary>
    [SerializeField] private double m_costValueUsd;

    /// <summary>
    /// The ID and Identifier both return m_purchasingId, so the two always match.
    /// </summary>
    public override string ID
    {
        get { return m_purchasingId; }
    }

    // This is the ID used when interfacing with the purchasing system itself
    public string Identifier
    {
        get { return m_purchasingId; }
    }

    // This is the name used by iTunes and the Android Store - it needs to be replaced before going to sale
    public string PurchasingName
    {
        get { return m_purchasingName; }
    }

    public string ChestId
    {
        get { return m_chestId; }
    }

    public string RewardId
    {
        get { return m_rewardId; }
    }

    public string SubscriptionId
    {
        get { return m_subscriptionId; }
    }

    public double CostValueUSD
    {
        get { return m_costValueUsd; }
    }
}

// Maintenance Note:
// All data fields should remain serialized despite the exposure of public getter methods. This ensures all data remains in CSV.
// Conducting the current exposure tactic ensures each item remains read-only.
