/*
 * Passes once the number of unlocked generator groups reaches the required count; e.g. 2 unlocked
 * meets a requirement of 2.
 */
using UnityEngine;

using Clicker.Core;

public class LocationUnlockedCondition : TutorialCondition
{
    int m_locationCount = -1;

    public LocationUnlockedCondition(int locationCount)
    {
        m_locationCount = locationCount;
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<CurrencyGeneratorManager>().GeneratorGroupsUnlocked >= m_locationCount;
    }
}
