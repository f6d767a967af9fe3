/*
 * Routes raid events to one EnvironmentRaid per environment and drives the room-by-room effects of
 * a raid's progress. Initialise builds the EnvironmentRaid list and subscribes to raid, defense,
 * generator, prestige and environment events, and Shutdown removes the same handlers. Each raid
 * status update moves m_lastRoomDestroyedIndex up to the room the raid has reached, awarding keys
 * in PvP or destroying rooms in PvE. A PvP raid left with no defenders starts a coroutine that
 * scrolls the camera through the remaining rooms before calling QuickVictory.
 */
using System.Collections;
using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// Handles specific calls for the general RaidManager
/// For instance: a Raider being added to the right environment
/// </summary>
public class EnvironmentRaidManager : MonoBehaviour, IInitialised
{
    [SerializeField] private RaidLocators m_locators;
    /// <summary>
    /// One entry per generator group, and the list index is the environment index used by every
    /// handler below, so an index outside the list throws.
    /// </summary>
    private List<EnvironmentRaid> m_environmentRaids;
    private EnergyManager m_energyManager;
    /// <summary>
    /// Index of the last room already handled in the current raid. The status handler and the
    /// victory scroll share it so that no room is destroyed or rewarded twice.
    /// </summary>
    private int m_lastRoomDestroyedIndex = 0;

    /// <summary>
    /// True while VictoryScrollCoroutine runs, so repeated Rampaging updates start only one scroll.
    /// </summary>
    private bool m_victoryScroll = false;
    /// <summary>
    /// Seconds given to each camera move between rooms; a room's key is awarded once half of this
    /// has passed.
    /// </summary>
    [SerializeField] float m_victoryScrollTimePerRoom = 0.8f;
    [SerializeField] float m_victoryScrollWaitTimePerRoom = 0.11f;
    [SerializeField] float m_victoryScrollEndWaitTime = 1.5f;

    public RaidLocators RaidLocators => m_locators;

    public void Initialise()
    {
        m_energyManager = ManagerCollection.Get<EnergyManager>();
        var gMan = ManagerCollection.Get<CurrencyGeneratorManager>();

        // The list is sized and filled up front, so every environment index below
        // MaxGeneratorGroups has its EnvironmentRaid before any event arrives.
        m_environmentRaids = new List<EnvironmentRaid>(gMan.MaxGeneratorGroups);
        for (int i = 0; i < gMan.MaxGeneratorGroups; i++)
        {
            m_environmentRaids.Add(new EnvironmentRaid(this, i));
        }

        ManagerCollection.Get<RaidManager>().OnRaidStarted += HandleRaidStarted;
        ManagerCollection.Get<RaidManager>().OnRaidEnded += HandleRaidEnded;
        ManagerCollection.Get<RaidManager>().OnRaidCleanUp += HandleRaidCleanUp;
        ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated += HandleRaidStatusUpdated;
        ManagerCollection.Get<RaidManager>().OnProjectileAdded += HandleProjectileAdded;
        ManagerCollection.Get<RaidManager>().OnProjectileRemoved += HandleProjectileRemoved;
        ManagerCollection.Get<RaidManager>().OnProjectileImpactAdded += HandleProjectileImpactAdded;
        ManagerCollection.Get<RaidManager>().OnProjectileImpactRemoved += HandleProjectileImpactRemoved;

        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned += OnDefenderAssigned;
        ManagerCollection.Get<DefenseSetupManager>().OnTrapAssigned += OnTrapAssigned;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnGeneratorPurchased;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;

        EnvironmentManager.Instance.OnEnvironmentIndexChanged += OnEnvironmentIndexChanged;
    }
    /// <summary>
    /// Unsubscribes each handler Initialise added; the two lists must stay matched when an event is
    /// added.
    /// </summary>
    public void Shutdown()
    {
        ManagerCollection.Get<RaidManager>().OnRaidStarted -= HandleRaidStarted;
        ManagerCollection.Get<RaidManager>().OnRaidEnded -= HandleRaidEnded;
        ManagerCollection.Get<RaidManager>().OnRaidCleanUp -= HandleRaidCleanUp;
        ManagerCollection.Get<RaidManager>().OnRaidStatusUpdated -= HandleRaidStatusUpdated;
        ManagerCollection.Get<RaidManager>().OnProjectileAdded -= HandleProjectileAdded;
        ManagerCollection.Get<RaidManager>().OnProjectileRemoved -= HandleProjectileRemoved;
        ManagerCollection.Get<RaidManager>().OnProjectileImpactAdded -= HandleProjectileImpactAdded;
        ManagerCollection.Get<RaidManager>().OnProjectileImpactRemoved -= HandleProjectileImpactRemoved;

        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned -= OnDefenderAssigned;
        ManagerCollection.Get<DefenseSetupManager>().OnTrapAssigned -= OnTrapAssigned;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnGeneratorPurchased;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass -= OnPrestige;

        EnvironmentManager.Instance.OnEnvironmentIndexChanged -= OnEnvironmentIndexChanged;
    }

    #region Event handling
    private void HandleRaidStarted(Raid raid)
    {
        // Starts at -1 so that a raid reaching room 0 breaks nothing and reaching room 1 breaks
        // room 0.
        m_lastRoomDestroyedIndex = -1;
        m_environmentRaids[raid.Environment.Index].AddRaiders(raid);
    }
    
    private void HandleRaidEnded(Raid raid)
    {
    }

    private void HandleRaidCleanUp(Raid raid)
    {
        m_environmentRaids[raid.Environment.Index].CleanUpPostRaid();
    }

    private void HandleRaidStatusUpdated(Raid raid)
    {
        // PvP raids award keys per room. PvE raids, in the else branch, destroy rooms and do so
        // only in the Raiding state.
        if (raid.IsPvP())
        {
            if (raid.CurrentState == Raid.State.Rampaging)
            {
                // With no defenders left the raid reports Rampaging on every update, so the flag
                // keeps this to a single scroll.
                if (!m_victoryScroll)
                    StartCoroutine(VictoryScrollCoroutine(raid));
            }
            else
            {
                SingletonInstance<UserInterfaceManager>.Instance.PvPRaidUI.UpdateScore();

                // Rooms before the one reached count as destroyed, e.g. RoomIndexReached 3 means
                // rooms 0 to 2, one per point of the score.
                int totalRoomsDestroyed = raid.RoomIndexReached - 1;
                while (m_lastRoomDestroyedIndex < totalRoomsDestroyed)
                {
                    // Each room from the one after the last handled up to the one before the
                    // reached room gains its key. The argument is true when the energy manager
                    // says no more keys can be earned.
                    int roomToDestroy = m_lastRoomDestroyedIndex + 1;
                    RoomUI room = EnvironmentManager.Rooms.GetRoom(roomToDestroy);
                    if (room != null)
                    {
                        room.OnKeyGained(!m_energyManager.CanEarnMoreKeys());
                    }

                    // The index advances even when GetRoom returns null, so a missing room is
                    // skipped rather than retried.
                    m_lastRoomDestroyedIndex++;
                }
            }
        }
        else if (raid.CurrentState == Raid.State.Raiding)
        {
            // PVE Raids -- destroy rooms as raid proceeds
            int totalRoomsDestroyed = raid.RoomIndexReached - 1;
            // The sound plays at most once per update, however many rooms fall in it, and only
            // when the raided environment is the one on screen.
            if(m_lastRoomDestroyedIndex < totalRoomsDestroyed && EnvironmentManager.CurrentEnvironmentIndex == raid.Environment.Index)
            {
                ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidRoomDestroyed);
            }
            while (m_lastRoomDestroyedIndex < totalRoomsDestroyed)
            {
                int roomToDestroy = m_lastRoomDestroyedIndex + 1;
                RoomUI room = EnvironmentManager.Rooms.GetRoom(roomToDestroy);
                // Rooms are shown destroyed only when the raided environment is on screen. The
                // index below still advances, so later updates do not destroy those rooms again.
                if (room != null && EnvironmentManager.CurrentEnvironmentIndex == raid.Environment.Index)
                {
                    room.OnRoomDestroyed();
                }

                m_lastRoomDestroyedIndex++;
            }
        }
    }

    /// <summary>
    /// Scrolls from the first unhandled room to the last one and awards each room's key partway
    /// through its move. With a time per room of 0.8 seconds, the key comes once the lerp has run
    /// past 0.4 seconds. The second wait ends when the lerp stops or the elapsed time, carried over
    /// from the first loop, passes 0.8.
    /// </summary>
    private IEnumerator VictoryScrollCoroutine(Raid raid)
    {
        m_victoryScroll = true;
        var maxRooms = ManagerCollection.Get<CurrencyGeneratorManager>().MaxGeneratorsPerGroup;
        var lastDestroyedRoom = m_lastRoomDestroyedIndex + 1;
        for (int room = lastDestroyedRoom; room < maxRooms; room++)
        {
            yield return 0;
            EnvironmentManager.Instance.SmoothToRoom(room, m_victoryScrollTimePerRoom);
            float totalLerpTime = 0;
            while (EnvironmentManager.Instance.IsLerping)
            {
                if (totalLerpTime > m_victoryScrollTimePerRoom * 0.5f)
                    break;
                yield return 0;
                totalLerpTime += Time.deltaTime;
            }

            var destroyedRoom = EnvironmentManager.Rooms.GetRoom(room);
            if (destroyedRoom != null)
            {
                destroyedRoom.OnKeyGained(!m_energyManager.CanEarnMoreKeys());
                // Room indices start at 0, so destroying room 4 sets the score to 5.
                SingletonInstance<UserInterfaceManager>.Instance.PvPRaidUI.SetScore(room + 1);
            }

            while (EnvironmentManager.Instance.IsLerping)
            {
                if (totalLerpTime > m_victoryScrollTimePerRoom)
                    break;
                yield return 0;
                totalLerpTime += Time.deltaTime;
            }

            yield return new WaitForSeconds(m_victoryScrollWaitTimePerRoom);
        }

        // Marks every room as handled, so status updates that arrive after the scroll award
        // nothing more.
        m_lastRoomDestroyedIndex = maxRooms - 1;
        yield return new WaitForSeconds(m_victoryScrollEndWaitTime);
        // The raiders may have reached the end while the camera scrolled, which already ended the
        // raid; only a raid still rampaging is won here.
        if (raid.CurrentState == Raid.State.Rampaging)
        {
            raid.QuickVictory();
        }
        // Cleared only after the final wait and the possible QuickVictory, so no second scroll can
        // start before then.
        m_victoryScroll = false;
    }

    private void HandleProjectileAdded(Projectile projectile)
    {
        // Projectiles are routed by their own EnvironmentIndex, which need not be the environment
        // on screen.
        m_environmentRaids[projectile.EnvironmentIndex].AddProjectile(projectile);
    }

    private void HandleProjectileRemoved(Projectile projectile)
    {
        if (projectile.EnvironmentIndex >= m_environmentRaids.Count || projectile.EnvironmentIndex < m_environmentRaids.Count)
        {
            for (int i = 0; i < m_environmentRaids.Count; i++)
            {
                m_environmentRaids[i].RemoveProjectile(projectile);
            }
        }
        else
        {
            m_environmentRaids[projectile.EnvironmentIndex].RemoveProjectile(projectile);
        }
    }

    private void HandleProjectileImpactAdded(Projectile projectile, Vector3 spawnPosition)
    {
        m_environmentRaids[projectile.EnvironmentIndex].AddProjectileImpact(projectile, spawnPosition);
    }

    private void HandleProjectileImpactRemoved(RaidProjectileImpact projectile)
    {
        m_environmentRaids[projectile.EnvironmentIndex].RemoveProjectileImpact(projectile);
    }

    /// <summary>
    /// A negative EnvironmentIndex is logged and ignored instead of being used as an index; any
    /// other value must be below the environment count.
    /// </summary>
    public void AddSpellVisual(SpellVisual visual)
    {
        if (visual.EnvironmentIndex < 0)
        {
            DKCLog.Debug("Adding -1 SpellVisual. This is likely a pet spell -- ignoring");
            return;
        }
        m_environmentRaids[visual.EnvironmentIndex].AddSpellVisual(visual);
    }

    public void RemoveSpellVisual(SpellVisual visual)
    {
        if (visual.EnvironmentIndex < 0)
        {
            DKCLog.Debug("Removing -1 SpellVisual. This is likely a pet spell -- ignoring");
            return;
        }
        m_environmentRaids[visual.EnvironmentIndex].RemoveSpellVisual(visual);
    }

    /// <summary>
    /// Out-of-range indices are ignored here without a log.
    /// </summary>
    public void CleanUpForPvP(int environmentIndex)
    {
        if (environmentIndex >= 0 && environmentIndex < m_environmentRaids.Count)
        {
            m_environmentRaids[environmentIndex].CleanUpForPvP();
        }
    }

    /// <summary>
    /// Refreshes the defenders of the new current environment, shows only its EnvironmentRaid and
    /// hides the others, then resets the animation of every one of the MaxGeneratorsPerGroup room
    /// slots. GetRoom is not null-checked here.
    /// </summary>
    private void OnEnvironmentIndexChanged()
    {
        int currentEnvironmentIndex = EnvironmentManager.CurrentEnvironmentIndex;

        m_environmentRaids[currentEnvironmentIndex].RefreshDefendersInEnvironment();
        
        for(int i = 0; i < m_environmentRaids.Count; ++i)
        {
            bool enabled = (i == currentEnvironmentIndex);
            m_environmentRaids[i].Show(enabled);
        }

        CurrencyGeneratorManager genManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        for (int roomIndex = 0; roomIndex < genManager.MaxGeneratorsPerGroup; ++roomIndex)
        {
            EnvironmentManager.Rooms.GetRoom(roomIndex).ResetAnimation();
        }
    }

    /// <summary>
    /// Only the environment on screen is refreshed; OnEnvironmentIndexChanged refreshes the others
    /// when they become current.
    /// </summary>
    private void OnGeneratorPurchased(CurrencyGenerator generator, int increase)
    {
        int currentEnvironment = EnvironmentManager.CurrentEnvironmentIndex;
        m_environmentRaids[currentEnvironment].RefreshDefendersInEnvironment();
    }

    private void OnPrestige()
    {
        for (int i = 0; i < m_environmentRaids.Count; i++)
        {
            m_environmentRaids[i].CleanUpAfterPrestige();
        }
    }

    /// <summary>
    /// Null defenders and negative environment indices are ignored, and roomIndex is passed on
    /// unchecked.
    /// </summary>
    private void OnDefenderAssigned(Defender defender, int environmentIndex, int roomIndex)
    {
        if (defender == null)
            return;

        if (environmentIndex >= 0)
        {
            DKCLog.Debug("Creating defender sprite " + defender.Id);
            m_environmentRaids[environmentIndex].UpdateDefender(defender, roomIndex);
        }
    }

    /// <summary>
    /// Follows the same null and negative-index rules as OnDefenderAssigned.
    /// </summary>
    private void OnTrapAssigned(Trap trap, int environmentIndex, int roomIndex)
    {
        if (trap == null)
            return;

        if (environmentIndex >= 0)
        {
            m_environmentRaids[environmentIndex].UpdateTrap(trap, roomIndex);
        }
    }

    #endregion
}
