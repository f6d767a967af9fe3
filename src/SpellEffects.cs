using System;
using System.Collections.Generic;

/// <summary>
/// Starts, ticks and ends the effects of one spell. An effect with a duration becomes an
/// OngoingEffect that is registered with the CharacterEffectManager and with each target it is
/// applied to; an effect without one only applies its instant parts.
/// </summary>
public class SpellEffects
{
    #region Constructor
    public SpellEffects(ISpellCaster caster, SpellDefinition definition, Spell spell)
    {
        m_caster                                       =  caster;
        m_definition                                   =  definition;
        m_spell                                        =  spell;
        m_targets                                      =  new SpellTargetingLogic(caster, definition);
        m_ongoingEffects                               =  new List<OngoingEffect>();
    }
    #endregion

    #region Public Properties
    public SpellDefinition SpellDefinition          { get { return m_definition; } }
    #endregion

    #region Public Methods
    /// <summary>
    /// Picks the targets and applies the effect to them. initialElapsedTime is catch-up time that
    /// has already run; an effect whose whole duration has already run is not started.
    /// </summary>
    public void BeginEffect(SpellEffectDefinition effect, ISpellTarget target, float castPosition, bool createVisuals, double initialElapsedTime)
    {
        bool   isLasting                               =  effect.DurationSeconds > 0.0f;
        // A negative catch-up time was used up by the delay, so the effect starts from zero.
        double elapsedTime                             =  Math.Max(0.0d, initialElapsedTime);

        if (isLasting && elapsedTime >= effect.DurationSeconds)
        {
            return;
        }

        CharacterEffectManager effectManager           =  ManagerCollection.Get<CharacterEffectManager>();

        OngoingEffect ongoingEffect                    =  new OngoingEffect
                                                          {
                                                              // Instant effects keep Id 0, so their visuals are tracked per caster.
                                                              Id                    =  isLasting ? effectManager.TakeNextOngoingEffectId() : 0,
                                                              DurationSeconds       =  effect.DurationSeconds,
                                                              ElapsedTime           =  elapsedTime,
                                                              CastEnvironmentIndex  =  m_caster.EnvironmentIndex,
                                                              CastRoomIndex         =  m_caster.RoomIndex,
                                                              CastPosition          =  castPosition,
                                                              Caster                =  m_caster,
                                                              Definition            =  effect,
                                                              InitialTarget         =  target,
                                                              SpellDefinition       =  m_definition,
                                                              IsStun                =  effect.Stun,
                                                              LevelMultiplier       =  CalculateLevelMultiplier(effect),
                                                          };

        // Registered before the targets take it, since targets look their effects up by ID in
        // the manager when they recalculate their stats.
        if (isLasting)
        {
            m_ongoingEffects.Add(ongoingEffect);
            effectManager.AddOngoingEffect(ongoingEffect);
        }

        m_targets.PickTargets(ongoingEffect);

        if (createVisuals)
        {
            SpawnVisuals(ongoingEffect, null, SpellVisualTriggers.BeginEffect_Caster);
        }

        for (int i = 0; i < m_targets.Count; ++i)
        {
            ISpellTarget effectTarget                  =  m_targets[i];

            if (isLasting && effectTarget.AddOngoingEffect(ongoingEffect))
            {
                ongoingEffect.AddTarget(effectTarget);
            }

            m_caster.OnSpellEffectApplied(ongoingEffect, effectTarget);

            if (createVisuals)
            {
                SpawnVisuals(ongoingEffect, effectTarget, SpellVisualTriggers.BeginEffect_Target);
                SpawnVisuals(ongoingEffect, effectTarget, SpellVisualTriggers.ApplyEffect);
                SpawnVisuals(ongoingEffect, effectTarget, SpellVisualTriggers.ApplyEffect_Once);
            }
        }

        NukeEffect.TryApplyEffect(ongoingEffect, m_targets);
        HealEffect.TryApplyEffect(ongoingEffect, m_targets);
        KnockbackEffect.TryApplyEffect(ongoingEffect, m_targets);
        GenerateGoldEffect.TryApplyEffect(ongoingEffect, m_targets);
        ShortenAuditTimerEffect.TryApplyEffect(ongoingEffect, m_targets);
        GoldProductionSpeedEffect.TryApplyEffect(ongoingEffect, this);
    }

    /// <summary>
    /// A jump in time, such as time away; the effects advance as in UpdateTime.
    /// </summary>
    public void AddTime(double deltaTime)
    {
        AdvanceTime(deltaTime);
    }

    public void UpdateTime(double deltaTime)
    {
        AdvanceTime(deltaTime);
    }

    /// <summary>
    /// The longest duration among the spell's effects.
    /// </summary>
    public double Duration()
    {
        double duration                                =  0.0d;

        if (m_spell.SpellEffectDefinition1 != null)
        {
            duration                                   =  Math.Max(duration, m_spell.SpellEffectDefinition1.DurationSeconds);
        }
        if (m_spell.SpellEffectDefinition2 != null)
        {
            duration                                   =  Math.Max(duration, m_spell.SpellEffectDefinition2.DurationSeconds);
        }

        return duration;
    }

    /// <summary>
    /// Time until the last running effect ends; 0 when none runs.
    /// </summary>
    public double EffectsTimeRemaining()
    {
        double remaining                               =  0.0d;

        for (int i = 0; i < m_ongoingEffects.Count; ++i)
        {
            OngoingEffect ongoingEffect                =  m_ongoingEffects[i];
            if (ongoingEffect.IsActuallyOngoing())
            {
                remaining                              =  Math.Max(remaining, ongoingEffect.DurationSeconds - ongoingEffect.ElapsedTime);
            }
        }

        return remaining;
    }

    public bool HasOngoingEffect(SpellEffectDefinition effect)
    {
        if (effect == null)
        {
            return false;
        }

        for (int i = 0; i < m_ongoingEffects.Count; ++i)
        {
            if (m_ongoingEffects[i].Definition == effect && m_ongoingEffects[i].IsActuallyOngoing())
            {
                return true;
            }
        }

        return false;
    }

    public bool HasOngoingEffects()
    {
        for (int i = 0; i < m_ongoingEffects.Count; ++i)
        {
            if (m_ongoingEffects[i].IsActuallyOngoing())
            {
                return true;
            }
        }

        return false;
    }

    public void StopAllOngoingEffects()
    {
        for (int i = 0; i < m_ongoingEffects.Count; ++i)
        {
            m_ongoingEffects[i].Terminate();
        }

        m_ongoingEffects.Clear();
    }

    /// <summary>
    /// Rescales the running effects to the caster's current level.
    /// </summary>
    public void RecalculateLevelMultipliers()
    {
        for (int i = 0; i < m_ongoingEffects.Count; ++i)
        {
            OngoingEffect ongoingEffect                =  m_ongoingEffects[i];
            ongoingEffect.LevelMultiplier              =  CalculateLevelMultiplier(ongoingEffect.Definition);
        }
    }

    /// <summary>
    /// The stack counts are the running effects of this definition that hold a live gold speed
    /// multiplier: in any room, in one environment, or in one room.
    /// </summary>
    public int GlobalMineStackCount(SpellEffectDefinition effect)
    {
        return CountMineStacks(effect, -1, -1);
    }

    public int EnvironmentMineStackCount(SpellEffectDefinition effect, int environmentIndex)
    {
        return CountMineStacks(effect, environmentIndex, -1);
    }

    public int SpecificMineStackCount(SpellEffectDefinition effect, int environmentIndex, int roomIndex)
    {
        return CountMineStacks(effect, environmentIndex, roomIndex);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Ends effects that ran out or whose caster died (when they end with the caster), and gives
    /// the others back a gold speed multiplier they lost.
    /// </summary>
    private void AdvanceTime(double deltaTime)
    {
        for (int i = m_ongoingEffects.Count - 1; i >= 0; --i)
        {
            OngoingEffect ongoingEffect                =  m_ongoingEffects[i];
            ongoingEffect.ElapsedTime                  += deltaTime;

            bool casterDied                            =  ongoingEffect.Definition.EndWhenCasterDies && m_caster.IsAlive() == false;

            if (ongoingEffect.IsActuallyOngoing() == false || casterDied)
            {
                ongoingEffect.Terminate();
                m_ongoingEffects.RemoveAt(i);
            }
            else
            {
                GoldProductionSpeedEffect.TryApplyEffect(ongoingEffect, this);
            }
        }
    }

    /// <summary>
    /// Level 1 gives 1; each level above adds the definition's LevelMultiplier.
    /// </summary>
    private float CalculateLevelMultiplier(SpellEffectDefinition effect)
    {
        return 1.0f + effect.LevelMultiplier * (m_caster.Level - 1);
    }

    /// <summary>
    /// A negative index matches any environment or room.
    /// </summary>
    private int CountMineStacks(SpellEffectDefinition effect, int environmentIndex, int roomIndex)
    {
        int count                                      =  0;

        for (int i = 0; i < m_ongoingEffects.Count; ++i)
        {
            OngoingEffect ongoingEffect                =  m_ongoingEffects[i];

            if (ongoingEffect.Definition != effect
                || ongoingEffect.ActiveSpeedMultiplier == null
                || ongoingEffect.ActiveSpeedMultiplier.IsDone())
            {
                continue;
            }
            if (environmentIndex >= 0 && ongoingEffect.CastEnvironmentIndex != environmentIndex)
            {
                continue;
            }
            if (roomIndex >= 0 && ongoingEffect.CastRoomIndex != roomIndex)
            {
                continue;
            }

            ++count;
        }

        return count;
    }

    private void SpawnVisuals(OngoingEffect ongoingEffect, ISpellTarget target, SpellVisualTriggers trigger)
    {
        ManagerCollection.Get<SpellVisualsManager>().SpawnSpellVisuals(ongoingEffect, target, trigger, string.Empty);
    }
    #endregion

    #region Private Fields
    private readonly ISpellCaster           m_caster;
    private readonly SpellDefinition        m_definition;
    private readonly Spell                  m_spell;
    private readonly SpellTargetingLogic    m_targets;
    private readonly List<OngoingEffect>    m_ongoingEffects;
    #endregion
}
