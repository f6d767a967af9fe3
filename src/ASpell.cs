/*
 * Base for spells that fire when a caster event matches the definition's trigger. Each cast is
 * gated by caster death, team and a cooldown kept as two timestamps. The event methods pass
 * through CastIfTrigger into Cast, which decides how many activations happen and hands each one to
 * the subclass's ActivateSpell. OnTimer drives constant-cast spells directly. A constant-cast
 * spell with no cooldown is passive and runs once until StopAllEffects clears its flag. Timed
 * constant-cast spells can store and restore their timestamps through SaveProfile and LoadProfile.
 */
using System;
using UnityEngine;
using MelriLor.Core.Storage;

public abstract class ASpell : ISpell
{
    #region Constructor
    public ASpell(ISpellCaster caster, SpellDefinition definition)
    {
        m_definition                                   =  definition;
        m_caster                                       =  caster;

        // Skipped for a null definition because TotalCooldown reads from it.
        if (m_definition != null)
        {
            m_nextCastTime                             =  DKCTime.UtcNow; // Right now.
            // Backdating the previous cast by a full cooldown makes the spell castable at once,
            // and Cast counts it as exactly one elapsed cooldown; with a 30 second cooldown the
            // previous cast lands 30 seconds ago.
            m_prevCastTime                             =  DKCTime.UtcNow.AddSeconds(-TotalCooldown);
        }
    }
    #endregion

    #region Public Properties
    public SpellDefinition Definition               { get { return m_definition; } }
    public double          TotalCooldown            { get { return m_definition.CooldownSeconds; } }
    /// <summary>
    /// Seconds until the next allowed cast, never negative; once the next cast time has passed it
    /// reads 0.
    /// </summary>
    public double          RemainingCooldown        { get { double elapsed = m_nextCastTime.Subtract(DKCTime.UtcNow).TotalSeconds; if (elapsed <= 0.0d) elapsed = 0.0d; return elapsed; } }
    public DateTime        PrevCastTime             { get { return m_prevCastTime;  } }
    #endregion

    #region ISpell Implementation
    public void WhenDamageReceived()
    {
        CastIfTrigger(SpellCastTrigger.WhenDamaged);
    }
    
    public void WhenDied()
    {
        CastIfTrigger(SpellCastTrigger.OnDeath);
    }

    public void WhenHealed()
    {
        CastIfTrigger(SpellCastTrigger.WhenHealed);
    }

    public void OnAttack(ISpellTarget target)
    {
        CastIfTrigger(SpellCastTrigger.OnAttack, target);
    }

    public void WhenAttacked(ISpellTarget byTarget)
    {
        CastIfTrigger(SpellCastTrigger.WhenAttacked, byTarget);
    }

    public void OnKilledEnemy()
    {
        CastIfTrigger(SpellCastTrigger.OnKill);
    }
    
    public void OnTapDamage()
    {
        CastIfTrigger(SpellCastTrigger.OnTapDamage);
    }

    public void PlayerCast()
    {
        CastIfTrigger(SpellCastTrigger.Castable);
    }

    public void OnTimer()
    {
        // Casts with the definition's own trigger, so unlike the event methods it needs no trigger
        // match.
        if (SpellHelper.IsConstantCast(m_caster, m_definition) == true)
        {
            if (IsPassive() == true)
            {
                // A passive spell is cast only while it is not already running; StopAllEffects
                // clears the flag to allow a new cast.
                if (m_isRunningPassive == false)
                {
                    Cast(null, m_definition.CastTrigger, 0.0d);
                }
            }
            else
            {
                bool canCast                           =  DKCTime.UtcNow >= m_nextCastTime;

                if (canCast == true)
                {
                    Cast(null, m_definition.CastTrigger, 0.0d);
                }
            }
        }
    }

    public void OnTrap(ISpellTarget target)
    {
        CastIfTrigger(SpellCastTrigger.OnTrap, target);
    }

    public void OnTap()
    {
        CastIfTrigger(SpellCastTrigger.OnTap);
    }

    public void Recast()
    {
        StopAllEffects();
        // Pulling the next cast time back to the previous one lets Cast's cooldown check pass,
        // since the previous cast lies in the past.
        m_nextCastTime                                 =  m_prevCastTime;
        double elapsedTime                             =  (DKCTime.UtcNow - m_prevCastTime).TotalSeconds;
        // Passing the time since the previous cast lets effects start partway through; this only
        // casts when the spell's trigger is Castable.
        CastIfTrigger(SpellCastTrigger.Castable, null, elapsedTime);
    }

    public virtual bool HasOngoingEffects()
    {
        return false;
    }

    public virtual double EffectsTimeRemaining()
    {
        return 0.0f;
    }

    public virtual double Duration()
    {
        return 0.0f;
    }

    public void EnterCooldown()
    {
        m_prevCastTime                                 =  DKCTime.UtcNow;
        // Starts a full cooldown from now without casting; with a 10 second cooldown the next cast
        // is allowed 10 seconds later.
        m_nextCastTime                                 =  m_prevCastTime.AddSeconds(TotalCooldown);
    }

    public virtual void AddTime(double deltaTime)
    {
    }

    public virtual void UpdateTime(double deltaTime)
    {
    }

    public virtual void StopAllEffects()
    {
        m_isRunningPassive                             =  false;
    }
    #endregion

    #region Public Methods
    public bool CanSaveProfile()
    {
        // Only timed constant-cast spells have timestamps worth storing; passive ones have no
        // cooldown.
        return TotalCooldown > 0.0d && SpellHelper.IsConstantCast(m_caster, m_definition) == true;
    }

    public void SaveProfile(DictionaryValue profileData)
    {
        if (CanSaveProfile() == true)
        {
            profileData.BulkSet("NextCastTime", m_nextCastTime);
            profileData.BulkSet("PrevCastTime", m_prevCastTime);
        }
    }

    public void LoadProfile(DictionaryValue profileData)
    {
        if (CanSaveProfile() == true)
        {
            // Missing entries fall back to now, so the spell is castable at once and Cast counts a
            // single cast.
            m_nextCastTime                             =  profileData.SafeGet<DateTime>("NextCastTime", DKCTime.UtcNow);
            m_prevCastTime                             =  profileData.SafeGet<DateTime>("PrevCastTime", DKCTime.UtcNow);
        }
    }
    #endregion

    #region Private Methods
    private void CastIfTrigger(SpellCastTrigger trigger, ISpellTarget target = null, double initialElapsedTime = 0.0d)
    {
        // Events whose trigger differs from the definition's are ignored.
        if (trigger == m_definition.CastTrigger)
        {
            // Only needs to look at trigger as SpellHelper will take care of deciding
            // if this caster can use this trigger types for this spell.
            Cast(target, trigger, initialElapsedTime);
        }
    }

    protected bool IsPassive()
    {
        return TotalCooldown <= 0.0d && SpellHelper.IsConstantCast(m_caster, m_definition) == true;
    }

    protected void Cast(ISpellTarget target, SpellCastTrigger trigger, double initialElapsedTime)
    {
        bool isPassive                                 =  IsPassive();

        // Stop casts that rely on an alive caster if the caster is dead.
        if (SpellHelper.CasterIsDead(m_caster) == true && trigger != SpellCastTrigger.OnDeath)
        {
            return;
        }

        // Stop dungeon based spells from being cast if the caster isn't the correct team.
        if (m_definition.TargetLocation == SpellTargetLocation.EnemyDungeon && m_caster.Team == Teams.Enemy)
        {
            return;
        }

        // Number of activations to run; it stays 0 when the cooldown has not expired, so nothing
        // happens and the timestamps are kept.
        int castCount                                  =  0;

        if (isPassive == true)
        {
            // There's only ever one passive cast per level however many times it's attempted to
            // be cast.
            castCount                                  =  1;
        }
        else
        {
            double cooldown                            =  TotalCooldown;
            bool   canCast                             =  cooldown <= 0.0d || DKCTime.UtcNow >= m_nextCastTime;

            if (canCast == true)
            {
                double timeElapsed                     = (DKCTime.UtcNow - m_prevCastTime).TotalSeconds;
                int    numMissedCasts                  = 1;

                // For a timed spell, every full cooldown since the previous cast counts as a
                // missed cast, clamped to 1 to 100; with a 10 second cooldown and 35 seconds
                // elapsed that is 3.
                if (cooldown > 0.0d)
                {
                    numMissedCasts                     =  (int)(timeElapsed / cooldown);
                    numMissedCasts                     =  Mathf.Clamp(numMissedCasts, 1, 100);
                }

                double last                            =  cooldown * numMissedCasts;
                // The used part of the current cooldown carries over. With the numbers above, last
                // is 30 and remaining is 10 - 5 = 5, so the next cast is 5 seconds away. Without a
                // cooldown, numMissedCasts stays 1 and remaining becomes minus the elapsed time,
                // which leaves the next cast time in the past.
                double remaining                       =  cooldown - Math.Max(timeElapsed - last, 0.0d);

                // Each missed cast rolls separately against SuccessChance, so a chance of 0.5 over
                // 3 missed casts gives from 0 to 3 activations.
                for (int i = 0; i < numMissedCasts; ++i)
                {
                    float chance                       =  m_definition.SuccessChance;

                    if (UnityEngine.Random.value <= chance)
                    {
                        ++castCount;
                    }
                }

                m_nextCastTime                         =  DKCTime.UtcNow.AddSeconds(remaining);
                // Backdating by initialElapsedTime lets Recast keep the original start of the cast
                // it replays.
                m_prevCastTime                         =  DKCTime.UtcNow.AddSeconds(-initialElapsedTime);
            }
        }

        castCount                                      =  Mathf.Clamp(castCount, 0, 100);

        // Each activation rewrites the previous cast time and, for timed spells, notifies the
        // caster before ActivateSpell runs.
        for (int i = 0; i < castCount; ++i)
        {
            m_prevCastTime                             =  DKCTime.UtcNow.AddSeconds(-initialElapsedTime);

            if (isPassive == true)
            {
                // Marks the passive as running so OnTimer does not cast it again.
                m_isRunningPassive                     =  true;
            }
            else
            {
                if (m_caster != null)
                {
                    m_caster.OnSpellCast(this);
                }
            }

            ActivateSpell(target, initialElapsedTime);
        }
    }
    #endregion

    #region Overridable Methods
    protected abstract void ActivateSpell(ISpellTarget target, double initialElapsedTime);
    public    abstract void RecalculateLevelMultipliers();
    #endregion

    #region Protected Fields
    protected readonly SpellDefinition m_definition;
    protected readonly ISpellCaster    m_caster;
    /// <summary>
    /// Earliest time the next timed cast may happen.
    /// </summary>
    protected DateTime                 m_nextCastTime;
    /// <summary>
    /// Start of the last cast, used to count missed cooldowns and, in Recast, the elapsed time.
    /// </summary>
    protected DateTime                 m_prevCastTime;
    /// <summary>
    /// Set when a passive cast runs and cleared by StopAllEffects.
    /// </summary>
    protected bool                     m_isRunningPassive;
    #endregion
}
