/*
 * Serializable data row for a triggered spell, keyed by spell ID. It holds the target area and
 * type, cast time, duration and cooldown in seconds, and flat nuke and heal amounts. Its
 * multipliers match those of passive spells, except that there is no tap damage. Every accessor
 * returns its field unchanged.
 */
using System;
using UnityEngine;

/// <summary>
/// Metadata for triggered spells.
/// </summary>
[Serializable]
public class SpellTriggeredDefinition : DatabaseDefinition
{
    [SerializeField]
    private string              m_spellId;

    [SerializeField]
    private SpellTargetLocation m_targetLocation;

    [SerializeField]
    private SpellTargetType     m_target;

    /// <summary>
    /// All three timings are float seconds, so fractional values such as 0.5 are allowed.
    /// </summary>
    [SerializeField]
    private float               m_castTimeSeconds;

    [SerializeField]
    private float               m_durationSeconds;

    [SerializeField]
    private float               m_cooldownSeconds;

    /// <summary>
    /// Nuke and Heal are flat amounts, read as stored with no scaling here.
    /// </summary>
    [SerializeField]
    private float               m_nuke;

    [SerializeField]
    private float               m_heal;

    [SerializeField]
    private float               m_damageMultiplier;

    [SerializeField]
    private float               m_healthMultiplier;

    [SerializeField]
    private float               m_attackCooldownMultipler;

    [SerializeField]
    private float               m_movementSpeedMultiplier;

    [SerializeField]
    private float               m_baseReviveTimeSecondsModifier;

    [SerializeField]
    private float               m_goldProductionMultipler;

    [SerializeField]
    private float               m_goldProductionSpeedMultipler;

    public override string ID
    {
        get { return m_spellId; }
    }

    /// <summary>
    /// SpellTargetArea returns the target location field and SpellTarget the target type.
    /// </summary>
    public SpellTargetLocation SpellTargetArea
    {
        get { return m_targetLocation; }
    }

    public SpellTargetType SpellTarget
    {
        get { return m_target; }
    }

    public float CastTimeSeconds
    {
        get { return m_castTimeSeconds; }
    }

    public float DurationSeconds
    {
        get { return m_durationSeconds; }
    }

    public float CooldownSeconds
    {
        get { return m_cooldownSeconds; }
    }

    public float Nuke
    {
        get { return m_nuke; }
    }

    public float Heal
    {
        get { return m_heal; }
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

    public float GoldProductionMultipler
    {
        get { return m_goldProductionMultipler; }
    }

    public float GoldProductionSpeedMultipler
    {
        get { return m_goldProductionSpeedMultipler; }
    }
}
