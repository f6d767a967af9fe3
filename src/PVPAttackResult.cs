/*
 * Holds the numbers from one PvP raid and turns them into the two per-side Result structs used by
 * the results UI. SetValuesFromDefender copies the opponent's display data from a leaderboard
 * entry. GetPlayerResults then pairs that data with the local player, who is always the attacker,
 * and derives the defender's score as the rest of the generator group.
 */
using MelriLor.PCubed.Services;
using UnityEngine;

public sealed class PvPAttackResult
{
	public string DefenderPlayerName;

	public string DefenderMonsterID;

	public string AttackerMonsterID;

	public int DefenderPowerLevel;

	public int AttackerPowerLevel;

	public int Location;

	public int AttackScore;

	public int AttackerCasualties;

	public int DefenderCasualties;

	public int TotalAttackers;

	public int TotalDefenders;

	public bool IsDefenderSubscribed;

	public void SetValuesFromDefender(LeaderboardEntry defender)
	{
		// A null alias becomes empty, which the result views later show as the anonymous name.
		DefenderPlayerName = (defender.alias ?? string.Empty);
		DefenderMonsterID = string.Empty;
		// Guards each level of the nested monster data before taking the first monster's ID.
		if (defender.u != null && defender.u.mon != null && defender.u.mon.Count > 0 && defender.u.mon[0] != null)
		{
			DefenderMonsterID = defender.u.mon[0].id;
			IsDefenderSubscribed = defender.IsSubscriber;
		}
	}

	public void GetPlayerResults(out PVPResultPlayerPopulator.Result local, out PVPResultPlayerPopulator.Result remote)
	{
		local = default(PVPResultPlayerPopulator.Result);
		remote = default(PVPResultPlayerPopulator.Result);
		local.IsLocal = true;
		remote.IsLocal = false;
		local.IsAttacker = true;
		remote.IsAttacker = false;
		// Left empty here, and filled in later by AttackResultsPopup from the account alias or the
		// default name.
		local.Name = string.Empty;
		remote.Name = DefenderPlayerName;
		local.MonsterID = ManagerCollection.Get<CharacterManager>().GetAvatarMonsterID(Location);
		remote.MonsterID = DefenderMonsterID;
		local.Location = Location;
		remote.Location = Location;
		// When the defender has no monster ID, the attacker's avatar for the same location is
		// reused so both sides show a creature.
		if (string.IsNullOrEmpty(remote.MonsterID))
		{
			remote.MonsterID = local.MonsterID;
		}
		local.PowerLevel = AttackerPowerLevel;
		remote.PowerLevel = DefenderPowerLevel;
		local.Score = AttackScore;
		SubscriptionManager subscriptionManager = ManagerCollection.Get<SubscriptionManager>();
		local.IsSubscribed = subscriptionManager.AnyAreActive;
		remote.IsSubscribed = IsDefenderSubscribed;
		Clicker.Core.CurrencyGeneratorManager currencyGeneratorManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
		int maxGeneratorsPerGroup = currencyGeneratorManager.MaxGeneratorsPerGroup;
		// The group's points are split between the two sides. With 6 generators and an AttackScore
		// of 4, the defender gets 2 and the attacker wins. A score of 3 gives a 3–3 draw.
		remote.Score = maxGeneratorsPerGroup - local.Score;
		local.Casualties = AttackerCasualties;
		remote.Casualties = DefenderCasualties;
		local.TotalSent = TotalAttackers;
		remote.TotalSent = TotalDefenders;
	}
}
