using System;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// Holds the targets chosen for one spell definition and caster. The list is refilled on each
/// PickTargets call.
/// </summary>
public sealed class SpellTargetingLogic
{
	public SpellTargetingLogic(ISpellCaster caster, SpellDefinition definition)
	{
		this.m_currentTargets = new List<ISpellTarget>();
		this.m_caster = caster;
		this.m_definition = definition;
	}

	public int Count
	{
		get
		{
			return this.m_currentTargets.Count;
		}
	}

	public ISpellTarget this[int i]
	{
		get
		{
			return this.m_currentTargets[i];
		}
	}

	public void RemoveAt(int index)
	{
		this.m_currentTargets.RemoveAt(index);
	}

	/// <summary>
	/// Returns the internal list itself, not a copy. Callers see and cause changes to the current
	/// targets, and the next PickTargets clears what they hold.
	/// </summary>
	public List<ISpellTarget> AllTargets()
	{
		return this.m_currentTargets;
	}

	public bool Contains(ISpellTarget target)
	{
		return this.m_currentTargets.Contains(target);
	}

	/// <summary>
	/// Every gather path passes through here, so null or dead targets never enter the list. No
	/// duplicate check is made.
	/// </summary>
	private void AddTarget(ISpellTarget target)
	{
		if (target != null && target.IsAlive())
		{
			this.m_currentTargets.Add(target);
		}
	}

	/// <summary>
	/// AllCharacters satisfies both this and HitsAllies, so such a spell gathers from both sides.
	/// </summary>
	private bool HitsEnemies()
	{
		return this.m_definition.TargetType == SpellTargetType.Enemies || this.m_definition.TargetType == SpellTargetType.AllCharacters;
	}

	private bool HitsAllies()
	{
		return this.m_definition.TargetType == SpellTargetType.Allies || this.m_definition.TargetType == SpellTargetType.AllCharacters;
	}

	/// <summary>
	/// Clears the list, rejects casts whose dungeon location does not match the current setup, and
	/// returns early for Trigger and Self. Otherwise it decides the caster's side, gathers by
	/// location and filters by targeting mode. Any early return leaves the list empty.
	/// </summary>
	public void PickTargets(OngoingEffect forEffect)
	{
		this.m_currentTargets.Clear();
		DefenseSetupType setupType = ManagerCollection.Get<DefenseSetupManager>().SetupType;
		// EnemyDungeon spells act only while an opponent PvP defense is set up, and PlayersDungeon
		// spells only during the player's own audit defense.
		if (this.m_definition.TargetLocation == SpellTargetLocation.EnemyDungeon && setupType != DefenseSetupType.OpponentPvPDefense)
		{
			return;
		}
		if (this.m_definition.TargetLocation == SpellTargetLocation.PlayersDungeon && setupType != DefenseSetupType.OwnAuditDefense)
		{
			return;
		}
		// Trigger and Self skip gathering and filtering and yield at most one target, none if it
		// is null or dead.
		if (this.m_definition.Targeting == SpellTargeting.Trigger)
		{
			this.AddTarget(forEffect.InitialTarget);
			return;
		}
		if (this.m_definition.Targeting == SpellTargeting.Self)
		{
			ISpellTarget target = this.m_caster as ISpellTarget;
			this.AddTarget(target);
			return;
		}
		int environmentIndex = forEffect.CastEnvironmentIndex;
		int roomIndex = forEffect.CastRoomIndex;
		float position = forEffect.CastPosition;
		// A negative cast position means none was given, so the caster's own room position is
		// used.
		if (position < 0f)
		{
			position = this.m_caster.RoomPosition;
		}
		// Defenders, traps and pet casters fight for the defense. An artifact's side depends on
		// ownership and setup; for example, a player-owned artifact defends only in
		// OwnAuditDefense.
		bool isDefender = this.m_caster is Defender || this.m_caster is Trap || this.m_caster is PetSpellCaster;
		if (this.m_caster is Artifact)
		{
			Artifact artifact = this.m_caster as Artifact;
			if (artifact.IsOwnedByPlayer)
			{
				isDefender = (setupType == DefenseSetupType.OwnAuditDefense);
			}
			else
			{
				isDefender = (setupType == DefenseSetupType.OpponentPvPDefense);
			}
		}
		// A PlayersDungeon spell needs a defending caster, and an EnemyDungeon spell needs a
		// raiding one.
		if (!isDefender && this.m_definition.TargetLocation == SpellTargetLocation.PlayersDungeon)
		{
			return;
		}
		if (isDefender && this.m_definition.TargetLocation == SpellTargetLocation.EnemyDungeon)
		{
			return;
		}
		// Enemies and Allies are relative to the caster. For a trap casting an Enemies spell,
		// isDefender is true, so hitRaiders is true and hitDefenders is false.
		bool hitRaiders = (!isDefender) ? this.HitsAllies() : this.HitsEnemies();
		bool hitDefenders = (!isDefender) ? this.HitsEnemies() : this.HitsAllies();
		bool hitTraps = false;
		// Trap targeting swaps the character flags for one trap flag on the same relative side. A
		// defender's Allies spell therefore hits the defense's traps.
		if (this.m_definition.Targeting == SpellTargeting.Trap)
		{
			hitRaiders = false;
			hitDefenders = false;
			hitTraps = ((!isDefender) ? this.HitsEnemies() : this.HitsAllies());
		}
		// The group size of generators serves as the floor count that bounds upward room lookups.
		int maxFloors = ManagerCollection.Get<CurrencyGeneratorManager>().MaxGeneratorsPerGroup;
		switch (this.m_definition.TargetLocation)
		{
		// These locations take every target without regard to environment. Location filters by
		// environment, and the room cases filter by environment and room.
		case SpellTargetLocation.Global:
		case SpellTargetLocation.EnemyDungeon:
		case SpellTargetLocation.PlayersDungeon:
			if (hitRaiders)
			{
				this.GatherGlobalRaiders();
			}
			if (hitDefenders)
			{
				this.GatherGlobalDefenders();
			}
			if (hitTraps)
			{
				this.GatherGlobalTraps();
			}
			break;
		case SpellTargetLocation.Location:
			if (hitRaiders)
			{
				this.GatherEnvironmentRaiders(environmentIndex);
			}
			if (hitDefenders)
			{
				this.GatherEnvironmentDefenders(environmentIndex);
			}
			if (hitTraps)
			{
				this.GatherEnvironmentTraps(environmentIndex);
			}
			break;
		case SpellTargetLocation.Room:
		case SpellTargetLocation.AdjacentBelow:
		case SpellTargetLocation.AdjacentAbove:
		case SpellTargetLocation.AdjacentBoth:
		{
			if (hitRaiders)
			{
				this.GatherRoomRaiders(environmentIndex, roomIndex);
			}
			if (hitDefenders)
			{
				this.GatherRoomDefenders(environmentIndex, roomIndex);
			}
			if (hitTraps)
			{
				this.GatherRoomTraps(environmentIndex, roomIndex);
			}
			// Neighbour rooms are added only when in range. At roomIndex 0 with AdjacentBoth, only
			// rooms 0 and 1 are gathered, and room 1 only if maxFloors exceeds 1.
			if ((this.m_definition.TargetLocation == SpellTargetLocation.AdjacentBelow || this.m_definition.TargetLocation == SpellTargetLocation.AdjacentBoth) && roomIndex - 1 >= 0)
			{
				if (hitRaiders)
				{
					this.GatherRoomRaiders(environmentIndex, roomIndex - 1);
				}
				if (hitDefenders)
				{
					this.GatherRoomDefenders(environmentIndex, roomIndex - 1);
				}
				if (hitTraps)
				{
					this.GatherRoomTraps(environmentIndex, roomIndex - 1);
				}
			}
			if ((this.m_definition.TargetLocation == SpellTargetLocation.AdjacentAbove || this.m_definition.TargetLocation == SpellTargetLocation.AdjacentBoth) && roomIndex + 1 < maxFloors)
			{
				if (hitRaiders)
				{
					this.GatherRoomRaiders(environmentIndex, roomIndex + 1);
				}
				if (hitDefenders)
				{
					this.GatherRoomDefenders(environmentIndex, roomIndex + 1);
				}
				if (hitTraps)
				{
					this.GatherRoomTraps(environmentIndex, roomIndex + 1);
				}
			}
			break;
		}
		case SpellTargetLocation.RoomBelow:
			if (roomIndex - 1 >= 0)
			{
				if (hitRaiders)
				{
					this.GatherRoomRaiders(environmentIndex, roomIndex - 1);
				}
				if (hitDefenders)
				{
					this.GatherRoomDefenders(environmentIndex, roomIndex - 1);
				}
				if (hitTraps)
				{
					this.GatherRoomTraps(environmentIndex, roomIndex - 1);
				}
			}
			break;
		case SpellTargetLocation.RoomAbove:
			if (roomIndex + 1 < maxFloors)
			{
				if (hitRaiders)
				{
					this.GatherRoomRaiders(environmentIndex, roomIndex + 1);
				}
				if (hitDefenders)
				{
					this.GatherRoomDefenders(environmentIndex, roomIndex + 1);
				}
				if (hitTraps)
				{
					this.GatherRoomTraps(environmentIndex, roomIndex + 1);
				}
			}
			break;
		// TrapZone never gathers defenders. Raiders must stand inside the trap's zone, and traps
		// are taken from the cast room.
		case SpellTargetLocation.TrapZone:
			if (hitRaiders)
			{
				this.GatherTrapZoneRaiders(this.m_caster, environmentIndex, roomIndex);
			}
			if (hitTraps)
			{
				this.GatherRoomTraps(environmentIndex, roomIndex);
			}
			break;
		}
		if (this.m_currentTargets.Count > 0)
		{
			// Defenders face -1 and raiders +1. Closest negates this before handing it to
			// TargetInFront.
			float caster_facing = isDefender ? -1f : 1f;
			this.FilterOnTargetingType(this.m_definition.Targeting, forEffect, caster_facing, position);
		}
	}

	/// <summary>
	/// Reads only the current raid, not the raid of the cast environment.
	/// </summary>
	private void GatherGlobalRaiders()
	{
		RaidManager raidManager = ManagerCollection.Get<RaidManager>();
		Raid raid = raidManager.GetCurrentRaid();
		if (RaidManager.IsActive(raid))
		{
			List<Raider> raidingParty = raid.RaidingParty.AliveRaiders;
			for (int i = 0; i < raidingParty.Count; i++)
			{
				ISpellTarget target = raidingParty[i];
				this.AddTarget(target);
			}
		}
	}

	private void GatherGlobalDefenders()
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		List<ISpellTarget> spellTargetables = setup.GetCharacterSpellTargets();
		for (int i = 0; i < spellTargetables.Count; i++)
		{
			ISpellTarget target = spellTargetables[i];
			this.AddTarget(target);
		}
	}

	private void GatherGlobalTraps()
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		List<ISpellTarget> spellTargetables = setup.GetTrapSpellTargets();
		for (int i = 0; i < spellTargetables.Count; i++)
		{
			ISpellTarget target = spellTargetables[i];
			this.AddTarget(target);
		}
	}

	private void GatherEnvironmentRaiders(int environmentIndex)
	{
		Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(environmentIndex);
		// The party is null-checked before reading its alive raiders.
		if (RaidManager.IsActive(raid) && raid.RaidingParty != null)
		{
			List<Raider> raidingParty = raid.RaidingParty.AliveRaiders;
			for (int i = 0; i < raidingParty.Count; i++)
			{
				ISpellTarget target = raidingParty[i];
				this.AddTarget(target);
			}
		}
	}

	private void GatherEnvironmentDefenders(int environmentIndex)
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		List<ISpellTarget> spellTargetables = setup.GetCharacterSpellTargets();
		for (int i = 0; i < spellTargetables.Count; i++)
		{
			ISpellTarget target = spellTargetables[i];
			// Defenders and traps are matched on environment only here, with no room filter.
			if (target.EnvironmentIndex == environmentIndex)
			{
				this.AddTarget(target);
			}
		}
	}

	private void GatherEnvironmentTraps(int environmentIndex)
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		List<ISpellTarget> spellTargetables = setup.GetTrapSpellTargets();
		for (int i = 0; i < spellTargetables.Count; i++)
		{
			ISpellTarget target = spellTargetables[i];
			if (target.EnvironmentIndex == environmentIndex)
			{
				this.AddTarget(target);
			}
		}
	}

	private void GatherRoomRaiders(int environmentIndex, int roomIndex)
	{
		Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(environmentIndex);
		if (RaidManager.IsActive(raid) && raid.RaidingParty != null)
		{
			List<Raider> raidingParty = raid.RaidingParty.AliveRaiders;
			for (int i = 0; i < raidingParty.Count; i++)
			{
				ISpellTarget target = raidingParty[i];
				if (target.RoomIndex == roomIndex)
				{
					this.AddTarget(target);
				}
			}
		}
	}

	private void GatherRoomDefenders(int environmentIndex, int roomIndex)
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		List<ISpellTarget> spellTargetables = setup.GetCharacterSpellTargets();
		for (int i = 0; i < spellTargetables.Count; i++)
		{
			ISpellTarget target = spellTargetables[i];
			if (target.EnvironmentIndex == environmentIndex && target.RoomIndex == roomIndex)
			{
				this.AddTarget(target);
			}
		}
	}

	private void GatherRoomTraps(int environmentIndex, int roomIndex)
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		List<ISpellTarget> spellTargetables = setup.GetTrapSpellTargets();
		for (int i = 0; i < spellTargetables.Count; i++)
		{
			ISpellTarget target = spellTargetables[i];
			if (target.EnvironmentIndex == environmentIndex && target.RoomIndex == roomIndex)
			{
				this.AddTarget(target);
			}
		}
	}

	/// <summary>
	/// A trap caster uses its own zone. Any other caster uses the trap assigned to the cast room,
	/// and with no trap nothing is gathered.
	/// </summary>
	private void GatherTrapZoneRaiders(ISpellCaster caster, int environmentIndex, int roomIndex)
	{
		Trap trap = caster as Trap;
		if (trap == null)
		{
			DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
			trap = setup.GetAssignedTrap(environmentIndex, roomIndex);
		}
		if (trap == null)
		{
			return;
		}
		// The zone bounds are offsets from the trap's position, and the range excludes the lower
		// bound but includes the upper. For a trap at 5 with a zone of -1 to 2, raiders at
		// positions in (4, 7] qualify.
		float zoneMin = trap.RoomPosition + trap.Visuals.TrapZoneMin;
		float zoneMax = trap.RoomPosition + trap.Visuals.TrapZoneMax;
		Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(environmentIndex);
		if (RaidManager.IsActive(raid) && raid.RaidingParty != null)
		{
			List<Raider> raidingParty = raid.RaidingParty.AliveRaiders;
			for (int i = 0; i < raidingParty.Count; i++)
			{
				ISpellTarget target = raidingParty[i];
				if (target.RoomIndex == roomIndex && target.RoomPosition > zoneMin && target.RoomPosition <= zoneMax)
				{
					this.AddTarget(target);
				}
			}
		}
	}

	private void FilterOnTargetingType(SpellTargeting targeting, OngoingEffect effect, float facing, float castPosition)
	{
		// Closest and Random keep at most this many targets, so a single one.
		int numTargets = 1;
		switch (targeting)
		{
		case SpellTargeting.Closest:
			TargetInFront.CachedInstance.ReferencePoint = castPosition;
			TargetInFront.CachedInstance.Facing = -facing;
			// Removes every target the TargetInFront predicate matches, measured from the cast
			// position.
			this.m_currentTargets.RemoveAll(TargetInFront.CachedInstance.Predicate);
			if (this.m_currentTargets.Count > 0)
			{
				CloserComparer.CachedInstance.ReferencePoint = castPosition;
				// After sorting by CloserComparer from the cast position, RemoveRange keeps only
				// the first entry.
				this.m_currentTargets.Sort(CloserComparer.CachedInstance);
				numTargets = Mathf.Min(numTargets, this.m_currentTargets.Count);
				this.m_currentTargets.RemoveRange(numTargets, this.m_currentTargets.Count - numTargets);
			}
			break;
		case SpellTargeting.Random:
			this.m_currentTargets.Shuffle<ISpellTarget>();
			// PickTargets only calls this with a non-empty list. On an empty list Min would give 0
			// and RemoveRange(0, 0) would do nothing.
			numTargets = Mathf.Min(numTargets, this.m_currentTargets.Count);
			this.m_currentTargets.RemoveRange(numTargets, this.m_currentTargets.Count - numTargets);
			break;
		case SpellTargeting.AllExceptTrigger:
			// Remove drops only the first matching entry.
			this.m_currentTargets.Remove(effect.InitialTarget);
			break;
		case SpellTargeting.AllExceptSelf:
		{
			// If the caster is not a target, this is null and Remove finds nothing, since
			// AddTarget never stores null.
			ISpellTarget target = effect.Caster as ISpellTarget;
			this.m_currentTargets.Remove(target);
			break;
		}
		}
	}

	/// <summary>
	/// A single list reused for every pick and exposed directly by AllTargets.
	/// </summary>
	private List<ISpellTarget> m_currentTargets;

	private ISpellCaster m_caster;

	private SpellDefinition m_definition;
}
