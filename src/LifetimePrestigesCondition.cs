/*
 * Compares lifetime prestiges strictly against the threshold and matches that result to m_greater:
 * threshold 0 with greater false passes only at zero or fewer prestiges.
 */
using UnityEngine;

public class LifetimePrestigesCondition : TutorialCondition
{
    int m_threshold = 0;

    bool m_greater = true;
    
    public LifetimePrestigesCondition(int threshold, bool greater)
    {
        m_threshold = threshold;
        m_greater = greater;
    }

    public override bool IsConditionMet()
    {
        LifetimeStats lifetimeStats = ManagerCollection.Get<LifetimeStats>();
        return (lifetimeStats.LifetimePrestiges > m_threshold) == m_greater;
    }
}
