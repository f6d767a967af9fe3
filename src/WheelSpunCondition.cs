/*
 * Consumes the static s_wheelSpun flag, which all instances share: a true read clears it, so each
 * set lets one evaluation pass.
 */
using UnityEngine;

public class WheelSpunCondition : TutorialCondition 
{
    public static bool s_wheelSpun = false;

    public WheelSpunCondition()
    {
    }

    public override bool IsConditionMet()
    {
        if (s_wheelSpun)
        {
            s_wheelSpun = false;
            return true;
        }

        return false;
    }
}
