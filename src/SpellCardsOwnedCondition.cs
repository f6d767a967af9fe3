/*
 * Counts owned spell cards and returns true as soon as the count reaches the requirement, so the
 * scan stops early.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpellCardsOwnedCondition : TutorialCondition
{
    int m_requiredCount = -1;

    public SpellCardsOwnedCondition(int requiredCount)
    {
        m_requiredCount = requiredCount;
    }

    public override bool IsConditionMet()
    {
        int foundCount = 0;

        List<SpellCard> cards = ManagerCollection.Get<SpellCardManager>().SpellCards;

        for (int c = 0; c < cards.Count; c++)
        {
            // Skip if this one is not owned
            if (!cards[c].IsOwned)
            {
                continue;
            }

            ++foundCount;
            // The check runs only after an owned card is found, so with no owned cards the result
            // is false even when the requirement is 0.
            if (foundCount >= m_requiredCount)
            {
                return true;
            }
        }

        return false;
    }
}
