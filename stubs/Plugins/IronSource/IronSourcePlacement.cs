// Stand-in for ironSource's reward placement (IronSourcePlacement): a plain holder of a reward event's placement and reward.

public class IronSourcePlacement
{
    private readonly string m_placementName;
    private readonly string m_rewardName;
    private readonly int m_rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        m_placementName = placementName;
        m_rewardName = rewardName;
        m_rewardAmount = rewardAmount;
    }

    public string getPlacementName()
    {
        return m_placementName;
    }

    public string getRewardName()
    {
        return m_rewardName;
    }

    public int getRewardAmount()
    {
        return m_rewardAmount;
    }
}
