/*
 * Shows one spell card in the UI: its frame, rarity, duplicate count and new badge. Initialise
 * stores the card and redraws. Enabling the object redraws again, so a card set while inactive
 * still appears once enabled. With no card it shows the unknown frame and no rarity, and hides the
 * badge and duplicate display.
 */
using UnityEngine;
using UnityEngine.UI;

public class StandaloneSpellCard : MonoBehaviour 
{
    [SerializeField]
    private SpellCardFrameDisplay               m_frameDisplay;
    [SerializeField]
    private GameObject                          m_newBadge;
    [SerializeField]
    private CollectableDuplicateDisplay         m_duplicateDisplay;
    [SerializeField]
    public CollectableFramePopulator            m_rarity;
    
    private SpellCard                           m_spellCard;
    
    public SpellCard SpellCard
    {
        get{ return m_spellCard; }
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void Refresh()
    {
        if  (m_spellCard != null)
        {
            if (m_frameDisplay != null)
            {
                m_frameDisplay.SetSpellCard(m_spellCard);
            }
            if (m_rarity != null)
            {
                m_rarity.Populate(m_spellCard);
            }

            if (m_duplicateDisplay != null)
            {
                // The duplicate display is switched on here and off in the empty branch, so a
                // reused card view shows it again once a card is set.
                m_duplicateDisplay.gameObject.SetActive(true);
                m_duplicateDisplay.Initialise(m_spellCard);
            }

            m_newBadge.SetVisible(m_spellCard.IsNew);
        }
        else
        {
            m_frameDisplay.DisplayUnknownSpellCard();
            m_rarity.Populate(Rarity.None);

            if (m_duplicateDisplay != null)
            {
                m_duplicateDisplay.gameObject.SetActive(false);
            }
            
            m_newBadge.Hide();
        }
    }

    public void Initialise(SpellCard spell)
    {
        m_spellCard = spell;
        Refresh();
    }
}
