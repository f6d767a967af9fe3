/*
 * Passes when the online service's internet check, called with true, matches the configured
 * status, so false passes only while that check fails.
 */
using UnityEngine;

public class OnlineStatusCondition : TutorialCondition
{
    bool m_matchesStatus = true;

    public OnlineStatusCondition(bool status)
    {
        m_matchesStatus = status;
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true) == m_matchesStatus;
    }
}
