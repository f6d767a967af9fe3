/*
 * Passes when the PvP defense setup UI reports no room that can still be filled.
 */
using UnityEngine;

public class FullyAssignedDefendersCondition : TutorialCondition
{
    public FullyAssignedDefendersCondition() 
    {
    }

    public override bool IsConditionMet()
    {
        return !SingletonInstance<UserInterfaceManager>.Instance.PVPDefenseSetupUI.HasFillableRooms();
    }
}
