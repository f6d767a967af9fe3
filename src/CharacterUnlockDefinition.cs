/*
 * Serialized unlock record keyed by monster id, with an unlock location, a normal weight and a
 * first-time weight.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CharacterUnlockDefinition : DatabaseDefinition
{
    [SerializeField] string m_monsterId;
    [SerializeField] string m_locationUnlock;
    [SerializeField] int m_weight;
    [SerializeField] int m_firstTimeWeight;

    public override string ID { get { return m_monsterId; } }
    public string UnlockLocation { get { return m_locationUnlock; } }
    public int Weight { get { return m_weight; } }
    public int FirstTimeWeight { get { return m_firstTimeWeight;  } }
}
