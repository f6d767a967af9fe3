/*
 * Passes while the character manager reports the player is in PvP defense setup.
 */
using UnityEngine;

public class InDefenseSetupCondition : TutorialCondition 
{
    public InDefenseSetupCondition()
    {
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<CharacterManager>().InPvPDefenseSetup;
    }
}
