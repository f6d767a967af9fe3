/*
 * Builds a rewards snapshot from a server dictionary. "ets" gives the next reward timestamp, "dr"
 * today's rewards, "fr" the final rewards nested under a "rewards" list, and "ucdr" the unclaimed
 * ones. Each list is parsed item by item with LeaderboardDailyReward.Parse, then sorted by that
 * type's own ordering. A list whose key is absent stays null, so readers must check before use.
 */
using MelriLor.Core;
using MelriLor.PCubed.Services;
using System;
using System.Collections.Generic;

public class LeaderboardDailyRewardsData
{
    public List<LeaderboardDailyReward> TodaysDailyRewards;
    public List<LeaderboardDailyReward> UnclaimedDailyRewards;
    public List<LeaderboardDailyReward> FinalRewards;
    public int NextRewardTimeStamp;

    public static LeaderboardDailyRewardsData Parse(IDictionary<string, object> data)
    {
        var result = new LeaderboardDailyRewardsData();

        object value;

        if (data.TryGetValue("ets", out value) && value != null)
        {
            // Convert.ToInt32 accepts the boxed number whatever its numeric type, but a value
            // outside int range throws.
            result.NextRewardTimeStamp = Convert.ToInt32(value);
        }

        if (data.TryGetValue("dr", out value))
        {
            var rewardData = value as List<object>;
            result.TodaysDailyRewards = new List<LeaderboardDailyReward>();
            for (int i = 0; i < rewardData.Count; i++)
            {
                result.TodaysDailyRewards.Add(LeaderboardDailyReward.Parse(rewardData[i] as IDictionary<string, object>));
            }
            result.TodaysDailyRewards.Sort();
        }

        // An "fr" entry that is not a dictionary, or that lacks "rewards", still yields an empty,
        // non-null list.
        if (data.TryGetValue("fr", out value))
        {
            var finalRewardsDict = value as IDictionary<string, object>;
            result.FinalRewards = new List<LeaderboardDailyReward>();

            if (finalRewardsDict != null && finalRewardsDict.TryGetValue("rewards", out value))
            {
                var rewardData = value as List<object>;
                for (int i = 0; i < rewardData.Count; i++)
                {
                    result.FinalRewards.Add(LeaderboardDailyReward.Parse(rewardData[i] as IDictionary<string, object>));
                }
            }

            result.FinalRewards.Sort();
        }

        if (data.TryGetValue("ucdr", out value))
        {
            var rewardData = value as List<object>;
            // Capacity is preset to the item count, since every item is added.
            result.UnclaimedDailyRewards = new List<LeaderboardDailyReward>(rewardData.Count);
            for (int i = 0; i < rewardData.Count; i++)
            {
                object rewardItem = rewardData[i];
                IDictionary<string, object> rewardItemData = rewardItem as IDictionary<string, object>;
                var parsedReward = LeaderboardDailyReward.Parse(rewardItemData);
                result.UnclaimedDailyRewards.Add(parsedReward);
            }
            result.UnclaimedDailyRewards.Sort();
        }

        return result;
    }
}
