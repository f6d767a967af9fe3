/*
 * Pushes every target back by the effect's levelled push distance and spawns a knockback visual on
 * each one.
 */
using UnityEngine;

public static class KnockbackEffect
{
    public static void TryApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        if (effect.Definition.PushDistance > 0f)
        {
            ApplyEffect(effect, targets);
        }
    }

    private static void ApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        // The levelled distance is divided by 100, so a levelled value of 250 passes 2.5 to
        // Knockback.
        float pushDistance = effect.LevelledMultiply(effect.Definition.PushDistance) / 100;

        for (int i = 0; i < targets.Count; ++i)
        {
            targets[i].Knockback(pushDistance);
            ManagerCollection.Get<SpellVisualsManager>().SpawnSpellVisuals(effect, targets[i], SpellVisualTriggers.Knockback, string.Empty);
        }
    }
}
