/*
 * When the player is in their own dungeon, advances the audit timer by the effect's levelled
 * seconds through AuditManager.AddTimeButDontComplete.
 */
using UnityEngine;

public static class ShortenAuditTimerEffect
{
    public static void TryApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        if (effect.Definition.ShortenAuditTimerSeconds > 0f
            && EnvironmentManager.IsInOwnDungeon)
        {
            ApplyEffect(effect, targets);
        }
    }

    private static void ApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
    {
        float timeInSeconds = effect.LevelledMultiply(effect.Definition.ShortenAuditTimerSeconds);

        ManagerCollection.Get<AuditManager>().AddTimeButDontComplete(timeInSeconds);
    }
}
