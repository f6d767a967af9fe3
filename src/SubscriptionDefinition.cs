/*
 * Serializable data row for a subscription, keyed by its ID, naming three spell IDs and a daily
 * chest ID.
 */
using System;
using UnityEngine;

/// <summary>
/// Metadata for subscriptions.
/// </summary>
[Serializable]
public class SubscriptionDefinition : DatabaseDefinition
{
    [SerializeField]
    private string   m_subscriptionId;

    /// <summary>
    /// The spell slots are three fixed fields, so a fourth spell would need a new field and
    /// accessor.
    /// </summary>
    [SerializeField]
    private string   m_spellId1;

    [SerializeField]
    private string   m_spellId2;

    [SerializeField]
    private string   m_spellId3;

    [SerializeField]
    private string   m_dailyChestId;

    public override string ID
    {
        get { return m_subscriptionId; }
    }

    public string SpellId1
    {
        get { return m_spellId1; }
    }

    public string SpellId2
    {
        get { return m_spellId2; }
    }

    public string SpellId3
    {
        get { return m_spellId3; }
    }

    public string DailyChestId
    {
        get { return m_dailyChestId; }
    }
}
