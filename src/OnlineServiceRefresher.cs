using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using MelriLor.PCubed.Services;


/// <summary>
/// Refreshes online services in order: time, inbox, events, event rewards, leaderboard, defense
/// results. Any early exit clears m_isRefreshing and sets the fast delay, so the next check retries
/// sooner.
/// </summary>
public class OnlineServiceRefresher : MonoBehaviour
{
    public enum RefreshStep
    {
        None,
        Time,
        Inbox,
        Events,
        Leaderboard,
        EventRewards,
        DefenseResults,

        MAX
    }

    /// <summary>
    /// With the defaults, a full successful pass waits 300 s before the next refresh, and any early
    /// exit waits 30 s.
    /// </summary>
    [SerializeField] public int m_secsBetweenServicesRefresh = 300;
    [SerializeField] public int m_secsFastRefresh = 30;

    public Action RefreshComplete;
    public Action<RefreshStep> RefreshStepCompleted;

    public bool IsRefreshing { get { return m_isRefreshing; } }
    public DateTime LastRefreshTime { get { return m_lastRefreshTime; } }
    public TimeSpan RefreshDelay { get { return m_refreshDelay; } }
    public RefreshStep Step { get { return m_step; } }

    private bool m_isRefreshing = false;
    private DateTime m_lastRefreshTime;
    private TimeSpan m_refreshDelay;
    private RefreshStep m_step = RefreshStep.None;
    private bool m_waitingToSubmit = false;

    bool m_lteRefreshSuccess = false;

    /// <summary>
    /// Extra calls made during this wait are dropped, so at most one submit is queued at a time.
    /// </summary>
    const float SUBMIT_DELAY_SECONDS = 5.0f;           // Seconds to hold off before submitting a dungeon state to reduce chance it will race with DamagedDungeon request

    // Methods

    void HandleInput()
    {
        ConsiderRefreshingServices();
    }

    public void InitialiseServiceRefreshing()
    {
        SetRefreshDelay(m_secsBetweenServicesRefresh);
        m_lastRefreshTime = DateTime.UtcNow;
    }

    public void SetRefreshDelay(int seconds)
    {
        m_refreshDelay = TimeSpan.FromSeconds(seconds);
    }

    public void QueueSubmitDungeon()
    {
        if (!m_waitingToSubmit)
        {
            StartCoroutine(QueueSubmitDungeonCoroutine());
        }
    }

    private IEnumerator QueueSubmitDungeonCoroutine()
    {
        DKCLog.Debug("Waiting before submitting dungeon state...");
        m_waitingToSubmit = true; // hold off before submitting dungeon status again

        yield return new WaitForSeconds(SUBMIT_DELAY_SECONDS); //  wait for given time...

        m_waitingToSubmit = false;

        DKCLog.Debug("Submitting dungeon state");
        ManagerCollection.Get<OnlineServiceManager>().SubmitDungeonState(Faction.Null);
    }

    public void ConsiderRefreshingServices()
    {
        RefreshServices(true);
    }

    public void RefreshServicesImmediately()
    {
        RefreshServices(false);
    }

    /// <summary>
    /// With waitForDelay false the interval check is skipped, but a refresh that is already running
    /// is never started twice.
    /// </summary>
    public void RefreshServices(bool waitForDelay)
    {
        TimeSpan interval = DateTime.UtcNow - m_lastRefreshTime;

        if (!waitForDelay || interval > m_refreshDelay)
        {
            if (m_isRefreshing == false)
            {
                // The timestamp is set when a refresh starts, not when it ends, so the delay
                // counts from the start.
                m_lastRefreshTime = DateTime.UtcNow;

                DKCLog.Debug("Refreshing Services");

                StartCoroutine(RefreshServicesCoroutine());
            }
        }
    }

    private IEnumerator RefreshServicesCoroutine()
    {
        m_isRefreshing = true;
        m_step = RefreshStep.Time;

        TimeService time = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();

        // fresh install may have no leaderboard defs for crono until time synch comes in...which might be a while.
        // we could request from the inbox manager, but go via a time request first so we know how to query the inbox manager
        // pre-live allow load to time out - this lets the user move onto the select mode screen even without an internet connection but we can't refresh inbox or LTEs etc

        if (time.ServerTimeReliability != TimeService.Reliability.TimeReliable)
        {
            // Steps after this rely on reliable server time. A disconnected state abandons the
            // whole pass rather than waiting forever.
            time.Synchronise(true);

            while (time.ServerTimeReliability != TimeService.Reliability.TimeReliable)
            {
                if (time.ServerTimeReliability == TimeService.Reliability.TimeUnreliableDisconnected)
                {
                    m_isRefreshing = false;
                    SetRefreshDelay(m_secsFastRefresh);
                    yield break;
                }
                yield return 0;
            }
        }

        InvokeRefreshStepCompleted();

        //Inbox Messages
        m_step = RefreshStep.Inbox;
        yield return StartCoroutine(ManagerCollection.Get<InboxManager>().RefreshMessages());
        InvokeRefreshStepCompleted();

        //Time limited events

        m_lteRefreshSuccess = false;

        m_step = RefreshStep.Events;
        yield return StartCoroutine(RefreshLimitedTimeEvents());

        // Leaderboards are skipped unless at least one live event was fetched.
        if (!m_lteRefreshSuccess)
        {
            m_isRefreshing = false;
            SetRefreshDelay(m_secsFastRefresh);
            yield break;
        }

        InvokeRefreshStepCompleted();

        //Leaderboards
        LeaderboardEventManager leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();

        // No P-Cubed events - either none by LTE or all scores are offline
        if (!leaderboardEventManager.HasPCubedEventsToProcess)
        {
            m_isRefreshing = false;
            SetRefreshDelay(m_secsFastRefresh);
            yield break;
        }

        // But if we have such an event and are offline, we better try again soon
        else if (!ManagerCollection.Get<OnlineServiceManager>().IsDedicatedServerConnected())
        {
            m_isRefreshing = false;
            SetRefreshDelay(m_secsFastRefresh);
            yield break;
        }

        m_step = RefreshStep.EventRewards;
        yield return StartCoroutine(leaderboardEventManager.RetrieveEventResultsCoroutine());
        InvokeRefreshStepCompleted();

        m_step = RefreshStep.Leaderboard;
        // This blocks until the dedicated server reconnects. It has no timeout, so m_isRefreshing
        // stays true while it waits.
        yield return new WaitUntil(ManagerCollection.Get<OnlineServiceManager>().IsDedicatedServerConnected);
        yield return StartCoroutine(leaderboardEventManager.RefreshResultsForCurrentEventCoroutine());
        InvokeRefreshStepCompleted();

        // SpecialEvent Defense Result processing
        m_step = RefreshStep.DefenseResults;
        yield return StartCoroutine(leaderboardEventManager.RetrieveDefenseResultsCoroutine());
        InvokeRefreshStepCompleted();

        // When there are no leaderboards, or when results exist and have all been shown, the pass
        // ends without RefreshComplete and keeps the fast delay.
        if (!leaderboardEventManager.HasLeaderboards || (leaderboardEventManager.HasEventResult && !leaderboardEventManager.HasUndisplayedEventResults))
        {
            m_isRefreshing = false;
            SetRefreshDelay(m_secsFastRefresh);
            yield break;
        }


        //Refresh complete - reset states
        m_step = RefreshStep.None;
        // RefreshComplete fires only from here, after every step has succeeded.
        m_isRefreshing = false;      // <------------ refreshing ends here
        SetRefreshDelay(m_secsBetweenServicesRefresh);

        InvokeRefreshStepCompleted();

        if (RefreshComplete != null)
        {
            RefreshComplete();
        }
    }

    void InvokeRefreshStepCompleted()
    {
        if (RefreshStepCompleted != null)
        {
            RefreshStepCompleted(m_step);
        }
    }

    private IEnumerator RefreshLimitedTimeEvents()
    {
        OnlineServiceManager onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        LimitedTimeEventService eventService = onlineServiceManager.GetPCubedService<LimitedTimeEventService>();

        // Remove any events that have passed their expiry time
        int daysGrace = 0; // No grace period required. This loses an event if we are offline when it expires, so don't make this too generous or we'll risk the user being offered an old event again
        // With a grace of 0, an event is purged the moment it expires. A false result means
        // reliable time was missing and nothing was purged.
        bool eventsExpired = eventService.PurgeAllExpiredEvents(daysGrace, null);

        if (!eventsExpired)
        {
            MelriLor.Core.Log.Warning("Reliable time was not available so LTEs could not be purged. This client is potentially running with out of date LTE data.");
        }

        // Refresh events as quickly as possible - they expire and we have to do validation before calling submitEvent so we can only call once even if user has just played
        var request = eventService.RefreshInboxEvents(false, null);
        yield return request.Wait();

        // Success needs both a good request and at least one current event. Unsupported types are
        // only logged and still count.
        if (request.IsSuccessful && eventService.CurrentEvents != null && eventService.CurrentEvents.Count > 0)
        {
            // Report any event that is not of the supported type
            var eventList = new List<LimitedTimeEvent>(eventService.CurrentEvents.Values);

            for (int i = 0; i < eventList.Count; ++i)
            {
                if (eventList[i].Type != LimitedTimeEvent.LTEType.UserEvent)
                {
                    MelriLor.Core.Log.Error("LTE is of type: {0}. Only UserEvent is supported. Check the event type in the generator/generated message.", eventList[i].Type.ToString());
                }
            }

            // We have at least one event to submit a result to. Before this point we may be offline and have no local LTEs to play with even though one is ongoing on the server
            m_lteRefreshSuccess = true;
        }
    }
}
