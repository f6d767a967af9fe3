/*
 * Leaderboard tab of the PVP hub that fills a top-three view and a full list from the same
 * LeaderboardEventManager entries. Initialise must run before the tab is focused, because it
 * fetches the manager the other methods use. While focused, the tab redraws whenever the current
 * event finishes loading, and it unsubscribes on unfocus so a hidden tab is not redrawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class PVPHubLeaderboardTab : PVPTabContent
{
    [SerializeField]
    private TopThreeLeaderboardPopulator m_topThreeLeaderboardPopulator;
    [SerializeField]
    private LeaderboardPopulator m_leaderboardPopulator;

    private LeaderboardEventManager m_leaderboardManager;

    public PVPHubLeaderboardTab() : base()
    { }

    public override void Initialise()
    {
        m_leaderboardManager = App.Get<LeaderboardEventManager>();
    }

    public override void OnFocusingTab()
    {
        base.OnFocusingTab();
        m_leaderboardManager.CurrentEventFullyLoaded += RefreshTabContent;
    }

    public override void OnUnFocusingTab()
    {
        base.OnUnFocusingTab();
        m_leaderboardManager.CurrentEventFullyLoaded -= RefreshTabContent;
    }

    public override void RefreshTabContent()
    {
        List<LeaderboardEntry> leaderboardEntries = m_leaderboardManager.LeaderboardEntries;

        // Both populators get the same list, so the top three also appear at the head of the full
        // list.
        m_topThreeLeaderboardPopulator.Populate(leaderboardEntries);
        m_leaderboardPopulator.Populate(leaderboardEntries);
    }
}
