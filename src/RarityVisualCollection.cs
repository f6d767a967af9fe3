/*
 * Maps each rarity to its visual definition through a dictionary filled in the editor. A rarity
 * with no entry gets the Common entry instead.
 */
using System;
using UnityEngine;
using MelriLor.Core.Collections;

public class RarityVisualCollection : ScriptableObject
{
    [Serializable]
    public class RaritySpriteDictionary : SerializableDictionary<Rarity, RarityVisualDefinition>
    {};

    public RarityVisualDefinition GetVisualDefintionByRarity(Rarity rarity)
    {
        if (m_rarities.ContainsKey(rarity))
        {
            return m_rarities[rarity];
        }
        
        return m_rarities[Rarity.Common];
    }
    
    [SerializeField]
    private RaritySpriteDictionary   m_rarities;
}
