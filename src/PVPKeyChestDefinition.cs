/*
 * Serializable data row for a key chest, keyed by its level string, holding the chest ID and a
 * cooldown authored in minutes.
 */
using System;
using UnityEngine;

/// <summary>
/// Metadata for key chests.
/// </summary>
[Serializable]
public class PVPKeyChestDefinition : DatabaseDefinition
{
    [SerializeField]
    private string      m_keyChestLevel;

    [SerializeField]
    private string      m_keyChestId;

    [SerializeField]
    private int         m_keyChestCooldownMinutes;

    public override string ID
    {
        get { return m_keyChestLevel; }
    }

    public string KeyChestLevel
    {
        get { return m_keyChestLevel; }
    }

    public string KeyChestId
    {
        get { return m_keyChestId; }
    }

    public int KeyChestCooldownSeconds
    {
        // Converted from minutes to seconds; for example, 90 minutes gives 5400.
        get { return m_keyChestCooldownMinutes * 60; }
    }
}
