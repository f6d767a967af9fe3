/*
 * Passes when the owned-defender list reaches the required size, whatever the rarity or alive
 * state of each defender.
 */
using UnityEngine;

public class OwnedDefendersCountCondition : TutorialCondition
{
    int m_requiredCount = -1;

    public OwnedDefendersCountCondition(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<CharacterManager>().GetOwnedDefenders().Count >= m_requiredCount;
    }
}
