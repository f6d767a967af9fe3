/*
 * Fills a scroll list with the unread PvP defense results. Populate copies the leaderboard
 * manager's unread results into m_results once, guarded by Populated, then sizes the scroll
 * content to their count and repopulates it. PopulateChild fills one row by index: it marks that
 * result's message as seen and hands the result to the row's PVPResultPopulator.
 */
using System.Collections.Generic;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;


public class DefenseResultsListPopulator : ScrollRectContentPopulator
{
    [SerializeField] public ScrollRectContentLayout m_scrollContent;
    [System.NonSerialized]
    public           bool                           Populated;

    /// <summary>
    /// Rows index this copy, which is taken once per Populate, not the manager's live list.
    /// </summary>
    readonly List<PvPDefenseResult> m_results = new List<PvPDefenseResult>(50);

    private void Awake()
    {
        Populate();
    }

    public void Populate()
    {
        // Populated is public and not serialized, so clearing it lets a later Populate call reload
        // the list.
        if( Populated ) {
            return;
        }

        m_results.Clear();
        m_results.AddRange(ManagerCollection.Get<LeaderboardEventManager>().UnreadDefenseResults	);

        m_scrollContent.ElementCount = m_results.Count;
        m_scrollContent.Repopulate();
        m_scrollContent.JumpToIndex(1);
        Populated = true;
    }

    public override void PopulateChild(GameObject child, int index)
    {
        PVPResultPopulator populator = child.GetComponentInChildren<PVPResultPopulator>();

        // Rows with no populator, and indices outside the copied list, are left untouched.
        if (populator != null && index >= 0 && m_results != null && index < m_results.Count)
        {
			//mark the message as seen
			PvPDefenseResult r = m_results[index];
			r.Message.IsSeen = true;
            populator.Populate(m_results[index]);
        }
    }
}
