/*
 * Runs one player-versus-player attack, from matchmaking through to results. GoRaiding copies the
 * chosen attackers and spell cards, gets either a scripted intro bot or server opponents, picks
 * one at random, loads that opponent's dungeon in place of the local one and starts the raid
 * through RaidManager. The end of the raid arrives through the OnRaidEnded subscription, which
 * runs EndResultsCoroutine to show results and experience, submit the score and restore the local
 * dungeon. Progress is published through ChangeState and StateChanged, and GoRaiding refuses to
 * start unless the state is Nothing. LoadData must run before bots, level offsets or experience
 * values are used, and intro bot progress persists through SaveProfile and LoadProfile.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using Clicker.Core;
using UnityEngine;
using MelriLor.Core.Storage;

/// <summary>
/// The pvpManager handles the generating of a dungeon based on a user fetched from the server.
/// </summary>
public sealed class PVPAttackRaidManager : MonoBehaviour, IProfileDelegate, IDataLoadable
{
    #region PVP
	public const float ATTACK_RAID_TIME_LIMIT = 120;

    /// <summary>
    /// Invoked with the new state on every ChangeState call; may be null when nobody listens.
    /// </summary>
    public System.Action<State> StateChanged;
	
    /// <summary>
    /// Opponent list from the last matchmaking attempt; a null or empty match list counts as a
    /// failed attempt.
    /// </summary>
    private EventService.GetOpponentsResult m_currentOpponents;
	/// <summary>
	/// Opponent chosen for the current raid; read by the name, level and results code, and cleared
	/// by EndResultsCoroutine once results finish.
	/// </summary>
	private LeaderboardEntry m_selectedOpponent;
    /// <summary>
    /// Nothing means idle; the enum order matters because GetOpponentName and GetOpponentLevel
    /// compare states with greater-than.
    /// </summary>
    private State m_state = State.Nothing;
    private EventService m_eventService;
    /// <summary>
    /// Event the opponent was found for; passed on when the score is submitted and reset to 0
    /// afterwards.
    /// </summary>
    private long m_eventId;
    private PvPRaidSetup m_raidSetup;
    private Raid m_raid;
    /// <summary>
    /// Set by Forfeit and cleared at the start of each GoRaiding; when set, EndResultsCoroutine
    /// skips bot progress, results and score submission.
    /// </summary>
    private bool m_forfeit = false;
	/// <summary>
	/// Position in m_botData of the next scripted intro opponent; advanced only after a
	/// non-forfeited PvP raid and persisted by SaveProfile.
	/// </summary>
	private int m_introBotIndex = 0;
	/// <summary>
	/// True once every intro bot has been fought or SkipBots ran; after that, GoRaiding always
	/// matchmakes through the server.
	/// </summary>
	private bool m_isBotsDone;
	/// <summary>
	/// Filled by LoadData.
	/// </summary>
	private PVPRaidBotDatabase m_botData;
	private PVPDefenseLevelOffsetDatabase m_levelOffsetData;
	private PlayerLevelRestrictionValues m_playerLevelRestrictions;

    /// <summary>
    /// Private copies of the caller's selections, so later changes to the caller's lists do not
    /// reach the running raid.
    /// </summary>
    private List<Character> m_selectedMonsters = new List<Character>();
    private List<SpellCard> m_selectedSpellCards = new List<SpellCard>();

    public State CurrentState
    {
        get { return m_state; }
    }

	public bool IsBotsDone
	{
		get { return m_isBotsDone; }
	}

	public bool DidForfeit { get { return m_forfeit; } }

    /// <summary>
    /// Must be called before GoRaiding, which sends its energy and opponent requests through this
    /// service.
    /// </summary>
    public void Initialise(EventService eventService)
    {
        m_eventService = eventService;
    }

    public void Shutdown()
    {
    }

    /// <summary>
    /// Returns an empty string until the state passes SelectingOpponent, so the name is blank
    /// during matchmaking and while the opponent is being picked.
    /// </summary>
    public string GetOpponentName()
    {
		string name = string.Empty;
        if (m_state > State.SelectingOpponent && m_selectedOpponent != null)
        {
			name = m_selectedOpponent.alias ?? string.Empty;
        }

        return name;
    }

    /// <summary>
    /// Falls back to level 1 under the same state rule as GetOpponentName.
    /// </summary>
    public int GetOpponentLevel()
    {
        int level = 1;
        if ( m_state > State.SelectingOpponent && m_selectedOpponent != null)
        {
            level = m_selectedOpponent.u.level;
        }

        return level;
    }

    /// <summary>
    /// Unlike the two getters above, this checks only that an opponent is selected, not the state.
    /// </summary>
    public bool IsOpponentSubscribed
    {
        get { return m_selectedOpponent != null ? m_selectedOpponent.IsSubscriber : false; }
    }

    /// <summary>
    /// True from Matchmaking until the state returns to Nothing, including while results are
    /// displayed.
    /// </summary>
    public bool IsRaiding()
    {
        return m_state != State.Nothing;
    }

    /// <summary>
    /// The flag is set before EndRaid so that EndResultsCoroutine, when it runs for this raid, sees
    /// the forfeit and skips scoring; when no PvP raid is active, only the flag changes.
    /// </summary>
    public void Forfeit()
    {
        m_forfeit = true;

        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        PVPRaid currentRaid = raidManager.GetCurrentPvPRaid();
        if (RaidManager.IsActive(currentRaid))
        {
            raidManager.EndRaid(currentRaid);
        }
    }

    /// <summary>
    /// Coroutine that runs from matchmaking up to the start of the raid. If the raid starts, it
    /// exits in the Raiding state and leaves the selections and opponent in place for
    /// EndResultsCoroutine. On any failure it falls through to the end, closes the matchmaking
    /// popup, shows the PvP hub and returns to Nothing. A call while not idle, or with no monsters,
    /// only logs a warning.
    /// </summary>
    public IEnumerator GoRaiding(long eventID, List<Character> selectedMonsters, List<SpellCard> spellCards)
    {
        if (IsRaiding())
        {
            DKCLog.Warning("Tried to go raiding when already raiding.");
            yield break;
        }

        if (selectedMonsters.Count == 0)
        {
            DKCLog.Warning("Tried to go raiding with no monsters selected.");
            yield break;
        }

        m_forfeit = false;
        m_selectedMonsters.Clear();
        m_selectedMonsters.AddRange(selectedMonsters);
        // From here on, both the parameter and the field refer to the private copy.
        selectedMonsters = m_selectedMonsters;
        m_selectedSpellCards.Clear();
        m_selectedSpellCards.AddRange(spellCards);
        spellCards = m_selectedSpellCards;

        ChangeState(State.Matchmaking);

        var sceneTransition = ManagerCollection.Get<SceneTransitionManager>();
        yield return StartCoroutine(sceneTransition.LoadPopupAysnc(PopupType.PvPMatchmaking));
        
        // We may have been forced off line.  So reconnect before proceeding with opponent calls
        if (!ManagerCollection.Get<OnlineServiceManager>().IsDedicatedServerConnected())
        {
            yield return App.AttemptReconnect();
        }
        
        // Power levels are taken before any opponent is loaded; they are summed later into
        // AttackerPowerLevel.
        int selectedMonstersPowerLevel = Mathf.RoundToInt(PowerLevel.CalculateForAttackers(m_selectedMonsters));
        int selectedSpellCardsPowerLevel = Mathf.RoundToInt(PowerLevel.CalculateForSpellCards(m_selectedSpellCards));

        // give player X number of intro pre-genned bot users
        bool opponentIsBot = false;
        // The bot path is taken while bot data is loaded, bots are not marked done and an unused
        // definition remains; for example, with three definitions and index 1, the second
        // definition is fought.
        if (m_botData != null && !m_isBotsDone && m_introBotIndex < m_botData.Count)
        {
            int secondsToWait = ManagerCollection.Get<EnergyManager>().CooldownSeconds;

            // set up a holding couroutine to short circuit energy that is used by the bots
            var request = m_eventService.SetEnergy(eventID, secondsToWait);
            // If this energy request fails, the empty result set below makes the raid abort with
            // the 'Failed to get opponents' warning.
            yield return StartCoroutine(request.RetryableWait());

            if (request.IsSuccessful)
            {
                opponentIsBot = true;
                m_currentOpponents = new EventService.GetOpponentsResult();
                m_currentOpponents.Matches = new List<LeaderboardEntry>();
                PVPRaidBotDefinition botDef = m_botData[m_introBotIndex];
                // A bot produces a one-entry match list, so the random pick below always chooses
                // it.
                m_currentOpponents.Matches.Add(CreateLeaderboardEntryForBot(botDef, m_selectedMonsters));

                // make sure local energy instance knows
                EnergyManager localEnergyManager = ManagerCollection.Get<EnergyManager>();
                if (localEnergyManager != null)
                {
                    localEnergyManager.ParseEnergyRequest(request.Request);
                }

                ManagerCollection.Get<LeaderboardEventManager>().isNufBattle = true;
            }
            else
            {
                m_currentOpponents = new EventService.GetOpponentsResult();
            }
        }
        else
        {
            yield return MatchMakeNewOpponent(eventID);
            ManagerCollection.Get<LeaderboardEventManager>().isNufBattle = false;
        }

        if (m_currentOpponents.Matches != null && m_currentOpponents.Matches.Count > 0)
        {
            m_eventId = eventID;
            ChangeState(State.SelectingOpponent);

            // Unity's integer Random.Range excludes the upper bound, so with 3 matches the index
            // is 0, 1 or 2.
            int opponent = Random.Range(0, m_currentOpponents.Matches.Count);
            m_selectedOpponent = m_currentOpponents.Matches[opponent];

            AppServer.UserState opponentUserState = m_selectedOpponent.u;
            // Pads the opponent's room-level grid to the local generator layout before the dungeon
            // is loaded from it.
            TouchUpUserData(m_selectedOpponent, m_selectedMonsters);

            ManagerCollection.Get<CharacterManager>().SaveProfile();

            // load the selected defenders

            m_raidSetup = new PvPRaidSetup();
            m_raidSetup.OpponentLevel = opponentUserState.level;
            m_raidSetup.AttackerLevel = ManagerCollection.Get<PlayerLevel>().DetermineLevel();
            CurrencyGeneratorManager generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
            m_raidSetup.NumberOfUnlockedRooms = generatorManager.MaxGeneratorsPerGroup; // HACK this assumes everyone is on the first floor!!
            m_raidSetup.AttackerPowerLevel = selectedMonstersPowerLevel + selectedSpellCardsPowerLevel;
            m_raidSetup.OpponentName = m_selectedOpponent.alias;
            m_raidSetup.TimeLimit = ManagerCollection.Get<DatabaseManager>().PVPRaidValues.RaidTimeSeconds;
            m_raidSetup.OpponentFaction = m_selectedOpponent.faction;
            

            ManagerCollection.Get<LeaderboardEventManager>().OnPVPMatchUp();

            #region runthrough

            // The state moves past SelectingOpponent here, so the opponent name and level getters
            // start returning the selected values.
            ChangeState(State.GoingToOpponentDungeon);
            // Swaps the shared character, defense, artifact and environment managers over to the
            // opponent's data; every failure branch below calls RestoreLocalDungeon to swap them
            // back.
            bool loadedSuccessfully = LoadRemoteDungeonAndSelectRaidEnvironment(opponentUserState, m_raidSetup);
            if (loadedSuccessfully)
            {
                // Tier-based level boosts apply only to server opponents; intro bots keep the
                // levels from their definition.
                if (!opponentIsBot)
                {
                    int localPlayerTier = LeaderboardEventManagerUtilities.GetLocalPlayerCurrentTierID();
                    ModifyDefenderLevels( localPlayerTier );
                }

                // OpponentPowerLevel is the rounded power of the whole loaded defense setup, so 0
                // means there is nothing to raid and the raid is not started.
                if (m_raidSetup.OpponentPowerLevel > 0)
                {
                    // The opponent defense setup is inactive while the matchmaking popup is open;
                    // it is reactivated once the popup closes, before the defenders are told the
                    // raid started.
                    ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OpponentPvPDefense).Active = false;

                    PVPMatchmakingPopup popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PVPMatchmakingPopup>();
                    if (popup != null)
                    {
                        popup.Populate(m_raidSetup, m_selectedOpponent);
                        yield return popup.WaitForClose();
                    }

                    ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OpponentPvPDefense).Active = true;

                    NotifyDefendersOfRaidStarted();

                    RaidManager raidManager = ManagerCollection.Get<RaidManager>();
                    m_raid = raidManager.StartPvPRaid(m_raidSetup, m_selectedMonsters, m_selectedSpellCards);
                    if (m_raid != null)
                    {
                        // HandleRaidEnded removes itself on its first call, so this subscription
                        // lasts for one raid.
                        raidManager.OnRaidEnded += HandleRaidEnded;

                        EnvironmentManager.Instance.JumpToRoom(-1);

                        ChangeState(State.Raiding);
                        yield break; // Yield back to game logic while the raid plays out
                    }
                    else
                    {
                        RestoreLocalDungeon();
                        DKCLog.Error("Failed to start PVP raid!");
                    }
                }
                else
                {
                    RestoreLocalDungeon();
                    DKCLog.Error("Opponent had no raidable dungeons!");
                }
            }
            else
            {
                RestoreLocalDungeon(); // incase the load local section of LoadRemoteDungeonAndSelectRaidEnvironment didn't complete
                DKCLog.Error("Failed to load remote dungeon!");
            }

            #endregion // runthrough
        }
        else
        {
            DKCLog.Warning("Failed to get opponents");
        }

        // Closes the matchmaking popup opened at the start and returns the player to the hub.
        ManagerCollection.Get<SceneTransitionManager>().ClosePopupOrSection(PopupType.PvPMatchmaking);
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PvPHub);

        // Only do these if we didn't successfully kick off the raid, handled in HandleRaidEnded
        m_selectedMonsters.Clear();
        ChangeState(State.Nothing);
    }

    /// <summary>
    /// Requests opponents for the event, passing the energy cooldown, both factions and the
    /// underdog and uppercat flags, and keeps only the entries MassageUserData accepts. On failure,
    /// m_currentOpponents becomes an empty result, which GoRaiding reports as no opponents.
    /// </summary>
    public IEnumerator MatchMakeNewOpponent(long eventID)
    {
        int cooldownSeconds = ManagerCollection.Get<EnergyManager>().CooldownSeconds;
        bool againstSelf = false;
        
        var factionsManager = ManagerCollection.Get<FactionsManager>();
        var schoolRanksManager = ManagerCollection.Get<SchoolRankManager>();
        int playerFaction = (int)factionsManager.GetFaction();
        int enemyFaction = (int)factionsManager.GetRaidFaction();
        bool isUnderdog = schoolRanksManager.GetUnderdogState(playerFaction);
        bool isUppercat = schoolRanksManager.GetUppercatState(enemyFaction);

        var request = m_eventService.GetOpponents(eventID, cooldownSeconds, playerFaction, enemyFaction, againstSelf, isUnderdog, isUppercat);
        yield return StartCoroutine(request.RetryableWait());

        if (request.IsSuccessful)
        {
            // make sure local energy instance knows
            EnergyManager localEnergyManager = ManagerCollection.Get<EnergyManager>();
            if (localEnergyManager != null)
            {
                localEnergyManager.ParseEnergyRequest(request.Request);
            }

            m_currentOpponents = request.Data;

			if (m_currentOpponents.Matches != null)
			{
				// Walks backwards so RemoveAt does not shift entries that have not been checked
				// yet.
				for (int i = m_currentOpponents.Matches.Count - 1; i >= 0 ; i--)
				{
					if (MassageUserData(m_currentOpponents.Matches[i], m_selectedMonsters) == false)
					{
						m_currentOpponents.Matches.RemoveAt(i);
					}
				}
			}
        }
        else
        {
            m_currentOpponents = new EventService.GetOpponentsResult();
        }
    }

    /// <summary>
    /// Makes the opponent PvP defense setup active, then loads the opponent state into the
    /// character manager, that setup, the artifact manager and finally the environment manager. It
    /// fills EnvironmentIndex and OpponentPowerLevel on the setup object passed in before the
    /// environment load receives it. Returns false if the artifact or environment load fails, or on
    /// any exception, which is logged and recorded with Crashlytics. Data loaded before a failure
    /// stays in place for the caller to restore.
    /// </summary>
    private static bool LoadRemoteDungeonAndSelectRaidEnvironment(AppServer.UserState opponentUserState, PvPRaidSetup pvpRaidState)
    {
        const int invalidRaidableEnvironmentIndex = -1;

        bool result;
        try
        {
            DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
            defenseSetupManager.ChangeActiveSetupType(DefenseSetupType.OpponentPvPDefense);

            ManagerCollection.Get<CharacterManager>().LoadRemoteDungeon(opponentUserState);

            DefenseSetup pvpDefenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
            pvpDefenseSetup.LoadRemoteDungeon(opponentUserState);

            bool artifactManagerLoadedSuccessfully = ManagerCollection.Get<ArtifactManager>().LoadRemoteDungeon(opponentUserState);
            if (!artifactManagerLoadedSuccessfully)
            {
                return false;
            }

            float maximumPowerLevel = 0.0f;

            int raidableEnvironmentIndex = invalidRaidableEnvironmentIndex;

            // The opponent's own dloc is used as is; only -1 triggers the search below.
            raidableEnvironmentIndex = opponentUserState.dloc;

            // Picks the location with the highest defense power; ties keep the lower index, and if
            // every location has power 0 the index stays -1. For example, powers 10, 25 and 25
            // give index 1.
            if (raidableEnvironmentIndex == -1)
            {
                // No source provided a raidable dungeon, pick the location with the highest power level
                CurrencyGeneratorManager generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
                for (int locationIndex = 0; locationIndex < generatorManager.MaxGeneratorGroups; ++locationIndex)
                {
                    float locationPowerLevel = pvpDefenseSetup.CalculatePowerLevelForLocation(locationIndex, Character.Side.Defense);
                    if (locationPowerLevel > maximumPowerLevel)
                    {
                        raidableEnvironmentIndex = locationIndex;
                        maximumPowerLevel = locationPowerLevel;
                    }
                }
            }

            // The per-location maximum is replaced by the power of the whole setup, and that is
            // what OpponentPowerLevel reports.
            maximumPowerLevel = PowerLevel.CalculateForSetup(DefenseSetupType.OpponentPvPDefense, Character.Side.Defense);

            pvpRaidState.EnvironmentIndex = raidableEnvironmentIndex;
            pvpRaidState.OpponentPowerLevel = Mathf.RoundToInt(maximumPowerLevel);

            bool environmentManagerLoadedSuccessfully = EnvironmentManager.Instance.LoadRemoteDungeon(opponentUserState, pvpRaidState);
            if (!environmentManagerLoadedSuccessfully)
            {
                return false;
            }

            result = true;
        }
        catch (System.Exception exception)
        {
            DKCLog.Exception(exception);
            Fabric.Crashlytics.Crashlytics.RecordCustomException("LoadRemoteDungeonException", exception.Message, exception.StackTrace);
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Undoes LoadRemoteDungeonAndSelectRaidEnvironment: restores artifact and character data,
    /// unloads the opponent setup, makes the own defense setup active again and restores the
    /// environment. It is also called after partial loads; exceptions are logged and recorded
    /// rather than thrown.
    /// </summary>
    private static void RestoreLocalDungeon()
    {
        try
        {
            DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
            DefenseSetup pvpDefenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);

            ManagerCollection.Get<ArtifactManager>().RestoreLocalDungeon();

            ManagerCollection.Get<CharacterManager>().RestoreLocalDungeon();

            pvpDefenseSetup.UnloadRemoteDungeon();

            defenseSetupManager.ChangeActiveSetupType(DefenseSetupType.OwnAuditDefense);

            EnvironmentManager.Instance.RestoreLocalDungeon();
        }
        catch (System.Exception exception)
        {
            DKCLog.Exception(exception);
            Fabric.Crashlytics.Crashlytics.RecordCustomException("RestoreLocalDungeonException", exception.Message, exception.StackTrace);
        }
    }

    /// <summary>
    /// Unsubscribes before starting the results coroutine, so this handler runs once per
    /// subscription.
    /// </summary>
    void HandleRaidEnded(Raid raid)
    {
        ManagerCollection.Get<RaidManager>().OnRaidEnded -= HandleRaidEnded;
        StartCoroutine(EndResultsCoroutine(raid));
    }

    /// <summary>
    /// Handles the end of a raid. For the raid this manager started, when not forfeited, it
    /// advances the intro bot index, builds a PvPAttackResult from the opponent setup and the
    /// raiding party, and waits for reporting to finish. Either way that raid then restores the
    /// local dungeon, resubmits the dungeon state and shows the hub. Any other raid only restores
    /// the local dungeon. In all cases the raid is cleaned up and the per-raid fields return to
    /// idle.
    /// </summary>
    public IEnumerator EndResultsCoroutine(Raid raid)
    {
        if (raid == m_raid && raid.IsPvP())
        {
            if (!m_forfeit)
            {
                // Counts this fight against the intro bots whether or not the opponent was a bot;
                // for example, with three definitions, finishing at index 2 moves it to 3 and
                // marks bots done.
                if (m_introBotIndex < m_botData.Count)
                {
                    m_introBotIndex++;
                    if (m_introBotIndex >= m_botData.Count)
                    {
                        m_isBotsDone = true;
                    }
                }

                DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
                DefenseSetup defenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
                List<Defender> defenders = defenseSetup.Defenders;

                PvPAttackResult result = new PvPAttackResult();
                result.SetValuesFromDefender(m_selectedOpponent);
                result.Location = m_raidSetup.EnvironmentIndex;
                // RoomIndexReached is clamped so a negative value scores 0.
                result.AttackScore = Mathf.Max(raid.RoomIndexReached, 0);
                result.DefenderPowerLevel = m_raidSetup.OpponentPowerLevel;
                result.AttackerPowerLevel = m_raidSetup.AttackerPowerLevel;
                // Only defenders in the raided location are counted, so defenders placed elsewhere
                // in the opponent's dungeon are left out.
                result.DefenderCasualties = DeadDefenderCount(defenders, m_raidSetup.EnvironmentIndex);
                result.TotalDefenders = TotalDefenderCount(defenders, m_raidSetup.EnvironmentIndex);
                result.AttackerCasualties = raid.RaidingParty.DeadRaiders.Count;
                // Total attackers is the number of dead plus alive raiders at the end of the raid.
                result.TotalAttackers = result.AttackerCasualties + raid.RaidingParty.AliveRaiders.Count;
				result.AttackerMonsterID = ManagerCollection.Get<CharacterManager>().GetAvatarMonsterID(result.Location);
                ManagerCollection.Get<SchoolRankManager>().conqueredRooms = result.AttackScore;

                // Keep in seperate coroutine so we can call back with status when the commit to the server is complete
                yield return StartCoroutine(SendResultsAndDisplaySummaryCoroutine(result));
                // restore local dungeon outside of SendResultsAndDisplaySummaryCoroutine
            }

            // Restoring happens only after results, experience and submission are done, so the
            // opponent dungeon stays loaded behind the results popups.
            RestoreLocalDungeon();

            ManagerCollection.Get<OnlineServiceManager>().SubmitDungeonState(Faction.Null);
            ManagerCollection.Get<SpellCardManager>().ResetSpellEffects();
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PvPHub);
        }
        else
        {
            RestoreLocalDungeon();
        }

        ManagerCollection.Get<RaidManager>().CleanUpPvPRaid(raid);

        m_raidSetup = null;
        m_eventId = 0;
        m_selectedMonsters.Clear();
        m_selectedOpponent = null;
        ChangeState(State.Nothing);
    }

    /// <summary>
    /// Counts the defenders in the given location whose health is 0 or below.
    /// </summary>
    private static int DeadDefenderCount(List<Defender> defenders, int locationIndex)
    {
        int count = 0;
        for (int i = 0; i < defenders.Count; ++i)
        {
            Defender defender = defenders[i];
            if (defender.EnvironmentIndex == locationIndex && defender.Health <= 0)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Same location filter as DeadDefenderCount, without the health check.
    /// </summary>
    private static int TotalDefenderCount(List<Defender> defenders, int locationIndex)
    {
        int count = 0;
        for (int i = 0; i < defenders.Count; ++i)
        {
            Defender defender = defenders[i];
            if (defender.EnvironmentIndex == locationIndex)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Appends one health fraction per selected monster, in the same order, taken from the first
    /// alive raider, or else the first dead raider, whose Definition equals the monster's. Two
    /// monsters sharing a definition therefore map to the same raider. When no raider matches, it
    /// appends 1.0 and logs an error, so exactly selectedMonsters.Count values are added.
    /// </summary>
    private static void StoreHealthPercentage(List<float> raiderDamageResult, List<Character> selectedMonsters, Raid raid)
    {
        for (int i = 0; i < selectedMonsters.Count; ++i)
        {
            Character selectedMonster = selectedMonsters[i];

            Raider raider = null;
            // Monster was stored in list, need to find raider to get damage results
            // Find for alive raiders first
            for (int j = 0; j < raid.RaidingParty.AliveRaiders.Count; ++j)
            {
                Raider definitionCheck = raid.RaidingParty.AliveRaiders[j];
                if (definitionCheck.Definition == selectedMonster.Definition)
                {
                    raider = definitionCheck;
                    break;
                }
            }

            if (raider == null)
            {
                // Cant find a match in alive list so search through dead raiders
                for (int j = 0; j < raid.RaidingParty.DeadRaiders.Count; ++j)
                {
                    Raider definitionCheck = raid.RaidingParty.DeadRaiders[j];
                    if (definitionCheck.Definition == selectedMonster.Definition)
                    {
                        raider = definitionCheck;
                        break;
                    }
                }
            }

            // The check below should never fail since its just gathering info about the returned raid
            if (raider != null)
            {
                // Example: health 30 of 120 gives 0.25.
                float raiderSurvivingPercentage = (float)raider.Health / (float)raider.MaxHealth;
                raiderDamageResult.Add(raiderSurvivingPercentage);
            }
            else
            {
                // Error, didnt find a match in raid
                raiderDamageResult.Add(1.0f); // push back a default value
                DKCLog.Error("Missing raider on return");
            }
        }
    }

    /// <summary>
    /// Entry i of raiderHPPercent must belong to monster i, as StoreHealthPercentage produces, and
    /// the list must be at least as long as selectedMonsters.
    /// </summary>
    private static void ApplyHealth(List<Character> selectedMonsters, List<float> raiderHPPercent)
    {
        for (int i = 0; i < selectedMonsters.Count; ++i)
        {
            Character character = selectedMonsters[i];
            float hitPointPercentage = raiderHPPercent[i];
            // Damage brings current health down to floor(MaxHealth * fraction): with MaxHealth
            // 100, Health 90 and fraction 0.37, the target is 37, so 53 damage is dealt. A
            // character already below the target gets negative damage.
            int damage = character.Health - Mathf.FloorToInt(character.MaxHealth * hitPointPercentage);
            character.Damage(new DamageInfo(damage, DamageType.None));
        }
    }

    /// <summary>
    /// Shows results and experience, then submits the score. Raid-result input is blocked for one
    /// second and until the results popup has loaded; the state becomes DisplayingRaidResults after
    /// that pause. A win needs a local score strictly higher than the remote one, so a tie counts
    /// as a loss for both the lifetime statistic and the submitted result.
    /// </summary>
    private IEnumerator SendResultsAndDisplaySummaryCoroutine(PvPAttackResult result)
    {

        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.RaidResults);
        yield return new WaitForSeconds(1.0f);
        ChangeState(State.DisplayingRaidResults);

        PVPResultPlayerPopulator.Result localResult = default(PVPResultPlayerPopulator.Result);
        PVPResultPlayerPopulator.Result remoteResult = default(PVPResultPlayerPopulator.Result);
        result.GetPlayerResults(out localResult, out remoteResult);

		ManagerCollection.Get<LifetimeStats>().OnPVPRaidComplete(localResult.Score > remoteResult.Score);

        var sceneTransition = ManagerCollection.Get<SceneTransitionManager>();
        yield return StartCoroutine(sceneTransition.LoadPopupAysnc(PopupType.PvPAttackResults));

        // Fixed Bug 15022: Battle statistics will expire and the result button is greyed out
        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.RaidResults);

        AttackResultsPopup attackResultsPopup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<AttackResultsPopup>();
        if (attackResultsPopup != null)
        {
            attackResultsPopup.Populate(localResult, remoteResult);
            yield return attackResultsPopup.WaitForClose();
        }

        // Read after the popup closes; m_selectedOpponent is cleared only after this coroutine
        // returns to EndResultsCoroutine.
        long opponentId = m_selectedOpponent.id;
        bool pvpWon = localResult.Score > remoteResult.Score;

        // reset energy
        ManagerCollection.Get<EnergyManager>().FinishPVP(true);

        if (ManagerCollection.Get<EnergyManager>().CanGainExp)
        {
            yield return StartCoroutine(sceneTransition.LoadPopupAysnc(PopupType.ExpGained));
            ExpGainedPopup expPopup = sceneTransition.GetCurrentPopup<ExpGainedPopup>();

            // add xp
			UpdatePlayerExp(pvpWon, m_playerLevelRestrictions.ExpGainWin, m_playerLevelRestrictions.ExpGainLose);

            if (expPopup != null)
            {
                expPopup.Populate();
                yield return expPopup.WaitForClose();
            }
        }
        else
        {
            Log.Debug("PVPAttackRaidManager::SendResultsAndDisplaySummaryCoroutine: Will not gain exp");
        }

        // submit score
        yield return StartCoroutine(ManagerCollection.Get<LeaderboardEventManager>().SubmitAttackResultCoroutine(m_eventId, opponentId, result.AttackScore, result.AttackerPowerLevel, result.DefenderPowerLevel, result.AttackerCasualties, result.DefenderCasualties, result.TotalAttackers, result.TotalDefenders, result.Location, result.AttackerMonsterID, pvpWon, m_playerLevelRestrictions.ExpGainWin, m_playerLevelRestrictions.ExpGainLose));
    }

	/// <summary>
	/// Adds expWin or expLose to the player level and records the gain with the energy manager, but
	/// only while CanGainExp is true; otherwise it only logs.
	/// </summary>
	private void UpdatePlayerExp(bool attackWon, int expWin, int expLose)
	{
		EnergyManager em = ManagerCollection.Get<EnergyManager>();
		if (em.CanGainExp)
		{
			ManagerCollection.Get<PlayerLevel>().AddXP(attackWon == true ? expWin : expLose);
			em.GainExp(true);
		}
		else
		{
			Log.Debug("LeaderboardEventManager::UpdatePlayerExp: max exp gained today");
		}
	}

	/// <summary>
	/// Builds a leaderboard entry for an intro bot with zeroed ids, the bot's localised name, its
	/// rank and the Easy bot type; GenerateUserDataForBot then fills the user data from the bot
	/// definition.
	/// </summary>
	private LeaderboardEntry CreateLeaderboardEntryForBot(PVPRaidBotDefinition bot, List<Character> raiders)
	{
		LeaderboardEntry botEntry = new LeaderboardEntry(0, 0, string.Empty, 0, 1);

		// A missing name key falls back to the fixed key shown, which still goes through
		// translation.
		string playerName = bot.PlayerNameKey ?? "John"; // John is a default player name
		botEntry.alias = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(playerName);
		botEntry.rank = bot.LeaderboardRank;
        botEntry.bot_type = BotType.Easy;

		// create the userdata from the player levels and artifacts
		GenerateUserDataForBot(botEntry, raiders, bot);

		return botEntry;
	}

	/// <summary>
	/// checks that the user data exists and generates it if not (BOTS usage) - decodes it if so
	/// </summary>
	/// <param name="match"></param>
	private bool MassageUserData(LeaderboardEntry match, List<Character> raiders)
	{
		// Entries with no user data, or marked as a bot, get generated data and are always kept;
		// real users are kept only if CharacterManager accepts their monsters.
		bool userIsValid = false;

		if (match.u == null || match.bot_type != BotType.None)
		{
			GenerateUserDataForBot(match, raiders);
			userIsValid = true;
		}
		else if (match.u != null)
		{
			userIsValid = ManagerCollection.Get<CharacterManager>().MonstersAreValid(match.u);
		}

		return userIsValid;
	}

	/// <summary>
	/// Pads the opponent's room-level grid, loc, to MaxGeneratorGroups groups of
	/// MaxGeneratorsPerGroup rooms. Existing levels are raised to at least 1, and missing rooms and
	/// groups are set to 1. With 3 groups of 4 rooms, loc [[2,0]] becomes
	/// [[2,1,1,1],[1,1,1,1],[1,1,1,1]]. Groups already longer than maxRooms are kept as they are.
	/// </summary>
	private void TouchUpUserData(LeaderboardEntry match, List<Character> raiders)
	{
		CurrencyGeneratorManager generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
		int maxGroups = generatorManager.MaxGeneratorGroups;
		int maxRooms = generatorManager.MaxGeneratorsPerGroup;
		int level = 1;

		AppServer.UserState userState = match.u;

		int[][] newLoc;
		int locCount = userState.loc != null ? userState.loc.Length : 0;
		// When the grid already has enough groups, the same array is reused and updated in place;
		// otherwise a larger array is filled below.
		if (locCount < maxGroups)
		{
			newLoc = new int[maxGroups][]; // new array has old values as null, so the new groups need to be created later on
		}
		else
		{
			newLoc = userState.loc;
		}

		for (int group = 0; group < locCount; ++group)
		{
			int[] oldGroup = userState.loc[group];
			int oldSize = oldGroup != null ? oldGroup.Length : 0;
			if (oldSize < maxRooms)
			{
				// make new group and copy old values over, default the new rooms to level 1
				int[] newGroup = new int[maxRooms];
				for (int room = 0; room < oldSize; ++room)
				{
                    newGroup[room] = Mathf.Max(oldGroup[room], level);
				}
				for (int room = oldSize; room < maxRooms; ++room)
				{
					newGroup[room] = level; // default level
				}

				oldGroup = newGroup;
			}

			newLoc[group] = oldGroup;
		}

		for (int group = locCount; group < maxGroups; ++group)
		{
			int[] newGroup = new int[maxRooms];
			for (int room = 0; room < maxRooms; ++room)
			{
				newGroup[room] = level; // default level
			}

			newLoc[group] = newGroup;
		}

		userState.loc = newLoc;
	}

    /// <summary>
    /// Raises the level of every opponent defender by a rarity-dependent offset, taken from an
    /// offset entry chosen by the local player's tier. Without offset data, or without a matching
    /// entry, nothing changes.
    /// </summary>
    private void ModifyDefenderLevels(int localPlayerTier)
    {
        if ( m_levelOffsetData == null )
        {
            return;
        }

        // A tier of 0 or below is looked up as tier 4.
        int opponentLookupTier = localPlayerTier;
        if ( opponentLookupTier <= 0)
        {
            opponentLookupTier = 4;
        }

        PVPDefenseLevelOffsetDefinition offsetDef = null;
        // The loop keeps the last entry whose PvPTier is at least the lookup tier; with entries
        // for tiers 1 to 5 in that order and lookup tier 2, the tier 5 entry is used.
        for (int i = 0; i < m_levelOffsetData.Count; ++i )
        {
            if (m_levelOffsetData[i].PvPTier >= opponentLookupTier )
            {
                offsetDef = m_levelOffsetData[i];
            }
        }

        if ( offsetDef == null )
        {
            return;
        }

        DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
        DefenseSetup pvpDefenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
        List<Defender> defenders = pvpDefenseSetup.Defenders;
        for (int i = 0; i < defenders.Count; ++i)
        {
            Defender defender = defenders[i];
            int offsetBoost = 0;
            // Rarities other than these three get no boost.
            switch (defender.Definition.Rarity)
            {
                case Rarity.Epic: offsetBoost = offsetDef.DefenseLevelOffsetEpic; break;
                case Rarity.Rare: offsetBoost = offsetDef.DefenseLevelOffsetRare; break;
                case Rarity.Common: offsetBoost = offsetDef.DefenseLevelOffsetCommon; break;
            }
            
            DKCLog.Debug("Boosting defender level for {0}. Base level is {1}, bossting by +{2}", defender.ToString(), defender.Level, offsetBoost);
            defender.SetLevel(defender.Level + offsetBoost);
        }
    }

	/// <summary>
	/// Fills match.u with a generated opponent. Bot type None is treated as Medium, and the bot
	/// type's numeric value is a floor for the user level. Every room in the grid gets level 1, and
	/// one random location becomes dloc. With a bot definition, its defenders go into that location
	/// in definition order; without one, shuffled unlocked monster ids are levelled near the
	/// attackers' average level. Relics come from a shuffled copy of all artifacts, levelled near
	/// the player's average relic level.
	/// </summary>
	private void GenerateUserDataForBot(LeaderboardEntry match, List<Character> raiders, PVPRaidBotDefinition botDef = null)
	{
		BotType botType = match.bot_type;
		if (botType == BotType.None)
		{
			botType = BotType.Medium; // default
		}

		float botVar = (int)botType;
		botVar *= botVar;

        AppServer.UserState user = match.u ?? new AppServer.UserState();
        user.level = Mathf.Max((int)botType, user.level); // make sure user level isn't lower than bot type

        CurrencyGeneratorManager generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
		int maxGroups = generatorManager.MaxGeneratorGroups;
		int maxRooms = generatorManager.MaxGeneratorsPerGroup;

		float raidersLevel = 0;
		for (int i = 0; i < raiders.Count; ++i)
		{
			raidersLevel += raiders[i].Level;
		}
		// The average needs at least one raider; GoRaiding rejects an empty selection before
		// matchmaking.
		raidersLevel /= raiders.Count;

        int defenderCount = ManagerCollection.Get<CharacterManager>().OwnedDefendersCount();
        // Example: 10 owned defenders over 3 groups give ceil(3.33) = 4.
        int averageRoomSize = Mathf.CeilToInt((float)defenderCount / (float)maxGroups);

		//initialise variables

		int minMonsters = 0;
		int maxMonsters = 0;
		int levelDiffMin = 0;
		int levelDiffMax = 0;

		// Bounds for monster count and level offset by difficulty. With an average of 4, Easy
		// allows 1 to 4, Medium 4 to 5 and harder types 7 to 8, with the upper bounds exclusive in
		// the Random.Range calls below.
		if (botType == BotType.Easy)
		{
			minMonsters = 1;
			maxMonsters = Mathf.Max(averageRoomSize, 1);
			levelDiffMin = -2;
			levelDiffMax = 0;
		}
		else if (botType == BotType.Medium)
		{
			minMonsters = Mathf.Max(averageRoomSize - 1, 4);
			maxMonsters = Mathf.Max(averageRoomSize + 1, minMonsters);
			levelDiffMin = -2;
			levelDiffMax = 0;
		}
		else if (botType > BotType.Medium)
		{
			minMonsters = 7;
			maxMonsters = 8;
			levelDiffMin = -1;
			levelDiffMax = 4;
		}
        user.loc = new int[maxGroups][];
        for (int group = 0; group < maxGroups; ++group)
        {
            user.loc[group] = new int[maxRooms];

            // no need to generate options, simply assume it is fully populated in the same way a standard player would be
            for (int room = 0; room < maxRooms; ++room)
            {
                user.loc[group][room] = 1; // default level
            }
        }

        // Definition defenders use their position in the list as room index, so a skipped entry
        // with an empty ID or a level of 0 or below leaves its room empty.
        if (botDef != null)
        {
            int locationIndex = UnityEngine.Random.Range(0, maxGroups);
            user.dloc = locationIndex;
            user.mon = new List<AppServer.Monster>(botDef.Defenders.Count);
            for (int i = 0; i < botDef.Defenders.Count; ++i)
            {
                PVPRaidBotDefinition.BotCharacterDefinition charDef = botDef.Defenders[i];
                if (!string.IsNullOrEmpty(charDef.ID) && charDef.Level > 0)
                {
                    AppServer.Monster monster = new AppServer.Monster();
                    monster.id = charDef.ID;
                    monster.lvl = charDef.Level;
                    monster.loc = locationIndex;
                    monster.rm = i;
                    user.mon.Add(monster);
                }
            }
        }
        else
        {
            //generate monsters

            List<string> monsterIds = null;
            int numMonsters = 0;

            // Candidates are all unlocked monster ids in random order, and each is used at most
            // once.
            List<CharacterDefinition> unlockedCharacters = ManagerCollection.Get<CharacterManager>().GetUnlockedMonsters();
            monsterIds = new List<string>(unlockedCharacters.Count);
            for (int i = 0; i < unlockedCharacters.Count; ++i)
            {
                monsterIds.Add(unlockedCharacters[i].ID);
            }
            
            monsterIds.Shuffle();

            int minMonstersBounded = Mathf.Min(minMonsters, maxRooms);
            int maxMonstersBounded = Mathf.Min(maxMonsters, maxRooms);
            // Both bounds are first capped to the room count. Integer Random.Range excludes the
            // maximum unless the two bounds are equal, so Easy with bounds 1 and 4 yields 1 to 3
            // monsters.
            numMonsters = UnityEngine.Random.Range(minMonstersBounded, maxMonstersBounded);

            user.mon = new List<AppServer.Monster>(numMonsters);
            int monsterLocation = UnityEngine.Random.Range(0, maxGroups);
            user.dloc = monsterLocation;

            int[] roomIndices = new int[maxRooms];
            for (int i = 0; i < maxRooms; ++i)
            {
                roomIndices[i] = i;
            }
            // roomIndices starts as 0 to maxRooms - 1 and is partly shuffled, so each generated
            // monster gets a distinct room.
            ArrayExtensions.Shuffle(roomIndices, 1, maxRooms - 1);

            for (int i = 0; i < numMonsters; ++i)
            {
                // Stops adding once every unlocked id has been used, so the bot may end up with
                // fewer monsters than numMonsters.
                if (user.mon.Count < monsterIds.Count)
                {
                    // Example: an attacker average of 5.4 with an Easy offset of -2 or -1 gives
                    // level 3 or 4; the result is never below 1.
                    int monsterLevel = Mathf.Max(Mathf.RoundToInt(raidersLevel + UnityEngine.Random.Range(levelDiffMin, levelDiffMax)), 1);
                    AppServer.Monster monster = new AppServer.Monster();
                    int monsterListIndex = user.mon.Count;
                    monster.id = monsterIds[monsterListIndex];
                    monster.lvl = monsterLevel;
                    monster.loc = monsterLocation;
                    monster.rm = roomIndices[i];
                    user.mon.Add(monster);
                }
            }
        }
        

		// generate relics

		List<Artifact> playerRelics = ManagerCollection.Get<ArtifactManager>().OwnedArtifacts;
		int numPlayerRelics = playerRelics.Count;
		List<Artifact> allRelics = new List<Artifact>(ManagerCollection.Get<ArtifactManager>().Artifacts.Count);
		allRelics.AddRange(ManagerCollection.Get<ArtifactManager>().Artifacts);
		allRelics.Shuffle();

		// Average level of the player's own relics, or 0 when they own none.
		float artifactLevel = 0;
		if (numPlayerRelics > 0)
		{
			for (int i = 0; i < numPlayerRelics; ++i)
			{
			    artifactLevel += playerRelics[i].Level;
			}
			artifactLevel /= numPlayerRelics;
		}

		int minArtifacts = 0;
		int maxArtifacts = 0;
		int artifactLevelMin = 0;
		int artifactLevelMax = 0;

		// Example with 5 owned relics: Easy picks 0 or 1, Medium 2 to 4 and harder types 5 to 9,
		// before capping by the number of artifacts that exist.
		if (botType == BotType.Easy)
		{
			minArtifacts = 0;
			maxArtifacts = Mathf.Max(numPlayerRelics - 3, 0);
			artifactLevelMin = -2;
			artifactLevelMax = 0;
		}
		else if (botType == BotType.Medium)
		{
			minArtifacts = Mathf.Max(numPlayerRelics - 3, 0);
			maxArtifacts = Mathf.Max(numPlayerRelics, 0);
			artifactLevelMin = -2;
			artifactLevelMax = 1;
		}
		else if (botType > BotType.Medium)
		{
			minArtifacts = numPlayerRelics;
			maxArtifacts = numPlayerRelics + 5;
			artifactLevelMin = -1;
			artifactLevelMax = 2;
		}
		int numArtifacts = UnityEngine.Random.Range(minArtifacts, maxArtifacts);
		numArtifacts = Mathf.Min(numArtifacts, allRelics.Count);

        user.rel = new List<AppServer.Relic>(numArtifacts);
		for (int i = 0; i < numArtifacts; ++i)
		{
			int artifactLevelBot = Mathf.Max(Mathf.RoundToInt(artifactLevel + UnityEngine.Random.Range(artifactLevelMin, artifactLevelMax)), 1);

			AppServer.Relic artifact = new AppServer.Relic();
            // Artifacts are the first entries of the shuffled list, so no artifact repeats.
            artifact.id = allRelics[i].Definition.ID;
			artifact.lvl = artifactLevelBot;
            user.rel.Add(artifact);
		}

        // Assigning back matters when match.u was null and a new UserState was created above.
        match.u = user;
	}

    /// <summary>
    /// Calls OnPvPSpawn on every defender of the opponent setup; GoRaiding does this after
    /// reactivating the setup and before starting the raid.
    /// </summary>
    private void NotifyDefendersOfRaidStarted()
    {
        DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
        DefenseSetup pvpDefenseSetup = defenseSetupManager.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
        List<Defender> defenders = pvpDefenseSetup.Defenders;
        for (int i = 0; i < defenders.Count; ++i)
        {
            Defender defender = defenders[i];
            defender.OnPvPSpawn();
        }
    }

    /// <summary>
    /// Every state change is logged and forwarded to StateChanged.
    /// </summary>
    private void ChangeState(State newState)
    {
        m_state = newState;
        DKCLog.Log("** PVP step: " + m_state);
        OnStateChanged();
    }

    private void OnStateChanged()
    {
        if (StateChanged != null)
        {
            StateChanged(m_state);
        }
    }

	/// <summary>
	/// Sets the flag and, when bot data is loaded, moves the index to the end, so the bot condition
	/// in GoRaiding fails on both counts.
	/// </summary>
	public void SkipBots()
	{
		m_isBotsDone = true;

		if (m_botData != null)
		{
			m_introBotIndex = m_botData.Count;
		}
	}

	/// <summary>
	/// Loads the intro bot list, the tier level offsets and the experience values used by
	/// GoRaiding, ModifyDefenderLevels and the results coroutine.
	/// </summary>
	public void LoadData(IDataLoader loader)
	{
		loader.Load<PVPRaidBotDatabase>("Data/PVPRaidBotDatabase", ref m_botData);
		loader.Load<PVPDefenseLevelOffsetDatabase>("Data/PVPDefenseLevelOffsetDatabase", ref m_levelOffsetData);
		loader.Load<PlayerLevelRestrictionValues>("Data/PlayerLevelRestrictionDatabase", ref m_playerLevelRestrictions);
	}

	/// <summary>
	/// The profile identifier is the class name.
	/// </summary>
	public string Id
	{
		get { return GetType().Name; }
	}
	/// <summary>
	/// Stores intro bot progress under fixed keys that LoadProfile reads back.
	/// </summary>
	public void SaveProfile()
	{
		KeyValueStorage.SetValue("PVPAttackRaidManager.IntroBotIndex", m_introBotIndex);
		KeyValueStorage.SetValue("PVPAttackRaidManager.IsBotsDone", m_isBotsDone);
	}
	public void LoadProfile()
	{
		m_introBotIndex = (int)KeyValueStorage.GetValue("PVPAttackRaidManager.IntroBotIndex", 0);

		// A profile with an index of 3 or more but no stored IsBotsDone value is treated as having
		// finished the bots; otherwise the stored flag is used, defaulting to false.
		if (m_introBotIndex >= 3 && KeyValueStorage.Contains("PVPAttackRaidManager.IsBotsDone") == false)
		{
			m_isBotsDone = true;
		}
		else
		{
			m_isBotsDone = (bool)KeyValueStorage.GetValue("PVPAttackRaidManager.IsBotsDone", false);
		}
	}
	public void PostLoadProfile()
	{
	}

    public enum State
    {
        Nothing,
        Matchmaking,
        SelectingOpponent,
        GoingToOpponentDungeon,
        Raiding,
        DisplayingRaidResults,
    }

    #endregion
}
