/*
 * Hosts the PVP hub as a popup that shows one page at a time and, on the Main page, one content
 * tab at a time. Awake gets the managers, initialises every tab and opens Main. After that,
 * internet, refresher and leaderboard-event callbacks subscribed in OnEnable funnel into Refresh.
 * Refresh picks the page from connectivity, ban state, event presence, load progress and pending
 * results. A shared bitmask tracks overlay reasons so several callers can keep the loading overlay
 * up independently. Update re-requests faction scores on a fixed interval so the school rank tab
 * is reinitialised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelriLor.Core.Storage;

public class PVPHubPopupNew : Popup
{
    public enum TabType
    {
        /// <summary>
        /// None is the value OpenPage checks to fall back to Raiding; the other values are matched
        /// against each Tab's Type and are not used as list indices.
        /// </summary>
        None = -1,
        Raiding = 0,
        Leaderboard = 1,
        PayGrades = 2,
        SchoolRank = 3,
    }

    public enum PageType
    {
        Invalid = 0,
        Main,
        Offline,
        AttackerPicker,
        Banned,
        NoEvent,
        ServerDown,
        FactionToAttack,
    }

    /// <summary>
    /// Values are distinct bits so Darkenate can combine several reasons in m_darkenatorState; a
    /// new value needs the next unused bit (0x10) or it will share a bit with an existing reason.
    /// </summary>
    public enum DarkenatorState
    {
        TournamentResults = 0x01,
        TournamentResultsReward = 0x02,
        PostRaidSequence = 0x04,
        LoadingEvent = 0x08,
    }


    /// <summary>
    /// Pairs a tab type with its content and the two header visuals that OpenTab swaps between.
    /// </summary>
    [System.Serializable]
    public class Tab
    {
        public TabType Type;
        public PVPTabContent Content;

        public GameObject Active;
        public GameObject Inactive;
    }
    
    [System.Serializable]
    public class Page
    {
        public PageType Type;
        public PVPTabContent Content;
    }


    //
    // Serialized vars
    [SerializeField]
    List<Tab> m_tabs;
    /// <summary>
    /// Looked up by Type, first match wins; Awake opens the Main entry and hides every other page.
    /// </summary>
    [SerializeField]
    List<Page> m_pages;
    [SerializeField]
    GameObject m_loadingDarkenator;
    [SerializeField]
    PVPResultsDisplayer m_resultsDisplayer;
    [SerializeField]
    GameObject schoolRankTabForTutorial;
    //
    // Private vars
    Tab m_currentHeaderTab;
    /// <summary>
    /// m_currentTab stays set while another page is open, so returning to Main reopens the same
    /// tab; m_currentPage is null before the first OpenPage.
    /// </summary>
    Tab m_currentTab;
    Page m_currentPage;

    LeaderboardEventManager m_leaderboardEventManager;
    OnlineServiceManager m_onlineServiceManager;
    InputManager m_inputManager;
    SoundManager m_soundManager;

    /// <summary>
    /// Last event ID seen through EventChanged; it starts at -1 and is compared with the manager's
    /// ID in OnlineServicesRefreshed.
    /// </summary>
    int m_currentEventID = -1;
    /// <summary>
    /// Bitwise OR of the active DarkenatorState flags; the overlay is visible while it is non-zero.
    /// </summary>
    uint m_darkenatorState;
    /// <summary>
    /// Seconds between the periodic faction score requests in Update; startTime and
    /// currentTimeInSeconds are serialized, so they appear in the inspector, but Update overwrites
    /// them.
    /// </summary>
    [SerializeField]
    float resetDuration = 300;
    [SerializeField]
    float startTime;
    [SerializeField]
    float currentTimeInSeconds;

    //
    // Public properties
    public Page CurrentPage { get { return m_currentPage; } }


    // Public functions

    protected override void Awake()
    {
        base.Awake();

        m_leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
        m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        m_inputManager = ManagerCollection.Get<InputManager>();
        m_soundManager = ManagerCollection.Get<SoundManager>();
        ManagerCollection.Get<SchoolRankManager>().RegisterSchoolRankTabRef(schoolRankTabForTutorial);
        m_resultsDisplayer.Initialise(this);

        // Every tab's content is initialised up front, including tabs that are not shown yet.
        for (int i = 0; i < m_tabs.Count; i++)
        {
            m_tabs[i].Content.Initialise();
        }

        // Opening Main here sets m_currentPage, which Refresh below reads without a null check.
        // The Main page content itself is not shown; OpenPage(Main) shows its current tab instead.
        for (int i = 0; i < m_pages.Count; i++)
        {
            if (m_pages[i].Type == PageType.Main)
            {
                OpenPage(PageType.Main);
            }
            else
            {
                m_pages[i].Content.Hide();
            }
        }

        Refresh();
        ManagerCollection.Get<FactionsManager>().SubmitDungeonState();
        // Starts the Update countdown from the moment the popup wakes.
        startTime = Time.time;
    }

    public override void OnPopupFocused()
    {
        // Assumes a tab is open, which Awake ensures through OpenPage(Main) and OpenTab.
        m_currentTab.Content.RefreshTabContent();
    }

    void OnEnable()
    {
        // Handlers are added here and removed in OnDisable in matching pairs, so a disabled popup
        // receives no manager callbacks and re-enabling doesn't subscribe twice.
        m_onlineServiceManager.OnInternetStateChanged += HandleInternetStateChanged;
        m_onlineServiceManager.Refresher.RefreshComplete += OnlineServicesRefreshed;
        m_leaderboardEventManager.CurrentEventChanged += EventChanged;
        m_leaderboardEventManager.CurrentEventExpired += Refresh;
        m_leaderboardEventManager.CurrentEventFullyLoaded += Refresh;
    }

    void OnDisable()
    {
        m_onlineServiceManager.OnInternetStateChanged -= HandleInternetStateChanged;
        m_onlineServiceManager.Refresher.RefreshComplete -= OnlineServicesRefreshed;
        m_leaderboardEventManager.CurrentEventChanged -= EventChanged;
        m_leaderboardEventManager.CurrentEventExpired -= Refresh;
        m_leaderboardEventManager.CurrentEventFullyLoaded -= Refresh;
    }

    void Update()
    {
        // Example with resetDuration 300: once more than 300 seconds have passed since startTime,
        // the timer restarts and faction scores are re-requested with InitializeSchoolRanks as the
        // callback.
        currentTimeInSeconds = Time.time - startTime;

        if (currentTimeInSeconds > resetDuration)
        {
            startTime = Time.time;
            ManagerCollection.Get<SchoolRankManager>().GetEventFactionScores(InitializeSchoolRanks);
        }
    }

    void HandleInternetStateChanged(bool state)
    {
        Refresh();
    }

    void OnlineServicesRefreshed()
    {
        // Skips a rebuild when Main is already showing the same event, so routine refreshes leave
        // it alone; any other page is re-evaluated.
        if (m_currentEventID != m_leaderboardEventManager.CurrentEventID || m_currentPage.Type != PageType.Main)
        {
            Refresh();
        }
    }

    void EventChanged()
    {
        // Recording the ID first stops OnlineServicesRefreshed from refreshing again for the same
        // event.
        m_currentEventID = m_leaderboardEventManager.CurrentEventID;

        Refresh();
    }

    void Refresh()
    {
        // The two picker pages are left alone, so a background refresh can't pull the player out
        // of attacker selection.
        if (CurrentPage.Type == PageType.AttackerPicker) return;
        if (CurrentPage.Type == PageType.FactionToAttack) return;

        // The checks run in priority order: offline beats banned, banned beats no event, and only
        // a present event reaches the loading and results logic.
        if (!m_onlineServiceManager.IsInternetConnected(true))
        {
            OpenPage(PageType.Offline);
        }
        else if (m_onlineServiceManager.Banned)
        {
            OpenPage(PageType.Banned);
        }
        else if (!m_leaderboardEventManager.HasEvent)
        {
            OpenPage(PageType.NoEvent);
        }
        else
        {
            // While leaderboards are missing, NoEvent is shown. If the refresher is still running,
            // the LoadingEvent overlay goes up and the method stops; otherwise the flag is cleared
            // and the checks below continue.
            if (!IsEventFullyLoaded())
            {
                OpenPage(PageType.NoEvent);
                if (IsLoadingEventData())
                {
                    Darkenate(true, DarkenatorState.LoadingEvent);
                    return;
                }
                Darkenate(false, DarkenatorState.LoadingEvent);
            }
            else
            {
                Darkenate(false, DarkenatorState.LoadingEvent);
            }
            
            SchoolRankManager srm = ManagerCollection.Get<SchoolRankManager>();

            // Pending results take precedence over opening the Main page.
            if (m_resultsDisplayer.HasResultsToDisplay())
            {
                m_resultsDisplayer.DisplayEventResults();
            }
            else
            {
                if (HasCurrentEventExpired())
                {
                    OpenPage(PageType.NoEvent);
                }
                else
                {
                    // Faction scores are requested only after the previous underdog is identified,
                    // and their callback reinitialises the school rank tab.
                    srm.IdentifyPreviousUnderdog(() =>
                    {
                        srm.GetEventFactionScores(InitializeSchoolRanks);
                    });
                    srm.GetFactionRecommendation();
                    OpenPage(PageType.Main);
                }
            }
        }
    }

    void InitializeSchoolRanks()
    {
        // Does nothing if no tab of type SchoolRank is configured.
        var schoolRankTab = m_tabs.Find(obj => obj.Type == TabType.SchoolRank);
        if (schoolRankTab != null)
        {
            schoolRankTab.Content.Initialise();
        }
    }

    public bool HasCurrentEventExpired()
    {
        // Zero or negative remaining time counts as expired.
        return m_leaderboardEventManager.RemainingSecondsInCurrentEvent <= 0;
    }

    public bool IsEventFullyLoaded()
    {
        return m_leaderboardEventManager.HasLeaderboards;
    }

    bool IsLoadingEventData()
    {
        return m_onlineServiceManager.Refresher.IsRefreshing;
    }

    public override bool BackPressed()
    {
        // With no page open, the press goes straight to the base popup.
        if (m_currentPage == null)
            return base.BackPressed();

        bool handled = false;

        switch (m_currentPage.Type)
        {
            case PageType.Main:
                // Leaderboard and PayGrades step back to Raiding; Raiding, SchoolRank and any
                // other tab stay unhandled, so the base popup handles the press.
                switch (m_currentTab.Type)
                {
                    case TabType.Leaderboard:
                    case TabType.PayGrades:
                        OpenTab(TabType.Raiding);
                        handled = true;
                        break;

                    case TabType.Raiding:
                    default:
                        break;
                }

                break;

            case PageType.AttackerPicker:
                // Leaving the picker restores the top currency and bottom bar that RaiderPicker
                // hides when enabled, then returns to Main.
                ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowTopCurrencyAndBottomBar);
                OpenPage(PageType.Main);
                handled = true;
                break;

            // Back steps one level: FactionToAttack returns to AttackerPicker, not to Main.
            case PageType.FactionToAttack:
                OpenPage(PageType.AttackerPicker);
                handled = true;
                break;
        }

        if (handled)
            return handled;

        return base.BackPressed();
    }

    /// <summary>
    /// Each reason sets or clears only its own bit. Example: showing PostRaidSequence (0x04) and
    /// LoadingEvent (0x08) gives 0x0C; hiding LoadingEvent leaves 0x04, so the overlay stays until
    /// PostRaidSequence is cleared too.
    /// </summary>
    public void Darkenate(bool show, DarkenatorState blockType)
    {
        if (!show)
        {
            m_darkenatorState &= ~(uint)blockType;
        }
        else
        {
            m_darkenatorState |= (uint)blockType;
        }

        m_loadingDarkenator.SetVisible(m_darkenatorState != 0);
    }

    /// <summary>
    /// Disables or re-enables input under the PVPHubProcessing flag, so a block stays in force
    /// until a matching call with false.
    /// </summary>
    public void BlockInteraction(bool block)
    {
        if(block)
        {
            m_inputManager.DisableSystem(InputBlockFlags.PVPHubProcessing);
        }
        else
        {
            m_inputManager.EnableSystem(InputBlockFlags.PVPHubProcessing);
        }
    }

    public void OpenPage(PageType pageType)
    {
        // Reopening the current page does nothing, except on Main, where the page content is
        // refreshed.
        if (m_currentPage != null && m_currentPage.Type == pageType)
        {
            if (pageType == PageType.Main)
            {
                m_currentPage.Content.RefreshTabContent();
            }

            return;
        }

        if (pageType == PageType.AttackerPicker)
        {
            //block UI -> block player from entering the picker while the rewards are processing
            if (m_darkenatorState != 0)
            {
                return;
            }
        }

        if (m_currentPage != null)
        {
            // When leaving Main, the visible tab is hidden rather than the page content, matching
            // how Main is shown through its tab.
            if (m_currentPage.Type == PageType.Main)
            {
                m_currentTab.Content.Hide();
            }
            else
            {
                m_currentPage.Content.Hide();
            }
        }

        switch (pageType)
        {
            case PageType.Main:
                m_currentPage = GetPage(pageType);
                // Main reopens the last tab, or Raiding if none has been chosen yet.
                if (m_currentTab == null || m_currentTab.Type == TabType.None)
                {
                    OpenTab(TabType.Raiding);
                }
                else
                {
                    OpenTab(m_currentTab.Type);
                }
                break;

            default:
                // Every other page is found by type and shown directly.
                m_currentPage = GetPage(pageType);
                m_currentPage.Content.Show();
                break;
        }
    }

    Page GetPage(PageType type)
    {
        for (int i = 0; i < m_pages.Count; i++)
        {
            if (m_pages[i].Type == type)
            {
                return m_pages[i];
            }
        }

        return null;
    }

    void OpenTab(TabType tabType)
    {
        var tab = GetTab(tabType);

        if (m_currentTab != null)
        {
            // Re-selecting the visible tab returns early, so there is no repeat sound or refresh.
            if (tabType == m_currentTab.Type && tab.Content.IsVisible)
            {
                return;
            }

            m_currentTab.Content.Hide();
        }
        

        if (m_currentHeaderTab != null)
        {
            m_currentHeaderTab.Active.SetVisible(false);
            m_currentHeaderTab.Inactive.SetVisible(true);
        }

        // Header visuals are switched on for every tab whose type matches, so with duplicates the
        // last match becomes m_currentHeaderTab.
        for (int i = 0; i < m_tabs.Count; i++)
        {
            if (m_tabs[i].Type == tabType)
            {
                m_currentHeaderTab = m_tabs[i];
                m_currentHeaderTab.Active.SetVisible(true);
                m_currentHeaderTab.Inactive.SetVisible(false);
            }
        }

        m_currentTab = tab;

        // Each open shows and refreshes the content and plays the popup-open sound.
        m_currentTab.Content.Show();
        m_currentTab.Content.RefreshTabContent();
        m_soundManager.PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }

    /// <summary>
    /// Returns the first tab with that type, or null when none is configured.
    /// </summary>
    public Tab GetTab(TabType type)
    {
        for (int i = 0; i < m_tabs.Count; i++)
        {
            if (m_tabs[i].Type == type)
            {
                return m_tabs[i];
            }
        }

        return null;
    }


    /// <summary>
    /// tabIndex is a position in m_tabs as ordered in the inspector, not a TabType value;
    /// out-of-range indices are logged and ignored.
    /// </summary>
    public void _TabPressed(int tabIndex)
    {
        if (tabIndex < 0 || tabIndex >= m_tabs.Count)
        {
            Debug.LogWarning("Not enough tabs to load '" + tabIndex + "'");
            return;
        }

        var tab = m_tabs[tabIndex];

        OpenTab(tab.Type);
    }
}
