/*
 * Builds a daily leaderboard reward either from a loosely typed dictionary or from a ranked result
 * plus reward JSON. SetChest attaches the actual chest later. CompareTo orders rewards by day,
 * then by tier.
 */
using System;
using System.Collections.Generic;

using MelriLor;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;


public class LeaderboardDailyReward : IComparable<LeaderboardDailyReward>
{
	private string m_chestID;
	private int m_tier;
	private int m_rank;
	private int m_previousRank;
	private int m_day;
	private bool m_isFinalReward;
	private Chest m_chest;

	public Chest Chest
	{
		get
		{
			return m_chest;
		}
	}

	public string ChestID
	{
		get
		{
			return m_chestID;
		}
	}

	public int Tier
	{
		get
		{
			return m_tier;
		}
	}

	public int Rank
	{
		get
		{
			return m_rank;
		}
	}

	public int PreviousRank
	{
		get
		{
			return m_previousRank;
		}
	}

	public int Day
	{
		get
		{
			return m_day;
		}
	}

	public bool IsFinalReward
	{
		get
		{
			return m_isFinalReward;
		}
	}

	/// <summary>
	/// Each key is optional: a missing key or a null value leaves the default 0, null or false. A
	/// present value that can't convert, such as "abc" for tier, makes Convert throw.
	/// </summary>
	public static LeaderboardDailyReward Parse(IDictionary<string, object> data)
	{
		LeaderboardDailyReward reward = new LeaderboardDailyReward();

		object tempResult;
		if (data.TryGetValue("tier", out tempResult))
		{
			if (tempResult != null)
			{
				reward.m_tier = System.Convert.ToInt32(tempResult);
			}
		}
		if (data.TryGetValue("chest_id", out tempResult))
		{
			if (tempResult != null)
			{
				reward.m_chestID = System.Convert.ToString(tempResult);
			}
		}
		if (data.TryGetValue("day", out tempResult))
		{
			if (tempResult != null)
			{
				reward.m_day = System.Convert.ToInt32(tempResult);
			}
		}
		if (data.TryGetValue("rank", out tempResult))
		{
			if (tempResult != null)
			{
				reward.m_rank = System.Convert.ToInt32(tempResult);
			}
		}
		if (data.TryGetValue("previous_rank", out tempResult))
		{
			if (tempResult != null)
			{
				reward.m_previousRank = System.Convert.ToInt32(tempResult);
			}
		}
		if (data.TryGetValue("is_final_reward", out tempResult))
		{
			if (tempResult != null)
			{
				reward.m_isFinalReward = Convert.ToBoolean(tempResult);
			}
		}

		return reward;
	}

	public static LeaderboardDailyReward Parse(LimitedTimeEventService.RankedRewardResult rewardResult, string rewardJson, int tier)
	{
		LeaderboardDailyReward reward = new LeaderboardDailyReward();

		reward.m_rank = (int)rewardResult.Rank;
		// Rewards built from a ranked result are always marked final.
		reward.m_isFinalReward = true;
		reward.m_tier = tier;

		string reward_biginteger = rewardJson;

		var JSON_data = MelriLor.Core.JSON.Deserialise(reward_biginteger) as Dictionary<string, object>;

		// Reads the chest ID from the "ChestReward" key and falls back to an empty string.
		Helpers.TryGetTypedValue(JSON_data, "ChestReward", string.Empty, out reward.m_chestID);

		return reward;
	}


	public void SetChest(Chest chest)
	{
		m_chest = chest;
	}

	/// <summary>
	/// Subtraction gives the order by its sign: day 2 against day 1 gives 1, and on the same day
	/// tiers 1 and 3 give -2. A null other throws.
	/// </summary>
	public int CompareTo(LeaderboardDailyReward other)
	{
		int dif = Day - other.Day;
		if (dif != 0)
			return dif;

		return Tier - other.Tier;
	}
}
