/*
 * Passes when the first-time offer's expired state equals the flag, so false waits for an
 * unexpired offer and true for an expired one.
 */
using UnityEngine;

public class FirstTimeOfferExpiredCondition : TutorialCondition
{
    bool m_status = true;

    public FirstTimeOfferExpiredCondition( bool status )
    {
        m_status = status;
    }

    public override bool IsConditionMet()
    {
        bool isOfferExpired = ManagerCollection.Get<LimitedTimeOfferManager>().IsFirstTimeOfferExpired();
        return isOfferExpired == m_status;
    }
}
