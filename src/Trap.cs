/*
 * Models one collectable trap: its lock and ownership state, level, duplicate count, charges and
 * trigger cooldown, stored in key-value storage under "TRP-" plus the definition ID, with
 * LoadProfile expected before PostLoadProfile. Each Update ticks the spell and counts the cooldown
 * down. When a live raider of the active raid enters the trigger window around RoomPosition in the
 * same room, Update queues it, consumes a charge and starts the cooldown; HandleAnimDealDamage
 * later applies the spell to the queued raiders. Spent charges return over wall-clock time through
 * a due timestamp that is 0 while no recharge is pending, and room and environment indices are
 * cached per defense setup type.
 */
using MelriLor.Core;
using MelriLor.Core.Storage;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Trap : IAnimatedUnit, IProfileDelegate, ICollectable, ISpellTarget, ISpellCaster, ISpellLocation, IDataBasedUnit
{
	/// <summary>
	/// The actions with an empty default delegate are invoked without a null check;
	/// DuplicatesChanged, NewStatusChanged and SpecialAttack have none, so every caller checks them
	/// for null first.
	/// </summary>
	public Action AssignedStateChanged = delegate
	{
	};

	public Action ChargesChanged = delegate
	{
	};

	public Action DuplicatesChanged;

	public Action RechargeProgress = delegate
	{
	};

	public Action NewStatusChanged;

	public Action SpecialAttack;

	/// <summary>
	/// Treated as ordered: IsUnlocked accepts any state above Locked and AddDuplicates any state at
	/// or above Unlocked, while Owned is tested by equality.
	/// </summary>
	private LockState m_lockState;

	private bool m_isNew;

	private bool m_hasSeenInCollection;

	private string m_profileKey;

	/// <summary>
	/// UTC timestamp at which the next charge is due; 0 means no recharge is pending, which
	/// ConsumeCharge, UpdateAndRestoreCharges and the recharge time calculations all test for.
	/// </summary>
	private double m_rechargeTimestamp;

	private int m_duplicates;

	private int m_chargesRemaining;

	private int m_level;

	private int m_maxHealth;

	/// <summary>
	/// When set, or when the defense setup type differs from m_cachedDungeonSetup,
	/// UpdateDungeonSetupCache looks the trap's assignment up again.
	/// </summary>
	private bool m_cacheDirty;

	private DefenseSetupType m_cachedDungeonSetup;

	private int m_cachedEnvironmentIndex;

	private int m_cachedRoomIndex;

	private float m_roomPosition;

	private HashSet<ulong> m_ongoingEffects = new HashSet<ulong>();

	/// <summary>
	/// Subset of m_ongoingEffects holding only multiplier effect IDs; damage, max health and the
	/// silence check read from this list alone.
	/// </summary>
	private List<ulong> m_ongoingMultiplierEffects = new List<ulong>();

	private TrapManager m_manager;

	private TrapDefinition m_definition;

	private TrapLevelDefinition m_levelDefinition;

	private TrapChargeDefinition m_chargeDefinition;

	private TrapRetriggerDefinition m_retriggerDefinition;

	private TrapUnlockDefinition m_unlockDefinition;

	private TrapVisualDefinition m_visualsDefinition;

	private TrapLevelDefinition m_levelData;

	/// <summary>
	/// Raiders that triggered the trap and wait for HandleAnimDealDamage; while any are queued,
	/// IsAlive stays true and IsCoolingDown reports true.
	/// </summary>
	private List<ISpellTarget> m_targetedRaiders = new List<ISpellTarget>();

	private ISpell m_spell;

	/// <summary>
	/// Raiders currently inside the trigger window; a raider triggers the trap only when it is
	/// first added, so staying in the window does not retrigger it.
	/// </summary>
	private List<ISpellTarget> m_raidersInTrigger = new List<ISpellTarget>();

	/// <summary>
	/// Seconds until the trap may trigger again; Update counts it down and it is saved with the
	/// profile.
	/// </summary>
	private float m_triggerCooldown;

	/// <summary>
	/// Player while the character manager reports being in its own dungeon, otherwise Enemy;
	/// SaveProfile writes only for Player.
	/// </summary>
	public Teams Team => (!ManagerCollection.Get<CharacterManager>().InOwnDungeon) ? Teams.Enemy : Teams.Player;

	public TrapVisualDefinition Visuals => m_visualsDefinition;

	public TrapDefinition Definition => m_definition;

	public bool IsUnlocked => m_lockState > LockState.Locked;

	public bool CanBeUnlocked => m_lockState == LockState.Locked;

	public bool IsOwned => m_lockState == LockState.Owned;

	public int Duplicates => m_duplicates;

	public ISpell Spell => m_spell;

	public bool IsNew => m_isNew;

	public bool HasSeenInCollection => m_hasSeenInCollection;

	public int Level => m_level;

	public int MaxLevel => m_definition.MaxLevel;

	public int Charges => m_chargesRemaining;

	/// <summary>
	/// Charge amounts are indexed by level minus one, so level 1 reads entry 0.
	/// </summary>
	public int MaxCharges => m_chargeDefinition.ChargeAmounts[m_level - 1];

	/// <summary>
	/// Base seconds scaled by the level multiplier and truncated, e.g. 120 s at 0.75 gives 90 s per
	/// charge.
	/// </summary>
	public int RechargeTimePerCharge => (int)((float)m_definition.BaseRechargeTimePerChargeSeconds * m_levelDefinition.RechargeTimePerChargeMultiplier);

	public int RechargePrice => CalculateTotalRechargePrice();

	public float RoomPosition
	{
		get
		{
			return m_roomPosition;
		}
		set
		{
			m_roomPosition = value;
		}
	}

	public int RoomIndex
	{
		get
		{
			UpdateDungeonSetupCache();
			return m_cachedRoomIndex;
		}
	}

	public int EnvironmentIndex
	{
		get
		{
			UpdateDungeonSetupCache();
			return m_cachedEnvironmentIndex;
		}
	}

	public float HealthRatio => 1f;

	public int MaxHealth => m_maxHealth;

	public event Action<DamageInfo> Hurt = delegate
	{
	};

	public Trap(TrapManager trapManager, TrapDefinition definition, TrapVisualDefinition visualsDefinition, TrapChargeDefinition chargeDefinition, TrapRetriggerDefinition retriggerDefintion, TrapUnlockDefinition unlockDefinition, int level)
	{
		m_profileKey = string.Format("TRP-{0}", definition.ID);
		m_manager = trapManager;
		// The level is clamped to at least 1 before it indexes the level database at level - 1.
		level = Mathf.Max(1, level);
		m_levelDefinition = m_manager.TrapLevelDatabase[level - 1];
		m_level = level;
		m_definition = definition;
		m_chargeDefinition = chargeDefinition;
		m_retriggerDefinition = retriggerDefintion;
		m_unlockDefinition = unlockDefinition;
		m_visualsDefinition = visualsDefinition;
		// The spell is built with this trap as its caster.
		m_spell = SpellFactory.CreateFromDefinitionID(this, m_definition.SpellID);
		m_cacheDirty = true;
		// Runs last because it reads the level and trap definitions set above; the effect lists
		// already exist through their field initializers.
		RecalculateMaxHealth();
	}

	public string Id => m_definition.ID;

	public Rarity Rarity => m_definition.Rarity;

	public int FirstTimeWeight => m_unlockDefinition.FirstTimeWeight;

	public int Weight => m_unlockDefinition.Weight;

	public bool IsLimitedEdition => false;

	public void DirtyLocationCache()
	{
		m_cacheDirty = true;
	}

	private void UpdateDungeonSetupCache()
	{
		DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
		if (defenseSetupManager.SetupType != m_cachedDungeonSetup || m_cacheDirty)
		{
			m_cacheDirty = false;
			m_cachedDungeonSetup = defenseSetupManager.SetupType;
			// FindTrapAssignment writes both indices; an environment index of -1 is what
			// IsAssigned treats as unassigned.
			defenseSetupManager.GetCurrentDefenseSetup().FindTrapAssignment(m_definition.ID, out m_cachedEnvironmentIndex, out m_cachedRoomIndex);
		}
	}

	public virtual bool IsAllowedToCastSpells()
	{
		// Spells are cast only by an assigned trap, outside the PvP defense setup, with no
		// silencing or disabling effect active.
		return IsAssigned() && !ManagerCollection.Get<CharacterManager>().InPvPDefenseSetup && !IsSilencedOrStopped();
	}

	private bool IsSilencedOrStopped()
	{
		bool result = false;
		// Only multiplier effects are checked, and an effect counts only if the effect manager
		// still finds it and reports it actually ongoing.
		for (int i = 0; i < m_ongoingMultiplierEffects.Count; i++)
		{
			OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(m_ongoingMultiplierEffects[i]);
			if (ongoingEffect != null && ongoingEffect.IsActuallyOngoing() && (ongoingEffect.Definition.Silence || ongoingEffect.Definition.DisableTrap))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	private static bool IsSilenceOrStopEffect(OngoingEffect ongoingEffect)
	{
		return ongoingEffect.Definition.Silence || ongoingEffect.Definition.DisableTrap;
	}

	public virtual bool ShouldAutoCastCastableSpells()
	{
		return true;
	}

	public virtual bool IsTargetable()
	{
		return IsAlive();
	}

	public bool HasOngoingEffect(ulong id)
	{
		return m_ongoingEffects.Contains(id);
	}

	public bool AddOngoingEffect(OngoingEffect ongoingEffect)
	{
		// A duplicate ID returns false and changes nothing. A new multiplier effect updates max
		// health at once, and any silence or disable effect, multiplier or not, stops the spell's
		// current effects.
		bool added = m_ongoingEffects.Add(ongoingEffect.Id);
		if (added)
		{
			if (ongoingEffect.IsMultiplier())
			{
				m_ongoingMultiplierEffects.Add(ongoingEffect.Id);
				RecalculateMaxHealth();
			}
			if (IsSilenceOrStopEffect(ongoingEffect))
			{
				StopAllEffects();
			}
		}
		return added;
	}

	public void ClearOngoingEffect(ulong id)
	{
		// The && short-circuits, so the multiplier list is touched only for IDs that were tracked,
		// and health is recalculated only when a multiplier effect went away.
		if (m_ongoingEffects.Remove(id) && m_ongoingMultiplierEffects.Remove(id))
		{
			RecalculateMaxHealth();
		}
	}

	public void StopAllEffects()
	{
		m_spell.StopAllEffects();
	}

	public void RecastPassive()
	{
		// Called from PostLoadProfile to rerun the spell's timer step once the loaded state is in
		// place.
		if (IsAssigned() && IsAlive())
		{
			m_spell.OnTimer();
		}
	}

	public virtual void OnSpellCast(ISpell spell)
	{
	}

	public virtual void OnSpellEffectApplied(OngoingEffect effect, ISpellTarget target)
	{
	}

	public virtual void Knockback(float pushInRoomUnits)
	{
	}

	public virtual bool Damage(DamageInfo damageInfo)
	{
		// Traps take no damage: the Hurt event is raised for listeners, and health and charges are
		// left unchanged.
		if (this.Hurt != null)
		{
			this.Hurt(damageInfo);
		}
		return false;
	}

	public void Heal(DamageInfo damageInfo)
	{
	}

	public void OnTap()
	{
		m_spell.OnTap();
	}

	public int GenerateRandomUnmodifiedAttackDamage()
	{
		// UnityEngine.Random.Range with ints excludes the upper bound, so with min 10 and max 15
		// the result is 10 to 14.
		return UnityEngine.Random.Range(DetermineMinDamage(), DetermineMaxDamage());
	}

	public float ModifyAttackDamage(float baseDamage)
	{
		return ModifyAttackDamage(baseDamage, Character.DungeonOfInterest.Current);
	}

	public float ModifyAttackDamage(float baseDamage, Character.DungeonOfInterest forDungeon)
	{
		// Multipliers add onto 1 rather than compound: effects of 0.25 and -0.5 give 0.75, so 100
		// damage becomes 75. Invalid multipliers per SpellHelper are skipped, and the result never
		// drops below 0.
		float multiplier = 1f;
		for (int i = 0; i < m_ongoingMultiplierEffects.Count; i++)
		{
			OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(m_ongoingMultiplierEffects[i]);
			if (ongoingEffect != null && ongoingEffect.IsActuallyOngoing())
			{
				float effectMultiplier = ongoingEffect.LevelledMultiply(ongoingEffect.Definition.AttackDamageMultiplier);
				if (SpellHelper.IsValidMultiplier(effectMultiplier))
				{
					multiplier += effectMultiplier;
				}
			}
		}
		return Mathf.Max(0f, baseDamage * multiplier);
	}

	public int DetermineMinDamage()
	{
		// Base damage times the level multiplier, floored: 12 at 1.5 gives 18.
		float damage = m_definition.BaseSpellDamageMin;
		damage *= m_levelDefinition.SpellDamageMinMultiplier;
		return Mathf.FloorToInt(damage);
	}

	public int DetermineMaxDamage()
	{
		float damage = m_definition.BaseSpellDamageMax;
		damage *= m_levelDefinition.SpellDamageMaxMultiplier;
		return Mathf.FloorToInt(damage);
	}

	public void RecalculateMaxHealth()
	{
		m_maxHealth = DetermineMaxHealth();
	}

	private int DetermineMaxHealth(Character.DungeonOfInterest forDungeon = Character.DungeonOfInterest.Current)
	{
		// Returns 0 when no level definition is loaded. Otherwise base health times the level
		// multiplier is floored, then scaled by 1 plus the valid multiplier effects plus, unless
		// forDungeon is None, the global bonus; e.g. 100 at 1.2 gives 120, and effects of 0.5 with
		// a 0.1 bonus make it 192.
		int health = 0;
		if (m_levelDefinition != null)
		{
			health = Mathf.FloorToInt((float)m_definition.BaseSpellHealth * m_levelDefinition.SpellHealthMultipler);
			float multiplier = 1f;
			for (int i = 0; i < m_ongoingMultiplierEffects.Count; i++)
			{
				OngoingEffect ongoingEffect = ManagerCollection.Get<CharacterEffectManager>().GetOngoingEffect(m_ongoingMultiplierEffects[i]);
				if (ongoingEffect != null && ongoingEffect.IsActuallyOngoing())
				{
					float effectMultiplier = ongoingEffect.LevelledMultiply(ongoingEffect.Definition.BaseHealthMultiplier);
					if (SpellHelper.IsValidMultiplier(effectMultiplier))
					{
						multiplier += effectMultiplier;
					}
				}
			}
			if (forDungeon != Character.DungeonOfInterest.None)
			{
				DefenseSetupType setupType = ManagerCollection.Get<DefenseSetupManager>().SetupType;
				bool shouldApplyGlobalMultiplier = Character.ShouldApplyGlobalMultiplierForOwnDungeon(setupType.IsOwnDungeon(), forDungeon);
				float globalBonus = ManagerCollection.Get<CharacterEffectManager>().GlobalHealthMultiplierBonus(shouldApplyGlobalMultiplier, this);
				multiplier += globalBonus;
			}
			health = (int)((float)health * multiplier);
		}
		return health;
	}

	public float GetRetriggerTime()
	{
		float retriggerTime = 0f;
		// Retrigger times are per level; a level past the end of the list gets 0, meaning no
		// cooldown between triggers.
		if (m_level - 1 < m_retriggerDefinition.RetriggerTimes.Count)
		{
			return m_retriggerDefinition.RetriggerTimes[m_level - 1];
		}
		return retriggerTime;
	}

	public void HandleAnimDealDamage()
	{
		// Animation callback: applies the spell to every queued raider, then empties the queue so
		// IsAlive and IsCoolingDown stop counting it.
		for (int i = 0; i < m_targetedRaiders.Count; i++)
		{
			m_spell.OnTrap(m_targetedRaiders[i]);
		}
		m_targetedRaiders.Clear();
		ChargesChanged();
	}

	public void HandleAnimDeathComplete()
	{
	}

	public void ResetAttack()
	{
	}

	public float DeterminePowerLevel()
	{
		return m_definition.BasePowerLevel * m_levelDefinition.PowerLevelMultiplier;
	}

	public void LoadProfile()
	{
		DictionaryValue value;
		// Stored path: the level is clamped to at least 1 before indexing, a missing
		// ChargesRemaining defaults to full charges for that level, a missing CooldownRemaining
		// keeps the current value, and the spell reads its own fields. Without stored data the
		// trap starts locked at the first level's definition with full charges.
		if (KeyValueStorage.TryGetKeyValue(m_profileKey, out value))
		{
			m_lockState = (LockState)value.Get<int>("LockState");
			m_duplicates = value.Get<int>("Duplicates");
			m_isNew = value.Get<bool>("IsNew");
			m_hasSeenInCollection = value.Get<bool>("HasSeenInCollection");
			m_level = value.Get<int>("Level");
			m_level = Mathf.Max(1, m_level);
			m_levelDefinition = m_manager.TrapLevelDatabase[m_level - 1];
			int fullCharges = m_chargeDefinition.ChargeAmounts[m_level - 1];
			m_rechargeTimestamp = value.Get<double>("RechargeTimestamp");
			m_chargesRemaining = value.Get<int>("ChargesRemaining", fullCharges);
			m_triggerCooldown = value.Get("CooldownRemaining", m_triggerCooldown);
			m_spell.LoadProfile(value);
		}
		else
		{
			m_lockState = LockState.Locked;
			m_duplicates = 0;
			m_isNew = false;
			m_hasSeenInCollection = false;
			m_levelDefinition = m_manager.TrapLevelDatabase[0];
			m_level = m_levelDefinition.Level;
			m_rechargeTimestamp = 0.0;
			m_chargesRemaining = MaxCharges;
			m_triggerCooldown = 0f;
		}
		// Both paths then clamp charges to the range 0 to MaxCharges, so a stored count above the
		// current cap is cut down.
		m_chargesRemaining = Mathf.Clamp(m_chargesRemaining, 0, MaxCharges);
		if (m_chargesRemaining < MaxCharges && m_rechargeTimestamp == 0.0)
		{
			m_rechargeTimestamp = CalculateRemainingSecondsToFullyRecharge();
		}
	}

	public void SaveProfile()
	{
		if (Team == Teams.Player)
		{
			// Keys written here must match the names LoadProfile reads. The dictionary is cleared
			// first so no stale keys survive, and the spell adds its fields before FinishBulk
			// closes the write.
			DictionaryValue dictionaryValue = KeyValueStorage.GrabDictionary(m_profileKey);
			dictionaryValue.BulkClear();
			dictionaryValue.BulkSet("Level", (MelriLor.Core.Storage.Value)m_level);
			dictionaryValue.BulkSet("LockState", (MelriLor.Core.Storage.Value)(int)m_lockState);
			dictionaryValue.BulkSet("Duplicates", (MelriLor.Core.Storage.Value)m_duplicates);
			dictionaryValue.BulkSet("IsNew", (MelriLor.Core.Storage.Value)m_isNew);
			dictionaryValue.BulkSet("HasSeenInCollection", (MelriLor.Core.Storage.Value)m_hasSeenInCollection);
			dictionaryValue.BulkSet("RechargeTimestamp", (MelriLor.Core.Storage.Value)m_rechargeTimestamp);
			dictionaryValue.BulkSet("ChargesRemaining", (MelriLor.Core.Storage.Value)m_chargesRemaining);
			dictionaryValue.BulkSet("CooldownRemaining", (MelriLor.Core.Storage.Value)m_triggerCooldown);
			m_spell.SaveProfile(dictionaryValue);
			dictionaryValue.FinishBulk();
		}
	}

	public void PostLoadProfile()
	{
		// Meant to follow LoadProfile: it refreshes listeners, recomputes max health for the
		// loaded level, reruns the passive and forces the location cache to refresh.
		if (NewStatusChanged != null)
		{
			NewStatusChanged();
		}
		if (DuplicatesChanged != null)
		{
			DuplicatesChanged();
		}
		RecalculateMaxHealth();
		RecastPassive();
		DirtyLocationCache();
	}

	public void Unlock()
	{
		m_lockState = LockState.Unlocked;
	}

	public void Adopt()
	{
		// Only the first adoption has effect: it marks the trap new, refills charges, clears the
		// cooldown and recharge timer, reports to missions and tracking, and queues a save.
		if (m_lockState != LockState.Owned)
		{
			m_isNew = true;
			m_lockState = LockState.Owned;
			m_chargesRemaining = MaxCharges;
			m_triggerCooldown = 0f;
			m_rechargeTimestamp = 0.0;
			if (NewStatusChanged != null)
			{
				NewStatusChanged();
			}
			ManagerCollection.Get<MissionManager>().Tracker.OnOwnNewICollectable(this);
			Singleton<Tracking>.Instance.OnTrapAcquired(this);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	public void AddDuplicates(int quantity)
	{
		// Ignored while Locked. For an unlocked but unowned trap the first copy becomes the trap
		// itself, so adding 3 adopts it with 2 duplicates; an owned trap adds the full quantity.
		if (m_lockState >= LockState.Unlocked)
		{
			if (m_lockState != LockState.Owned)
			{
				Adopt();
				m_duplicates = quantity - 1;
			}
			else
			{
				m_duplicates += quantity;
			}
			if (DuplicatesChanged != null)
			{
				DuplicatesChanged();
			}
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	public void SetLevel(int level)
	{
		// The level is capped at MaxLevel, and charges are refilled to the new level's cap.
		m_level = Mathf.Min(level, MaxLevel);
		m_levelDefinition = m_manager.TrapLevelDatabase[m_level - 1];
		m_chargesRemaining = MaxCharges;
		m_spell.RecalculateLevelMultipliers();
	}

	public bool IsLevelMaxed()
	{
		return m_level >= MaxLevel;
	}

	public bool IsAssigned()
	{
		return EnvironmentIndex != -1;
	}

	public bool IsAlive()
	{
		// Alive with charges left, with no charge cap at all (MaxCharges 0), or while triggered
		// raiders still await the damage animation.
		return m_chargesRemaining > 0 || MaxCharges == 0 || m_targetedRaiders.Count > 0;
	}

	public bool IsCoolingDown()
	{
		// Cooling down when out of charges under a nonzero cap, while the trigger cooldown runs,
		// or while a triggered attack is pending.
		return m_chargesRemaining <= 0 && MaxCharges != 0 || m_triggerCooldown > 0f || m_targetedRaiders.Count > 0;
	}

	public bool IsBusy()
	{
		// Busy means assigned, with the raid in its environment active and already at or past the
		// trap's room; UpdateAndRestoreCharges pauses recharging while busy.
		bool result = false;
		if (IsAssigned())
		{
			RaidManager raidManager = ManagerCollection.Get<RaidManager>();
			Raid raidInEnvironment = raidManager.GetRaidInEnvironment(EnvironmentIndex);
			if (RaidManager.IsActive(raidInEnvironment) && RoomIndex <= raidInEnvironment.RoomIndexReached)
			{
				result = true;
			}
		}
		return result;
	}

	public void OnAssigned()
	{
		// NewStatusChanged fires before m_isNew is cleared, so its listeners still read the
		// earlier IsNew value.
		if (NewStatusChanged != null)
		{
			NewStatusChanged();
		}
		AssignedStateChanged();
		m_isNew = false;
	}

	public void OnUnassigned()
	{
		AssignedStateChanged();
	}

	public void Update(double deltaTime)
	{
		m_spell.UpdateTime(deltaTime);
		// On the frame the cooldown ends, only ChargesChanged is raised and the update stops, so
		// the trap cannot trigger until the next frame.
		if (m_triggerCooldown > 0f)
		{
			m_triggerCooldown -= (float)deltaTime;
			if (m_triggerCooldown <= 0f)
			{
				ChargesChanged();
				return;
			}
		}
		// The spell timer steps only while the trap has charges, no cooldown and an assignment.
		if (m_chargesRemaining > 0 && m_triggerCooldown <= 0f && IsAssigned())
		{
			m_spell.OnTimer();
		}
		if (m_chargesRemaining <= 0 || m_triggerCooldown > 0f || !IsAssigned())
		{
			return;
		}
		int environmentIndex = EnvironmentIndex;
		int roomIndex = RoomIndex;
		// The trigger window runs from just above RoomPosition + TrapTriggerMin up to and
		// including RoomPosition + TrapTriggerMax; at position 4 with offsets -0.5 and 0.5 it is
		// (3.5, 4.5].
		float triggerMin = RoomPosition + m_visualsDefinition.TrapTriggerMin;
		float triggerMax = RoomPosition + m_visualsDefinition.TrapTriggerMax;
		// Walking backwards lets RemoveAt drop raiders that are null, changed rooms or left the
		// window without skipping entries.
		for (int i = m_raidersInTrigger.Count - 1; i >= 0; i--)
		{
			ISpellTarget spellTarget = m_raidersInTrigger[i];
			if (spellTarget == null || spellTarget.RoomIndex != roomIndex || !(spellTarget.RoomPosition > triggerMin) || !(spellTarget.RoomPosition <= triggerMax))
			{
				m_raidersInTrigger.RemoveAt(i);
			}
		}
		RaidManager raidManager = ManagerCollection.Get<RaidManager>();
		Raid raidInEnvironment = raidManager.GetRaidInEnvironment(environmentIndex);
		if (!RaidManager.IsActive(raidInEnvironment) || raidInEnvironment.RaidingParty == null || IsSilencedOrStopped())
		{
			return;
		}
		List<Raider> aliveRaiders = raidInEnvironment.RaidingParty.AliveRaiders;
		// The scan stops at the first alive raider inside the window, so at most one trigger
		// happens per update, and a raider already in the window prevents any later raider from
		// being checked that frame.
		for (int i = 0; i < aliveRaiders.Count; i++)
		{
			ISpellTarget raider = aliveRaiders[i];
			if (raider.RoomIndex == roomIndex && raider.RoomPosition > triggerMin && raider.RoomPosition <= triggerMax)
			{
				if (!m_raidersInTrigger.Contains(raider))
				{
					m_raidersInTrigger.Add(raider);
					m_targetedRaiders.Add(raider);
					if (SpecialAttack != null)
					{
						SpecialAttack();
					}
					m_triggerCooldown = GetRetriggerTime();
					ConsumeCharge();
					DKCLog.Debug($"Trap {m_definition.ID}: Triggered by {raider}");
				}
				break;
			}
		}
	}

	public void AddTime(double deltaTime)
	{
		// Only the spell is advanced; the trigger cooldown and charges are not.
		m_spell.AddTime(deltaTime);
	}

	public void UpdateAndRestoreCharges()
	{
		// Runs only while a recharge is due, charges are missing and the trap isn't busy;
		// RechargeProgress is raised on each such call, even before the next charge is due.
		if (m_rechargeTimestamp != 0.0 && m_chargesRemaining < MaxCharges && !IsBusy())
		{
			RechargeProgress();
			double utcNowTimestamp = DKCTime.UtcNowTimestamp;
			if (utcNowTimestamp >= m_rechargeTimestamp)
			{
				// This counts the charges earned since the due time, including the one due at the
				// timestamp. For example, with 60 s per charge and now 130 s past due: elapsed is 190,
				// so 3 charges are added and the next charge is due in 60 - 10 = 50 s.
				double elapsed = utcNowTimestamp - m_rechargeTimestamp + (double)RechargeTimePerCharge;
				int chargesEarned = (int)Math.Max(0.0, elapsed / (double)RechargeTimePerCharge);
				m_chargesRemaining += chargesEarned;
				m_rechargeTimestamp = utcNowTimestamp + (double)RechargeTimePerCharge - elapsed % (double)RechargeTimePerCharge;
				// Reaching the cap clamps the count and clears the timer.
				if (m_chargesRemaining >= MaxCharges)
				{
					m_chargesRemaining = MaxCharges;
					m_rechargeTimestamp = 0.0;
				}
				ChargesChanged();
			}
		}
	}

	public void ConsumeCharge()
	{
		// Does nothing at 0 charges. The timer starts only if none is pending, so a recharge
		// already under way keeps its due time.
		if (m_chargesRemaining > 0)
		{
			m_chargesRemaining--;
			if (m_rechargeTimestamp == 0.0)
			{
				m_rechargeTimestamp = DKCTime.UtcNowTimestamp + (double)RechargeTimePerCharge;
				RechargeProgress();
			}
			ChargesChanged();
		}
	}

	public int CalculateRemainingSecondsToFullyRecharge()
	{
		return CalculateRemainingSecondsToFullyRecharge(m_chargesRemaining, m_rechargeTimestamp);
	}

	private int CalculateRemainingSecondsToFullyRecharge(int chargesRemaining, double nextRechargeTimestamp)
	{
		// The next charge arrives at the due timestamp and each further missing charge adds one
		// period: with 5 max, 2 left, 60 s per charge and the next due in 20 s, the result is 20 +
		// 2 × 60 = 140. Returns 0 when full or when no timer is pending.
		int missingCharges = MaxCharges - chargesRemaining;
		if (missingCharges <= 0 || nextRechargeTimestamp == 0.0)
		{
			return 0;
		}
		double fullRechargeTimestamp = nextRechargeTimestamp;
		missingCharges--;
		fullRechargeTimestamp += missingCharges * RechargeTimePerCharge;
		return (int)Math.Max(0.0, fullRechargeTimestamp - DKCTime.UtcNowTimestamp);
	}

	public float CalculateRechargeAmount()
	{
		// Fraction of the current charge period still to wait: 45 s left of 60 gives 0.75; a past
		// or cleared timestamp gives 0.
		float secondsUntilNextCharge = Mathf.Max(0f, (float)(m_rechargeTimestamp - DKCTime.UtcNowTimestamp));
		float time = RechargeTimePerCharge;
		return MathsUtils.SafeDivideOr1(secondsUntilNextCharge, time);
	}

	public int CalculateTotalRechargePrice()
	{
		return CalculateTotalRechargePrice(m_chargesRemaining, m_rechargeTimestamp);
	}

	private int CalculateTotalRechargePrice(int chargesRemaining, double nextRechargeTimestamp)
	{
		// Remaining seconds times the per-second cost, floored: 140 s at 0.5 gives 70.
		int remainingSeconds = CalculateRemainingSecondsToFullyRecharge(chargesRemaining, nextRechargeTimestamp);
		double seconds = Math.Max(0, remainingSeconds);
		return Mathf.FloorToInt((float)seconds * ManagerCollection.Get<MiscValuesManager>().TimerValues.TrapRechargeCostPerSecond);
	}

	public int CalculateMaxSecondsToFullyRecharge()
	{
		// Treats the trap as empty with a timer started now, giving MaxCharges periods: 5 charges
		// at 60 s gives about 300.
		return CalculateRemainingSecondsToFullyRecharge(0, DKCTime.UtcNowTimestamp + (double)RechargeTimePerCharge);
	}

	public int CalculateMaxRechargePrice()
	{
		return CalculateTotalRechargePrice(0, DKCTime.UtcNowTimestamp + (double)RechargeTimePerCharge);
	}

	public void Recharge()
	{
		// Refills charges, clears the cooldown and timer, notifies listeners and queues a save;
		// LevelUp uses it to refill at the new cap.
		m_chargesRemaining = MaxCharges;
		m_triggerCooldown = 0f;
		m_rechargeTimestamp = 0.0;
		ChargesChanged();
		RechargeProgress();
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public int CalculateTotalDuplicatesAcquired()
	{
		int total = Duplicates;
		// This adds the level-up costs already paid for levels 1 through m_level - 1 to the
		// duplicates still held.
		int cappedLevel = Mathf.Min(m_level, m_manager.TrapLevelDatabase.Count);
		// For a Common trap at level 3 holding 5 duplicates, with level 1 and 2 costs of 2 and 4,
		// the total is 11; a rarity outside the three listed adds nothing.
		for (int i = 1; i < cappedLevel; i++)
		{
			TrapLevelDefinition dataForLevel = m_manager.TrapLevelDatabase.GetDataForLevel(i);
			switch (m_definition.Rarity)
			{
			case Rarity.Common:
				total += dataForLevel.NextLevelCostCommon;
				break;
			case Rarity.Rare:
				total += dataForLevel.NextLevelCostRare;
				break;
			case Rarity.Epic:
				total += dataForLevel.NextLevelCostEpic;
				break;
			}
		}
		return total;
	}

	public int DuplicatesRequiredForNextLevel()
	{
		// Cost is read from the current level's definition by rarity; rarities other than Common,
		// Rare and Epic give -1.
		int result = -1;
		switch (m_definition.Rarity)
		{
		case Rarity.Common:
			return m_levelDefinition.NextLevelCostCommon;
		case Rarity.Rare:
			return m_levelDefinition.NextLevelCostRare;
		case Rarity.Epic:
			return m_levelDefinition.NextLevelCostEpic;
		default:
			return result;
		}
	}

	public bool CanLevelUp()
	{
		if (!IsLevelMaxed())
		{
			int required = DuplicatesRequiredForNextLevel();
			if (m_duplicates >= required)
			{
				return true;
			}
		}
		return false;
	}

	public void LevelUp()
	{
		// Order matters: the level definition is swapped before the spell recalculates its
		// multipliers, and Recharge then refills to the new level's charge cap and queues a save.
		if (CanLevelUp())
		{
			int required = DuplicatesRequiredForNextLevel();
			m_duplicates -= required;
			m_level++;
			m_levelDefinition = m_manager.TrapLevelDatabase[m_level - 1];
			if (DuplicatesChanged != null)
			{
				DuplicatesChanged();
			}
			m_spell.RecalculateLevelMultipliers();
			m_manager.OnTrapPurchased(this, 1);
			Recharge();
			ManagerCollection.Get<MissionManager>().Tracker.OnICollectableLevelUp(this, 1);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	public void MarkSeenInCollection()
	{
		// Marks a new trap as seen without clearing IsNew; ClearNewFlag clears both and notifies
		// listeners.
		if (m_isNew && !m_hasSeenInCollection)
		{
			m_hasSeenInCollection = true;
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	public void ClearNewFlag()
	{
		if (m_isNew)
		{
			m_hasSeenInCollection = true;
			m_isNew = false;
			if (NewStatusChanged != null)
			{
				NewStatusChanged();
			}
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}
}
