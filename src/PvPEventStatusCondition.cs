/*
 * Counts an event as active only when one exists, the player is not banned and seconds remain; the
 * result must equal the desired flag.
 */
using UnityEngine;

public class PVPEventStatusCondition : TutorialCondition
{
    bool m_desireActiveEvent = true;

    public PVPEventStatusCondition(bool status)
    {
        m_desireActiveEvent = status;
    }

    public override bool IsConditionMet()
    {
        // && short-circuits, so with no event the ban and remaining-time values are never read.
        bool hasEvent = ManagerCollection.Get<LeaderboardEventManager>().HasEvent &&
            !ManagerCollection.Get<OnlineServiceManager>().Banned &&
            ManagerCollection.Get<LeaderboardEventManager>().RemainingSecondsInCurrentEvent > 0;

        return hasEvent == m_desireActiveEvent;
    }
}
