/*
 * Resolves leaderboard entries to their event, tier, tier ID and reward chest through
 * LeaderboardEventManager. The lookups chain, going from entry to event, then from event and
 * partition to tier, then from tier to ID or chest. Each step returns -1 or null when its input is
 * missing instead of throwing.
 */
using System.Collections.Generic;

public static class LeaderboardEventManagerUtilities
{
	public static int GetLocalPlayerCurrentRank()
	{
		LeaderboardEntry leaderboardEntry = ManagerCollection.Get<LeaderboardEventManager>().UserScore;
		// Returns the rank exactly as the manager's user score holds it. Callers such as the
		// matchmaking popup treat -1 as having no rank.
		return leaderboardEntry.rank;
	}

	public static int GetLocalPlayerCurrentTierID()
	{
		LeaderboardEntry leaderboardEntry = ManagerCollection.Get<LeaderboardEventManager>().UserScore;
		return GetTierIdFromLeaderboardEntry(leaderboardEntry);
	}

	/// <summary>
	/// Returns -1 for an unranked entry (rank 0 or less) or when no tier resolves.
	/// </summary>
	public static int GetTierIdFromLeaderboardEntry(LeaderboardEntry entry)
	{
		int result = -1;
		if (entry.rank > 0)
		{
			TopEmployeeTier tierFromLeaderboardEntry = GetTierFromLeaderboardEntry(entry);
			if (tierFromLeaderboardEntry != null)
			{
				result = tierFromLeaderboardEntry.ID;
			}
		}
		return result;
	}

	public static TopEmployeeTier GetTierFromLeaderboardEntry(LeaderboardEntry entry)
	{
		TopEmployeeTier result = null;
		// A negative partition marks an entry that was never filled in. It is logged and yields
		// null.
		if (entry.partition >= 0)
		{
			TopEmployeeEvent eventFromLeaderboardEntry = GetEventFromLeaderboardEntry(entry);
			if (eventFromLeaderboardEntry != null)
			{
				result = eventFromLeaderboardEntry.GetTierForRank(entry.partition, entry.rank);
			}
		}
		else
		{
			DKCLog.Warning("Tried to get tier for uninitialised leaderboard entry (missing partition).");
		}
		return result;
	}

	/// <summary>
	/// Unlike GetTierFromLeaderboardEntry, this does not check the partition before asking the
	/// event for a tier. It returns null when there is no event or no tier.
	/// </summary>
	public static string GetRewardChestIdFromLeaderboardEntry(LeaderboardEntry entry)
	{
		string result = null;
		TopEmployeeEvent eventFromLeaderboardEntry = GetEventFromLeaderboardEntry(entry);
		TopEmployeeTier topEmployeeTier = null;
		if (eventFromLeaderboardEntry != null)
		{
			topEmployeeTier = eventFromLeaderboardEntry.GetTierForRank(entry.partition, entry.rank);
		}
		if (topEmployeeTier != null)
		{
			result = topEmployeeTier.Reward.ChestReward;
		}
		return result;
	}

	public static TopEmployeeEvent GetEventFromLeaderboardEntry(LeaderboardEntry entry)
	{
		LeaderboardEventManager leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
		List<TopEmployeeEvent> events = leaderboardEventManager.Events;
		TopEmployeeEvent result = null;
		// An EventID of 0 or less skips the search. Like an ID with no match, it then falls
		// through to the current-event fallback.
		if (entry.EventID > 0)
		{
			for (int i = 0; i < events.Count; i++)
			{
				TopEmployeeEvent topEmployeeEvent = events[i];
				if (topEmployeeEvent.ID == entry.EventID)
				{
					result = topEmployeeEvent;
					break;
				}
			}
		}
		TopEmployeeEvent currentEvent = leaderboardEventManager.CurrentEvent;
		// Falls back to the current event and logs a warning. The result is null only when there
		// is no match and no current event.
		if (result == null && currentEvent != null)
		{
			DKCLog.Warning("Falling back on current event as no event data is present for event {0}", entry.EventID);
			result = currentEvent;
		}
		return result;
	}
}
