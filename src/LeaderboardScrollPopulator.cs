/*
 * Feeds leaderboard entries to the scroll content populator: SetList comes first, then each child
 * row is filled from the entry at its index.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardScrollPopulator : ScrollRectContentPopulator 
{
	private List<LeaderboardEntry> m_entries;

	public void SetList(List<LeaderboardEntry> entries)
	{
		m_entries = entries;
	}

	public override void PopulateChild(GameObject child, int index)
	{
		child.GetComponent<LeaderboardEntryPopulator>().Populate(m_entries[index]);
	}
}
