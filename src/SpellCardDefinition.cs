using UnityEngine;

/// <summary>
/// Read-only spell card data filled by Unity serialization of the private fields; renaming a field
/// drops its stored value.
/// </summary>
[System.Serializable]
public class SpellCardDefinition : DatabaseDefinition
{
    [SerializeField]
    private string m_spellCardId;
    /// <summary>
    /// The identifier of this spell card.
    /// </summary>
    public override string ID
    {
        get { return m_spellCardId; }
    }

    [SerializeField]
    private Rarity m_rarity;
    /// <summary>
    /// The rarity of this spell card.
    /// </summary>
    public Rarity Rarity
    {
        get { return m_rarity; }
    }

    [SerializeField]
    private int m_maxLevel;
    /// <summary>
    /// The level cap of this spell.
    /// </summary>
    public int MaxLevel
    {
        get { return m_maxLevel; }
    }

    [SerializeField]
    private string m_spellId;
    /// <summary>
    /// The identifier of the spell this card casts.
    /// </summary>
    public string SpellID
    {
        get { return m_spellId; }
    }

    [SerializeField]
    private int m_basePowerLevel;
    /// <summary>
    /// The Power Level at level 1.
    /// </summary>
    public int BasePowerLevel
    {
        get { return m_basePowerLevel; }
    }

    [SerializeField]
    private bool m_canBeOwned;
    /// <summary>
    /// Whether the player can acquire this spell card.
    /// </summary>
    public bool CanBeOwned
    {
        get { return m_canBeOwned; }
    }

    [SerializeField]
    private int m_baseSpellDamageMin;
    /// <summary>
    /// The minimum spell damage at level 0.
    /// </summary>
    public int BaseSpellDamageMin
    {
        get { return m_baseSpellDamageMin; }
    }

    [SerializeField]
    private int m_baseSpellDamageMax;
    /// <summary>
    /// The maximum spell damage at level 0.
    /// </summary>
    public int BaseSpellDamageMax
    {
        get { return m_baseSpellDamageMax; }
    }

    [SerializeField]
    private int m_baseSpellHealth;
    /// <summary>
    /// The starting Health for this Spell at level 1.
    /// </summary>
    public int BaseSpellHealth
    {
        get { return m_baseSpellHealth; }
    }

    /// <summary>
    /// The cooldown depends on rarity and is read from the raid values on every call. Any rarity
    /// other than Common or Rare, including Epic, gets the Epic value.
    /// </summary>
    public float GetSendNextCooldown()
    {
        switch (m_rarity)
        {
            case Rarity.Common:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.SpellCardCooldownSecondsCommon;
            case Rarity.Rare:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.SpellCardCooldownSecondsRare;
            default:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.SpellCardCooldownSecondsEpic;
        }
    }
}
