/*
 * Serializable data row describing one rarity's raid visuals: primary, secondary and tertiary
 * colours, a linework colour and a crown sprite.
 */
using System;
using UnityEngine;

/// <summary>
/// Metadata for raid durations.
/// </summary>
[Serializable]
public class RaidTimerDefinition : DatabaseDefinition
{
    [SerializeField]
    private Rarity m_rarity;

    public Rarity Rarity
    {
        get { return m_rarity; }
    }

    [SerializeField]
    private Color m_primaryColour;
    public Color PrimaryColour
    {
        get { return m_primaryColour; }
    }

    [SerializeField]
    private Color m_secondaryColour;
    public Color SecondaryColour
    {
        get { return m_secondaryColour; }
    }

    [SerializeField]
    private Color m_tertiaryColour;
    public Color TertiaryColour
    {
        get { return m_tertiaryColour; }
    }

    [SerializeField]
    private Color m_linework;
    public Color Linework
    {
        get { return m_linework; }
    }

    [SerializeField]
    private Sprite m_crownSprite;
    public Sprite CrownSprite
    {
        get { return m_crownSprite; }
    }

    /// ------------------------------------------------------------------------
    public override string ID
    {
        // The enum name serves as the ID, so RaidTimerDatabase.GetDefinitionByRarity can reach a
        // row from a Rarity value. Two rows with the same rarity would share one ID.
        get { return m_rarity.ToString(); }
    }
}
