/*
 * Counts defenders of one rarity in the current defense setup's slots and passes once that count
 * reaches the requirement.
 */
using UnityEngine;

public class AssignedDefendersOfRarityCount : TutorialCondition
{
    int m_requiredCount = -1;

    Rarity m_rarity = Rarity.Common;

    public AssignedDefendersOfRarityCount(Rarity rarity, int requiredCount)
    {
        m_requiredCount = requiredCount;
        m_rarity = rarity;
    }

    public override bool IsConditionMet()
    {
        int foundCount = 0;

        DefenseSetup defense = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();

        // Visits every location and room pair; with 2 locations and 3 rooms that is 6 slots, each
        // holding at most one defender.
        for (int l = 0; l < defense.LocationCount; l++)
        {
            for (int r = 0; r < defense.RoomCount; r++)
            {
                Defender d = defense.GetAssignedCharacter(l, r);

                // An empty slot gives null and is skipped rather than counted.
                if (d != null)
                {
                    if (d.Definition.Rarity == m_rarity)
                    {
                        ++foundCount;
                    }
                }
            }
        }
 
        return foundCount >= m_requiredCount;
    }
}
