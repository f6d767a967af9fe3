/*
 * Spell whose activation starts up to two effect definitions, looked up by the ids in the spell
 * definition, through a SpellEffects instance. Effects with a start delay, and every repeat of an
 * effect, wait as DelayedEffect entries. AddTime and UpdateTime count these down before handing
 * them to SpellEffects. Both time methods also watch the caster's alive state, so a passive spell
 * re-triggers its caster-bound effects when the caster comes back to life. ChainCast fires both
 * effects again from another target's position without any cooldown check.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A given spell can have two spell effects.  Each effect can have a chance to trigger based on the success chance.
/// </summary>
public class Spell : ASpell
{
    #region Constructor
    public Spell(ISpellCaster caster, SpellDefinition definition) : base(caster, definition)
    {
        m_effect1                                      =
            ManagerCollection.Get<CharacterManager>().SpellEffectDatabase.GetDefinitionByStringId(definition.Effect1, true);
        m_effect2                                      =
            ManagerCollection.Get<CharacterManager>().SpellEffectDatabase.GetDefinitionByStringId(definition.Effect2, true);

        m_delayedEffects                               =  new List<DelayedEffect>();
        m_spellEffects                                 =  new SpellEffects(caster, definition, this);
    }
    #endregion

    #region Public Properties
    public SpellEffectDefinition SpellEffectDefinition1     { get { return m_effect1; } }
    public SpellEffectDefinition SpellEffectDefinition2     { get { return m_effect2; } }
    #endregion

    #region Overloaded ASpell Methods
    public override double EffectsTimeRemaining()
    {
        if (HasOngoingEffects() == false)
        {
            return 0.0d;
        }

        return m_spellEffects.EffectsTimeRemaining();
    }

    public override double Duration()
    {
        return m_spellEffects.Duration();
    }

    public override bool HasOngoingEffects()
    {
        // Pending delayed or repeated effects count as ongoing, so the spell is busy even before
        // its first delayed effect has begun.
        return m_delayedEffects.Count > 0 || m_spellEffects.HasOngoingEffects();
    }

    public override void StopAllEffects()
    {
        base.StopAllEffects();
        // Pending delays and repeats are dropped too, so none of them starts later.
        m_delayedEffects.Clear();
        m_spellEffects.StopAllOngoingEffects();
    }

    public override void AddTime(double deltaTime)
    {
        UpdateDelayed(deltaTime);

        m_spellEffects.AddTime(deltaTime);

        base.AddTime(deltaTime);

        // Only needs to run when time is updated otherwise would have been poll every frame
        // Removes the responsibility from checking passives from UnitySpellComponent
        CheckPassives();
    }

    public override void UpdateTime(double deltaTime)
    {
        UpdateDelayed(deltaTime);

        m_spellEffects.UpdateTime(deltaTime);

        CheckPassives();
    }

    private void CheckPassives()
    {
        // Acts only on the change from dead to alive; m_wasAlive starts true, so a caster that
        // stays alive triggers nothing.
        if (m_wasAlive == false && m_caster.IsAlive() == true)
        {
            // Recast if necessary.
            if (IsPassive())
            {
                // Only effects flagged to end when the caster dies are started again here.
                if (m_effect1 != null && m_effect1.EndWhenCasterDies)
                {
                    TriggerEffect(m_effect1, null, true);
                }
                if (m_effect2 != null && m_effect2.EndWhenCasterDies)
                {
                    TriggerEffect(m_effect2, null, true);
                }

                RecalculateLevelMultipliers();

                // Marks the passive as running so OnTimer does not cast it a second time.
                m_isRunningPassive                     =  true;
            }
        }

        m_wasAlive                                     =  m_caster.IsAlive();
    }

    private void UpdateDelayed(double deltaTime)
    {
        // Walks backwards so RemoveAt does not skip the entry that moves into the removed slot.
        for (int i = m_delayedEffects.Count - 1; i >= 0; --i)
        {
            DelayedEffect delayed                      =  m_delayedEffects[i];
            delayed.RemainingTime                      -= deltaTime;
            
            // An entry starts once its remaining time reaches 0; with 0.3 seconds left and a 0.5
            // second step, it starts in this update.
            if (delayed.RemainingTime <= 0.0d)
            {
                m_spellEffects.BeginEffect(delayed.Effect, delayed.Target, delayed.CastPosition, delayed.CreateVisuals, delayed.InitialElapsedTime);
                m_delayedEffects.RemoveAt(i);
            }
        }
    }
    #endregion

    #region Public Methods
    public void ChainCast(ISpellTarget chainFrom, bool createVisuals)
    {
        // The effects start from the chain source's room position instead of the caster, with no
        // target and no elapsed time.
        float castPosition                             =  chainFrom.RoomPosition;

        TriggerEffect(m_effect1, null, createVisuals, castPosition);
        TriggerEffect(m_effect2, null, createVisuals, castPosition);
    }
    #endregion

    #region ASpell Implementation
    protected override void ActivateSpell(ISpellTarget target, double initialElapsedTime)
    {
        // The caster is notified only when nothing from this spell is ongoing or pending.
        bool wasActive                                 =  HasOngoingEffects();

        if (wasActive == false)
        {
            if (m_caster != null)
            {
                m_caster.OnSpellCast(this);
            }
        }

        bool createVisuals                             =  true;
        float castPosition                             = -1.0f; // It means from caster
        double cooldown                                =  TotalCooldown;

        // Only trigger the effects if the caster can support continuous ongoing effects,
        // or if the effect it isn't already active.
        if (cooldown > 0.0d || m_spellEffects.HasOngoingEffect(m_effect1) == false)
        {
            TriggerEffect(m_effect1, target, createVisuals, castPosition, initialElapsedTime);
        }

        // Only trigger the effects if the caster can support continuous ongoing effects,
        // or if the effect isn't already active.
        if (cooldown > 0.0d || m_spellEffects.HasOngoingEffect(m_effect2) == false)
        {
            TriggerEffect(m_effect2, target, createVisuals, castPosition, initialElapsedTime);
        }
    }

    private void TriggerEffect(SpellEffectDefinition effect, ISpellTarget target, bool createVisuals, float castPosition = -1.0f, double initialElapsedTime = 0.0d)
    {
        if (effect != null && SpellHelper.CanBeUsedByCaster(m_caster, effect) == true)
        {
            // Elapsed time first eats into the effect's start delay. With DelaySeconds 2 and 5
            // seconds elapsed, delay is -3 and the effect starts now with 3 seconds already
            // elapsed. With 0.5 seconds elapsed, it waits 1.5 seconds.
            double delay                               =  effect.DelaySeconds - initialElapsedTime;

            // After this subtraction a queued effect carries a negative elapsed time, -1.5 in the
            // second example.
            initialElapsedTime -= effect.DelaySeconds;

            if (delay > 0.0d)
            {
                DelayedEffect firstEffect              =  new DelayedEffect()
                                                          {
                                                              RemainingTime                =  delay,
                                                              InitialElapsedTime           =  initialElapsedTime,
                                                              CastPosition                 =  castPosition,
                                                              Effect                       =  effect,
                                                              CreateVisuals                =  createVisuals,
                                                              Target                       =  target,
                                                          };

                // Keeps at most one pending first instance per effect ID; a second trigger while
                // one waits is dropped, though its repeats below are still queued.
                if (m_delayedEffects.Find(obj => obj.Effect.ID == firstEffect.Effect.ID) == null)
                {
                    m_delayedEffects.Add(firstEffect);
                }
            }
            else
            {
                m_spellEffects.BeginEffect(effect, target, castPosition, createVisuals, initialElapsedTime);
            }

            // Each of the RepeatCount repeats is queued one effect duration after the previous
            // one. With delay -3, DurationSeconds 4 and RepeatCount 2, they wait 1 and 5 seconds.
            // A repeat whose start is already past, such as -6, gets that overdue time, 6, as its
            // elapsed time and starts on the next update.
            for (int i = 1; i <= effect.RepeatCount; i++)
            {
                DelayedEffect repeatedEffect           =  new DelayedEffect()
                                                          {
                                                              RemainingTime                =  delay + effect.DurationSeconds * i,
                                                              InitialElapsedTime           =  System.Math.Max(0.0d, -(delay + effect.DurationSeconds * i)),
                                                              CastPosition                 =  castPosition,
                                                              Effect                       =  effect,
                                                              CreateVisuals                =  createVisuals,
                                                              Target                       =  target,
                                                          };
                m_delayedEffects.Add(repeatedEffect);
            }
        }
    }

    public override void RecalculateLevelMultipliers()
    {
        m_spellEffects.RecalculateLevelMultipliers();
    }

    #endregion

    #region Private Fields
    /// <summary>
    /// Owns the running effects; every start, stop, time step and level recalculation is passed to
    /// it.
    /// </summary>
    private SpellEffects                m_spellEffects;
    private SpellEffectDefinition       m_effect1;
    private SpellEffectDefinition       m_effect2;
    private List<DelayedEffect>         m_delayedEffects;
    /// <summary>
    /// Last seen alive state of the caster, compared by CheckPassives on each time update.
    /// </summary>
    private bool                        m_wasAlive          =  true;
    #endregion
}

/// <summary>
/// Mutable queue entry holding the arguments for a later SpellEffects.BeginEffect call;
/// UpdateDelayed counts RemainingTime down in place.
/// </summary>
public class DelayedEffect
{
    public double                   RemainingTime;
    public double                   InitialElapsedTime;
    public float                    CastPosition;
    public SpellEffectDefinition    Effect;
    public bool                     CreateVisuals;
    public ISpellTarget             Target;
}
