/*
 * Heals each living target by a fraction of the caster's max health, scaled by the effect's level,
 * and spawns a heal visual showing the amount.
 */
using UnityEngine;

public static class HealEffect
{
    public static void TryApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        if (effect.Definition.Heal > 0f)
        {
            ApplyEffect(effect, targets);
        }
    }

    private static void ApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        float multipler_multiplied = effect.LevelledMultiply(effect.Definition.Heal);
        // The amount comes from the caster's MaxHealth, not the target's: a levelled multiplier of
        // 0.25 on a caster with 400 max health heals 100.
        float healAmount = effect.Caster.MaxHealth * multipler_multiplied;
        int floorHealAmount = Mathf.FloorToInt(healAmount);
        if (floorHealAmount == 0)
        {
            // Nothing to heal, so skip healing and the visuals.
            return;
        }

        for (int i = 0; i < targets.Count; ++i)
        {
            // Dead targets get neither healing nor a visual.
            if (targets[i].IsAlive())
            {
                targets[i].Heal(new DamageInfo(floorHealAmount, DamageType.Heal));
                ManagerCollection.Get<SpellVisualsManager>().SpawnSpellVisuals(effect, targets[i], SpellVisualTriggers.Heal, floorHealAmount.ToStringStandard());
            }
        }
    }
}
