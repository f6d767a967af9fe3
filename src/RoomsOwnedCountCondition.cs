/*
 * Passes once GeneratorsUnlocked reaches the required count; LocationUnlockedCondition counts
 * generator groups instead.
 */
using UnityEngine;

using Clicker.Core;

public class RoomsOwnedCountCondition : TutorialCondition
{
    int m_requiredCount = -1;

    public RoomsOwnedCountCondition(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorsUnlocked >= m_requiredCount;
    }
}
