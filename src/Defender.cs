using System;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// A monster the player can own, level up with duplicates and place in a room to fight raiders.
/// Its room comes from the current defence setup; when killed it revives after a wait, or at once
/// for gems.
/// </summary>
public class Defender : Character, ICollectable, IProfileDelegate
{
	/// <summary>
	/// Seconds a victory pose lasts before ExitVictory.
	/// </summary>
	private const float VICTORY_SECONDS = 3f;
	private const float VICTORY_SHORT_SECONDS = 1f;

	public Action NewStatusChanged;
	public Action DuplicatesChanged;
	public Action EnterVictory;
	public Action ExitVictory;
	public Action SpecialAttack;
	public Action Stunned;
	public Action UnStunned;
	public Action Revived;

	private string m_profileKey;
	private CharacterUnlockDefinition m_unlockDefinition;
	private LockState m_lockState;
	private bool m_isNew;
	private bool m_hasSeenInCollection;
	private int m_duplicates;
	private DateTime m_reviveTime;
	private double m_cooldownTimeElapsed;
	private float m_healthRegenAccumulated;
	private float m_victoryTimeRemaining;
	private bool m_isStunned;
	private float m_hpMultiplier = 1f;

	private bool m_cacheDirty;
	private DefenseSetupType m_cachedDungeonSetup;
	private int m_cachedEnvironmentIndex;
	private int m_cachedRoomIndex;

	private int m_legacyEnvironmentIndex = -1;
	private int m_legacyRoomIndex = -1;
	private int m_legacyPvPDefenseRoomIndex = -1;

	public Defender(CharacterManager manager, CharacterDefinition definition)
		: base(manager, definition, 1)
	{
		// Saved under the definition ID, so every defender with the same ID shares one save slot.
		m_profileKey = string.Format("DEF-{0}", definition.ID);
		m_unlockDefinition = manager.CharacterUnlockDatabase.GetDefinitionByStringId(definition.ID, false);
		m_reviveTime = DateTime.MinValue;
		// Max value lets the first attack of a raid fire at once.
		m_cooldownTimeElapsed = double.MaxValue;
		m_cacheDirty = true;
	}

	#region Properties

	public string Id
	{
		get { return m_definition.ID; }
	}

	/// <summary>
	/// Friendly while the player's own dungeon is loaded, otherwise the opposing team.
	/// </summary>
	public override Teams Team
	{
		get { return m_manager.InOwnDungeon ? Teams.Player : Teams.Enemy; }
	}

	public Rarity Rarity
	{
		get { return m_definition.Rarity; }
	}

	/// <summary>
	/// Relies on the order Locked &lt; Unlocked &lt; Owned, so owned also counts as unlocked.
	/// </summary>
	public bool IsUnlocked
	{
		get { return m_lockState >= LockState.Unlocked; }
	}

	public bool CanBeUnlocked
	{
		get { return m_lockState == LockState.Locked; }
	}

	public bool IsOwned
	{
		get { return m_lockState == LockState.Owned; }
	}

	public bool IsNew
	{
		get { return m_isNew; }
	}

	public bool HasSeenInCollection
	{
		get { return m_hasSeenInCollection; }
	}

	/// <summary>
	/// Limited edition monsters unlock at a "LIMITED" location.
	/// </summary>
	public bool IsLimitedEdition
	{
		get
		{
			return m_unlockDefinition != null && m_unlockDefinition.UnlockLocation != null
				&& (m_unlockDefinition.UnlockLocation.Contains("LIMITED") || m_unlockDefinition.UnlockLocation.Contains("limited"));
		}
	}

	public int FirstTimeWeight
	{
		get { return m_unlockDefinition != null ? m_unlockDefinition.FirstTimeWeight : 0; }
	}

	public int Weight
	{
		get { return m_unlockDefinition != null ? m_unlockDefinition.Weight : 0; }
	}

	public int Duplicates
	{
		get { return m_duplicates; }
	}

	public int MaxLevel
	{
		get { return m_definition.MaxLevel; }
	}

	/// <summary>
	/// When a dead defender comes back by itself; DateTime.MinValue while alive.
	/// </summary>
	public DateTime ReviveTime
	{
		get { return m_reviveTime; }
	}

	public override int EnvironmentIndex
	{
		get
		{
			UpdateDungeonSetupCache();
			return m_cachedEnvironmentIndex;
		}
	}

	public override int RoomIndex
	{
		get
		{
			UpdateDungeonSetupCache();
			return m_cachedRoomIndex;
		}
	}

	/// <summary>
	/// Placement kept by older saves, moved into the defence setups once after loading; -1 when
	/// there is none.
	/// </summary>
	public int LegacyEnvironmentIndex
	{
		get { return m_legacyEnvironmentIndex; }
	}

	public int LegacyRoomIndex
	{
		get { return m_legacyRoomIndex; }
	}

	public int LegacyPvPDefenseRoomIndex
	{
		get { return m_legacyPvPDefenseRoomIndex; }
	}

	#endregion

	#region Assignment

	public void DirtyLocationCache()
	{
		m_cacheDirty = true;
	}

	/// <summary>
	/// The placement is looked up again only when the setup type changes or the cache was
	/// dirtied.
	/// </summary>
	private void UpdateDungeonSetupCache()
	{
		DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
		if (defenseSetupManager.SetupType != m_cachedDungeonSetup || m_cacheDirty)
		{
			m_cacheDirty = false;
			m_cachedDungeonSetup = defenseSetupManager.SetupType;
			defenseSetupManager.GetCurrentDefenseSetup().FindCharacterAssignment(m_definition.ID, out m_cachedEnvironmentIndex, out m_cachedRoomIndex);
		}
	}

	public bool IsAssigned()
	{
		return EnvironmentIndex != -1;
	}

	public bool ShouldBeShownAsAssigned()
	{
		return IsAssigned();
	}

	/// <summary>
	/// While the PvP defence is being set up every defender is shown standing.
	/// </summary>
	public bool ShouldBeShownAsAlive()
	{
		return IsAlive() || m_manager.InPvPDefenseSetup;
	}

	/// <summary>
	/// The environment the defender is shown in, -1 when it is shown nowhere.
	/// </summary>
	public int GetActiveEnvironmentIndex()
	{
		return ShouldBeShownAsAssigned() ? EnvironmentIndex : -1;
	}

	public int GetActiveRoomIndex()
	{
		return ShouldBeShownAsAssigned() ? RoomIndex : -1;
	}

	/// <summary>
	/// Busy once an active raid in its environment has reached or passed its room.
	/// </summary>
	public bool IsBusy()
	{
		if (IsAssigned())
		{
			Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(EnvironmentIndex);
			if (RaidManager.IsActive(raid) && RoomIndex <= raid.RoomIndexReached)
			{
				return true;
			}
		}
		return false;
	}

	public void OnAssigned()
	{
		if (NewStatusChanged != null)
		{
			NewStatusChanged();
		}
		// Cleared after the listeners ran, so they still see the defender as new.
		m_isNew = false;
	}

	public void OnUnassigned()
	{
		StopAllEffects();
	}

	/// <summary>
	/// Runs every update while assigned: a dead defender revives once its wait is over and no raid
	/// is in its room; a living one regains health outside raids and keeps its spells cast.
	/// </summary>
	public void AssignedUpdate(double deltaTime)
	{
		if (!IsAlive())
		{
			if (!IsBusy() && DetermineTimeToRevive() <= 0)
			{
				Revive();
			}
			return;
		}

		if (!IsBusy())
		{
			RegenerateHealth(deltaTime);
		}

		m_activeSpell.OnTimer();
		m_passiveSpell.OnTimer();
	}

	/// <summary>
	/// Health comes back in whole points; the fraction is carried to the next update.
	/// </summary>
	private void RegenerateHealth(double deltaTime)
	{
		if (Health >= MaxHealth)
		{
			m_healthRegenAccumulated = 0f;
			return;
		}

		float regenPerSecond = m_definition.HealthRegenPerSecond;
		if (m_levelDefinition != null)
		{
			regenPerSecond *= m_levelDefinition.HealthRegenPerSecondMultipler;
		}

		m_healthRegenAccumulated += regenPerSecond * (float)deltaTime;
		int wholePoints = Mathf.FloorToInt(m_healthRegenAccumulated);
		if (wholePoints > 0)
		{
			m_healthRegenAccumulated -= wholePoints;
			Health = Mathf.Min(MaxHealth, Health + wholePoints);
		}
	}

	public void ClearLegacyData()
	{
		if (m_legacyEnvironmentIndex != -1 || m_legacyRoomIndex != -1 || m_legacyPvPDefenseRoomIndex != -1)
		{
			m_legacyEnvironmentIndex = -1;
			m_legacyRoomIndex = -1;
			m_legacyPvPDefenseRoomIndex = -1;
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	#endregion

	#region Raid

	/// <summary>
	/// Runs every raid update: follows stuns, and attacks the first raider in reach once the attack
	/// cooldown is over. The attack lands when the attack animation calls for its damage.
	/// </summary>
	public void RaidUpdate(double deltaTime)
	{
		m_cooldownTimeElapsed += deltaTime;

		bool stunned = DetermineIfStunned();
		if (stunned != m_isStunned)
		{
			m_isStunned = stunned;
			if (stunned)
			{
				m_isAttacking = false;
				if (Stunned != null)
				{
					Stunned();
				}
			}
			else if (UnStunned != null)
			{
				UnStunned();
			}
		}

		if (stunned || m_isAttacking || !IsAlive() || !IsAssigned())
		{
			return;
		}

		Raid raid = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(EnvironmentIndex);
		if (!RaidManager.IsRaiding(raid))
		{
			return;
		}

		Raider target = m_manager.FindFirstAttackerInRange(this);
		if (target != null && m_cooldownTimeElapsed > DetermineAttackCooldownTime())
		{
			m_cooldownTimeElapsed = 0d;
			// Only a listener (the defender's visual) finishes the attack, so without one no
			// attack is left pending.
			if (Attack != null)
			{
				m_isAttacking = true;
				Attack();
			}
		}
	}

	/// <summary>
	/// Mid and long range defenders fire a projectile; melee ones hit the raider here.
	/// </summary>
	protected override void DealDamage()
	{
		Raider raider = m_manager.FindFirstAttackerInRange(this);
		if (raider == null || !raider.IsAlive())
		{
			return;
		}

		if (m_definition.AttackRange >= Range.Ranged)
		{
			FireProjectile(raider);
		}
		else
		{
			float unmodifiedDamage = GenerateRandomUnmodifiedAttackDamage();
			int roundedDamage = Mathf.FloorToInt(ModifyAttackDamage(unmodifiedDamage));

			bool killed = raider.Damage(new DamageInfo(roundedDamage, DamageType.Defender, FactionAffiliation));

			if (DealDamageTarget != null)
			{
				DealDamageTarget();
			}

			raider.ActiveSpell.WhenAttacked(this);
			raider.PassiveSpell.WhenAttacked(this);
			m_activeSpell.OnAttack(raider);
			m_passiveSpell.OnAttack(raider);

			if (killed)
			{
				m_activeSpell.OnKilledEnemy();
				m_passiveSpell.OnKilledEnemy();
			}
		}
	}

	/// <summary>
	/// Readies a defender of the raided dungeon at the start of a PvP raid: full health, attack
	/// ready, spells cooling down.
	/// </summary>
	public void OnPvPSpawn()
	{
		m_reviveTime = DateTime.MinValue;
		m_isAttacking = false;
		m_isStunned = false;
		m_cooldownTimeElapsed = double.MaxValue;
		Health = MaxHealth;

		m_activeSpell.EnterCooldown();
		m_passiveSpell.EnterCooldown();
	}

	/// <summary>
	/// While the debug immortality is on, the player's defenders take no damage.
	/// </summary>
	public override bool Damage(DamageInfo damageInfo)
	{
		if (m_manager.DefendersImmortal && Team == Teams.Player)
		{
			return false;
		}

		return base.Damage(damageInfo);
	}

	protected override void OnKilled()
	{
		base.OnKilled();

		m_reviveTime = DKCTime.UtcNow.AddSeconds(DetermineMaxTimeToRevive());
		ManagerCollection.Get<MissionManager>().Tracker.OnRaidDefenderKilled(this);
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}

	public override void Revive()
	{
		bool wasDead = !IsAlive();

		m_reviveTime = DateTime.MinValue;
		m_healthRegenAccumulated = 0f;
		base.Revive();

		if (wasDead)
		{
			if (Revived != null)
			{
				Revived();
			}
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Whole seconds a death takes to wear off: the definition's revive time scaled by level.
	/// </summary>
	public int DetermineMaxTimeToRevive()
	{
		float seconds = m_definition.ReviveTime;
		if (m_levelDefinition != null)
		{
			seconds *= m_levelDefinition.ReviveTimeSecondsMultiplier;
		}
		return Mathf.FloorToInt(seconds);
	}

	/// <summary>
	/// Whole seconds left until the defender revives by itself; 0 while alive or once due.
	/// </summary>
	public int DetermineTimeToRevive()
	{
		if (IsAlive())
		{
			return 0;
		}
		return (int)Math.Max(0.0, (m_reviveTime - DKCTime.UtcNow).TotalSeconds);
	}

	/// <summary>
	/// Gems to revive now: the seconds left times the revive skip cost per second, floored.
	/// </summary>
	public int DetermineCostToReviveNow()
	{
		return Mathf.FloorToInt(DetermineTimeToRevive() * ManagerCollection.Get<MiscValuesManager>().TimerValues.ReviveSkipCostPerSecond);
	}

	/// <summary>
	/// Gems to revive straight after a death.
	/// </summary>
	public int DetermineMaxReviveCost()
	{
		return Mathf.FloorToInt(DetermineMaxTimeToRevive() * ManagerCollection.Get<MiscValuesManager>().TimerValues.ReviveSkipCostPerSecond);
	}

	public void Victory()
	{
		StartVictory(VICTORY_SECONDS);
	}

	public void VictoryShort()
	{
		StartVictory(VICTORY_SHORT_SECONDS);
	}

	private void StartVictory(float seconds)
	{
		m_victoryTimeRemaining = seconds;
		if (EnterVictory != null)
		{
			EnterVictory();
		}
	}

	/// <summary>
	/// Also counts down a victory pose, raising ExitVictory when it ends.
	/// </summary>
	public override void UpdateTime(double deltaTime)
	{
		base.UpdateTime(deltaTime);

		if (m_victoryTimeRemaining > 0f)
		{
			m_victoryTimeRemaining -= (float)deltaTime;
			if (m_victoryTimeRemaining <= 0f && ExitVictory != null)
			{
				ExitVictory();
			}
		}
	}

	#endregion

	#region Stats

	/// <summary>
	/// Sets the faction health multiplier (1 is no bonus) and recalculates max health.
	/// </summary>
	public void ModifyHpMultiplier(float multiplier)
	{
		m_hpMultiplier = multiplier;
		RecalculateMaxHealth();
	}

	protected override int DetermineMaxHealth(DungeonOfInterest forDungeon)
	{
		return Mathf.FloorToInt(base.DetermineMaxHealth(forDungeon) * m_hpMultiplier);
	}

	#endregion

	#region Spells

	/// <summary>
	/// Only placed defenders cast, and none while the PvP defence is being set up or while
	/// silenced.
	/// </summary>
	public override bool IsAllowedToCastSpells()
	{
		return IsAssigned() && !m_manager.InPvPDefenseSetup && !IsSilenced();
	}

	/// <summary>
	/// The player casts their own defenders' spells; an opponent's defenders cast by themselves.
	/// </summary>
	public override bool ShouldAutoCastCastableSpells()
	{
		return Team == Teams.Enemy;
	}

	public override void OnSpellCast(ISpell spell)
	{
		if (spell == m_activeSpell && SpecialAttack != null)
		{
			SpecialAttack();
		}
	}

	/// <summary>
	/// The player taps the defender's spell button.
	/// </summary>
	public void CastSpell()
	{
		m_activeSpell.PlayerCast();
	}

	/// <summary>
	/// Casts the passive again after effects were stopped, for a placed, living defender.
	/// </summary>
	public void RecastPassive()
	{
		if (IsAssigned() && IsAlive())
		{
			m_passiveSpell.OnTimer();
		}
	}

	#endregion

	#region Collection

	public void Unlock()
	{
		m_lockState = LockState.Unlocked;
	}

	public void Adopt()
	{
		if (m_lockState != LockState.Owned)
		{
			m_isNew = true;
			m_lockState = LockState.Owned;

			if (NewStatusChanged != null)
			{
				NewStatusChanged();
			}

			ManagerCollection.Get<MissionManager>().Tracker.OnOwnNewICollectable(this);
			Singleton<Tracking>.Instance.OnDefenderAdopted(this);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Duplicates for a locked defender are dropped. For an unowned one the first copy becomes the
	/// defender itself, so 3 copies leave 2 duplicates.
	/// </summary>
	public void AddDuplicates(int quantity)
	{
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

	/// <summary>
	/// Sets the level, kept within 1 and the max level, without spending duplicates.
	/// </summary>
	public void SetLevel(int level)
	{
		ApplyLevel(Mathf.Clamp(level, 1, Mathf.Max(1, MaxLevel)));
	}

	private void ApplyLevel(int level)
	{
		m_level = level;
		m_levelDefinition = m_manager.CharacterLevelDatabase.GetDataForLevel(m_level);
		RecalculateMaxHealth();
		m_activeSpell.RecalculateLevelMultipliers();
		m_passiveSpell.RecalculateLevelMultipliers();
	}

	public bool IsLevelMaxed()
	{
		return m_level >= MaxLevel;
	}

	/// <summary>
	/// Cost of the next level for this rarity; -1 for a rarity without a cost column.
	/// </summary>
	public int DuplicatesRequiredForNextLevel()
	{
		if (m_levelDefinition == null)
		{
			return -1;
		}

		switch (m_definition.Rarity)
		{
			case Rarity.Common:
				return m_levelDefinition.NextLevelCommon;
			case Rarity.Rare:
				return m_levelDefinition.NextLevelRare;
			case Rarity.Epic:
				return m_levelDefinition.NextLevelEpic;
			default:
				return -1;
		}
	}

	public bool CanLevelUp()
	{
		return !IsLevelMaxed() && m_duplicates >= DuplicatesRequiredForNextLevel();
	}

	public void LevelUp()
	{
		if (CanLevelUp())
		{
			m_duplicates -= DuplicatesRequiredForNextLevel();
			ApplyLevel(m_level + 1);

			if (DuplicatesChanged != null)
			{
				DuplicatesChanged();
			}

			m_manager.OnDefenderPurchased(this, 1);
			ManagerCollection.Get<MissionManager>().Tracker.OnICollectableLevelUp(this, 1);
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	/// <summary>
	/// Duplicates held plus those already spent on levels 1 up to, but not including, the current one.
	/// </summary>
	public int CalculateTotalDuplicatesAcquired()
	{
		int total = m_duplicates;
		CharacterLevelDatabase levelDatabase = m_manager.CharacterLevelDatabase;
		int levels = Mathf.Min(m_level, levelDatabase.Count);
		for (int i = 1; i < levels; i++)
		{
			CharacterLevelDefinition dataForLevel = levelDatabase.GetDataForLevel(i);
			switch (m_definition.Rarity)
			{
				case Rarity.Common:
					total += dataForLevel.NextLevelCommon;
					break;
				case Rarity.Rare:
					total += dataForLevel.NextLevelRare;
					break;
				case Rarity.Epic:
					total += dataForLevel.NextLevelEpic;
					break;
			}
		}
		return total;
	}

	/// <summary>
	/// Seen in the collection is only recorded while the defender is still new.
	/// </summary>
	public void MarkSeenInCollection()
	{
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

	#endregion

	#region IProfileDelegate

	public void LoadProfile()
	{
		DictionaryValue value;
		if (KeyValueStorage.TryGetKeyValue(m_profileKey, out value))
		{
			m_lockState = (LockState)value.Get<int>("LockState");
			m_duplicates = value.Get<int>("Duplicates");
			m_isNew = value.Get<bool>("IsNew");
			m_hasSeenInCollection = value.Get<bool>("HasSeenInCollection");
			ApplyLevel(Mathf.Max(1, value.Get<int>("Level", 1)));
			// Older saves without a health entry load at full health.
			Health = Mathf.Clamp(value.Get<int>("Health", MaxHealth), 0, MaxHealth);
			m_reviveTime = value.SafeGet<DateTime>("ReviveTime", DateTime.MinValue);
			m_legacyEnvironmentIndex = value.Get<int>("EnvironmentIndex", -1);
			m_legacyRoomIndex = value.Get<int>("RoomIndex", -1);
			m_legacyPvPDefenseRoomIndex = value.Get<int>("PvPDefenseRoomIndex", -1);
			m_activeSpell.LoadProfile(value);
		}
		else
		{
			m_lockState = LockState.Locked;
			m_duplicates = 0;
			m_isNew = false;
			m_hasSeenInCollection = false;
			ApplyLevel(1);
			Health = MaxHealth;
			m_reviveTime = DateTime.MinValue;
			m_legacyEnvironmentIndex = -1;
			m_legacyRoomIndex = -1;
			m_legacyPvPDefenseRoomIndex = -1;
		}
	}

	/// <summary>
	/// Only the manager's own defender of this ID is saved, so defenders of a visited dungeon never
	/// overwrite the player's save.
	/// </summary>
	public void SaveProfile()
	{
		if (!m_manager.IsOwnDefender(this))
		{
			return;
		}

		DictionaryValue dictionaryValue = KeyValueStorage.GrabDictionary(m_profileKey);
		dictionaryValue.BulkClear();
		dictionaryValue.BulkSet("Level", m_level);
		dictionaryValue.BulkSet("LockState", (int)m_lockState);
		dictionaryValue.BulkSet("Duplicates", m_duplicates);
		dictionaryValue.BulkSet("IsNew", m_isNew);
		dictionaryValue.BulkSet("HasSeenInCollection", m_hasSeenInCollection);
		dictionaryValue.BulkSet("Health", Health);
		dictionaryValue.BulkSet("ReviveTime", m_reviveTime);
		if (m_legacyEnvironmentIndex != -1 || m_legacyRoomIndex != -1 || m_legacyPvPDefenseRoomIndex != -1)
		{
			dictionaryValue.BulkSet("EnvironmentIndex", m_legacyEnvironmentIndex);
			dictionaryValue.BulkSet("RoomIndex", m_legacyRoomIndex);
			dictionaryValue.BulkSet("PvPDefenseRoomIndex", m_legacyPvPDefenseRoomIndex);
		}
		// The active spell writes its cast times into the same dictionary.
		m_activeSpell.SaveProfile(dictionaryValue);
		dictionaryValue.FinishBulk();
	}

	public void PostLoadProfile()
	{
		if (NewStatusChanged != null)
		{
			NewStatusChanged();
		}
		if (DuplicatesChanged != null)
		{
			DuplicatesChanged();
		}
		RecalculateMaxHealth();
		DirtyLocationCache();
	}

	#endregion

	public override string ToString()
	{
		return string.Format("Defender {0}", m_definition.ID);
	}
}
