/*
 * Passes when the current defense setup's character count reaches the requirement; e.g. 3 assigned
 * against 3 required is true.
 */
using UnityEngine;

public class AssignedDefendersCount : TutorialCondition
{
    int m_requiredCount = -1;

    public AssignedDefendersCount(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        DefenseSetup defense = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
        return defense.CharactersCount() >= m_requiredCount;
    }
}
