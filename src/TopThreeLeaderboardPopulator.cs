/*
 * Fills each fixed top slot with the leaderboard entry at the same index and hides the slots that
 * have no entry.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Populates the top entries of the PVP Hub Leaderboard
/// </summary>
public class TopThreeLeaderboardPopulator : MonoBehaviour
{
    [SerializeField]
    private List<LeaderboardEntryPopulator> m_topEntries = new List<LeaderboardEntryPopulator>();

    public void Populate(List<LeaderboardEntry> leaderboardEntries)
    {
        for (int i = 0; i < m_topEntries.Count; ++i)
        {
            // Example: two entries and three slots fill the first two and hide the third.
            if (leaderboardEntries.Count > i)
            {
                m_topEntries[i].Show();
                m_topEntries[i].Populate(leaderboardEntries[i]);
            }
            else
            {
                m_topEntries[i].Hide();
            }
        }
    }
}
