/*
 * Static checks on spell multipliers, caster state and whether a spell's trigger makes it cast
 * continuously.
 */
#region using

using UnityEngine;

#endregion

public static class SpellHelper
{
    private const float MIN_MULTIPLIER = 0.001f;

    public static bool IsValidMultiplier(float amount)
    {
        // The magnitude must exceed 0.001; for example, 0.0005 and -0.001 fail, while -0.5 passes.
        bool isValid = Mathf.Abs(amount) > MIN_MULTIPLIER;
        return isValid;
    }

    public static bool CanBeUsedByCaster(ISpellCaster caster, SpellEffectDefinition effect)
    {
        return caster.IsAllowedToCastSpells();
    }

    public static bool CasterIsDead(ISpellCaster caster)
    {
        bool isDead = !caster.IsAlive();
        return isDead;
    }

    public static bool IsConstantCast(ISpellCaster caster, SpellDefinition spellDefinition)
    {
        SpellCastTrigger spellTrigger = spellDefinition.CastTrigger;
        // Constant spells always count, Castable ones only when the caster auto-casts castable
        // spells, and any other trigger gives false.
        bool shouldBeConsidered =
            spellTrigger == SpellCastTrigger.Constant
            || (spellTrigger == SpellCastTrigger.Castable && caster.ShouldAutoCastCastableSpells());

        return shouldBeConsidered;
    }
}
