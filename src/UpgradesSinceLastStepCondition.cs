/*
 * Passes once the tutorial stats' count of upgrades since the last step reaches the requirement;
 * e.g. 3 against 3 passes.
 */
using UnityEngine;

public class UpgradesSinceLastStepCondition : TutorialCondition
{
    int m_requiredCount = -1;

    public UpgradesSinceLastStepCondition(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<TutorialManager>().Stats.UpgradesSinceLastStep >= m_requiredCount;
    }
}
