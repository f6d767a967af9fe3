/*
 * Reduces raid manager state to two values and compares with the desired one; an active raid or a
 * running reward sequence reads as PvERaid.
 */
using UnityEngine;

public class RaidStatusCondition : TutorialCondition
{
    public enum RaidStatus { NoRaids, PvERaid };
    RaidStatus m_desiredState;

    public RaidStatusCondition(RaidStatus status)
    {
        m_desiredState = status;
    }

    public override bool IsConditionMet()
    {
        return GetCurrentState() == m_desiredState;
    }

    RaidStatus GetCurrentState()
    {      
        if (ManagerCollection.Get<RaidManager>().ActiveRaidsCount() > 0)
        {
            return RaidStatus.PvERaid;
        }
        else if (ManagerCollection.Get<RaidManager>().InRewardSequence)
        {
            // The reward sequence still counts as PvERaid, so NoRaids is not met until that
            // sequence ends as well.
            return RaidStatus.PvERaid;
        }
        else
        {
            return RaidStatus.NoRaids;
        }
    }
}
