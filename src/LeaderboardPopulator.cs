/*
 * Builds a scrolling leaderboard list from entries, reusing a pool of cloned row templates plus a
 * dedicated row for the local player. After layout it scrolls the view toward that player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPopulator : MonoBehaviour 
{
	[SerializeField] ScrollRect m_scroll;
	[SerializeField] LeaderboardEntryPopulator m_entryTemplate;
	[SerializeField] LocalLeaderboardEntryPopulator m_localEntry;

	[SerializeField] GameObject m_topPadding;
	[SerializeField] GameObject m_bottomPadding;

	[SerializeField, UnityEngine.Range(-3, 3)] float m_scrollOffsetPercent = 0.2f;

	[SerializeField] private int m_bottomScrollIndexThreshhold = 5;

	int m_playerIndex = 0;
	List<LeaderboardEntryPopulator> m_entries = new List<LeaderboardEntryPopulator>();

	public void Populate(List<LeaderboardEntry> leaderboardEntries)
	{
		long playerID = App.LoadedPCubedID;

		m_localEntry.Hide();
		m_entryTemplate.Hide();

		int currentEntryIndex = 0;
		for (int i = 0; i < leaderboardEntries.Count; i++)
		{
			var entry = leaderboardEntries[i];

			DKCLog.Warning("Tier {6} Rank {4} User Level {7} Score {5} ID {0} BotType {1} Power Level {2} Raided Count {3}", entry.id, entry.bot_type.ToString(), entry.power_level, entry.raided_count, entry.rank, entry.score, entry.Tier, entry.u == null ? "null" : entry.u.level.ToString());

			// Ranks 1 to 3 get no row in this list.
			if (entry.rank <= 3)
			{
				continue;
			}

			LeaderboardEntryPopulator entryPopulator = null;
			// The local player uses the fixed local row instead of a pooled clone, and its list
			// index is kept for snapping.
			if (entry.id == playerID)
			{
				entryPopulator = m_localEntry;
				m_playerIndex = i;
			}
			else
			{
				if (m_entries.Count <= currentEntryIndex)
				{
					m_entries.Add(Instantiate(m_entryTemplate, m_entryTemplate.transform.parent));
				}

				entryPopulator = m_entries[currentEntryIndex];
				currentEntryIndex++;
			}

			entryPopulator.Show();
			// The sibling index follows the input index, skipped top-three entries included, so
			// rows keep input order; the paddings are moved to the ends afterwards.
			entryPopulator.transform.SetSiblingIndex(i);
			entryPopulator.Populate(entry);
		}

		// Are we reusing any old ones? Hide once we pass entry count
		for (int i = currentEntryIndex; i < m_entries.Count; i++)
		{
			m_entries[i].Hide();
		}

		m_topPadding.transform.SetAsFirstSibling();
		m_bottomPadding.transform.SetAsLastSibling();

		// Redo the placement of the child after layout
		StartCoroutine(SnapToPlayer());
	}

	IEnumerator SnapToPlayer()
	{
		// Wait for layout rebuild
		yield return null;

		// A player within the last m_bottomScrollIndexThreshhold pooled rows snaps the view to the
		// bottom; e.g. with 20 pooled rows and a threshold of 5, player index 16 or higher snaps
		// to the end.
		if (m_playerIndex > m_entries.Count - (m_bottomScrollIndexThreshhold > 0 ? m_bottomScrollIndexThreshhold : 0))
		{
			SnapToEnd();
		}
		else
		{
			SnapToIndex(m_playerIndex);
		}
	}

	void SnapToIndex(int index)
	{
		if (index > 0)
		{
			// The index is taken as a fraction of all children, paddings and hidden rows included,
			// and 1 is the top; e.g. index 10 of 50 children with offset 0.2 gives (1 - 0.2) * 0.2
			// = 0.16. Index 0 leaves the scroll where it is.
			float percent = (float)index / (float)m_scroll.content.transform.childCount;
			
			// Account for header
			m_scroll.verticalNormalizedPosition = Mathf.Clamp((1.0f - percent) * m_scrollOffsetPercent, 0, 1);
		}
	}

	void SnapToEnd()
	{
		m_scroll.verticalNormalizedPosition = 0f;
	}
}
