/*
 * Serializable data row linking a spell card to the location ID that unlocks it, with two integer
 * weights, one of them set apart for the first time.
 */
using System;
using UnityEngine;

/// <summary>
/// Metadata for spell cards.
/// </summary>
[Serializable]
public class SpellCardUnlockDefinition : DatabaseDefinition
{
    [SerializeField]
    private string         m_spellCardId;

    [SerializeField]
    private string         m_locationUnlock;    
    
    [SerializeField]
    private int            m_weight;

    [SerializeField]
    private int            m_firstTimeWeight;



    public override string ID
    {
        // Keyed by the spell card ID itself rather than by a separate unlock ID.
        get { return m_spellCardId; }
    }

    public string LocationUnlockID
    {
        get { return m_locationUnlock; }
    }

    public int Weight
    {
        get { return m_weight; }
    }

    public int FirstTimeWeight
    {
        get { return m_firstTimeWeight; }
    }
}
