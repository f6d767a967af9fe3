/*
 * Fills one spell card reward cell with the card's frame at its resulting level, its rarity frame
 * and its duplicate count.
 */
using UnityEngine;

public class ChestOpenSpellCardCell : MonoBehaviour
{
    [SerializeField]
    private SpellCardFrameDisplay m_frameDisplay;

    [SerializeField]
    private CollectableFramePopulator m_monsterRarity;

    [SerializeField]
    private CollectableDuplicateDisplay m_duplicateDisplay;

    public void Initialise(SpellCard spellCard, int duplicates, int levels)
    {
        // levels is a gain added to the current level, so level 2 plus 1 is drawn at 3.
        m_frameDisplay.SetSpellCard(spellCard, spellCard.Level + levels);
        m_monsterRarity.Populate(spellCard);

        m_duplicateDisplay.gameObject.SetActive(true);
        m_duplicateDisplay.Initialise(spellCard, duplicates);
    }
}
