/*
 * Static power-level calculations. Each one takes a base power from a defense setup, a monster
 * list, spell cards or the player's dungeon monsters. All but the spell-card sum multiply it by
 * one plus a relic bonus from ArtifactManager, and every result is rounded to a whole number.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PowerLevel
{
	/// <summary>
	/// Uses the opponent relic bonus for every setup type passed.
	/// </summary>
	public static float CalculateForLocation(DefenseSetupType type, int location, Character.Side side)
	{
		float value = 0.0f;

		DefenseSetupManager setupManager = ManagerCollection.Get<DefenseSetupManager> ();
		DefenseSetup setup = setupManager.GetDefenseSetup (type);
		value = setup.CalculatePowerLevelForLocation (location, side);

		value *= 1.0f + ManagerCollection.Get<ArtifactManager> ().CalculateOpponentRelicPowerLevel ();

		return Mathf.Round( value );
	}

	public static float CalculateForSetup(DefenseSetupType type, Character.Side side)
	{
		float value = 0.0f;
		DefenseSetupManager setupManager = ManagerCollection.Get<DefenseSetupManager> ();
		DefenseSetup setup = setupManager.GetDefenseSetup (type);
		value = setup.CalculatePowerLevel (side);

		// Only the opponent PvP defense uses the opponent relic bonus; every other type uses the
		// player's. Base 200 with a bonus of 0.25 gives 200 × 1.25 = 250.
		if (type == DefenseSetupType.OpponentPvPDefense)
		{
			value *= 1.0f + ManagerCollection.Get<ArtifactManager>().CalculateOpponentRelicPowerLevel ();
		}
		else
		{
			value *= 1.0f + ManagerCollection.Get<ArtifactManager>().CalculateRelicPowerLevel ();
		}

		return Mathf.Round( value );
	}

	public static float CalculateForDungeon()
	{
		float value = ManagerCollection.Get<CharacterManager>().CalculateMonsterPowerLevelForPlayer (Character.Side.Defense);

		float multiplier = 1.0f + ManagerCollection.Get<ArtifactManager> ().CalculateRelicPowerLevel ();

		return Mathf.Round( value * multiplier );
	}

	public static float CalculateForAttackers(List<Character> monsters)
	{
		float value = 0.0f;

		// Sums each attacker's attack-side power before applying the relic multiplier once to the
		// total.
		for (int i = 0; i < monsters.Count; ++i) 
		{
			value += monsters [i].DeterminePowerLevel(Character.Side.Attack);
		}

		float multiplier = 1.0f + ManagerCollection.Get<ArtifactManager> ().CalculateRelicPowerLevel ();
		value *= multiplier;

		return Mathf.Round( value );
	}
	
	public static float CalculateForSpellCards(List<SpellCard> spellCards)
	{
		float value = 0.0f;
		
		for (int i = 0; i < spellCards.Count; ++i) 
		{
			value += spellCards [i].DeterminePowerLevel();
		}
		
		return Mathf.Round( value );
	}
}
