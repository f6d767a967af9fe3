/*
 * A rank band of a top-employee event, from MinRank to MaxRank, with its rewards. The first
 * constructor builds one TopEmployeeReward per item of a service Reward and takes the first as
 * Reward, leaving it null when there are no items. The second wraps a single reward string.
 */
using MelriLor.PCubed.Services;
using System.Collections.Generic;

public class TopEmployeeTier
{
    public TopEmployeeTier(int id, Reward reward)
    {
        ID = id;
        RewardList = new List<TopEmployeeReward>();
        // MinRank and MaxRank must be set on the service reward, since .Value on an empty nullable
        // throws.
        MinRank = reward.MinRank.Value;
        MaxRank = reward.MaxRank.Value;

        for (int i = 0; i < reward.Items.Count; i++)
        {
            Reward.Item item = reward.Items[i];
            RewardList.Add(new TopEmployeeReward(item.Data));
        }

        if (RewardList.Count > 0)
        {
            Reward = RewardList[0];
        }
    }

    public TopEmployeeTier(int id, int minRank, int maxRank, string reward)
    {
        ID = id;
        RewardList = new List<TopEmployeeReward>();
        MinRank = minRank;
        MaxRank = maxRank;
        RewardList.Add(new TopEmployeeReward(reward));
        Reward = RewardList[0];
    }

    public int ID { get; private set; }
    public int MinRank { get; private set; }
    public int MaxRank { get; private set; }
    public bool IsBottom { get; set; }
    public TopEmployeeReward Reward { get; private set; }
    public List<TopEmployeeReward> RewardList { get; private set; }
}
