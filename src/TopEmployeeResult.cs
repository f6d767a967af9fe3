/*
 * Gathers the local player's standing in a top-employee event from two sources; IsReady turns true
 * only once both have arrived. LoadLeaderboardData fills the top scores and swaps in the local
 * UserScore entry when its id appears. ParsePCubedResult sets rank, score, tier, partition and
 * reward on that entry. ParsePCubedResult also clears the top scores, so a leaderboard loaded
 * before it is discarded while m_leaderboardReady stays true.
 */
using MelriLor.PCubed.Services;
using static MelriLor.PCubed.Services.LimitedTimeEventService;
using System.Collections.Generic;

public class TopEmployeeResult
{
    private List<LeaderboardEntry> m_topScores;
    private bool m_rewardReady;
    private bool m_leaderboardReady;

    public TopEmployeeResult(TopEmployeeEvent @event, long localUserId, int messageId)
    {
        RewardMessageID = messageId;
        Event = @event;
        m_topScores = new List<LeaderboardEntry>(3);
        UserScore = new LeaderboardEntry(localUserId, 0, string.Empty, 0, 1);
        UserScore.faction = ManagerCollection.Get<FactionsManager>().GetFaction();

        Reward = null;
        m_rewardReady = false;
        m_leaderboardReady = false;
    }

    public List<LeaderboardEntry> TopScores
    {
        get { return m_topScores; }
    }

    public int RewardMessageID { get; private set; }
    public TopEmployeeEvent Event { get; private set; } //Stores the current Event (readonly not persisted)
    public int UserPartition { get; private set; }
    public LeaderboardEntry UserScore { get; private set; }
    public TopEmployeeReward Reward { get; private set; }
    public TopEmployeeTier UserTier { get; private set; }

    public bool Displayed { get; set; }
    public bool IsReady { get { return m_rewardReady && m_leaderboardReady; } }

    public void LoadLeaderboardData(IList<LeaderboardEntry> leaderboard)
    {
        m_topScores.Clear();

        for (int i = 0; i < leaderboard.Count; i++)
        {
            LeaderboardEntry entry = leaderboard[i];
            // Reusing the UserScore object keeps the rank and score set by ParsePCubedResult and
            // takes only the alias from the board.
            if (entry.id == UserScore.id)
            {
                UserScore.alias = entry.alias;
                m_topScores.Add(UserScore);
            }
            else
            {
                m_topScores.Add(entry);
            }
        }

        m_topScores.Sort();

        m_leaderboardReady = true;
    }

    public void ParsePCubedResult(RankedRewardResult result)
    {
        // Partition 1 is used when the result carries no partition.
        int partitionId = 1;
        if (result.Partition.HasValue)
        {
            partitionId = result.Partition.Value;
        }

        // The rank arrives as a double and is truncated, so 3.0 becomes 3.
        int rank = (int)result.Rank;//It seems a bit odd that LimitedTimeEventService.RankedRewardResult has to have doubles here
        UserScore.rank = rank;
        UserScore.score = result.Score;
        UserTier = Event.GetTierForRank(partitionId, rank);
        // The tier ID on UserScore stays unchanged when no tier covers this rank.
        if (UserTier != null)
        {
            UserScore.Tier = UserTier.ID;
        }
        UserScore.IsLocalScore = true;
        UserPartition = partitionId;
        m_topScores.Clear();

        // Only the first reward item is kept. With none, an empty reward is used, so Reward is
        // never null after this call.
        if (result.Reward != null && result.Reward.Items.Count > 0)
        {
            Reward = new TopEmployeeReward(result.Reward.Items[0].Data);
        }
        else
        {
            Reward = new TopEmployeeReward();
        }

        // A rank of 0 or less leaves the result not ready, even when a reward was set.
        m_rewardReady = rank > 0;
    }
}
