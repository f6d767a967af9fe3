/*
 * Fills a scroll list with leaderboard entries. Populate copies the entries once, then resizes or
 * refreshes the scroll layout and shows the spinner while the list is empty. PopulateChild fills
 * each row the layout asks for by index. Update scrolls to the local player's entry a few frames
 * after populating.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TopEmployeeListPopulator : ScrollRectContentPopulator
{
    [SerializeField] public ScrollRectContentLayout m_scrollContent = null;

    [SerializeField] public GameObject m_leaderboardLoadingSpinner = null;

    /// <summary>
    /// Once set, later Populate calls, including those from OnEnable, return early; nothing in this
    /// class clears it.
    /// </summary>
    [NonSerialized] public bool Populated = false;

    /// <summary>
    /// Frames left before the auto-scroll, where 0 means idle. Populate sets it to 3, so the jump
    /// happens on the third Update after that.
    /// </summary>
    int m_autoScroll = 0;

    List<LeaderboardEntry> m_scores = new List<LeaderboardEntry>(50);

    private void OnEnable()
    {
        Populate();
    }

    private void Update()
    {
        if (m_autoScroll > 0)
        {
            --m_autoScroll;
            if (m_autoScroll == 0)
            {
                for (int i = 0; i < m_scores.Count; i++)
                {
                    if (m_scores[i].IsLocalScore)
                    {
                        m_scrollContent.JumpToIndex(i);
                        break;
                    }
                }
            }
        }
    }

    public void Populate()
    {
        if (Populated == true)
            return;

        m_scores.Clear();

        m_scores.AddRange(ManagerCollection.Get<LeaderboardEventManager>().LeaderboardEntries);

        if (m_scrollContent.ElementCount != m_scores.Count)
        {
            m_scrollContent.ElementCount = m_scores.Count;
        }
        else
        {
            // Otherwise just refresh the entire window
            m_scrollContent.Repopulate();
        }

        m_autoScroll = 3;

        m_leaderboardLoadingSpinner.SetVisible(m_scores.Count == 0);

        Populated = true;
    }

    public override void PopulateChild(GameObject child, int index)
    {
        LeaderboardEntryPopulator entry = child.GetComponentInChildren<LeaderboardEntryPopulator>();

        // Out-of-range indexes are ignored, so the layout can ask for rows that have no score.
        if (entry != null && index >= 0 && m_scores != null && index < m_scores.Count)
        {
            entry.Populate(m_scores[index]);
        }
    }
}
