/*
 * Serializable data row for a passive spell, keyed by spell ID. It gives where and whom the spell
 * targets, and multipliers or modifiers for damage, health, movement speed, revive time, tap
 * damage, and gold production amount and speed. Each accessor returns its field as stored.
 */
using System;
using UnityEngine;

/// <summary>
/// Metadata for passive spells.
/// </summary>
[Serializable]
public class SpellPassiveDefinition : DatabaseDefinition
{
    [SerializeField]
    private string              m_spellId;

    [SerializeField]
    private SpellTargetLocation m_targetLocation;

    [SerializeField]
    private SpellTargetType     m_target;

    [SerializeField]
    private float               m_damageMultiplier;

    [SerializeField]
    private float               m_healthMultiplier;

    [SerializeField]
    private float               m_attackCooldownMultipler;

    [SerializeField]
    private float               m_movementSpeedMultiplier;

    /// <summary>
    /// Unlike its neighbours, this value is stored as a modifier to base revive time, in seconds,
    /// rather than as a multiplier.
    /// </summary>
    [SerializeField]
    private float               m_baseReviveTimeSecondsModifier;

    [SerializeField]
    private float               m_tapDamageMultiplier;

    [SerializeField]
    private float               m_goldProductionMultipler;

    [SerializeField]
    private float               m_goldProductionSpeedMultipler;

    public override string ID
    {
        get { return m_spellId; }
    }

    /// <summary>
    /// The names differ from the fields: SpellTargetArea returns the target location and
    /// SpellTarget the target type.
    /// </summary>
    public SpellTargetLocation SpellTargetArea
    {
        get { return m_targetLocation; }
    }

    public SpellTargetType SpellTarget
    {
        get { return m_target; }
    }

    public float DamageMultipler
    {
        get { return m_damageMultiplier; }
    }


    public float HealthMultiplier
    {
        get { return m_healthMultiplier; }
    }


    public float MovementSpeedmultipler
    {
        get { return m_movementSpeedMultiplier; }
    }

    public float BaseReviveTimeSecondsModifier
    {
        get { return m_baseReviveTimeSecondsModifier; }
    }

    public float TapDamageMultipler
    {
        get { return m_tapDamageMultiplier; }
    }

    public float GoldProductionMultipler
    {
        get { return m_goldProductionMultipler; }
    }

    public float GoldProductionSpeedMultipler
    {
        get { return m_goldProductionSpeedMultipler; }
    }
}
