/*
 * Builds a leaderboard event from a PCubed LimitedTimeEvent. ParsePCubedEvent checks for a
 * leaderboard, rewards and a partition on the first reward. It then fills the ID, names, end time
 * and the partitions with their reward tiers. GetTierForRank finds a partition by ID and asks it
 * for the tier that covers a rank.
 */
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;

using System;
using System.Collections.Generic;

public class TopEmployeeEvent
{
	public int ID { get; private set; }
	public string PCubedName { get; private set; }
	public string LeaderboardName { get; private set; }
	public List<TopEmployeePartition> Partitions { get; private set; }
	public long EndTimestamp { get; private set; }

	public bool FiredEventEnd { get; set; }

	public bool ParsePCubedEvent(LimitedTimeEvent lte)
	{
		// These checks return false before any property is set, so a failed parse leaves earlier
		// values in place.
		if (lte.Leaderboards == null || lte.Leaderboards.Count == 0)
		{
			Log.Error("LTE received is not a leaderboard event. DKC does not support this.");
			return false;
		}

		if (lte.Rewards == null || lte.Rewards.Count == 0)
		{
			Log.Error("LTE received has no rewards. Check the generator and generated message for rewards.");
			return false;
		}

		if (!lte.Rewards[0].Partition.HasValue)
		{
			Log.Error("LTE.Rewards[n].Partition does not have a value. Make sure the generator and generated message/leaderboard for partitions.");
			return false;
		}

		EndTimestamp = ConvertDateTimeToEpoch(lte.EndTime);

		ID = lte.ID;
		PCubedName = lte.Leaderboards[0].Name;
		string nameOverride = string.Empty;
		bool nameExists = Helpers.TryGetTypedValue<string>(lte.Data, "name", out nameOverride);

		if (!nameExists || string.IsNullOrEmpty(nameOverride))
		{
			TimeService timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
			System.DayOfWeek week = timeService.ComputedCurrentServerTime.DayOfWeek;
			// DayOfWeek runs from Sunday (0) to Saturday (6), so this is true on Friday, Saturday
			// and Sunday, judged by server time.
			bool isWeekend = (week == System.DayOfWeek.Sunday || week >= System.DayOfWeek.Friday);
			LeaderboardName = isWeekend ? "TopEmployee_Title_Weekend" : "TopEmployee_Title_Weekday";
		}
		else
		{
			LeaderboardName = nameOverride;
		}

		Partitions = new List<TopEmployeePartition>();
		// Rewards are grouped by partition ID in order of first appearance, and each reward adds a
		// tier to its group. Partitions 1, 2, 1 give two partitions, with two tiers and one tier.
		for (int i = 0; i < lte.Rewards.Count; ++i)
		{
			var curReward = lte.Rewards[i];
            TopEmployeePartition partition = null;
            for (int j = 0; j < Partitions.Count; ++j)
			{
				if (Partitions[j].ID == curReward.Partition.Value)
				{
					partition = Partitions[j];
					break;
				}
			}

            if (partition == null)
			{
				partition = new TopEmployeePartition(curReward.Partition.Value);
				Partitions.Add(partition);
			}
			partition.AddTier(curReward);
        }

		// The last tier added to each partition is flagged as its bottom tier.
		for (int i = 0; i < Partitions.Count; ++i)
		{
			TopEmployeePartition partition = Partitions[i];
			if (partition.Tiers.Count > 0)
			{
				partition.Tiers[partition.Tiers.Count - 1].IsBottom = true;
			}
		}

		return true;
	}

	public TopEmployeePartition GetPartition(int partition)
	{
		for (int i = 0; i < Partitions.Count; ++i)
		{
			if (Partitions[i].ID == partition)
			{
				return Partitions[i];
			}
		}
		return null;
	}

	public TopEmployeeTier GetTierForRank(int partition, int rank)
	{
		TopEmployeePartition part = GetPartition(partition);
		if (part == null)
		{
			Log.Error("LTE has no partition {0}", partition);
			return null;
		}
		return part.GetTierForRank(rank);
	}

	public static long ConvertDateTimeToEpoch(DateTime date)
	{
		// Subtracts the tick count of 1970-01-01 UTC and divides by ten million ticks per second,
		// giving whole Unix seconds.
		return (date.ToUniversalTime().Ticks - 621355968000000000L) / 10000000L;
	}
}
