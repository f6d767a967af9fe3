/*
 * Passes once the lifetime count of PvP raids won reaches the configured number.
 */
using UnityEngine;

public class PVPRaidsWonCondition : TutorialCondition
{
    int m_raidCount = -1;

    public PVPRaidsWonCondition(int raidCount)
    {
        m_raidCount = raidCount;
    }
    
    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<LifetimeStats>().TotalPVPRaidsWon >= m_raidCount;
    }
}
