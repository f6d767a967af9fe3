/*
 * Counts owned defenders whose definition has the configured rarity and passes once that count
 * reaches the requirement.
 */
using UnityEngine;
using System.Collections.Generic;

public class OwnDefendersOfRarityCondition : TutorialCondition
{
    int m_requiredCount = -1;

    Rarity m_rarity = Rarity.Common;

    public OwnDefendersOfRarityCondition(Rarity rarity, int requiredCount)
    {
        m_requiredCount = requiredCount;
        m_rarity = rarity;
    }

    public override bool IsConditionMet()
    {
        int foundCount = 0;

        List<Defender> ownedDefenders = ManagerCollection.Get<CharacterManager>().GetOwnedDefenders();

        // Scans the whole owned collection whether alive or not, unlike the assigned variant,
        // which reads defense slots.
        for (int a = 0; a < ownedDefenders.Count; a++)
        {
            if (ownedDefenders[a].Definition.Rarity == m_rarity)
            {
                ++foundCount;
            }
        }

        return foundCount >= m_requiredCount;
    }
}
