using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Counts owned traps and returns true as soon as the count reaches the requirement, so the scan
/// stops early.
/// </summary>
public class TrapsOwnedCondition : TutorialCondition
{
    int m_requiredCount = -1;

    public TrapsOwnedCondition(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        int foundCount = 0;

        List<Trap> traps = ManagerCollection.Get<TrapManager>().Traps;

        for (int t = 0; t < traps.Count; t++)
        {
            // Skip if this one is not owned
            if (!traps[t].IsOwned)
            {
                continue;
            }

            // The check runs only after an owned trap is found, so an empty or fully unowned list
            // gives false even when the requirement is 0.
            ++foundCount;
            if (foundCount >= m_requiredCount)
            {
                return true;
            }
        }


        return false;
    }
}
