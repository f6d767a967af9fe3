/*
 * Passes once the lifetime count of completed PvE raids reaches the configured number, compared as
 * unsigned values.
 */
using UnityEngine;

public class RaidsCompletedCondition : TutorialCondition
{
    int m_raidCount = -1;

    public RaidsCompletedCondition(int raidCount)
    {
        m_raidCount = raidCount;
    }
    
    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<LifetimeStats>().LifetimePVERaidsCompleted >= (ulong)m_raidCount;
    }
}
