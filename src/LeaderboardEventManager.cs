using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;
using UnityEngine;

/// <summary>
/// Follows the PvP leaderboard events (tournaments): which event is current, the player's score
/// and the leaderboard in it, the results and rewards of events that ended, the unread results of
/// defences against other players, and the related badges.
/// Events come from the PCubed limited time events; scores, leaderboards and results come from the
/// app server.
/// </summary>
public class LeaderboardEventManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    private const string PROFILE_KEY = "LeaderboardEventManager";

    /// <summary>
    /// Marks the current attack as the scripted first-battle (NUF) one, which the server scores
    /// apart from normal battles.
    /// </summary>
    public bool isNufBattle;

    public Action CurrentEventChanged;
    public Action CurrentEventExpired;
    /// <summary>
    /// Fired once the leaderboard of the current event has arrived.
    /// </summary>
    public Action CurrentEventFullyLoaded;
    public Action DefenseResultsCleared;
    public Action BadgesChanged;
    /// <summary>
    /// Tier, then rank, of the player's new score.
    /// </summary>
    public Action<int, int> OnUserScoreChanged;

    private OnlineServiceManager m_onlineServiceManager;
    private bool m_initialised;

    private readonly List<TopEmployeeEvent> m_events = new List<TopEmployeeEvent>();
    /// <summary>
    /// The PCubed event each TopEmployeeEvent was parsed from, kept for its reward list.
    /// </summary>
    private readonly Dictionary<int, LimitedTimeEvent> m_pcubedEvents = new Dictionary<int, LimitedTimeEvent>();
    private readonly HashSet<int> m_rejectedEventIds = new HashSet<int>();
    private TopEmployeeEvent m_currentEvent;

    private readonly LeaderboardEntry m_userScore = new LeaderboardEntry(0, 0, string.Empty, -1, 1);
    private readonly List<LeaderboardEntry> m_leaderboardEntries = new List<LeaderboardEntry>();
    /// <summary>
    /// The event whose leaderboard m_leaderboardEntries holds; 0 for none.
    /// </summary>
    private int m_leaderboardEventId;

    private readonly List<TopEmployeeResult> m_pendingResults = new List<TopEmployeeResult>();
    private readonly List<PvPDefenseResult> m_unreadDefenseResults = new List<PvPDefenseResult>();

    /// <summary>
    /// Events the player was matched up in; only those get results once they end.
    /// </summary>
    private readonly List<int> m_participatedEventIds = new List<int>();
    private int m_payGradesSeenEventId;
    private int m_careerBestEventId;
    private int m_previousCareerBestRank = int.MaxValue;

    #region Properties
    public List<TopEmployeeEvent> Events { get { return m_events; } }
    public TopEmployeeEvent CurrentEvent { get { return m_currentEvent; } }
    public bool HasEvent { get { return m_currentEvent != null; } }
    /// <summary>
    /// 0 when there is no event.
    /// </summary>
    public int CurrentEventID { get { return m_currentEvent != null ? m_currentEvent.ID : 0; } }

    public int RemainingSecondsInCurrentEvent
    {
        get
        {
            if (m_currentEvent == null)
            {
                return 0;
            }

            long remaining = m_currentEvent.EndTimestamp - ServerTime();
            return remaining > 0 ? (int)Math.Min(remaining, int.MaxValue) : 0;
        }
    }

    /// <summary>
    /// Never null; an unranked player has rank -1.
    /// </summary>
    public LeaderboardEntry UserScore { get { return m_userScore; } }
    /// <summary>
    /// The player's tier in the current event, 0 when not on the leaderboard.
    /// </summary>
    public int CurrentTier { get { return m_userScore.Tier; } }
    public List<LeaderboardEntry> LeaderboardEntries { get { return m_leaderboardEntries; } }
    public bool HasLeaderboards { get { return m_currentEvent != null && m_leaderboardEventId == m_currentEvent.ID; } }

    /// <summary>
    /// The player's best rank before the current event, so a rank below it is a new career best.
    /// </summary>
    public int PreviousCareerBestRank { get { return m_previousCareerBestRank; } }

    public bool HasPCubedEventsToProcess
    {
        get
        {
            SyncEvents();
            return m_events.Count > 0;
        }
    }

    public List<TopEmployeeResult> PendingEventResults { get { return m_pendingResults; } }
    public bool HasEventResult { get { return m_pendingResults.Count > 0; } }

    public bool HasUndisplayedEventResults
    {
        get
        {
            for (int i = 0; i < m_pendingResults.Count; i++)
            {
                if (m_pendingResults[i].IsReady && !m_pendingResults[i].Displayed)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public List<PvPDefenseResult> UnreadDefenseResults { get { return m_unreadDefenseResults; } }

    /// <summary>
    /// True when an unread defence earned the player keys.
    /// </summary>
    public bool HasDefenseResultsWithKeys
    {
        get
        {
            for (int i = 0; i < m_unreadDefenseResults.Count; i++)
            {
                if (m_unreadDefenseResults[i].GetScore() > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The pay grades of a new event stay badged until the player opens them.
    /// </summary>
    public bool HasPayGradesBadge { get { return m_currentEvent != null && m_payGradesSeenEventId != m_currentEvent.ID; } }
    #endregion

    #region IInitialised
    public void Initialise()
    {
        m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        m_initialised = true;
    }

    public void Shutdown()
    {
        m_initialised = false;
    }
    #endregion

    private void Update()
    {
        if (!m_initialised)
        {
            return;
        }

        SyncEvents();

        if (m_currentEvent != null && !m_currentEvent.FiredEventEnd && RemainingSecondsInCurrentEvent <= 0)
        {
            m_currentEvent.FiredEventEnd = true;

            if (CurrentEventExpired != null)
            {
                CurrentEventExpired();
            }
        }
    }

    #region Events
    /// <summary>
    /// Takes in the PCubed events not seen before, then picks the current event: the live event
    /// that ends first. An event that has ended stays current until another one is live.
    /// </summary>
    private void SyncEvents()
    {
        LimitedTimeEventService lteService = m_onlineServiceManager.GetPCubedService<LimitedTimeEventService>();
        if (lteService != null && lteService.CurrentEvents != null)
        {
            foreach (LimitedTimeEvent lte in lteService.CurrentEvents.Values)
            {
                if (m_pcubedEvents.ContainsKey(lte.ID) || m_rejectedEventIds.Contains(lte.ID))
                {
                    continue;
                }

                TopEmployeeEvent topEmployeeEvent = new TopEmployeeEvent();
                if (topEmployeeEvent.ParsePCubedEvent(lte))
                {
                    m_events.Add(topEmployeeEvent);
                    m_pcubedEvents.Add(lte.ID, lte);
                }
                else
                {
                    m_rejectedEventIds.Add(lte.ID);
                }
            }
        }

        long now = ServerTime();
        TopEmployeeEvent liveEvent = null;
        for (int i = 0; i < m_events.Count; i++)
        {
            TopEmployeeEvent candidate = m_events[i];
            if (candidate.EndTimestamp > now && (liveEvent == null || candidate.EndTimestamp < liveEvent.EndTimestamp))
            {
                liveEvent = candidate;
            }
        }

        if (liveEvent != null && liveEvent != m_currentEvent)
        {
            ChangeCurrentEvent(liveEvent);
        }
    }

    private void ChangeCurrentEvent(TopEmployeeEvent newEvent)
    {
        m_currentEvent = newEvent;

        m_userScore.ClearScore();
        m_userScore.EventID = newEvent.ID;
        m_leaderboardEntries.Clear();
        m_leaderboardEventId = 0;

        // The career best to beat is the one from before this event.
        if (m_careerBestEventId != newEvent.ID)
        {
            int lifetimeBest = ManagerCollection.Get<LifetimeStats>().LifetimeHighestOnlineRank;
            m_previousCareerBestRank = lifetimeBest > 0 ? lifetimeBest : int.MaxValue;
            m_careerBestEventId = newEvent.ID;
            SingletonInstance<Profile>.Instance.QueueSave(this);
        }

        if (CurrentEventChanged != null)
        {
            CurrentEventChanged();
        }
    }

    private TopEmployeeEvent FindEvent(long eventId)
    {
        for (int i = 0; i < m_events.Count; i++)
        {
            if (m_events[i].ID == eventId)
            {
                return m_events[i];
            }
        }
        return null;
    }

    private long ServerTime()
    {
        return m_onlineServiceManager.GetPCubedService<TimeService>().ComputedCurrentServerTimeRaw;
    }

    public List<LimitedTimeOfferFactory.LeaderboardReward> GetCurrentLeaderboardEventRewards()
    {
        return ManagerCollection.Get<LimitedTimeOfferManager>().GetCurrentLeaderboardRewards();
    }
    #endregion

    #region Scores
    /// <summary>
    /// The player has been matched against an opponent, so the current event counts as one they
    /// compete in.
    /// </summary>
    public void OnPVPMatchUp()
    {
        int eventId = CurrentEventID;
        if (eventId > 0 && !m_participatedEventIds.Contains(eventId))
        {
            m_participatedEventIds.Add(eventId);
            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    /// <summary>
    /// Sends the attack to the server, which scores it; the player's new score, the keys (stars)
    /// earned and the energy timer come back with the reply.
    /// </summary>
    public IEnumerator SubmitAttackResultCoroutine(long eventId, long opponentId, int attackScore, int attackerPowerLevel, int defenderPowerLevel, int attackerCasualties, int defenderCasualties, int totalAttackers, int totalDefenders, int location, string attackerMonsterId, bool pvpWon, int expGainWin, int expGainLose)
    {
        int attackerLevel = ManagerCollection.Get<PlayerLevel>().DetermineLevel();

        var operation = m_onlineServiceManager.GetService<EventService>().UpdateScore(eventId, opponentId, attackScore, attackerLevel, attackerPowerLevel, defenderPowerLevel, attackerCasualties, defenderCasualties, totalAttackers, totalDefenders, location, attackerMonsterId, isNufBattle);
        yield return StartCoroutine(operation.RetryableWait());

        if (operation.IsSuccessful)
        {
            EnergyManager energyManager = ManagerCollection.Get<EnergyManager>();
            energyManager.ParseEnergyRequest(operation.Request);

            LeaderboardEntry newScore = operation.Data.UserScore;
            if (newScore != null && newScore.EventID == CurrentEventID)
            {
                SetUserScore(newScore);
            }

            // Keys are earned up to the cap of the current refill; past it the attack scores points only.
            int stars = Mathf.Min(operation.Data.Stars, energyManager.KeysRemaining);
            if (stars > 0)
            {
                ManagerCollection.Get<StarManager>().AttackStarWallet.Add(stars, EconomyTracking.Context.PvP_Attack, eventId.ToString());
                energyManager.AddKeys(stars);
            }

            ManagerCollection.Get<MissionManager>().Tracker.CompetedInLeaderBoard();
        }

        // The attack's analytics event waits for the new rank.
        Tracking.FirePvpRaidScoreUpdated();
    }

    /// <summary>
    /// Fetches the current event's leaderboard and the player's place in it.
    /// </summary>
    public IEnumerator RefreshResultsForCurrentEventCoroutine()
    {
        SyncEvents();

        if (m_currentEvent == null)
        {
            yield break;
        }

        int eventId = m_currentEvent.ID;
        var operation = m_onlineServiceManager.GetService<EventService>().RefreshEvents(eventId);
        yield return operation.Wait();

        // The event may have changed while the request was out.
        if (!operation.IsSuccessful || eventId != CurrentEventID)
        {
            yield break;
        }

        List<EventData> events = operation.Data;
        for (int i = 0; i < events.Count; i++)
        {
            if (events[i].id == eventId)
            {
                ApplyLeaderboard(events[i]);
                break;
            }
        }
    }

    private void ApplyLeaderboard(EventData data)
    {
        long localUserId = App.LoadedPCubedID;

        m_leaderboardEntries.Clear();
        if (data.lb != null)
        {
            for (int i = 0; i < data.lb.Count; i++)
            {
                LeaderboardEntry entry = data.lb[i];
                entry.Tier = Mathf.Max(LeaderboardEventManagerUtilities.GetTierIdFromLeaderboardEntry(entry), 0);
                entry.IsLocalScore = entry.id == localUserId;
                m_leaderboardEntries.Add(entry);
            }
            m_leaderboardEntries.Sort();
        }

        if (data.us != null)
        {
            SetUserScore(data.us);
        }

        m_leaderboardEventId = (int)data.id;

        if (CurrentEventFullyLoaded != null)
        {
            CurrentEventFullyLoaded();
        }
    }

    private void SetUserScore(LeaderboardEntry newScore)
    {
        newScore.Tier = Mathf.Max(LeaderboardEventManagerUtilities.GetTierIdFromLeaderboardEntry(newScore), 0);

        bool changed = m_userScore.rank != newScore.rank || m_userScore.Tier != newScore.Tier || m_userScore.score != newScore.score;

        m_userScore.id = newScore.id;
        m_userScore.alias = newScore.alias;
        m_userScore.faction = newScore.faction;
        m_userScore.UpdateRankAndScore(newScore);
        m_userScore.IsLocalScore = true;

        if (changed && m_userScore.rank > 0 && OnUserScoreChanged != null)
        {
            OnUserScoreChanged(m_userScore.Tier, m_userScore.rank);
        }
    }
    #endregion

    #region Event results
    /// <summary>
    /// Fetches the final standings of the events that have ended and that the player took part in,
    /// making one pending result per event in which the player placed.
    /// </summary>
    public IEnumerator RetrieveEventResultsCoroutine()
    {
        SyncEvents();

        long now = ServerTime();
        List<long> endedEventIds = new List<long>();
        for (int i = 0; i < m_events.Count; i++)
        {
            TopEmployeeEvent topEmployeeEvent = m_events[i];
            if (topEmployeeEvent.EndTimestamp <= now && m_participatedEventIds.Contains(topEmployeeEvent.ID) && FindResult(topEmployeeEvent.ID) == null)
            {
                endedEventIds.Add(topEmployeeEvent.ID);
            }
        }

        if (endedEventIds.Count == 0)
        {
            yield break;
        }

        var operation = m_onlineServiceManager.GetService<EventService>().RefreshEvents(endedEventIds);
        yield return operation.Wait();

        if (!operation.IsSuccessful)
        {
            yield break;
        }

        long localUserId = App.LoadedPCubedID;
        List<EventData> events = operation.Data;
        for (int i = 0; i < events.Count; i++)
        {
            EventData data = events[i];
            TopEmployeeEvent endedEvent = FindEvent(data.id);
            if (endedEvent == null || !endedEventIds.Contains(data.id) || FindResult(endedEvent.ID) != null)
            {
                continue;
            }

            if (data.us == null || data.us.rank <= 0)
            {
                // Not placed, so there is nothing to show or claim for this event.
                ForgetEvent(endedEvent.ID);
                continue;
            }

            TopEmployeeResult result = new TopEmployeeResult(endedEvent, localUserId, FindRewardMessageId(endedEvent.ID));
            result.ParsePCubedResult(CreateRankedRewardResult(endedEvent, data.us));
            // Loaded after the rank, since parsing the rank clears the top scores.
            if (data.lb != null)
            {
                result.LoadLeaderboardData(data.lb);
            }
            m_pendingResults.Add(result);
        }

        SingletonInstance<Profile>.Instance.QueueSave(this);

        if (BadgesChanged != null)
        {
            BadgesChanged();
        }
    }

    private TopEmployeeResult FindResult(int eventId)
    {
        for (int i = 0; i < m_pendingResults.Count; i++)
        {
            if (m_pendingResults[i].Event.ID == eventId)
            {
                return m_pendingResults[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The reward message PCubed sends for the event, or -1 when it has not arrived.
    /// </summary>
    private static int FindRewardMessageId(int eventId)
    {
        List<IInboxMessage> messages = ManagerCollection.Get<InboxManager>().GetMessages(InboxMessageType.LeaderboardEvent);
        for (int i = 0; i < messages.Count; i++)
        {
            if (messages[i].EventID == eventId)
            {
                return messages[i].TypedMessageID;
            }
        }
        return -1;
    }

    /// <summary>
    /// The final standing together with the event's reward for that partition and rank; a rank
    /// past every band gets the partition's last reward, as the tiers do.
    /// </summary>
    private LimitedTimeEventService.RankedRewardResult CreateRankedRewardResult(TopEmployeeEvent endedEvent, LeaderboardEntry finalScore)
    {
        Reward reward = null;
        LimitedTimeEvent lte;
        if (m_pcubedEvents.TryGetValue(endedEvent.ID, out lte))
        {
            for (int i = 0; i < lte.Rewards.Count; i++)
            {
                Reward candidate = lte.Rewards[i];
                if (candidate.Partition == finalScore.partition)
                {
                    reward = candidate;
                    if (finalScore.rank >= candidate.MinRank && finalScore.rank <= candidate.MaxRank)
                    {
                        break;
                    }
                }
            }
        }

        return new LimitedTimeEventService.RankedRewardResult
        {
            Partition = finalScore.partition,
            Rank = finalScore.rank,
            Score = finalScore.score,
            Reward = reward,
        };
    }

    /// <summary>
    /// Claims an event result: its reward message leaves the inbox and its currencies and chest are given.
    /// </summary>
    public void ClaimLeaderboardReward(TopEmployeeResult result)
    {
        if (!m_pendingResults.Remove(result))
        {
            return;
        }

        InboxManager inboxManager = ManagerCollection.Get<InboxManager>();
        IInboxMessage rewardMessage = inboxManager.GetLeaderboardRewardMessage(result.Event.ID, result.RewardMessageID);
        if (rewardMessage != null)
        {
            inboxManager.RemoveMessage(rewardMessage);
        }

        ForgetEvent(result.Event.ID);

        if (result.Reward != null)
        {
            ManagerCollection.Get<RewardManager>().ApplyRewardContents(new RewardContent(result.Reward.SoftCurrency, result.Reward.PremiumCurrency), EconomyTracking.Context.LeaderboardChest);
        }

        if (result.Reward != null && !string.IsNullOrEmpty(result.Reward.ChestReward))
        {
            ProcessLeaderboardReward(result.Reward.ChestReward, result.Event.ID, result.UserScore.Tier, result.UserScore.rank);
        }

        SingletonInstance<Profile>.Instance.QueueSave(this);

        if (BadgesChanged != null)
        {
            BadgesChanged();
        }
    }

    /// <summary>
    /// Gives the chest a leaderboard placing earned.
    /// </summary>
    public void ProcessLeaderboardReward(string rewardCode, int eventId, int tier, int rank)
    {
        Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(rewardCode);
        if (chest == null)
        {
            DKCLog.Error("No chest '{0}' for the reward of event {1}", rewardCode, eventId);
            return;
        }

        DKCLog.Info("Leaderboard reward {0} for event {1}: tier {2}, rank {3}", rewardCode, eventId, tier, rank);
        ManagerCollection.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.LeaderboardChest);
        EconomyTracking.FinalLeaderboardRewardGained(chest, tier, EconomyTracking.Context.LeaderboardChest);
    }

    /// <summary>
    /// Drops an ended event once it has nothing more to give.
    /// </summary>
    private void ForgetEvent(int eventId)
    {
        m_participatedEventIds.Remove(eventId);

        TopEmployeeEvent endedEvent = FindEvent(eventId);
        if (endedEvent != null && endedEvent != m_currentEvent)
        {
            m_events.Remove(endedEvent);
        }
    }
    #endregion

    #region Defence results
    /// <summary>
    /// Collects the unread raided messages from the inbox as defence results.
    /// </summary>
    public IEnumerator RetrieveDefenseResultsCoroutine()
    {
        m_unreadDefenseResults.Clear();

        List<IInboxMessage> messages = ManagerCollection.Get<InboxManager>().GetMessages(InboxMessageType.Raided);
        for (int i = 0; i < messages.Count; i++)
        {
            m_unreadDefenseResults.Add(new PvPDefenseResult(messages[i], null));
        }

        yield break;
    }

    /// <summary>
    /// The player has seen and collected the defence results; the server's raided message count
    /// is reset with them.
    /// </summary>
    public void MarkDefenseResultsAsRead()
    {
        m_unreadDefenseResults.Clear();
        m_onlineServiceManager.GetService<EventService>().ResetRaidedMessages();

        if (DefenseResultsCleared != null)
        {
            DefenseResultsCleared();
        }
    }
    #endregion

    #region Badges
    /// <summary>
    /// The pay grades of the current event have been seen.
    /// </summary>
    public void ClearBadge()
    {
        if (HasPayGradesBadge)
        {
            m_payGradesSeenEventId = m_currentEvent.ID;
            SingletonInstance<Profile>.Instance.QueueSave(this);

            if (BadgesChanged != null)
            {
                BadgesChanged();
            }
        }
    }
    #endregion

    #region IProfileDelegate
    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        DictionaryValue values = KeyValueStorage.GrabDictionary(PROFILE_KEY);
        values.BulkClear();
        values.BulkSet("ParticipatedEvents", string.Join(",", m_participatedEventIds.ConvertAll(id => id.ToString()).ToArray()));
        values.BulkSet("PayGradesSeenEvent", m_payGradesSeenEventId);
        values.BulkSet("CareerBestEvent", m_careerBestEventId);
        values.BulkSet("PreviousCareerBestRank", m_previousCareerBestRank);
        values.FinishBulk();
    }

    public void LoadProfile()
    {
        m_participatedEventIds.Clear();

        DictionaryValue values;
        if (KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out values))
        {
            string participated = values.SafeGet("ParticipatedEvents", string.Empty);
            string[] ids = participated.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ids.Length; i++)
            {
                m_participatedEventIds.Add(int.Parse(ids[i]));
            }

            m_payGradesSeenEventId = values.SafeGet("PayGradesSeenEvent", 0);
            m_careerBestEventId = values.SafeGet("CareerBestEvent", 0);
            m_previousCareerBestRank = values.SafeGet("PreviousCareerBestRank", int.MaxValue);
        }
    }

    public void PostLoadProfile()
    {
    }
    #endregion
}
