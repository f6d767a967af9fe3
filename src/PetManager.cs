/*
 * Keeps the pets owned for the current environment visible and runs pet spells during raids. Awake
 * creates PetSpells. Start waits for EnvironmentManager, then subscribes to environment, prestige,
 * raid and faction events, and to PvP state events when that manager exists. One frame later it
 * spawns every owned pet. Ownership is read from KeyValueStorage under "PET-" plus the pet ID, and
 * UnlockPet writes that key before respawning. Spawning and activation need LoadData to have
 * filled both databases first.
 */
using System;
using Clicker.Core;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using UnityEngine;

public class PetManager : MonoBehaviour, IUpdatable, IDataLoadable, IProfileDelegate
{
	#region Events
	/// <summary>
	/// Both events start with an empty handler, so they can be invoked without a null check.
	/// </summary>
	public event Action OnPetSpellStart = delegate { };
	public event Action OnPetSpellEnd = delegate { };
	#endregion

	#region Serialized Fields 
	[SerializeField]
	private BasePet m_petTemplate;
	#endregion
	
	#region Member Fields
	private PetSpells m_petSpells;
	private List<BasePet> m_petList;
	private BasePet m_activePet;
	private SpellDefinition m_petSpellDefinition;
	private PetDatabase m_petDatabase;
	private PetVisualDatabase m_petVisualDatabase;
	/// <summary>
	/// Stays false until SpawnOwnedPets has run once, and ActivatePet does nothing while it is
	/// false.
	/// </summary>
	private bool hasInitialisedPets;
	private PVPAttackRaidManager pvpAttackMgr;
	private bool isPvp;
	/// <summary>
	/// Public flag set by other code; while it is true, ActivatePet hides every pet.
	/// </summary>
	public bool isInDefenseSetup;
	#endregion
	
	#region IDataLoadable

	public void LoadData(IDataLoader loader)
	{
		loader.Load("Data/PetDatabase", ref m_petDatabase);
		loader.Load("Data/PetVisualDatabase", ref m_petVisualDatabase);
		Debug.LogWarning("loading petdatabase " + m_petDatabase);
	}

	#endregion

	#region MonoBehaviour 
	private void Awake()
	{
		m_petSpells = new PetSpells();
		m_petSpells.OnSpellStarted += OnPetSpellStart;
		m_petSpells.OnSpellEnded += OnPetSpellEnd;
		hasInitialisedPets = false;
	}

	private IEnumerator Start()
	{
		// The EnvironmentManager singleton may appear later, so this polls each frame until it
		// exists, since the subscription below and the spawn both need it.
		yield return new WaitWhile(() => SingletonInstance<EnvironmentManager>.Instance == null);
		m_petList = new List<BasePet>();
		SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged += EnvironmentChanged;
		ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;
		ManagerCollection.Get<RaidManager>().OnRaidStarted += RaidStarted;
		ManagerCollection.Get<RaidManager>().OnRaidEnded += RaidEnded;
		ManagerCollection.Get<FactionsManager>().OnFactionUpdate += FactionChanged;
		pvpAttackMgr = ManagerCollection.Get<PVPAttackRaidManager>();
		if (pvpAttackMgr != null)
		{
			pvpAttackMgr.StateChanged += StateChanged;
		}
		// Spawning is put off one more frame, because RefreshPetCoroutine yields null before
		// calling RefreshPet.
		StartCoroutine(RefreshPetCoroutine(true));
	}
	#endregion

	#region IUpdatable
	public void UpdateTime(double deltaTime)
	{
		// Spells tick even with no active pet, and only the active pet's own timer is advanced;
		// AddTime below passes time to the spells alone.
		m_petSpells.UpdateTime(deltaTime);
		if (m_activePet != null)
		{
			m_activePet.UpdateTime(deltaTime);
		}
	}

	public void AddTime(double deltaTime)
	{
		m_petSpells.AddTime(deltaTime);
	}
	#endregion
	
	#region IProfileDelegate
	/// <summary>
	/// The profile key is the runtime class name, so a subclass saves under its own name.
	/// </summary>
	public string Id { get { return GetType().Name; } }

	public void SaveProfile()
	{
		m_petSpells.SaveProfile();
	}

	public void LoadProfile()
	{
		m_petSpells.SaveProfile();
	}

	public void PostLoadProfile()
	{
		m_petSpells.PostLoadProfile();
	}
	#endregion

	#region Public Methods 

	public void EnvironmentChanged()
	{
		ActivatePet((EnvironmentIndex)EnvironmentManager.CurrentEnvironmentIndex);
	}

	/// <summary>
	/// Any PvP state change reruns activation, which hides all pets while a PvP raid is in
	/// progress.
	/// </summary>
	public void StateChanged(PVPAttackRaidManager.State state)
	{
		EnvironmentChanged();
	}

	public void ResetPetPatrol()
	{
		if (m_activePet != null)
		{
			m_activePet.OnChompFinished();
		}
	}

	public void OnPrestige()
	{
		ResetPetPatrol();
		StopPetSpell();
	}

	/// <summary>
	/// PvP raids are ignored. The pet is buffed and its spell started only when the raid's
	/// environment index equals the active pet's environment, and the spell is looked up by the pet
	/// definition's SpellID in the character spell database.
	/// </summary>
	public void RaidStarted(Raid raid)
	{
		if ( raid.IsPvP() )
			return ;

		if (m_activePet != null)
		{
			var raidEnvironmentIndex = raid.Environment.Index;
			if ((int)m_activePet.Definition.Environment == raidEnvironmentIndex)
			{
				m_activePet.Buff();
				m_petSpellDefinition = ManagerCollection.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(m_activePet.Definition.SpellID);
				StartPetSpell(m_petSpellDefinition);
			}
		}
	}

	public void RaidEnded(Raid raid)
	{
		if (!raid.IsPvP())
		{
			if (m_activePet != null)
			{
				m_activePet.Return();
			}
			// This runs even with no active pet, so OnPetSpellEnd fires at the end of every
			// non-PvP raid.
			StopPetSpell();
		}
	}

	public void RefreshPet(bool alsoSpawn = false)
	{
		if (alsoSpawn)
		{
			SpawnOwnedPets();
		}
		ActivatePet((EnvironmentIndex)EnvironmentManager.CurrentEnvironmentIndex);
	}

	#endregion

	#region Private Methods
	IEnumerator RefreshPetCoroutine(bool alsoSpawn = false)
	{
		yield return null;
		RefreshPet(alsoSpawn);
	}

	private void SpawnOwnedPets()
	{
		if (!EnvironmentManager.IsInitialised)
		{
			Debug.Log("EnvironmentManager not ready");
		}
		var environPresent = EnvironmentManager.EnvironmentPresent;

		// Every pet spawned earlier is destroyed first, so repeated calls from faction changes or
		// unlocks don't leave duplicate pets.
		for (int i = 0; i < m_petList.Count; i++)
		{
			Destroy(m_petList[i].gameObject);
		}
		m_petList.Clear();

		var petDef = m_petDatabase.Definitions;
		Faction faction = ManagerCollection.Get<FactionsManager>().GetFaction();
		bool valueCheck;

		for (int i = 0; i < petDef.Count; i++)
		{
			string name = string.Format("PET-{0}", petDef[i].ID);
			// A missing key skips the pet, and a stored false skips it too.
			if (!KeyValueStorage.TryGetValue(name, out valueCheck))
			{
				continue;
			}

			if (valueCheck)
			{
				GameObject go = null;
				var visDef = m_petVisualDatabase.GetDefinitionByStringId(petDef[i].ID);

				// Each pet is parented under the current environment's spawn point while keeping
				// its local position, and it stays inactive until ActivatePet picks it.
				go = Instantiate(visDef.Template, environPresent.PetSpawnLocation, false);
				var pet = go.GetComponent<BasePet>();
				pet.Initialise(petDef[i], visDef);

				m_petList.Add(pet);
				go.SetActive(false);
			}
		}

		hasInitialisedPets = true;
	}

	public void FactionChanged(Faction activeFaction)
	{
		StartCoroutine(RefreshPetCoroutine(true));
	}
	
	public void FactionChanged(Faction activeFaction, int room)
	{
		StartCoroutine(RefreshPetCoroutine(true));
	}

	/// <summary>
	/// The value is written only when the key is absent, so an existing value is kept. Then storage
	/// is flushed, offers are refreshed, and the pets respawn a frame later.
	/// </summary>
	public void UnlockPet(string id)
	{
		string storageName = "PET-" + id;
		string valueCheck = null;

		if (!KeyValueStorage.TryGetValue(storageName, out valueCheck))
		{
			KeyValueStorage.SetValue(storageName, true);
		}
		KeyValueStorage.Flush();
		bool bValue = false;
		KeyValueStorage.TryGetValue(storageName, out bValue);

		ManagerCollection.Get<LimitedTimeOfferManager>().RefreshCurrentOffers();
		StartCoroutine(RefreshPetCoroutine(true));
	}

	/// <summary>
	/// Hides pets from other environments, and hides all pets during a PvP raid or defense setup.
	/// Each remaining pet is shown and assigned to m_activePet. With two pets in one environment,
	/// both show and the later one in the list becomes active. When none match, m_activePet keeps
	/// its previous value.
	/// </summary>
	private void ActivatePet(EnvironmentIndex environment)
	{
		if (m_petList == null || !hasInitialisedPets)
		{
			return;
		}
		isPvp = pvpAttackMgr != null ? pvpAttackMgr.IsRaiding() : false;
		for (int i = 0; i < m_petList.Count; i++)
		{
			if (m_petList[i].Definition.Environment != environment || isPvp ||
				isInDefenseSetup)
			{
				m_petList[i].gameObject.SetActive(false);
			}
			else if(!isPvp)
			{
				m_activePet = m_petList[i];
				m_activePet.gameObject.SetActive(true);
			}
		}
	}

	public void StartPetSpell(SpellDefinition definition)
	{
		// The spell is applied to the active pet, and the event and queued save happen only when
		// AddSpell reports success.
		if (m_petSpells.AddSpell(m_activePet, definition))
		{
			DKCLog.Warning("started pet spell " + definition.ID);
			OnPetSpellStart();
			SingletonInstance<Profile>.Instance.QueueSave(this);
		}
	}

	public void StopPetSpell()
	{
		m_petSpells.StopSpells();
		OnPetSpellEnd();
	}

	public PetDefinition GetPetDefinition(string id)
	{
		return m_petDatabase.GetDefinitionByStringId(id);
	}
	
	/// <summary>
	/// A pet counts as owned when its key exists at all, whatever value it holds. Returns false
	/// before LoadData fills the database.
	/// </summary>
	public bool IsPetOwned()
	{
		if (m_petDatabase == null)
		{
			return false;
		}

		var petDef = m_petDatabase.Definitions;
		Faction faction = ManagerCollection.Get<FactionsManager>().GetFaction();
		bool valueCheck;

		for (int i = 0; i < petDef.Count; i++)
		{
			string name = string.Format("PET-{0}", petDef[i].ID);

			if (KeyValueStorage.TryGetValue(name, out valueCheck))
			{
				return true;
			}
		}
		return false;
	}	
	#endregion
}
