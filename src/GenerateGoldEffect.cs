/*
 * Credits soft currency when a player-team spell effect has a positive gold duration.
 * TryApplyEffect checks that gate, then ApplyEffect multiplies the current per-second output by
 * the levelled duration and the target count, adds the result to the wallet and spawns a gold-gain
 * visual on a target.
 */
using System;
using UnityEngine;
using Clicker.Core;

public static class GenerateGoldEffect
{
	public const MultiplierTypes MULTIPLIER_FILTER = MultiplierTypes.Spell | MultiplierTypes.Trophy | MultiplierTypes.Wheel | MultiplierTypes.OnlyOnline;

	public static void TryApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
	{
		if (effect.Definition.GenerateGoldSeconds > 0 && effect.Caster.Team == Teams.Player)
		{
			GenerateGoldEffect.ApplyEffect(effect, targets);
		}
	}

	private static void ApplyEffect(OngoingEffect effect, SpellTargetingLogic targets)
	{
		double goldPerSecond = ManagerCollection.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.Spell | MultiplierTypes.Trophy | MultiplierTypes.Wheel | MultiplierTypes.OnlyOnline);
		double goldDuration = effect.LevelledMultiply(effect.Definition.GenerateGoldSeconds);
		// At least one target is counted, so a targetless effect still pays once; for example 10
		// levelled seconds at 50 per second gives 500 with 0 targets and 1500 with 3.
		double count = ((double)targets.Count < 1.0) ? 1.0 : ((double)targets.Count);
		double goldToAdd = goldDuration * count * goldPerSecond;
		if (goldToAdd > 0.0)
		{
			SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(goldToAdd, EconomyTracking.Context.Monster_Spells, null);
			// With no targets the visual falls back to the caster.
			ISpellTarget t = (targets.Count == 0) ? (ISpellTarget)effect.Caster : targets[0];
			ManagerCollection.Get<SpellVisualsManager>().SpawnSpellVisuals(effect, t, SpellVisualTriggers.GoldGain, goldToAdd.CurrencyToString(2, true, false));
		}
	}
}
