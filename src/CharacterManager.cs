using System.Collections.Generic;
using Clicker.Core;
using Clicker.Data;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// Owns the character, spell and unlock data, the player's defenders (one per ownable monster
/// definition) and the attack slots raiders take in each defended room.
/// </summary>
public class CharacterManager : MonoBehaviour, IInitialised, IProfileDelegate, IUpdatable, IDataLoadable, ICollectableManager
{
	/// <summary>
	/// Storage key for the debug immortality switch.
	/// </summary>
	private const string IMMORTAL_PROFILE_KEY = "CharacterManager_DefendersImmortal";

	public System.Action OnNewStatusChanged = () => { };
	public System.Action<Defender, int> OnDefenderPurchased = (defender, upgradeAmount) => { };

	private List<Defender> m_defenders = new List<Defender>();
	private List<ICollectable> m_collectables = new List<ICollectable>();
	private Dictionary<string, Defender> m_defenderLookup = new Dictionary<string, Defender>();
	private Dictionary<int, Dictionary<int, DefendedRoom>> m_defendedRooms = new Dictionary<int, Dictionary<int, DefendedRoom>>();

	private CharacterDatabase m_characterDatabase;
	private CharacterLevelDatabase m_levelDatabase;
	private CharacterUnlockDatabase m_unlockDatabase;
	private CharacterVisualDatabase m_visualDatabase;
	private SpellDatabase m_spellDatabase;
	private SpellEffectDatabase m_spellEffectDatabase;

	private bool m_inOwnDungeon = true;
	private bool m_inPvPDefenseSetup;
	private bool m_defendersImmortal;

	#region Properties

	public List<Defender> Defenders { get { return m_defenders; } }
	public List<ICollectable> Collectables { get { return m_collectables; } }

	public CharacterDatabase CharacterDatabase { get { return m_characterDatabase; } }
	public CharacterLevelDatabase CharacterLevelDatabase { get { return m_levelDatabase; } }
	public CharacterUnlockDatabase CharacterUnlockDatabase { get { return m_unlockDatabase; } }
	public SpellDatabase SpellDatabase { get { return m_spellDatabase; } }
	public SpellEffectDatabase SpellEffectDatabase { get { return m_spellEffectDatabase; } }

	/// <summary>
	/// False while an opponent's dungeon is loaded for a PvP raid.
	/// </summary>
	public bool InOwnDungeon { get { return m_inOwnDungeon; } }

	public bool InPvPDefenseSetup { get { return m_inPvPDefenseSetup; } }

	/// <summary>
	/// Debug switch: while set, the player's defenders take no damage. Kept in the profile.
	/// </summary>
	public bool DefendersImmortal
	{
		get { return m_defendersImmortal; }
		set { m_defendersImmortal = value; }
	}

	#endregion

	#region IInitialised

	public void Initialise()
	{
		// Subscriptions here must mirror the removals in Shutdown.
		ManagerCollection.Get<RaidManager>().OnRaidEnded += CleanUpDefenders;
		ManagerCollection.Get<RaidManager>().OnRaidCleanUp += RecastDefenderPassives;
	}

	public void Shutdown()
	{
		ManagerCollection.Get<RaidManager>().OnRaidEnded -= CleanUpDefenders;
		ManagerCollection.Get<RaidManager>().OnRaidCleanUp -= RecastDefenderPassives;
	}

	/// <summary>
	/// Runs when a raid ends and stops the effects of every defender.
	/// </summary>
	private void CleanUpDefenders(Raid raid)
	{
		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenders[i].StopAllEffects();
		}
	}

	private void RecastDefenderPassives(Raid raid)
	{
		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenders[i].RecastPassive();
		}
	}

	#endregion

	#region IDataLoadable

	/// <summary>
	/// Safe to call again: old defenders are unhooked and the lists rebuilt. Definitions that
	/// cannot be owned (raid enemies) get no defender.
	/// </summary>
	public void LoadData(IDataLoader loader)
	{
		loader.Load<CharacterDatabase>(CharacterDatabase.ResourcesDataFile, ref m_characterDatabase);
		loader.Load<CharacterLevelDatabase>(CharacterLevelDatabase.ResourcesDataFile, ref m_levelDatabase);
		loader.Load<CharacterUnlockDatabase>(CharacterUnlockDatabase.ResourcesDataFile, ref m_unlockDatabase);
		loader.Load<CharacterVisualDatabase>(CharacterVisualDatabase.ResourcesDataFile, ref m_visualDatabase);
		loader.Load<SpellDatabase>(SpellDatabase.ResourcesDataFile, ref m_spellDatabase);
		loader.Load<SpellEffectDatabase>(SpellEffectDatabase.ResourcesDataFile, ref m_spellEffectDatabase);

		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenders[i].NewStatusChanged -= OnDefenderNewStatus;
		}

		m_defenders.Clear();
		m_collectables.Clear();
		m_defenderLookup.Clear();

		for (int i = 0; i < m_characterDatabase.Count; i++)
		{
			CharacterDefinition definition = m_characterDatabase[i];
			if (!definition.CanBeOwned)
			{
				continue;
			}

			Defender defender = new Defender(this, definition);
			// Dictionary.Add throws on a repeated ID, so each ownable ID must appear once.
			m_defenderLookup.Add(definition.ID, defender);
			m_defenders.Add(defender);
			m_collectables.Add(defender);
			defender.NewStatusChanged += OnDefenderNewStatus;
		}
	}

	private void OnDefenderNewStatus()
	{
		OnNewStatusChanged();
	}

	#endregion

	#region IProfileDelegate

	public string Id { get { return GetType().Name; } }

	public void SaveProfile()
	{
		KeyValueStorage.SetValue(IMMORTAL_PROFILE_KEY, m_defendersImmortal);

		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenders[i].SaveProfile();
		}
	}

	public void LoadProfile()
	{
		m_defendersImmortal = KeyValueStorage.GetValue(IMMORTAL_PROFILE_KEY, false);

		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenders[i].LoadProfile();
		}
	}

	/// <summary>
	/// Listeners hear once, after every defender is restored.
	/// </summary>
	public void PostLoadProfile()
	{
		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenders[i].PostLoadProfile();
		}

		OnNewStatusChanged();
	}

	#endregion

	#region IUpdatable

	/// <summary>
	/// Advances the spell and victory timers of owned defenders.
	/// </summary>
	public void UpdateTime(double deltaTime)
	{
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (m_defenders[i].IsOwned)
			{
				m_defenders[i].UpdateTime(deltaTime);
			}
		}
	}

	public void AddTime(double deltaTime)
	{
	}

	#endregion

	#region Defenders

	/// <summary>
	/// Logs and returns null for an unknown ID.
	/// </summary>
	public Defender GetDefenderByStringId(string id)
	{
		Defender defender = null;
		if (!m_defenderLookup.TryGetValue(id, out defender))
		{
			DKCLog.Error("Tried to get Defender with id {0} but it doesn't exist.", id);
		}
		return defender;
	}

	/// <summary>
	/// True for the player's own defender object, false for a copy built for a visited dungeon.
	/// </summary>
	public bool IsOwnDefender(Defender defender)
	{
		Defender own;
		return m_defenderLookup.TryGetValue(defender.Id, out own) && own == defender;
	}

	public ICollectable GetCollectableById(string id)
	{
		return GetDefenderByStringId(id);
	}

	/// <summary>
	/// The defender placed in a room of the current defence setup, or null.
	/// </summary>
	public Defender GetDefender(int environmentIndex, int roomIndex)
	{
		DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		return setup.GetAssignedCharacter(environmentIndex, roomIndex);
	}

	public List<Defender> GetOwnedDefenders()
	{
		List<Defender> owned = new List<Defender>();
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (m_defenders[i].IsOwned)
			{
				owned.Add(m_defenders[i]);
			}
		}
		return owned;
	}

	public int OwnedDefendersCount()
	{
		int count = 0;
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (m_defenders[i].IsOwned)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Definitions of every unlocked monster, owned or not.
	/// </summary>
	public List<CharacterDefinition> GetUnlockedMonsters()
	{
		List<CharacterDefinition> unlocked = new List<CharacterDefinition>();
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (m_defenders[i].IsUnlocked)
			{
				unlocked.Add(m_defenders[i].Definition);
			}
		}
		return unlocked;
	}

	public List<ICollectable> GetUnmaxedCollectables()
	{
		List<ICollectable> unmaxed = new List<ICollectable>();
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (!m_defenders[i].IsLevelMaxed())
			{
				unmaxed.Add(m_defenders[i]);
			}
		}
		return unmaxed;
	}

	public int GetUnmaxedCollectablesCount()
	{
		int count = 0;
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (!m_defenders[i].IsLevelMaxed())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// With ignoreSeenInCollection, new defenders already seen in the collection are not counted.
	/// </summary>
	public int NewDefenderCount(bool ignoreSeenInCollection)
	{
		int count = 0;
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (m_defenders[i].IsNew)
			{
				if (ignoreSeenInCollection && m_defenders[i].HasSeenInCollection)
				{
					continue;
				}
				count++;
			}
		}
		return count;
	}

	public int ReadyToLevelDefenderCount()
	{
		int count = 0;
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (m_defenders[i].CanLevelUp())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Listeners hear once, after every defender is marked.
	/// </summary>
	public void MarkAllSeenInCollection()
	{
		for (int i = 0; i < m_defenders.Count; i++)
		{
			m_defenders[i].MarkSeenInCollection();
		}
		OnDefenderNewStatus();
	}

	/// <summary>
	/// Unlocks the monsters whose unlock location is the given environment's group.
	/// </summary>
	public void UnlockStartingDefenders(int environmentIndex)
	{
		string locationId = string.Empty;

		CurrencyGeneratorGroupDefinition group = ManagerCollection.Get<CurrencyGeneratorManager>().CurrencyGeneratorGroupDatabase[environmentIndex];
		if (group != null && !string.IsNullOrEmpty(group.ID))
		{
			locationId = group.ID;
		}

		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (!m_defenders[i].IsUnlocked)
			{
				CharacterUnlockDefinition definition = m_unlockDatabase.GetDefinitionByStringId(m_defenders[i].Definition.ID, false);
				if (definition != null && definition.UnlockLocation == locationId)
				{
					m_defenders[i].Unlock();
				}
			}
		}
	}

	/// <summary>
	/// Sum of the power of the defenders placed in the player's own dungeon.
	/// </summary>
	public float CalculateMonsterPowerLevelForPlayer(Character.Side side)
	{
		DefenseSetup ownSetup = ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnAuditDefense);

		float powerLevel = 0f;
		for (int i = 0; i < m_defenders.Count; i++)
		{
			if (ownSetup.IsCharacterAssigned(m_defenders[i].Id))
			{
				powerLevel += m_defenders[i].DeterminePowerLevel(side);
			}
		}
		return powerLevel;
	}

	/// <summary>
	/// The monster shown for the player's dungeon at a location: the strongest defender placed
	/// there, or the strongest owned defender when none is placed; empty when none is owned.
	/// </summary>
	public string GetAvatarMonsterID(int location)
	{
		DefenseSetup ownSetup = ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnAuditDefense);

		Defender placed = null;
		Defender owned = null;
		for (int i = 0; i < m_defenders.Count; i++)
		{
			Defender defender = m_defenders[i];
			if (!defender.IsOwned)
			{
				continue;
			}

			float powerLevel = defender.DeterminePowerLevel(Character.Side.Defense);
			if (owned == null || powerLevel > owned.DeterminePowerLevel(Character.Side.Defense))
			{
				owned = defender;
			}

			int environmentIndex;
			int roomIndex;
			if (ownSetup.FindCharacterAssignment(defender.Id, out environmentIndex, out roomIndex) && environmentIndex == location)
			{
				if (placed == null || powerLevel > placed.DeterminePowerLevel(Character.Side.Defense))
				{
					placed = defender;
				}
			}
		}

		if (placed != null)
		{
			return placed.Id;
		}
		return owned != null ? owned.Id : string.Empty;
	}

	/// <summary>
	/// A player's monsters are valid when every one names a known monster.
	/// </summary>
	public bool MonstersAreValid(AppServer.UserState userState)
	{
		if (userState.mon == null)
		{
			return false;
		}

		for (int i = 0; i < userState.mon.Count; i++)
		{
			if (m_characterDatabase.GetDefinitionByStringId(userState.mon[i].id, false) == null)
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	#region Dungeons

	/// <summary>
	/// Marks an opponent's dungeon as loaded; its defenders live in the opponent defence setup.
	/// </summary>
	public void LoadRemoteDungeon(AppServer.UserState userState)
	{
		m_inOwnDungeon = false;
	}

	public void RestoreLocalDungeon()
	{
		m_inOwnDungeon = true;
	}

	public void EnterPvPDefenseSetup()
	{
		m_inPvPDefenseSetup = true;
	}

	public void ExitPvPDefenseSetup()
	{
		m_inPvPDefenseSetup = false;
	}

	#endregion

	#region Visuals

	public CharacterVisualDefinition FindVisualsFromID(string id)
	{
		return m_visualDatabase.GetDefinitionByStringId(id);
	}

	public CharacterVisualDefinition FindVisualsFromDefinition(CharacterDefinition definition)
	{
		return FindVisualsFromID(definition.ID);
	}

	#endregion

	#region Attack slots

	/// <summary>
	/// The slots of one room, made the first time the room is asked for.
	/// </summary>
	private DefendedRoom GetDefendedRoom(int environmentIndex, int roomIndex)
	{
		Dictionary<int, DefendedRoom> rooms;
		if (!m_defendedRooms.TryGetValue(environmentIndex, out rooms))
		{
			rooms = new Dictionary<int, DefendedRoom>();
			m_defendedRooms.Add(environmentIndex, rooms);
		}

		DefendedRoom room;
		if (!rooms.TryGetValue(roomIndex, out room))
		{
			room = new DefendedRoom();
			rooms.Add(roomIndex, room);
		}
		return room;
	}

	/// <summary>
	/// Seats the raider in a slot of its room when the room has a defender.
	/// </summary>
	public bool AssignAttackerToSlot(Raider raider)
	{
		Defender defender = GetDefender(raider.EnvironmentIndex, raider.RoomIndex);
		if (defender == null)
		{
			return false;
		}
		return GetDefendedRoom(raider.EnvironmentIndex, raider.RoomIndex).AssignAttackerToSlot(defender, raider);
	}

	public void VacateSlot(Raider raider)
	{
		if (raider.RoomIndex < 0)
		{
			return;
		}
		GetDefendedRoom(raider.EnvironmentIndex, raider.RoomIndex).VacateSlot(raider);
	}

	/// <summary>
	/// Whether a seated raider should give up its slot for a better one.
	/// </summary>
	public bool ShouldRaiderMoveForward(Raider raider)
	{
		if (!raider.HasAttackSlot())
		{
			return false;
		}

		Defender defender = GetDefender(raider.EnvironmentIndex, raider.RoomIndex);
		if (defender == null)
		{
			return false;
		}
		return GetDefendedRoom(raider.EnvironmentIndex, raider.RoomIndex).ShouldRaiderChangeSlot(defender, raider);
	}

	/// <summary>
	/// Room position (0..1) of the raider's slot, 0 without a slot.
	/// </summary>
	public float DetermineAttackSlotPosition(Raider raider)
	{
		return GetDefendedRoom(raider.EnvironmentIndex, raider.RoomIndex).DetermineAttackSlotRoomPosition(raider);
	}

	/// <summary>
	/// The raider the defender should attack: the first one seated within its reach.
	/// </summary>
	public Raider FindFirstAttackerInRange(Defender defender)
	{
		return GetDefendedRoom(defender.EnvironmentIndex, defender.RoomIndex).FindFirstAttackerInRange(defender);
	}

	#endregion
}
