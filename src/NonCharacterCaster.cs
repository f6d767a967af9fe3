/*
 * Caster with fixed defaults for spells that have no character behind them: it is on the Player
 * team, always alive and allowed to cast, and never auto-casts castable spells. It deals exactly 1
 * damage with no modifiers and reports room and environment index -1. Every member is virtual, so
 * subclasses can override single defaults.
 */
using System;
using UnityEngine;

public class NonCharacterCaster : ISpellCaster, ISpellLocation
{
    public NonCharacterCaster()
    {
    }

    #region ISpellCaster Implementation
    public virtual Teams Team                       { get { return Teams.Player; } }

    public virtual bool IsAllowedToCastSpells()
    {
        return true;
    }

    public virtual bool ShouldAutoCastCastableSpells()
    {
        return false;
    }

    public virtual bool IsAlive()
    {
        return true;
    }

    public virtual void OnSpellCast(ISpell spell)
    {
    }

    public virtual void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target)
    {
    }

    public virtual int GenerateRandomUnmodifiedAttackDamage()
    {
        return 1;
    }

    public virtual float ModifyAttackDamage(float baseDamage)
    {
        return baseDamage;
    }

    public virtual int DetermineMinDamage()
    {
        return 1;
    }

    public virtual int DetermineMaxDamage()
    {
        return 1;
    }
    #endregion

    #region ISpellLocation Implementation
    public virtual float    RoomPosition            { get { return 0.5f; } }
    public virtual int      RoomIndex               { get { return -1; } }
    public virtual int      EnvironmentIndex        { get { return -1; } }
    #endregion

    #region ISpellTarget implementation
    public virtual int      Level                   { get { return 1; } }
    public virtual int      MaxHealth               { get { return 0; } }
    public event Action<DamageInfo>
                            Hurt                    { add { throw new NotSupportedException(); } remove { } }
    #endregion
}
