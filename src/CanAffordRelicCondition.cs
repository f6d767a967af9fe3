/*
 * Checks whether the prestige currency held after prestiging, meaning the current wallet plus the
 * pending reward total, covers the cheapest relic purchase, then compares that answer with the
 * desired flag.
 */
using UnityEngine;

public class CanAffordRelicCondition : TutorialCondition
{
    bool m_desired;

    public CanAffordRelicCondition(bool desired)
    {
        m_desired = desired;
    }

    public override bool IsConditionMet()
    {
        int cost = FindCheapestPurchaseCost();

        PrestigeManager prestigeManager = ManagerCollection.Get<PrestigeManager>();
        PrestigeManager.PrestigeReward reward = prestigeManager.GetCurrentPrestigeReward();
        Wallet wallet = SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency);
        double postPrestigeAmount = wallet.Value + reward.Total;

        // Because >= binds tighter than ==, this is (amount >= cost) == m_desired; wallet 10 plus
        // reward 25 against cost 30 gives true.
        return postPrestigeAmount >= cost == m_desired;
    }

    /// <summary>
    /// Takes the minimum of the next new-artifact cost and each owned artifact's next upgrade cost:
    /// 50, 30 and 80 give 30.
    /// </summary>
    private int FindCheapestPurchaseCost()
    {
        ArtifactManager artifactManager = ManagerCollection.Get<ArtifactManager>();
        int cheapest = artifactManager.NextArtifactCost;

        for (int a = 0; a < artifactManager.OwnedArtifacts.Count; a++)
        {
            int comparisonCost = artifactManager.OwnedArtifacts[a].NextUpgradeCost;
            if (comparisonCost < cheapest)
            {
                cheapest = comparisonCost;
            }
        }

        return cheapest;
    }
}
