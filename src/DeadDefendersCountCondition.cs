/*
 * Counts owned defenders whose IsAlive reports false and passes once that count reaches the
 * requirement; e.g. 5 owned with 2 dead meets a requirement of 2.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeadDefendersCountCondition : TutorialCondition
{
    int m_requiredCount = -1;

    public DeadDefendersCountCondition(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        int foundCount = 0;

        List<Defender> ownedDefenders = ManagerCollection.Get<CharacterManager>().GetOwnedDefenders();

        for (int a = 0; a < ownedDefenders.Count; a++)
        {
            if (!ownedDefenders[a].IsAlive())
            {
                ++foundCount;
            }
        }

        return foundCount >= m_requiredCount;
    }
}
