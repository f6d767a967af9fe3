/*
 * Maps string identifiers to gem sprites through an asset-authored list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GemIconData : ScriptableObject
{
    [Serializable]
    public class GemIconDefintion
    {
        [SerializeField] private Sprite m_icon;
        [SerializeField] private string m_identifier = string.Empty;

        public string Identifier => m_identifier;
        public Sprite Icon => m_icon;
    }

    [SerializeField] List<GemIconDefintion> m_defintions;

    /// <summary>
    /// Linear search that returns the icon of the first entry whose identifier equals id, so with
    /// duplicate identifiers the later ones are never returned. Returns null when nothing matches.
    /// </summary>
    public Sprite GetGemIcon(string id)
    {
        foreach (var item in m_defintions)
        {
            if (id == item.Identifier)
            {
                return item.Icon;
            }
        }

        return null;
    }
}
