using UnityEngine;

/// <summary>
/// Read-only trap data filled by Unity serialization of the private fields, so renaming a field
/// drops its stored value.
/// </summary>
[System.Serializable]
public class TrapDefinition : DatabaseDefinition
{
    [SerializeField]
    private string m_trapId;
    /// <summary>
    /// The identifier of this trap.
    /// </summary>
    public override string ID
    {
        get { return m_trapId; }
    }

    [SerializeField]
    private Rarity m_rarity;
    /// <summary>
    /// The rarity of this trap.
    /// </summary>
    public Rarity Rarity
    {
        get { return m_rarity; }
    }

    [SerializeField]
    private int m_maxLevel;
    /// <summary>
    /// The level cap of this trap.
    /// </summary>
    public int MaxLevel
    {
        get { return m_maxLevel; }
    }

    /// <summary>
    /// Holds a spell identifier as a plain string; nothing here checks that such a spell exists.
    /// </summary>
    [SerializeField]
    private string m_spellId;
    /// <summary>
    /// The identifier of the spell this trap casts.
    /// </summary>
    public string SpellID
    {
        get { return m_spellId; }
    }

    /// <summary>
    /// Recharge and damage bases are documented at level 0, while power level and health are
    /// documented at level 1.
    /// </summary>
    [SerializeField]
    private int m_baseRechargeTimePerChargeSeconds;
    /// <summary>
    /// The recharge time (seconds) at lv 0.
    /// </summary>
    public int BaseRechargeTimePerChargeSeconds
    {
        get { return m_baseRechargeTimePerChargeSeconds; }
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
    /// Whether the player can acquire this trap.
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

    /// <summary>
    /// Min and max are stored independently; nothing here keeps the max at or above the min.
    /// </summary>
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

    [SerializeField]
    private float m_rechargeShowUIScale;
    /// <summary>
    /// The scale to show the recharge UI at.
    /// </summary>
    public float RechargeShowUIScale
    {
        get { return m_rechargeShowUIScale; }
    }
}
