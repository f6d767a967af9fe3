/*
 * Runs the gameplay life cycle of two raid kinds, an audit and a PvP raid, each a single instance
 * reused across runs, with m_currentRaid pointing at whichever was started last. A start takes a
 * pooled raiding party, begins the raid and fires OnRaidStarted, and UpdateTime then advances it
 * every tick. When a raid reaches Completing, the manager marks it Complete, counts any win,
 * reactivates the environment's generators, notifies listeners and queues a profile save. Audits
 * finish through a coroutine that waits for popups to close and blocks input while results play.
 * It then hands over to RaidRewardManager, and EndRewardsFlow performs the final clean-up.
 * Initialise must run before anything else, because it creates both raid instances and the rewards
 * manager.
 */
using Clicker.Core;
using Fabric.Crashlytics;
using MelriLor.Core.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Manages the the gameplay logic during a Raid.
/// </summary>
public class RaidManager : MonoBehaviour, IInitialised, IUpdatable, IProfileDelegate
{
	public Action<Raid> OnRaidStarted;
    public Action<Raid> OnRaidEnded;
    public Action<Raid> OnRaidCleanUp;
    public Action OnRaidAllRaidsFinished;
    public Action<Raid> OnRaidStatusUpdated;

    public Action<Audit> OnAuditEnded;

    public Action<Projectile> OnProjectileAdded;
    public Action<Projectile> OnProjectileRemoved;

    public Action<Projectile, Vector3> OnProjectileImpactAdded;
    public Action<RaidProjectileImpact> OnProjectileImpactRemoved;

    public Action OnRewardsClaimed;

    /// <summary>
    /// Caps the size of the raiding party pool, so at most one returned party is kept for reuse and
    /// any extra is dropped.
    /// </summary>
    private const int MAX_RAIDING_PARTIES = 1;

	/// <summary>
	/// Minimum number of purchased generators that the unlock checks must count before they report
	/// true. It can be edited in the inspector.
	/// </summary>
	[SerializeField]
	int m_roomsRequiredForRaid = 4;

    [SerializeField]
    private PVPRaidUI m_raidUIPrefab = null;

    [Header ("Templates")]
	[SerializeField]
	private GameObject m_attackerTemplate = null;
    public GameObject AttackerTemplate { get { return m_attackerTemplate; } }

	[SerializeField]
	private GameObject m_defenderTemplate = null;
    public GameObject DefenderTemplate { get { return m_defenderTemplate; } }

    [SerializeField]
    private GameObject m_projectileTemplate = null;
    public GameObject ProjectileTemplate { get { return m_projectileTemplate; } }


    [SerializeField]
    private GameObject m_trapTemplate = null;
    public GameObject TrapTemplate { get { return m_trapTemplate; } }

    /// <summary>
    /// Advanced only in UpdateTime after the pause check, so projectiles freeze while
    /// RaidShouldPause is true.
    /// </summary>
    private ProjectileManager m_projectiles = new ProjectileManager();

    /// <summary>
    /// Filled by ReturnRaidingParty and drained by TakeRaidingParty. Parties are cleaned before
    /// they are stored.
    /// </summary>
    private Stack<RaidingParty> m_raidingPartyPool = new Stack<RaidingParty>(MAX_RAIDING_PARTIES);

    private RaidRewardManager m_rewardsManager;

    /// <summary>
    /// Sum of the two per-prestige counters. Both are zeroed in OnPrestige and persisted by
    /// SaveProfile and LoadProfile.
    /// </summary>
    public int TotalRaidsWonThisPrestige
    {
        get { return m_auditRaidsWonThisPrestige + m_pvpRaidsWonThisPrestige; }
    }

    public int AuditRaidsWonThisPrestige
    {
        get { return m_auditRaidsWonThisPrestige; }
    }

    public int PVPRaidsWonThisPrestige
    {
        get { return m_pvpRaidsWonThisPrestige; }
    }

    public PVPRaidUI PVPRaidUI
    {
        get { return m_raidUIPrefab; }
    }

    public bool InRewardSequence
    {
        // Depends on m_rewardsManager, which exists only after Initialise has run.
        get { return m_rewardsManager.InRewardSequence; }
    }

    /// <summary>
    /// Created once in Initialise and reused by every Begin call.
    /// </summary>
    private Audit m_audit;
    private PVPRaid m_pvpRaid;
    /// <summary>
    /// Set by each start method and cleared only in CleanUpPvPRaid. After an audit it keeps
    /// pointing at m_audit, so callers rely on IsActive to tell whether a raid is still running.
    /// </summary>
    private Raid m_currentRaid;

    private int m_pvpRaidsWonThisPrestige = 0;
    private int m_auditRaidsWonThisPrestige = 0;
  

    public void Initialise()
    {
        // The prestige subscription resets the win counters. Shutdown removes it again.
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;

        // The rewards manager lives on the same GameObject and is given this manager when it is
        // initialised.
        m_rewardsManager = gameObject.AddComponent<RaidRewardManager>();
        m_rewardsManager.Initialise(this);

        m_audit = new Audit();
        m_pvpRaid = new PVPRaid();
    }

    public void Shutdown()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
    }

    /// <summary>
    /// Reuses m_audit with a pooled party and makes it the current raid. Every path returns true.
    /// </summary>
    public bool StartAuditAtEnvironment(RaidDefinition definition, int levelOffset, CurrencyGeneratorGroup environment)
    {
        RaidingParty raidingParty = TakeRaidingParty();
        m_audit.Begin(definition, levelOffset, raidingParty, environment);
        m_currentRaid = m_audit;

        if (OnRaidStarted != null)
        {
            OnRaidStarted(m_audit);
        }

        return true;
    }

    /// <summary>
    /// Shared end step for both raid kinds. It sets every generator slot in the raided environment
    /// active again, undoing the per-room deactivation applied in UpdateTime. Win counters are
    /// updated before this runs, so the queued save includes them.
    /// </summary>
    private void RaidEnded(Raid raid)
    {
        var cgm = ManagerCollection.Get<CurrencyGeneratorManager>();
        for (int i = 0; i < cgm.MaxGeneratorsPerGroup; i++)
        {
            var cg = cgm.GetGenerator(raid.Environment.Index, i);
            cg.IsActive = true;
        }

        if (OnRaidEnded != null)
        {
            OnRaidEnded(raid);
        }

        ManagerCollection.Get<MissionManager>().Tracker.OnRaidFinished(raid);
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    /// <summary>
    /// OnRaidCleanUp fires before raid.CleanUp so listeners can still read the raid's data. The
    /// party goes back to the pool afterwards.
    /// </summary>
    private void CleanUpRaid(Raid raid)
    {
        if (OnRaidCleanUp != null)
        {
            OnRaidCleanUp(raid);
        }

        raid.CleanUp();

        ReturnRaidingParty(raid.RaidingParty);
    }

    /// <summary>
    /// Can the environment be attacked and are at least m_roomsRequiredForRaid generators unlocked in the environment.
    /// </summary>
    private bool IsValidRaidEnvironment(int environmentIndex)
    {
        // Only the audit's state is checked here, so an active PvP raid does not make an
        // environment invalid.
        if (m_audit.CurrentState != Raid.State.Inactive)
        {
            return false;
        }

        CurrencyGeneratorGroup environment = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(environmentIndex);

        if (environment == null)
        {
            return false;
        }

        if (!environment.IsPurchased)
        {
            return false;
        }

        List<CurrencyGenerator> generators = environment.Generators;

        int unlockedRooms = 0;

        // Stops at the first index where the count reaches the threshold. With 4 required and
        // purchase flags [yes, no, yes, yes, yes], it returns true at index 4.
        for (int i = 0; i < generators.Count; i++)
        {
            if (generators[i].IsPurchased)
            {
                unlockedRooms++;

                if (unlockedRooms >= m_roomsRequiredForRaid)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsEnoughRoomsUnlockedForRaidsAnywhere()
    {
        // Inspects only the generator group at index 0, using the same counting rule as
        // IsValidRaidEnvironment.
        CurrencyGeneratorGroup environment = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(0);

        List<CurrencyGenerator> generators = environment.Generators;

        int unlockedRooms = 0;

        for (int i = 0; i < generators.Count; i++)
        {
            if (generators[i].IsPurchased)
            {
                unlockedRooms++;

                if (unlockedRooms >= m_roomsRequiredForRaid)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// UpdateTime calls this on every tick while the audit is Completing. The Complete check,
    /// together with the coroutine setting Complete before its first yield, means only one
    /// coroutine is ever started per audit.
    /// </summary>
    public void EndAudit(Audit audit)
    {
        if (audit.CurrentState != Raid.State.Complete)
        {
            StartCoroutine(EndRaidCoroutine(audit));
        }
    }

    /// <summary>
    /// Runs synchronously. The Complete check stops a second end from being processed for the same
    /// raid.
    /// </summary>
    public void EndRaid(PVPRaid raid)
    {
        if (raid.CurrentState != Raid.State.Complete)
        {
            EndPvPRaid(raid);
        }
    }

    private IEnumerator EndRaidCoroutine(Audit raid)
    {
        if (raid.Environment == null)
        {
            yield break;
        }

        // Set before any yield, so StartCoroutine leaves the audit Complete as soon as it returns
        // and the next tick no longer sees Completing.
        raid.CurrentState = Raid.State.Complete;

        // Results wait until no popup or section is open, so they never play underneath another
        // screen.
        yield return new WaitUntil(() => ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType == PopupType.None);

        if (raid == null)
        {
            Crashlytics.RecordCustomException("NullReferenceException", "Missing Raid reference", new StackTrace());
        }

        if (raid.Environment == null)
        {
            yield break;
        }

        var input = ManagerCollection.Get<InputManager>();

        if (input == null)
        {
            Crashlytics.RecordCustomException("NullReferenceException", "Missing InputManager reference", new StackTrace());
        }

        // Input stays blocked under the RaidResults flag for the 1.1 second animation delay and is
        // re-enabled below.
        input.DisableSystem(InputBlockFlags.RaidResults);

        if (m_rewardsManager == null)
        {
            Crashlytics.RecordCustomException("NullReferenceException", "Missing RewardsManager reference", new StackTrace());
        }

        if (raid.Environment == null)
        {
            yield break;
        }

        m_rewardsManager.AddCompletedAudit(raid);

        OnAuditEnded(raid);

        // A defeated audit counts as a win for the player. The counter is raised before RaidEnded
        // queues the save.
        bool playerSuccess = raid.IsDefeated();

        if (playerSuccess)
        {
            m_auditRaidsWonThisPrestige++;
        }

        RaidEnded(raid);

        yield return new WaitForSeconds(1.1f); // Delay for animation

        input.EnableSystem(InputBlockFlags.RaidResults);

        if (OnRaidAllRaidsFinished != null)
        {
            OnRaidAllRaidsFinished();
        }

        // Started last. Clean-up of the audit is deferred until EndRewardsFlow is called.
        m_rewardsManager.StartRewardsFlow();
    }

    /// <summary>
    /// Cleans up the audit only if it is current and Complete. For PvP, CleanUpPvPRaid has already
    /// cleaned up and cleared m_currentRaid, so only OnRewardsClaimed fires.
    /// </summary>
    public void EndRewardsFlow()
    {
        if (m_currentRaid == m_audit && m_audit.CurrentState == Raid.State.Complete)
        {
            CleanUpRaid(m_audit);
        }

        if (OnRewardsClaimed != null)
        {
            OnRewardsClaimed();
        }
    }

    /// <summary>
    /// Custom implementation of List.Any to avoid GC allocs
    /// </summary>
    private static bool Any<T>(List<T> list, Func<T, bool> pred)
    {
        // Stops at the first match. An empty list gives false without calling the predicate.
        for (int i = 0; i < list.Count; i++)
        {
            if (pred(list[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Pops a cleaned party from the pool if one is available; otherwise it allocates a new one.
    /// </summary>
    private RaidingParty TakeRaidingParty()
    {
        RaidingParty raidingParty = null;

        if (m_raidingPartyPool.Count > 0)
        {
            raidingParty = m_raidingPartyPool.Pop();
        }
        else
        {
            raidingParty = new RaidingParty();
        }

        return raidingParty;
    }

    /// <summary>
    /// A null party is ignored. CleanUp runs even when the pool is full and the party is then
    /// discarded.
    /// </summary>
    private void ReturnRaidingParty(RaidingParty raidingParty)
    {
        if (raidingParty != null)
        {
            raidingParty.CleanUp();

            if (m_raidingPartyPool.Count < MAX_RAIDING_PARTIES)
            {
                m_raidingPartyPool.Push(raidingParty);
            }
        }
    }

    /// <summary>
    /// Only the audit is reset here. It is cleaned up and set Inactive directly, so RaidEnded,
    /// OnRaidEnded and OnRaidCleanUp do not fire, and the generators are not reactivated.
    /// </summary>
    private void OnPrestige()
    {
        if (m_audit.CurrentState != Raid.State.Inactive)
        {
            m_audit.CleanUp();
            m_audit.CurrentState = Raid.State.Inactive;

            ReturnRaidingParty(m_audit.RaidingParty);
        }

        m_pvpRaidsWonThisPrestige = 0;
        m_auditRaidsWonThisPrestige = 0;
    }

    /// <summary>
    /// The listed popups always pause a raid. The two advert popups pause it only while an advert
    /// is playing. Every other type, including None, lets the raid run.
    /// </summary>
    public static bool RaidShouldPause()
    {
        bool shouldPause = false;

        switch (ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType)
        {
            case PopupType.CloudConflict:
            case PopupType.SocialShare:
            case PopupType.DefenderSelect:
            case PopupType.CollectableInfo:
            case PopupType.PvPBattlePause:
            case PopupType.PvPMatchmaking:
            case PopupType.LimitedTimeOffer:
            case PopupType.LimitedTimeEvent:
                {
                    shouldPause = true;
                    break;
                }

            case PopupType.CourierIVI:
            case PopupType.SuperCharger:
                {
                    var advertManager = ManagerCollection.Get<AdvertisingManager>();
                    shouldPause = advertManager.IsPlaying;
                    break;
                }
        }

        return shouldPause;
    }

    #region PvP Raid
    public bool IsInRaid()
    {
        return IsActive(m_currentRaid);
    }

    public Raid GetCurrentRaid()
    {
        return m_currentRaid;
    }
    public bool IsPvP()
    {
        return IsActive(m_pvpRaid);
    }

    public PVPRaid GetCurrentPvPRaid()
    {
        return m_pvpRaid;
    }

    /// <summary>
    /// Ends the current raid on the spot with RaidEnded and CleanUpRaid. This skips win counting
    /// and the rewards flow. A Conflict win condition is set only when a schedule conflict caused
    /// the call.
    /// </summary>
    public void PostponeActiveRaids(bool isDueToScheduleConflict = false)
    {
        Raid raid = GetCurrentRaid();
        if (IsActive(raid))
        {
            if (isDueToScheduleConflict)
            {
                raid.SetWinCondition(Raid.WinState.Conflict);
            }
            RaidEnded(raid);
            CleanUpRaid(raid);
        }
    }
    #endregion

    #region PvP Raid
    /// <summary>
    /// Any active raid is postponed first, which returns its party to the pool before a party is
    /// taken for this raid.
    /// </summary>
    public Raid StartPvPRaid(PvPRaidSetup setup, List<Character> raiders, List<SpellCard> spellCards)
    {
        Raid raid = null;
        PostponeActiveRaids();

        int raidedEnvironmentIndex = setup.EnvironmentIndex;
        DKCLog.Debug("Started PVP raid in environment index {0}", raidedEnvironmentIndex);

        RaidingParty raidingParty = TakeRaidingParty();
        m_pvpRaid.Begin(raiders, spellCards, raidingParty, setup);
        raid = m_currentRaid = m_pvpRaid;

        if (OnRaidStarted != null)
        {
            OnRaidStarted(m_pvpRaid);
        }

        return raid;
    }

    public bool SpawnNextPvPRaider()
    {
        bool remainingSpawns = false;
        if (IsRaiding(m_pvpRaid))
        {
            // The queue count includes the raider being spawned now. A count of 1 therefore
            // returns false, meaning this spawn empties the queue.
            remainingSpawns = m_pvpRaid.RaidingParty.SpawnQueueCount() > 1; // 1 is the currently spawned people
            Raider raider = m_pvpRaid.RaidingParty.SpawnNext();
            ManagerCollection.Get<CharacterSoundManager>().PlayPokeSound(raider);
        }
        return remainingSpawns;
    }

    /// <summary>
    /// Returns false when the PvP raid is not in a raiding state or when Spawn yields no raider.
    /// </summary>
    public bool SpawnPvPRaider( Character character )
    {
        if (IsRaiding(m_pvpRaid))
        {
            Raider raider = m_pvpRaid.RaidingParty.Spawn(character);
            return raider != null;
        }
        return false;
    }

    /// <summary>
    /// A win counts only when the raid is victorious and the energy manager can still grant keys.
    /// Unlike audits, this path has no delay, no input block and no rewards handoff; clean-up is
    /// left to CleanUpPvPRaid.
    /// </summary>
    private void EndPvPRaid(Raid raid)
    {
        raid.CurrentState = Raid.State.Complete;
        var energyManager = ManagerCollection.Get<EnergyManager>();
        bool victory = raid.IsVictorious() && energyManager.CanEarnMoreKeys();
        if (victory)
        {
            m_pvpRaidsWonThisPrestige++;
        }

        if (m_pvpRaid != raid)
        {
            DKCLog.Error("Non-current pvp raid ended");
        }

        RaidEnded(raid);

        if (OnRaidAllRaidsFinished != null)
        {
            OnRaidAllRaidsFinished();
        }
    }

    /// <summary>
    /// Clears m_currentRaid before cleaning up, so the audit branch in EndRewardsFlow is skipped
    /// and only OnRewardsClaimed fires.
    /// </summary>
    public void CleanUpPvPRaid(Raid raid)
    {
        if (m_currentRaid == raid)
        {
            m_currentRaid = null;
        }
        else
        {
            DKCLog.Error("Non-current pvp raid cleaned up");
        }
        CleanUpRaid(raid);
        EndRewardsFlow();
    }
    #endregion

    private bool IsInRoomAndIsInState(Raider raider, int roomIndex, Raider.State state)
    {
        return raider.RoomIndex == roomIndex
            && raider.CurrentState == state;
    }

    public static bool IsInRoom(Raider raider, int roomIndex)
    {
        return raider.RoomIndex == roomIndex;
    }

    /// <summary>
    /// Finds all raiders in the given environment and room (eg. for select defenders)
    /// </summary>
    public PredicateEnumerator<Raider, int> RaidersInRoom(int environmentIndex, int roomIndex)
    {
        if (IsActive(m_currentRaid))
        {
            List<Raider> raiders = m_currentRaid.RaidingParty.AliveRaiders;
            return new PredicateEnumerator<Raider, int>(raiders, IsInRoom, roomIndex);
        }

        return new PredicateEnumerator<Raider, int>();
    }

    /// <summary>
    /// Clears an effect that radiates from a source from all raiders currently in the Raid.
    /// Used for effects that require synchronisation across Defenders e.g. Inspire.
    /// </summary>
    /// <param name="id">The source of the OngoingEffect to clear.</param>
    public void ClearOngoingEffect(ulong id)
    {
        if (IsActive(m_currentRaid))
        {
            for (int i = 0; i < m_currentRaid.RaidingParty.AliveRaiders.Count; i++)
            {
                Raider raider = m_currentRaid.RaidingParty.AliveRaiders[i];
                raider.ClearOngoingEffect(id);
            }

            for (int i = 0; i < m_currentRaid.RaidingParty.DeadRaiders.Count; i++)
            {
                Raider raider = m_currentRaid.RaidingParty.DeadRaiders[i];
                raider.ClearOngoingEffect(id);
            }
        }
    }

    /// <summary>
    /// True for every state except Inactive, including Completing and Complete.
    /// </summary>
    public static bool IsActive(Raid raid)
    {
        return raid != null && raid.CurrentState != Raid.State.Inactive;
    }

    /// <summary>
    /// Enumerable of all currently active raids
    /// </summary>
    [Obsolete("Multi raids are no longer a thing")]
    public SingleRaidEnumerator ActiveRaids()
    {
        return new SingleRaidEnumerator(m_currentRaid);
    }

    /// <summary>
    /// Narrower than IsActive. It excludes Completing and Complete, so spawning stops once a raid
    /// begins to end.
    /// </summary>
    public static bool IsRaiding(Raid raid)
    {
        return raid != null && (raid.CurrentState == Raid.State.Starting || raid.CurrentState == Raid.State.Raiding ||
                            raid.CurrentState == Raid.State.Rampaging || raid.CurrentState == Raid.State.QuickVictory);
    }

    [Obsolete("Multi raids are no longer a thing")]
    public SingleRaidEnumerator RaidingRaids()
    {
        return new SingleRaidEnumerator(m_currentRaid, Raid.State.Raiding);
    }

    public int RaidingRaidsCount()
    {
        // Only one raid can be current, so this is either 0 or 1.
        int count = IsRaiding(m_currentRaid) ? 1 : 0;
        return count;
    }

    public int ActiveRaidsCount()
    {
        int count = IsActive(m_currentRaid) ? 1 : 0;
        return count;
    }

    public Audit GetCurrentAudit()
    {
        return m_audit;
    }

    public bool EnvironmentIsBeingRaided(int environmentIndex)
    {
        return GetRaidInEnvironmentStatus(environmentIndex) != Raid.State.Inactive;
    }

    /// <summary>
    /// Only the current raid is considered. It must be active and its environment index must match.
    /// </summary>
    public Raid GetRaidInEnvironment(int environmentIndex)
    {
        Raid raid = null;
        if (IsActive(m_currentRaid) && m_currentRaid.Environment.Index == environmentIndex)
        {
            raid = m_currentRaid;
        }
        return raid;
    }

    private Raid.State GetRaidInEnvironmentStatus(int environmentIndex)
    {
        Raid.State status = Raid.State.Inactive;
        Raid raid = GetRaidInEnvironment(environmentIndex);
        if (raid != null)
        {
            status = raid.CurrentState;
        }
        return status;
    }

    /// <summary>
    /// A raid in Starting moves to Raiding and uses up the whole tick. This happens before the
    /// pause check, so it occurs even while paused.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        if( m_currentRaid != null && m_currentRaid.CurrentState == Raid.State.Starting )
        {
            m_currentRaid.CurrentState = Raid.State.Raiding;
            return;
        }


        if (RaidShouldPause())
        {
            return;
        }

        m_projectiles.Update(deltaTime);

        DefenseSetup defender = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();

        List<Defender> defenders = defender.Defenders;

        // Each defender is updated first, and then every projectile it queued is handed to the
        // projectile manager in the same tick.
        for (int d = 0; d < defenders.Count; d++)
        {
            var defenderDef = defenders[d];
            defenderDef.RaidUpdate(deltaTime);

            while (defenderDef.HasProjectilesQueued())
            {
                Character.ProjectileSpawn projectile = defenderDef.DequeueProjectile();
                m_projectiles.Spawn(defenderDef, projectile.Target);
            }
        }

        if (m_audit.CurrentState != Raid.State.Inactive)
        {
            m_audit.Update(deltaTime);

            // Completing is only a signal; EndAudit moves the audit on to Complete.
            if (m_audit.CurrentState == Raid.State.Completing)
            {
                EndAudit(m_audit);
            }
            else if(m_audit.CurrentState == Raid.State.Raiding)
            {

                var cgm = ManagerCollection.Get<CurrencyGeneratorManager>();

                for (int i = 0; i < cgm.MaxGeneratorsPerGroup; i++)
                {
                    var cg  = cgm.GetGenerator(m_audit.Environment.Index, i);

                    // Rooms up to the one reached are switched off. With RoomIndexReached 1,
                    // generators 0 and 1 become inactive and 2 onward stay active.
                    cg.IsActive = (i > m_audit.RoomIndexReached);
                }
            }
        }

        // The PvP raid updates independently of the audit and ends synchronously through EndRaid.
        if (m_pvpRaid.CurrentState != Raid.State.Inactive)
        {
            m_pvpRaid.Update(deltaTime);
            if (m_pvpRaid.CurrentState == Raid.State.Completing)
            {
                EndRaid(m_pvpRaid);
            }
        }
    }

    public void AddTime(double deltaTime)
    {
    }

	/// <summary>
	/// Returns the runtime type name, so a subclass would report its own name.
	/// </summary>
	public string Id { get { return GetType().Name; } }

    /// <summary>
    /// The audit counter is stored under the key without the PVP prefix. LoadProfile reads back the
    /// same two keys.
    /// </summary>
    public void SaveProfile()
    {
        KeyValueStorage.SetValue("RaidManager_PVPRaidsWonThisPrestige", m_pvpRaidsWonThisPrestige);
        KeyValueStorage.SetValue("RaidManager_RaidsWonThisPrestige", m_auditRaidsWonThisPrestige);
    }


    public void LoadProfile()
    {
        // A missing key yields the default of 0.
        m_pvpRaidsWonThisPrestige = (int)KeyValueStorage.GetValue("RaidManager_PVPRaidsWonThisPrestige", 0);
        m_auditRaidsWonThisPrestige = (int)KeyValueStorage.GetValue("RaidManager_RaidsWonThisPrestige", 0);
    }

    public void PostLoadProfile()
    {
    }

    /// <summary>
    /// Also available from the inspector context menu. It forwards to the PvP raid only.
    /// </summary>
    [ContextMenu("SkipTimer")]
    public void SkipTimer()
    {
        if(m_pvpRaid != null)
        {
            m_pvpRaid.SkipTimer();
        }
    }

    /// <summary>
    /// Enumerator for raids, can include nulls to pad, and it clips the results on a state switch, so only for loops are allowed, nothing fancy.
    /// </summary>
    public struct SingleRaidEnumerator : IEnumerator<Raid>
    {
        private bool m_done;
        private Raid m_raid;
        private Raid.State? m_expectedState;

        public SingleRaidEnumerator(Raid raid, Raid.State? expectedState = null)
        {
            m_done = false; 
            m_raid = raid;
            m_expectedState = expectedState;
        }

        public Raid Current { get { return m_raid; } }

        public bool MoveNext()
        {
            // True only on the first call, and only when the raid is active and either no state
            // filter was given or its current state equals the filter. For example, a Raiding raid
            // filtered on Raiding yields once, while a Complete raid yields nothing.
            bool val = !m_done && IsActive(m_raid) && (!m_expectedState.HasValue || m_raid.CurrentState == m_expectedState.GetValueOrDefault() && m_expectedState.HasValue);
            m_done = true;
            return val;
        }

        public void Reset() { m_done = false; }
        object IEnumerator.Current { get { DKCLog.Warning("Accessed PredicateEnumerator using the IEnumerator interface!"); return Current; } }

        public void Dispose() { }
    }
}
