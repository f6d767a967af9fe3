/*
 * Holds one character's data for the database: identity, rarity, damage range, health, attack
 * timing and range, movement, revive time, regen, spell and passive ids, ownership, power levels
 * and faction. Every property is get-only over a field, so values come from serialized data rather
 * than from callers. TestRaider builds a fixed instance in code, and GetSendNextCooldown turns the
 * rarity into a cooldown held in the DatabaseManager's PVP raid values.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class CharacterDefinition : DatabaseDefinition
{
    [SerializeField] private string m_monsterId;
    [SerializeField] private string m_monsterType;
    [SerializeField] private Rarity m_rarity;
    [SerializeField] private int m_maxLevel;
    [SerializeField] private int m_baseDamageMin;
    [SerializeField] private int m_baseDamageMax;
    [SerializeField] private int m_baseHealth;
    [SerializeField] private float m_attackCooldown;
    [SerializeField] private Range m_attackRange;
    [SerializeField] private float m_rangeOfAttack;
    [SerializeField] private float m_attackProjectileSpeed;
    [SerializeField] private float m_movementSpeed;
    [SerializeField] private string m_movementSpeedType;
    [SerializeField] private int m_baseReviveTimeSeconds;
    [SerializeField] private float m_healthRegenPerSecond;
    /// <summary>
    /// Unlike the fields around them, these two knockback values lack SerializeField, so Unity does
    /// not serialize them; they stay 0 unless set in code, as TestRaider does.
    /// </summary>
    private float m_attackKnockBackDistance;
    private float m_attackKnockBackTime;

    [SerializeField] private string m_spellId;
    [SerializeField] private string m_passiveId;
    [SerializeField] private bool m_canBeOwned;

    [SerializeField] private int m_basePowerLevel;
    [SerializeField] private float m_baseDefensePowerLevel;
    [SerializeField] private float m_pushbackResistancePercentage;
    [SerializeField] private Faction m_factionAffiliation;
    
    /// <summary>
    /// The base definition's ID resolves to the monster id, so any lookup by ID on this type
    /// matches m_monsterId.
    /// </summary>
    public override string ID
    {
        get { return m_monsterId; }
    }
    public string MonsterType
    {
        get { return m_monsterType; }
    }
    public Rarity Rarity
    {
        get { return m_rarity; }
    }
    public int MaxLevel
    {
        get { return m_maxLevel; }
    }
    /// <summary>
    /// Base damage bounds come straight from data; TestRaider, for example, has 3 and 8.
    /// </summary>
    public int MinDamage
    {
        get { return m_baseDamageMin; }
    }
    public int MaxDamage
    {
        get { return m_baseDamageMax; }
    }
    public int BaseHealth
    {
        get { return m_baseHealth; }
    }
    /// <summary>
    /// AttackRange returns the Range value, while RangeOfAttack below is a separate float field;
    /// the two are stored and read independently.
    /// </summary>
    public Range AttackRange
    {
        get { return m_attackRange; }
    }
    public float RangeOfAttack
    {
        get { return m_rangeOfAttack; }
    }
    public float AttackCooldown
    {
        get { return m_attackCooldown; }
    }
    public float AttackKnockBackDistance
    {
        get { return m_attackKnockBackDistance; }
    }
    public float AttackKnockBackTime
    {
        get { return m_attackKnockBackTime; }
    }
    public float AttackProjectileSpeed
    {
        get { return m_attackProjectileSpeed; }
    }
    public float MovementSpeed
    {
        get { return m_movementSpeed; }
    }
    public string MovementSpeedTypeID
    {
        get { return m_movementSpeedType; }
    }
    public int ReviveTime
    {
        get { return m_baseReviveTimeSeconds; }
    }
    public float HealthRegenPerSecond
    {
        get { return m_healthRegenPerSecond; }
    }
    public string SpellID
    {
        get { return m_spellId;  }
    }
    public string PassiveID
    {
        get { return m_passiveId; }
    }
    public bool CanBeOwned
    {
        get { return m_canBeOwned; }
    }

    public string Description
    {
        get { return "Description";  }
    }

    public int BasePowerLevel
    {
        get { return m_basePowerLevel; }
    }
    public float BaseDefensePowerLevel
    {
        get { return m_baseDefensePowerLevel; }
    }
    public float PushbackResistancePercentage
    {
        get { return m_pushbackResistancePercentage; }
    }
    public Faction FactionAffiliation
    {
        get { return m_factionAffiliation; }
    }

    /// <summary>
    /// Each read builds a new instance, so changes to one copy never reach the next. Fields not
    /// listed keep their defaults: the ids stay null, rarity holds its enum default, and the power
    /// levels are 0.
    /// </summary>
    public static CharacterDefinition TestRaider
    {
        get
        {
            return new CharacterDefinition()
            {
                m_baseDamageMin = 3,
                m_baseDamageMax = 8,
                m_baseHealth = 10,
                m_movementSpeed = 1.0f,
                m_attackCooldown = 1.0f,
                m_canBeOwned = false,
                m_attackKnockBackDistance = 0.0f,
                m_attackKnockBackTime = 0.0f,
                m_attackProjectileSpeed = 0.0f
            };
        }
    }

    /// <summary>
    /// Common and Rare each map to their own raid cooldown; every other rarity value falls to the
    /// Epic cooldown. For example, a Rare character returns RaiderCooldownSecondsRare.
    /// DatabaseManager is fetched from ManagerCollection on each call.
    /// </summary>
    public float GetSendNextCooldown()
    {
        switch(m_rarity)
        {
            case Rarity.Common:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RadierCooldownSecondsCommon;
            case Rarity.Rare:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RaiderCooldownSecondsRare;
            default:
                return ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RaiderCooldownSecondsEpic;
        }
    }
}
