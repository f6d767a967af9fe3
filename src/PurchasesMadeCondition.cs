/*
 * Passes once the lifetime purchase count reaches the requirement, read from the LifetimeStats
 * singleton instead of ManagerCollection.
 */
using UnityEngine;

public class PurchasesMadeCondition : TutorialCondition
{
    int m_requiredCount = -1;

    public PurchasesMadeCondition(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        return SingletonInstance<LifetimeStats>.Instance.LifetimePurchases >= m_requiredCount;
    }
}
