/*
 * Deals spell damage to every target: one rolled and modified caster attack, scaled by the
 * effect's levelled Nuke multiplier. A visual is spawned per target.
 */
using UnityEngine;

public static class NukeEffect
{
    public static void TryApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        if (effect.Definition.Nuke > 0f)
        {
            ApplyEffect(effect, targets);
        }
    }

    private static void ApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        float multipler_multiplied = effect.LevelledMultiply(effect.Definition.Nuke);
        // The roll happens once per cast, so every target takes the same damage.
        float rand = effect.Caster.GenerateRandomUnmodifiedAttackDamage();
        float attackDamage = effect.Caster.ModifyAttackDamage(rand);
        float nukeDamage = attackDamage * multipler_multiplied;
        // Fractions are dropped: an attack of 37 with a multiplier of 1.5 gives 55.5, which is
        // dealt as 55.
        int numericNukeDamage = Mathf.FloorToInt(nukeDamage);

        for (int i = 0; i < targets.Count; ++i)
        {
            targets[i].Damage(new DamageInfo(numericNukeDamage, DamageType.Spell));
            ManagerCollection.Get<SpellVisualsManager>().SpawnSpellVisuals(effect, targets[i], SpellVisualTriggers.Nuke, ((int)nukeDamage).ToStringStandard());
        }
    }
}
