/*
 * Runs the daily login reward calendar as a stack of calendars. The bottom entry is the default
 * cycle, and the top entry, when there is one, is a special event started from an inbox message.
 * Each claim grants the chest for the current reward day, advances the reward index and sets the
 * next claim one day ahead. After MAX_REWARD_DAYS claims the event becomes inactive, and
 * RefreshData asks the server whether a new calendar may start; if so, ChooseNextEvent advances or
 * pops calendars. Initialise subscribes to online refresh and inbox changes, Shutdown
 * unsubscribes, and all progress is saved in one key-value dictionary.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using AppServer;
using MelriLor.Core.Storage;
using UnityEngine;

public class DailyLoginManager : MonoBehaviour, IDataLoadable, IProfileDelegate, IInitialised
{
    public static readonly int MAX_REWARD_DAYS = 7;
    public static readonly string DAILY_LOGIN_TYPE_DEFAULT = "normal";

    private const string PROFILE_KEY = "dojo:dyln";
    private const string PROFILE_COUNT_KEY = "c";
    /// <summary>
    /// Per-calendar keys are the list index followed by a suffix, so calendar 0 is stored under
    /// "0.y", "0.i" and "0.g".
    /// </summary>
    private const string PROFILE_CYCLE_TYPE_KEY = ".y";
    private const string PROFILE_INDEX_KEY = ".i";
    private const string PROFILE_REWARD_INDEX_KEY = "d";
    private const string PROFILE_CLAIM_TIME_STAMP_KEY = "ts";
    private const string PROFILE_LAST_SPECIAL_EVENT_GUID_KEY = "lg";

    public event Action OnNewCalendarStarted = () => { };
    public event Action OnCalendarRefresh = () => { };
    public event Action OnDailyLoginClaimed = () => { };

    public class Calendar
    {
        public string CurrentCycle;
        public int CurrentDefinitionIndex;
        public string SpecialEventGUID;

        public Calendar(string type, int definitionIndex, string guid = null)
        {
            CurrentCycle = type;
            CurrentDefinitionIndex = definitionIndex;
            SpecialEventGUID = guid;
        }
    };

    /// <summary>
    /// Ordered from bottom to top. The last element is the calendar that rewards are drawn from.
    /// </summary>
    private List<Calendar> m_calendars = new List<Calendar>();

    private DailyLoginDatabase m_database;
    private OnlineServiceManager m_onlineServiceManager;
    private InboxManager m_inboxManager;

    private DateTime m_nextClaimDateTime = DateTime.MinValue;

    private int m_nextRewardIndex;
    private double m_nextClaimTimeStamp;

    private string m_lastSpecialEventGUID = String.Empty;

    public string Id
    {
        get { return GetType().Name; }
    }


    public DailyLoginDatabase Database
    {
        get { return m_database; }
    }

    public DateTime NextRewardClaimDateTime
    {
        get { return m_nextClaimDateTime; }
    }

    public double NextRewardClaimTimeStamp
    {
        get { return m_nextClaimTimeStamp; }
    }

    public double NextRewardRemainingTime
    {
        get { return m_nextClaimTimeStamp - DKCTime.UtcNowTimestamp; }
    }

    public int NextRewardIndex
    {
        get { return m_nextRewardIndex; }
    }

    public bool EventIsActive
    {
        // Example: after the seventh claim the index is 7, so this is false until a new calendar
        // resets the index to 0. An empty calendar list is also inactive.
        get { return m_calendars.Count > 0 && m_nextRewardIndex < MAX_REWARD_DAYS; }
    }

    public int CurrentDefinitionIndex
    {
        get { return CurrentCalendar.CurrentDefinitionIndex;  }
        private set {  CurrentCalendar.CurrentDefinitionIndex = value; }
    }

    public string CurrentCycleType
    {
        get
        {
            return CurrentCalendar.CurrentCycle;
        }
        private set
        {
            CurrentCalendar.CurrentCycle = value;
        }
    }

    public DailyLoginDefinition CurrentCalendarDefinition
    {
        get
        {
            var current = CurrentCalendar;
            // The cycle type selects a list of definitions and the calendar's index picks one from
            // it. Example: type "normal" with index 2 uses the third normal definition.
            return m_database.GetDefinitionsOfType(current.CurrentCycle)[current.CurrentDefinitionIndex];
        }
    }


    public Calendar CurrentCalendar
    {
        get
        {
            return m_calendars.Last();
        }
    }

    public void Initialise()
    {
        m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        m_onlineServiceManager.Refresher.RefreshComplete += OnlineServicesRefreshed;
        m_inboxManager = ManagerCollection.Get<InboxManager>();
        m_inboxManager.OnMessagesChanged += InboxMessagesChanged;
    }

    public void Shutdown()
    {
        m_inboxManager.OnMessagesChanged -= InboxMessagesChanged;
        m_onlineServiceManager.Refresher.RefreshComplete -= OnlineServicesRefreshed;
    }

    void Update()
    {
        // Runs every frame, so the badge switches as soon as the unlock time passes.
        UpdateBadging();
    }

    public IEnumerator ClaimReward()
    {
        var def = CurrentCalendarDefinition;
        if (def == null)
        {
            yield break;
        }

        // A claim made before the stored unlock time does nothing.
        if (DKCTime.UtcNowTimestamp < m_nextClaimTimeStamp)
        {
            yield break;
        }

        // Once the seven rewards are used up, a retried refresh may start a new calendar. The time
        // and activity checks are then repeated, and the definition is fetched again because
        // ChooseNextEvent may have changed it.
        if (!EventIsActive)
        { 
            yield return StartCoroutine(RefreshData(true));
            
            if (!EventIsActive)
            {
                yield break;
            }

            if (DKCTime.UtcNowTimestamp < m_nextClaimTimeStamp)
            {
                yield break;
            }

            def = CurrentCalendarDefinition;
        }

        // The reward index picks the chest from the definition's Rewards array. Example: index 0
        // on the first day of a calendar.
        var chest = ManagerCollection.Get<ChestManager>().MakeChest(def.Rewards[m_nextRewardIndex]);        
        ManagerCollection.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.Calendar_Reward);

        m_nextRewardIndex++;

        // The next unlock is exactly one day after this claim and is kept both as a DateTime and
        // as a timestamp.
        m_nextClaimDateTime = DKCTime.UtcNow.AddSeconds(DKCTime.SECONDS_PER_DAY);
        m_nextClaimTimeStamp = DKCTime.ToTimestamp(m_nextClaimDateTime);

        // Wait for the reward popup to be displayed and concluded
        yield return new WaitWhile(() => ManagerCollection.Get<SceneTransitionManager>().CurrentPopupType == PopupType.Mission);
        // First waits for the chest popup to cover the Mission popup the claim was made from (or
        // for that popup to close), then for the chest popup to close.
        yield return new WaitWhile(() => ManagerCollection.Get<SceneTransitionManager>().CurrentPopupType == PopupType.ChestSummary);

        // This refresh is started without waiting, so the claim finishes while the request is
        // still running.
        if (!EventIsActive)
        {
            StartCoroutine(RefreshData(true));
        }

        SingletonInstance<Profile>.Instance.QueueSave(this);

        // If a listener throws, the exception is logged and the coroutine continues; the save has
        // already been queued by this point.
        try
        {
            OnDailyLoginClaimed();
        }
        catch (Exception e)
        {
            DKCLog.Exception(e);
        }
    }

    private bool HasNextRewardInCycle()
    {
        var current = m_database.GetDefinitionsOfType(CurrentCycleType);
        // Example: with 3 definitions, index 1 has a next one (3 > 2) and index 2 does not.
        return (current != null && current.Count > CurrentDefinitionIndex + 1);
    }

    public IEnumerator RefreshData(bool retryable = false)
    {
        var op = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().GetDailyLoginData();

        if (retryable)
        {
            yield return op.RetryableWait();
        }
        else
        {
            yield return op.Wait();
        }
        
        // A failed request changes nothing, so the event stays inactive until a later refresh.
        if (op.IsSuccessful)
        {
            if (op.Data.IsNewCalendar)
            {
                ChooseNextEvent();
            }
            else
            {
                // When the server is not ready, its unlock timestamp replaces the local one, so
                // both claims and the badge wait for it.
                m_nextClaimTimeStamp = op.Data.UnlockTimestamp;
                m_nextClaimDateTime = DKCTime.ToDateTime(m_nextClaimTimeStamp);
                DKCLog.Error("Server said it's not time for a new calendar yet. Must wait {0} until next calendar will start.", NextRewardRemainingTime.TimeToString());
                OnCalendarRefresh();
                SingletonInstance<Profile>.Instance.QueueSave(this);
            }
        }
    }

    private void ChooseNextEvent()
    {
        // Every new calendar starts from reward day 0.
        m_nextRewardIndex = 0;

        // Advancing a special cycle ends here. Advancing the default cycle still goes on to look
        // for a special event to stack on top.
        if (HasNextRewardInCycle())
        {
            CurrentDefinitionIndex++;
            if (CurrentCycleType != DAILY_LOGIN_TYPE_DEFAULT)
            {
                PostNewEventStarted();
                SingletonInstance<Profile>.Instance.QueueSave(this);
                return;
            }
        }

        // A special cycle with no more definitions is removed, which brings back the calendar
        // below it. If the default cycle is already at its last definition, nothing advances and
        // that definition runs again.
        if (CurrentCycleType != DAILY_LOGIN_TYPE_DEFAULT)
        {
            m_calendars.RemoveLast();
        }

        // Starting a special event sends its own notification, so this one is sent only when no
        // event was added.
        if (!AppendSpecialDailyLoginEvent())
        {
            PostNewEventStarted();
        }

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    private void PostNewEventStarted()
    {
        UpdateBadging();
        OnNewCalendarStarted();
    }

    void UpdateBadging()
    {
        // Remove badge if we have already got a reward and show otherwise.
        if (NextRewardRemainingTime <= 0)
        {
            // We need to process in an UpdateLoop because the economy loads only after we set the badge to stale (reset to none) during initial loading
            ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.DailyLogin, BadgeTypes.Exclaimation);
        }
        else
        {
            ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.DailyLogin, BadgeTypes.None);
        }
    }

    private bool AppendSpecialDailyLoginEvent()
    {
        var messages = ManagerCollection.Get<InboxManager>().GetMessages(InboxMessageType.DailyLoginEvent);
        // Messages are sorted by soonest expiry, so the event that ends earliest is started first.
        messages.Sort((a, b) => (int)(a.ExpiryTime - b.ExpiryTime));
        for (int i=0; i<messages.Count; i++)
        {
            var msg = messages[i];
            // Only the GUID of the most recent special event is remembered, which stops the same
            // event from being started twice in a row.
            if (msg.GUID == m_lastSpecialEventGUID)
            {
                continue;
            }

            m_lastSpecialEventGUID = msg.GUID;
            // A message without a type field starts a calendar of the default type.
            var dailyLoginType = msg.Get(InboxManager.Fields.DailyLoginEventType, DAILY_LOGIN_TYPE_DEFAULT);
            m_calendars.Add(new Calendar(dailyLoginType, 0, m_lastSpecialEventGUID));
            PostNewEventStarted();
            return true;
        }

        return false;
    }

    public void InboxMessagesChanged()
    {
        // Ignored until the profile has loaded, because the calendar list is filled by
        // LoadProfile.
        if (!SingletonInstance<Profile>.Instance.IsLoaded)
        {
            return;
        }

        if (!EventIsActive)
        {
            StartCoroutine(RefreshData());
        }
        else if(CurrentCycleType == DAILY_LOGIN_TYPE_DEFAULT && m_nextRewardIndex == 0)
        {
            // If the default calendar has had no claim yet (index 0), a new event message stacks a
            // special calendar straight away instead of waiting for the cycle to end.
            AppendSpecialDailyLoginEvent();
        }
    }

    public void OnlineServicesRefreshed()
    {
        if (!EventIsActive && SingletonInstance<Profile>.Instance.IsLoaded)
        {
            StartCoroutine(RefreshData());
        }
    }

    public void LoadData(IDataLoader loader)
    {
        loader.Load<DailyLoginDatabase>("Data/DailyLoginDatabase", ref m_database);
    }

    #region IProfileDelegate
    public void SaveProfile()
    {
        var profile = KeyValueStorage.GrabDictionary(PROFILE_KEY);
        // Clearing first removes the keys of calendars that no longer exist, for example "1.y"
        // after a special event has been popped.
        profile.BulkClear();
        profile.BulkSet(PROFILE_COUNT_KEY, m_calendars.Count);
        for(int i=0;i<m_calendars.Count;i++)
        {
            profile.BulkSet(i + PROFILE_CYCLE_TYPE_KEY, m_calendars[i].CurrentCycle);
            profile.BulkSet(i + PROFILE_INDEX_KEY, m_calendars[i].CurrentDefinitionIndex);

            // The GUID is only written when it is set. LoadProfile reads a missing GUID as an
            // empty string, so a null GUID becomes empty after a save and load.
            if(m_calendars[i].SpecialEventGUID != null)
            {
                profile.BulkSet(i + ".g", m_calendars[i].SpecialEventGUID);
            }
        }
        profile.BulkSet(PROFILE_REWARD_INDEX_KEY, m_nextRewardIndex);
        profile.BulkSet(PROFILE_CLAIM_TIME_STAMP_KEY, m_nextClaimTimeStamp);
        profile.BulkSet(PROFILE_LAST_SPECIAL_EVENT_GUID_KEY, m_lastSpecialEventGUID);
        profile.FinishBulk();
    }

    public void LoadProfile()
    {
        m_calendars.Clear();

        DictionaryValue profile;
        if (KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out profile))
        {
            int count = profile.Get<int>(PROFILE_COUNT_KEY, 0);
            for(int i=0;i<count;i++)
            {
                var type = profile.Get<string>(i + PROFILE_CYCLE_TYPE_KEY, DAILY_LOGIN_TYPE_DEFAULT);
                var index = profile.Get<int>(i + PROFILE_INDEX_KEY, 0);
                var guid = profile.Get<string>(i + ".g", string.Empty);
                m_calendars.Add(new Calendar(type, index, guid));
            }

            m_nextRewardIndex = profile.Get<int>(PROFILE_REWARD_INDEX_KEY, 0);
            // A missing timestamp defaults to now, which makes the reward claimable at once.
            m_nextClaimTimeStamp = profile.Get<double>(PROFILE_CLAIM_TIME_STAMP_KEY, DKCTime.UtcNowTimestamp);
            m_lastSpecialEventGUID = profile.Get<string>(PROFILE_LAST_SPECIAL_EVENT_GUID_KEY, string.Empty);
            m_nextClaimDateTime = DKCTime.ToDateTime(m_nextClaimTimeStamp);
        }
        else
        {
            // With no saved data, a single default calendar at definition 0 is created so that
            // CurrentCalendar has an entry. The other fields keep their current values.
            m_calendars.Add(new Calendar(DAILY_LOGIN_TYPE_DEFAULT, 0));
        }
    }

    public void PostLoadProfile()
    {
    }
    #endregion

    #region Debug
    public int DEBUG_SetCurrentDatabaseIndex(int index)
    {
        var daily = m_database.GetDefinitionsOfType(CurrentCycleType);
        var max = daily != null ? daily.Count : 0;
        // Example: index 9 with 4 definitions is clamped to 3.
        var clamped = Mathf.Clamp(index, 0, max - 1);
        CurrentDefinitionIndex = clamped;
        SingletonInstance<Profile>.Instance.QueueSave(this);
        return clamped;
    }

    public int DEBUG_SetNextRewardIndex(int index)
    {
        var max = CurrentCalendarDefinition.Rewards.Length;
        var clamped = Mathf.Clamp(index, 0, max - 1);
        m_nextRewardIndex = clamped;
        SingletonInstance<Profile>.Instance.QueueSave(this);
        return clamped;
    }

    public void DEBUG_SetCycleType(string newType)
    {
        CurrentCycleType = newType;
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public IEnumerator DEBUG_ResetDailyLogin()
    {
        var op = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().SetDailyLoginTimer(0);
        yield return op.RetryableWait();

        // Keeps only the bottom calendar, then restarts it at its first definition and first
        // reward, claimable now.
        while (m_calendars.Count > 1)
        {
            m_calendars.RemoveLast();
        }
        CurrentDefinitionIndex = 0;
        m_nextRewardIndex = 0;
        m_nextClaimTimeStamp = DKCTime.UtcNowTimestamp;
        m_nextClaimDateTime = DKCTime.UtcNow;
        m_lastSpecialEventGUID = string.Empty;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public IEnumerator DEBUG_AlmostResetDailyLogin()
    {
        // The server unlock and the client unlock are both set 10 seconds ahead.
        var op = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().SetDailyLoginTimer(10);
        yield return op.RetryableWait();

        m_nextClaimTimeStamp = DKCTime.UtcNowTimestamp + 10;
        m_nextClaimDateTime = DKCTime.UtcNow.AddSeconds(10);

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public void DEBUG_ResetClientTime()
    {
        // Changes only the local unlock time; the server timer is left as it is.
        m_nextClaimTimeStamp = DKCTime.UtcNowTimestamp;
        m_nextClaimDateTime = DKCTime.UtcNow;
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public IEnumerator DEBUG_ResetServerTime()
    {
        var op = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().SetDailyLoginTimer(0);
        yield return op.RetryableWait();
    }
    #endregion
}
