using System;
using UnityEngine;

/// <summary>
/// Price of one relic slot, in prestige currency.
/// </summary>
[Serializable]
public class ArtifactStoreDefinition : DatabaseDefinition
{
    [SerializeField] private int m_slot;
    [SerializeField] private int m_unlockCost;

    public override string ID
    {
        get { return m_slot.ToString(); }
    }

    public int UnlockCost
    {
        get { return m_unlockCost; }
    }
}
