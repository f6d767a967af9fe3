/*
 * Decides when presents may spawn and builds them from pooled templates. Basic presents spawn on a
 * delta timer, and IVI presents on a persisted UTC schedule that also needs the area, an ad video
 * and internet. LoadData must run before LoadProfile, which needs the spawning database to pick
 * its delays. PostLoadProfile then waits for the IVI area to unlock if it is still locked.
 * SpawnPresent places each present at a random side with small random offsets, and
 * RandomDefinition picks basic definitions by weight.
 */
using Clicker.Core;
using MelriLor.Core.Storage;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PresentFactory : MonoBehaviour, IInitialised
{
	/// <summary>
	/// KeyValueStorage keys for the next IVI spawn time and the unlocked flag.
	/// </summary>
	private static string IVIPresentSpawnTime = "PresentFactory.LastIviSpawn";
	private static string IVIPresentUnlocked = "PresentFactory.IVIUnlocked";

	[SerializeField]
	private BasePresent m_iviCourierPresentTemplate;

	[SerializeField]
	private BasePresent m_courierPresentTemplate;

	[SerializeField]
	private PresentPool m_pool;

	[SerializeField]
	private PresentFactoryIVIData m_iviSpellData;

	private PresentDatabase m_database;

	private PresentSpawningDatabase m_spawningDatabase;

	/// <summary>
	/// Time accumulated toward the next basic spawn while the basic area is available;
	/// CreateBasicPresent resets it to 0.
	/// </summary>
	private double m_basicSpawnDelta;

	/// <summary>
	/// Delay that m_basicSpawnDelta must exceed. Awake sets it to MaxValue, so basic spawning stays
	/// off until LoadProfile picks a real delay.
	/// </summary>
	private double m_nextBasicSpawnDelta;

	private DateTime m_nextIviSpawnTime;

	private bool m_iviUnlocked;

	private IGameAreaState m_areaState;

	[SerializeField]
	private float m_MinimumZOffset = -50f;

	[SerializeField]
	private float m_MaximumZOffset = 50f;

	[SerializeField]
	private float m_MinimumYOffset = -50f;

	[SerializeField]
	private float m_MaximumYOffset = -45f;

	private List<PresentDefinition> m_definitionList = new List<PresentDefinition>();

	public bool CanSpawnPresent
	{
		get
		{
			return this.CanSpawnBasicPresent || this.CanSpawnIVIPresent;
		}
	}

	public bool CanSpawnBasicPresent
	{
		get
		{
			return this.m_nextBasicSpawnDelta < this.m_basicSpawnDelta;
		}
	}

	public bool CanSpawnIVIPresent
	{
		get
		{
			// All four must hold: the scheduled time has passed, the IVI area is available, an ad
			// video is ready, and there is an internet connection.
			return this.m_nextIviSpawnTime < DKCTime.UtcNow && ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IVIPresents).IsAvailable && ManagerCollection.Get<AdvertisingManager>().CurrentVideoAvailability == AdvertisingManager.VideoAvailability.VideoReady && ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true);
		}
	}

	public PresentDatabase PresentDatabase
	{
		get
		{
			return this.m_database;
		}
	}

	private void Awake()
	{
		this.m_nextBasicSpawnDelta = double.MaxValue;
	}

	public void Initialise()
	{
		this.m_areaState = ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.BasicPresents);
	}

	public void Shutdown()
	{
	}

	/// <summary>
	/// Handler subscribed in PostLoadProfile. When the IVI area becomes available it schedules the
	/// first IVI spawn, keeping the later of that time and any existing one. It then unsubscribes
	/// itself so it runs once, and saves.
	/// </summary>
	private void AreaUnlock(IGameAreaState state)
	{
		if (state.GameArea == GameAreas.IVIPresents && state.IsAvailable)
		{
			DateTime time = DateTime.UtcNow + new TimeSpan(0, 0, (int)UnityEngine.Random.Range((float)this.m_spawningDatabase.IviPresentFirstSpawnTimeMin, (float)this.m_spawningDatabase.IviPresentFirstSpawnTimeMax));
			if (time > this.m_nextIviSpawnTime)
			{
				this.m_nextIviSpawnTime = time;
			}
			ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated -= new Action<IGameAreaState>(this.AreaUnlock);
			this.m_iviUnlocked = true;
			this.SaveProfile();
		}
	}

	public void LoadData(IDataLoader loader)
	{
		loader.Load<PresentDatabase>("Data/PresentDatabase", ref this.m_database);
		loader.Load<PresentSpawningDatabase>("Data/PresentSpawningDatabase", ref this.m_spawningDatabase);
	}

	public void SaveProfile()
	{
		KeyValueStorage.SetValue(PresentFactory.IVIPresentSpawnTime, this.m_nextIviSpawnTime);
		KeyValueStorage.SetValue(PresentFactory.IVIPresentUnlocked, this.m_iviUnlocked);
	}

	/// <summary>
	/// A stored spawn time already in the past is replaced by now plus a random first-spawn delay.
	/// The basic timer also gets a fresh random first delay, so a basic present never spawns
	/// immediately after loading.
	/// </summary>
	public void LoadProfile()
	{
		DateTime now = DateTime.UtcNow;
		// Falls back to now when nothing is stored, which then goes through the reschedule below.
		DateTime nextSpawnTime = (DateTime)KeyValueStorage.GetValue(PresentFactory.IVIPresentSpawnTime, now);
		if (nextSpawnTime < now)
		{
			nextSpawnTime = now + new TimeSpan(0, 0, (int)UnityEngine.Random.Range((float)this.m_spawningDatabase.IviPresentFirstSpawnTimeMin, (float)this.m_spawningDatabase.IviPresentFirstSpawnTimeMax));
		}
		this.m_nextIviSpawnTime = nextSpawnTime;
		this.m_iviUnlocked = (bool)KeyValueStorage.GetValue(PresentFactory.IVIPresentUnlocked, this.m_iviUnlocked);
		this.m_nextBasicSpawnDelta = (double)UnityEngine.Random.Range((float)this.m_spawningDatabase.BasicPresentFirstSpawnTimeMin, (float)this.m_spawningDatabase.BasicPresentFirstSpawnTimeMax);
	}

	/// <summary>
	/// Relies on LoadProfile having restored m_iviUnlocked; once unlocked, no listener is added.
	/// </summary>
	public void PostLoadProfile()
	{
		if (!this.m_iviUnlocked)
		{
			ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated += new Action<IGameAreaState>(this.AreaUnlock);
		}
	}

	/// <summary>
	/// Basic spawn time only advances while the basic-present area is available.
	/// </summary>
	public void UpdateDelta(double deltaTime)
	{
		if (this.m_areaState.IsAvailable)
		{
			this.m_basicSpawnDelta += deltaTime;
		}
	}

	/// <summary>
	/// Spawns one IVI present for each unlocked environment index from 0 up that is not being
	/// raided and has no present in listToFill yet. All of them share one random lifetime. Returns
	/// true if at least one was added, which also schedules the next IVI spawn.
	/// </summary>
	public bool CreateIVIPresents(List<BasePresent> listToFill, bool forceMove = false)
	{
		bool result = false;
		int currentEnvironmentIndex = EnvironmentManager.CurrentEnvironmentIndex;
		int generatorGroupsUnlocked = ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorGroupsUnlocked;
		float lifeSpan = UnityEngine.Random.Range((float)this.m_spawningDatabase.IviPresentLifetimeMin, (float)this.m_spawningDatabase.IviPresentLifetimeMax);
		for (int i = 0; i < generatorGroupsUnlocked; i++)
		{
			if (!ManagerCollection.Get<RaidManager>().EnvironmentIsBeingRaided(i))
			{
				if (listToFill.Find((BasePresent obj) => (obj.EnvironmentIndex == i)) == null)
				{
					BasePresent item = this.SpawnPresent(PresentDefinition.Type.Ivi, i, true, lifeSpan, forceMove);
					listToFill.Add(item);
					result = true;
				}
			}
		}
		if (result)
		{
			this.ResetIVISpawnTime();
		}
		return result;
	}

	private void ResetIVISpawnTime()
	{
		int delaySeconds = (int)UnityEngine.Random.Range((float)this.m_spawningDatabase.IviPresentSpawnTimeMin, (float)this.m_spawningDatabase.IviPresentSpawnTimeMax);
		this.m_nextIviSpawnTime = DateTime.UtcNow + new TimeSpan(0, 0, delaySeconds);
		this.SaveProfile();
	}

	/// <summary>
	/// Spawns a basic present with a random lifetime. It then restarts the basic timer with a new
	/// random delay between the configured min and max.
	/// </summary>
	public BasePresent CreateBasicPresent(int environment, bool forceMove = false)
	{
		BasePresent result = this.SpawnPresent(PresentDefinition.Type.Basic, environment, true, -1f, forceMove);
		this.m_basicSpawnDelta = 0.0;
		this.m_nextBasicSpawnDelta = (double)UnityEngine.Random.Range((float)this.m_spawningDatabase.BasicPresentSpawnTimeMin, (float)this.m_spawningDatabase.BasicPresentSpawnTimeMax);
		return result;
	}

	public void InitializeNewPresent(BasePresent present, PresentDefinition.Type presentType)
	{
		if (presentType == PresentDefinition.Type.Basic)
		{
			// Basic presents take a weighted random definition with no slot and no exclusion.
			PresentDefinition definition = this.RandomDefinition(presentType, -1, null);
			present.Initialize(definition);
		}
		else if (presentType == PresentDefinition.Type.Ivi)
		{
			// Calls Initialize for each IVI definition in database order.
			for (int i = 0; i < this.m_database.Count; i++)
			{
				if (this.m_database[i].PresentType == presentType)
				{
					present.Initialize(this.m_database[i]);
				}
			}
		}
	}

	/// <summary>
	/// Collects definitions of the requested type whose slot is 0, or whose slot matches and that
	/// are not excluded, and that also pass their spell condition. It then picks one by weight:
	/// with weights 1 and 3, the total is 4, and a roll of 2.5 passes 1 but is below 4, so the
	/// second is returned. If nothing is eligible it returns null.
	/// </summary>
	public PresentDefinition RandomDefinition(PresentDefinition.Type presentType, int slot = -1, PresentDefinition exclude = null)
	{
		float totalWeight = 0f;
		this.m_definitionList.Clear();
		for (int i = 0; i < this.m_database.Count; i++)
		{
			if (this.m_database[i].PresentType == presentType)
			{
				if (this.m_database[i].Slot == 0 || (this.m_database[i].Slot == slot && this.m_database[i] != exclude))
				{
					if (this.MeetsSpellConditions(this.m_database[i].IVISpellID))
					{
						this.m_definitionList.Add(this.m_database[i]);
						totalWeight += this.m_database[i].SpawnWeight;
					}
				}
			}
		}
		float cumulativeWeight = 0f;
		float roll = UnityEngine.Random.Range(0f, totalWeight);
		for (int j = 0; j < this.m_definitionList.Count; j++)
		{
			cumulativeWeight += this.m_definitionList[j].SpawnWeight;
			if (roll < cumulativeWeight)
			{
				return this.m_definitionList[j];
			}
		}
		return null;
	}

	/// <summary>
	/// The first condition whose SpellID matches decides the result by checking the named raid
	/// area; a spell ID with no condition is always allowed.
	/// </summary>
	private bool MeetsSpellConditions(string iviSpellID)
	{
		for (int i = 0; i < this.m_iviSpellData.Conditions.Count; i++)
		{
			PresentFactoryIVIData.IVISpellCondition condition = this.m_iviSpellData.Conditions[i];
			if (condition.SpellID == iviSpellID)
			{
				switch (condition.SpellCondition)
				{
				case PresentFactoryIVIData.Condition.AuditRaidsUnlocked:
					return ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.PvERaids).IsAvailable;
				case PresentFactoryIVIData.Condition.PVPUnlocked:
					return ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.PvPRaids).IsAvailable;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Logs and returns null when there is no current environment present or no generator groups
	/// are unlocked. Otherwise it takes the matching template from the pool, initializes it and
	/// places it at a random side and offset. A lifeSpan of -1 means a random basic lifetime; an
	/// IVI present keeps the lifetime passed in.
	/// </summary>
	public BasePresent SpawnPresent(PresentDefinition.Type presentType, int environment, bool startActive, float lifeSpan = -1f, bool forceMove = false)
	{
		EnvironmentPresent environmentPresent = EnvironmentManager.EnvironmentPresent;
		if (environmentPresent == null)
		{
			DKCLog.Error("No Environment Present found", new object[0]);
			return null;
		}
		if (ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorGroupsUnlocked == 0)
		{
			DKCLog.Error("No environments set!", new object[0]);
			return null;
		}
		BasePresent basePresent;
		if (presentType == PresentDefinition.Type.Basic)
		{
			basePresent = this.m_pool.Spawn(this.m_courierPresentTemplate, environmentPresent.PresentContainer, startActive);
			this.InitializeNewPresent(basePresent, presentType);
			if (lifeSpan == -1f)
			{
				lifeSpan = UnityEngine.Random.Range((float)this.m_spawningDatabase.BasicPresentLifetimeMin, (float)this.m_spawningDatabase.BasicPresentLifetimeMax);
			}
		}
		else
		{
			if (presentType != PresentDefinition.Type.Ivi)
			{
				DKCLog.Error("PresentManager: Unknown present type to spawn " + presentType, new object[0]);
				return null;
			}
			basePresent = this.m_pool.Spawn(this.m_iviCourierPresentTemplate, environmentPresent.PresentContainer, startActive);
			this.InitializeNewPresent(basePresent, presentType);
		}
		// Integer Range excludes 100, so values 0 to 49 out of 100 pick the left side, an even
		// split.
		bool spawnLeft = UnityEngine.Random.Range(0, 100) < 50;
		if (spawnLeft)
		{
			basePresent.transform.position = environmentPresent.LeftSpawnLocation.position;
		}
		else
		{
			basePresent.transform.position = environmentPresent.RightSpawnLocation.position;
		}
		// The +1 widens the float range. With the defaults, y falls in -50 to -44 and z in -50 to
		// 51.
		float yOffset = UnityEngine.Random.Range(this.m_MinimumYOffset, this.m_MaximumYOffset + 1f);
		float zOffset = UnityEngine.Random.Range(this.m_MinimumZOffset, this.m_MaximumZOffset + 1f);
		basePresent.transform.position += new Vector3(0f, yOffset, zOffset);
		// The flag passed is the opposite of the spawn side.
		basePresent.ResetPresent(lifeSpan, environment, !spawnLeft, forceMove);
		return basePresent;
	}

	public void DestroyPresent(BasePresent present)
	{
		this.m_pool.Despawn(present);
	}

	/// <summary>
	/// After an IVI video is watched, the next IVI spawn is delayed by the fixed post-watch delay
	/// from the spawning database, and the new time is saved.
	/// </summary>
	public void OnIVIWatched()
	{
		this.m_nextIviSpawnTime = DateTime.UtcNow + new TimeSpan(0, 0, (int)this.m_spawningDatabase.IviPresentPostWatchSpawnDelay);
		this.SaveProfile();
	}
}
