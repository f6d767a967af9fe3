/*
 * Passes once TotalUpgrades reaches the configured count, while UpgradesSinceLastStepCondition
 * counts only since the last step.
 */
using UnityEngine;

using Clicker.Core;

public class UpgradeCountCondition : TutorialCondition
{
    int m_upgradecount = -1;

    public UpgradeCountCondition(int upgradecount)
	{
        m_upgradecount = upgradecount;
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<CurrencyGeneratorManager>().TotalUpgrades >= m_upgradecount;
    }
}
