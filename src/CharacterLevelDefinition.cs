/*
 * Holds one serialized row of per-level character data: the level number, next-level costs at
 * three rarity tiers, a gold level-up cost and a set of stat multipliers. Unity fills the private
 * fields from serialized data. Each value is exposed only through a read-only property, so nothing
 * in this class changes a row after it is loaded. The level also serves as the row's ID,
 * overriding the one declared by DatabaseDefinition.
 */
#region using

using System;
using UnityEngine;

#endregion

[Serializable]
public class CharacterLevelDefinition : DatabaseDefinition
{
    [SerializeField]
    private int m_monsterLevel;
    [SerializeField]
    private int m_nextLevelCostCommon;
    [SerializeField]
    private int m_nextLevelCostRare;
    [SerializeField]
    private int m_nextLevelCostEpic;
    [SerializeField]
    private double m_levelUpGoldCost;
    /// <summary>
    /// The multipliers are returned exactly as serialized; nothing here clamps them or checks the
    /// minimum damage multiplier against the maximum.
    /// </summary>
    [SerializeField]
    private float m_damageMinMultiplier;
    [SerializeField]
    private float m_damageMaxMultipler;
    [SerializeField]
    private float m_healthMultiplier;
    [SerializeField]
    private float m_attackCooldownMultiplier;
    [SerializeField]
    private float m_movementSpeedMultipler;
    [SerializeField]
    private float m_reviveTimeSecondsMultiplier;
    [SerializeField]
    private float m_healthRegenPerSecondMultipler;
    [SerializeField]
    private float m_powerLevelMultiplier;

    /// <summary>
    /// The ID is the level written as a decimal string; for example, level 12 gives "12", so rows
    /// with the same level share an ID.
    /// </summary>
    public override string ID
    {
        get { return m_monsterLevel.ToString(); }
    }

    public int Level
    {
        get { return m_monsterLevel; }
    }

    public int NextLevelCommon
    {
        get { return m_nextLevelCostCommon; }
    }

    public int NextLevelRare
    {
        get { return m_nextLevelCostRare; }
    }

    public int NextLevelEpic
    {
        get { return m_nextLevelCostEpic; }
    }

    /// <summary>
    /// Kept as a double, while the three next-level costs above are ints.
    /// </summary>
    public double LevelUpGoldCost
    {
        get { return m_levelUpGoldCost; }
    }

    public float MinDamageMultiplier
    {
        get { return m_damageMinMultiplier; }
    }

    public float MaxDamageMultiplier
    {
        get { return m_damageMaxMultipler; }
    }

    public float AttackCooldownMultiplier
    {
        get { return m_attackCooldownMultiplier; }
    }

    public float HealthMultiplier
    {
        get { return m_healthMultiplier; }
    }

    public float PowerLevelMultiplier
    {
        get { return m_powerLevelMultiplier; }
    }

    public float MovementSpeedMultipler
    {
        get { return m_movementSpeedMultipler; }
    }

    public float ReviveTimeSecondsMultiplier
    {
        get { return m_reviveTimeSecondsMultiplier; }
    }

    public float HealthRegenPerSecondMultipler
    {
        get { return m_healthRegenPerSecondMultipler; }
    }
}
