/*
 * Shows an exclamation badge when PvP raids are unlocked, an event is running, and at least one
 * thing needs attention: undisplayed event results, defense results with keys, unseen store
 * offers, or a pay-grades badge. The state is re-evaluated on enable and on any of five change
 * events, and the handlers are removed on disable.
 */
using UnityEngine;

[RequireComponent(typeof(BadgeUI))]
public class PVPBadging : MonoBehaviour
{
    BadgeUI m_badgeUi;
    LeaderboardEventManager m_leaderboardEventManager;

    void Awake()
    {
        m_badgeUi = GetComponent<BadgeUI>();
        // Cached in Awake because OnEnable and OnDisable subscribe and unsubscribe on this same
        // instance.
        m_leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
    }

    void OnEnable()
    {
        ManagerCollection.Get<OnlineServiceManager>().Refresher.RefreshComplete += Refresh;
        ManagerCollection.Get<FomoStoreManager>().NewBadgeCleared += Refresh;
        m_leaderboardEventManager.CurrentEventChanged += Refresh;
        m_leaderboardEventManager.DefenseResultsCleared += Refresh;
        m_leaderboardEventManager.BadgesChanged += Refresh;
        Refresh();
    }

    void OnDisable()
    {
        ManagerCollection.Get<OnlineServiceManager>().Refresher.RefreshComplete -= Refresh;
        ManagerCollection.Get<FomoStoreManager>().NewBadgeCleared -= Refresh;
        m_leaderboardEventManager.CurrentEventChanged -= Refresh;
        m_leaderboardEventManager.DefenseResultsCleared -= Refresh;
        m_leaderboardEventManager.BadgesChanged -= Refresh;
    }

    void Refresh()
    {
        bool eventResultsReady = m_leaderboardEventManager.HasUndisplayedEventResults;
        bool hasUnseenDefenseResults =
            m_leaderboardEventManager.HasDefenseResultsWithKeys &&
            App.Get<GameAreaManager>().GetArea(GameAreas.RaidedMessages).IsAvailable;
        bool hasUnseenFomoOffer = !ManagerCollection.Get<FomoStoreManager>().HasSeenNewOffers;
        bool hasEvent = m_leaderboardEventManager.HasEvent;
        bool hasPayGradesBadge = m_leaderboardEventManager.HasPayGradesBadge;
        bool unlockedPvPRaids = ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.PvPRaids).IsAvailable;

        // All conditions are recomputed on each refresh, so the badge can clear as well as appear.
        if (unlockedPvPRaids && hasEvent
         && (eventResultsReady || hasUnseenDefenseResults || hasUnseenFomoOffer || hasPayGradesBadge))
        {
            m_badgeUi.SetBadge(BadgeTypes.Exclaimation, 1);
        }
        else
        {
            // Otherwise the badge is cleared with a count of 0.
            m_badgeUi.SetBadge(BadgeTypes.None, 0);
        }
    }
}
