using System;
using UnityEngine;
using Clicker.Core;

/// <summary>
/// One effect of a spell, looked up by m_spellEffectId. Instant parts (nuke, heal, push, gold,
/// audit time) apply once when the effect begins; the multipliers and flags last for
/// DurationSeconds. Every amount is scaled by the caster's level through LevelMultiplier.
/// </summary>
[Serializable]
public class SpellEffectDefinition : DatabaseDefinition
{
    [SerializeField] string m_spellEffectId;

    /// <summary>
    /// Seconds before the effect begins, and how long it then lasts. Each repeat begins one
    /// duration after the previous one.
    /// </summary>
    [SerializeField] float m_delaySeconds;
    [SerializeField] float m_durationSeconds;
    [SerializeField] int m_repeatCount;
    [SerializeField] bool m_endWhenCasterDies;

    /// <summary>
    /// Added to the amounts' scale for each caster level above 1: 0.1 at level 3 scales by 1.2.
    /// </summary>
    [SerializeField] float m_levelMultiplier;

    [SerializeField] float m_nuke;
    [SerializeField] float m_heal;
    [SerializeField] float m_pushDistance;
    [SerializeField] float m_generateGoldSeconds;
    [SerializeField] float m_shortenAuditTimerSeconds;

    [SerializeField] float m_attackDamageMultiplier;
    [SerializeField] float m_baseHealthMultiplier;
    [SerializeField] float m_tapDamageMultiplier;
    [SerializeField] float m_goldProductionSpeedMultiplier;
    [SerializeField] MultiplierAppState m_multiplierAppState;
    [SerializeField] float m_dungeonDollarBonusIncrease;
    [SerializeField] float m_dungeonDollarPrestigeMultiplier;
    [SerializeField] float m_wheelMultiplier;
    [SerializeField] float m_bonusRaidKeyMultiplier;

    [SerializeField] bool m_stun;
    [SerializeField] bool m_silence;
    [SerializeField] bool m_disableTrap;

    public override string ID { get { return m_spellEffectId; } }

    public float DelaySeconds { get { return m_delaySeconds; } }
    public float DurationSeconds { get { return m_durationSeconds; } }
    public int RepeatCount { get { return m_repeatCount; } }
    public bool EndWhenCasterDies { get { return m_endWhenCasterDies; } }
    public float LevelMultiplier { get { return m_levelMultiplier; } }

    public float Nuke { get { return m_nuke; } }
    public float Heal { get { return m_heal; } }
    public float PushDistance { get { return m_pushDistance; } }
    public float GenerateGoldSeconds { get { return m_generateGoldSeconds; } }
    public float ShortenAuditTimerSeconds { get { return m_shortenAuditTimerSeconds; } }

    public float AttackDamageMultiplier { get { return m_attackDamageMultiplier; } }
    public float BaseHealthMultiplier { get { return m_baseHealthMultiplier; } }
    public float TapDamageMultiplier { get { return m_tapDamageMultiplier; } }
    public float GoldProductionSpeedMultiplier { get { return m_goldProductionSpeedMultiplier; } }
    public MultiplierAppState MultiplierAppState { get { return m_multiplierAppState; } }
    public float DungeonDollarBonusIncrease { get { return m_dungeonDollarBonusIncrease; } }
    public float DungeonDollarPrestigeMultiplier { get { return m_dungeonDollarPrestigeMultiplier; } }
    public float WheelMultiplier { get { return m_wheelMultiplier; } }
    public float BonusRaidKeyMultiplier { get { return m_bonusRaidKeyMultiplier; } }

    public bool Stun { get { return m_stun; } }
    public bool Silence { get { return m_silence; } }
    public bool DisableTrap { get { return m_disableTrap; } }
}
