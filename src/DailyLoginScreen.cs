/*
 * Drives the daily login calendar. It reads the next reward index, claim timestamp and calendar
 * definition from DailyLoginManager and pushes them into one DailyLoginItem per day. Awake
 * subscribes one refresh handler to three manager events, and OnDestroy removes them. Update
 * redraws only the current item each frame so its countdown moves, and switches the title to a
 * refresh or offline message once every day is taken.
 */
using MelriLor;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyLoginScreen : MonoBehaviour
{
    /// <summary>
    /// DailyLoginItem.PopulateReward matches entries by type and, for Spell and later types, by
    /// rarity as well.
    /// </summary>
    [System.Serializable]
    public class VisualIconMap
    {
        public CollectableType CollectableType;
        public Rarity CollectableRarity;
        public Sprite Image;
    }

    [SerializeField] private SmartText m_titleTimerText;
    [SerializeField] private List<VisualIconMap> m_rewardImageList;
    [SerializeField] private Color m_backgroundRewardColorNormal;
    [SerializeField] private Color m_backgroundRewardColorClaimed;
    [SerializeField] private Color m_backgroundRewardColorTimer;
    [SerializeField] private Color m_backgroundRewardColorReadyToClaim;
    [SerializeField] private Color m_backgroundRewardTitleTextClaimedColor;
    [SerializeField] private Color m_backgroundRewardTitleTextUnclaimedColor;
    [SerializeField] private Color m_backgroundRewardRewardClaimedColor;
    [SerializeField] private Color m_backgroundRewardRewardUnclaimedColor;
    /// <summary>
    /// Populate indexes the calendar's rewards by item position, so the definition needs at least
    /// as many rewards as there are items.
    /// </summary>
    [SerializeField] private List<DailyLoginItem> m_items;
    private DailyLoginManager m_manager;
    private OnlineServiceManager m_onlineServiceManager;
    private DailyLoginDefinition m_currentDefinition;
    /// <summary>
    /// Uses the same units as DKCTime.UtcNowTimestamp, which it is subtracted from.
    /// </summary>
    private double m_nextRewardTimeStamp;
    /// <summary>
    /// A value of MAX_REWARD_DAYS or more means every day of the calendar has been claimed.
    /// </summary>
    private int m_nextIndex;

    public List<VisualIconMap> RewardImageList { get { return m_rewardImageList; } }
    public Color BackgroundRewardColorNormal { get { return m_backgroundRewardColorNormal; } }
    public Color BackgroundRewardColorClaimed { get { return m_backgroundRewardColorClaimed; } }
    public Color BackgroundRewardColorTimer { get { return m_backgroundRewardColorTimer; } }
    public Color BackgroundRewardColorReadyToClaim { get { return m_backgroundRewardColorReadyToClaim; } }
    public Color BackgroundRewardTitleClaimedTextColor { get { return m_backgroundRewardTitleTextClaimedColor; } }
    public Color BackgroundRewardTitleUnclaimedTextColor { get { return m_backgroundRewardTitleTextUnclaimedColor; } }
    public Color BackgroundRewardRewardClaimedColor { get { return m_backgroundRewardRewardClaimedColor; } }
    public Color BackgroundRewardRewardUnclaimedColor { get { return m_backgroundRewardRewardUnclaimedColor; } }

    public void Awake()
    {
        m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        m_manager = ManagerCollection.Get<DailyLoginManager>();
        m_manager.OnNewCalendarStarted += NewDailyLoginCalendarStarted;
        m_manager.OnDailyLoginClaimed += NewDailyLoginCalendarStarted;
        m_manager.OnCalendarRefresh += NewDailyLoginCalendarStarted;
        // Items must know this screen before the first Populate, because they read its colours.
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].Initialize(this);
        }
        NewDailyLoginCalendarStarted();
    }

    public void OnDestroy()
    {
        m_manager.OnNewCalendarStarted -= NewDailyLoginCalendarStarted;
        m_manager.OnDailyLoginClaimed -= NewDailyLoginCalendarStarted;
        m_manager.OnCalendarRefresh -= NewDailyLoginCalendarStarted;
    }

    public void Update()
    {
        // Clamped at zero so an overdue reward reads as 0 and shows as ready to claim.
        double secondsRemaining = Math.Max(0, m_nextRewardTimeStamp - DKCTime.UtcNowTimestamp);
        if (m_nextIndex >= DailyLoginManager.MAX_REWARD_DAYS)
        {
            // Relies on the OnlineState values being ordered, treating any state before
            // Online as offline.
            if (m_onlineServiceManager.State < OnlineServiceManager.OnlineState.Online)
            {
                m_titleTimerText.SetLocalisedText("DAILY_LOGIN_MESSAGE_OFFLINE");
            }
            else
            {
                string time = TimeFormatterExtensions.TimeToString(secondsRemaining);
                m_titleTimerText.SetLocalisedText("DAILY_LOGIN_MESSAGE_REFRESH", new object[] { time });
            }
        }
        else
        {
            m_titleTimerText.SetLocalisedText("DAILY_LOGIN_MESSAGE");
            // Here special means the last reward of the definition; Populate marks the last item
            // instead, and the two agree when the counts match.
            bool special = (m_nextIndex == m_currentDefinition.Rewards.Length - 1);
            // Passing m_nextIndex as both the day and the next index sends the item into its
            // current-day branch.
            m_items[m_nextIndex].Populate(m_currentDefinition.Rewards[m_nextIndex], m_nextIndex, m_nextIndex, secondsRemaining, special);
            CheckStreak();
        }
    }

    /// <summary>
    /// Used for new-calendar, claimed and refresh events alike: it re-reads all manager state and
    /// repopulates every item.
    /// </summary>
    public void NewDailyLoginCalendarStarted()
    {
        m_nextIndex = m_manager.NextRewardIndex;
        m_nextRewardTimeStamp = m_manager.NextRewardClaimTimeStamp;
        m_currentDefinition = m_manager.CurrentCalendarDefinition;
        Populate();
    }

    public void Populate()
    {
        double secondsRemaining = Math.Max(0, m_nextRewardTimeStamp - DKCTime.UtcNowTimestamp);

        for (int i = 0; i < m_items.Count; ++i)
        {
            // Only the last item is special; for example, with seven items only index 6 is.
            bool special = (i + 1 >= m_items.Count);
            m_items[i].Populate(m_currentDefinition.Rewards[i], i, m_nextIndex, secondsRemaining, special);
        }
        CheckStreak();
    }

    public void ClaimButtonPressed()
    {
        // Started on the manager, so the coroutine belongs to the manager object rather than to
        // this screen.
        m_manager.StartCoroutine(m_manager.ClaimReward());
    }

    /// <summary>
    /// Reports a login streak to the mission tracker when every item's isClaimed is true.
    /// </summary>
    public void CheckStreak()
    {
        int totalClaimed = 0;
        foreach (DailyLoginItem item in m_items)
        {
            totalClaimed += item.isClaimed ? 1 : 0;
        }

        if (totalClaimed == m_items.Count)
        {
            ManagerCollection.Get<MissionManager>().Tracker.DailyLoginStreak();
        }
    }
}
