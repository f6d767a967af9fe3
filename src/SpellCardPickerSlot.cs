/*
 * Picker slot for a SpellCard. Refresh draws the card frame and rarity. While a card is held, the
 * frame is redrawn at the card's Level whenever the spell card manager reports a purchase. Clicks
 * go to the optional Clicked delegate.
 */
using UnityEngine;

public class SpellCardPickerSlot : ARaidingPickerSlot<SpellCard>
{
    #region Fields
    public System.Action<SpellCardPickerSlot> Clicked;
    [SerializeField] private SpellCardFrameDisplay m_frameDisplay = null;
    #endregion

    #region Methods
    public override void RegisterEvents()
    {
        if (m_character != null)
        {
            // Reacts to any spell card purchase, not only purchases of this card. The base SetItem
            // moves the subscription when the card changes.
            ManagerCollection.Get<SpellCardManager>().OnSpellCardPurchased += RefreshForLevelUp;
        }
    }
    public override void UnRegisterEvents()
    {
        if (m_character != null)
        {
            ManagerCollection.Get<SpellCardManager>().OnSpellCardPurchased -= RefreshForLevelUp;
        }
    }

    public void RefreshForLevelUp(SpellCard spellCard, int amount)
    {
        if (m_frameDisplay != null && m_character != null)
        {
            // Passes the card's current Level, where Refresh passes -1.
            m_frameDisplay.SetSpellCard(m_character, m_character.Level, false);
        }            
    }

    public override void Refresh()
    {
        if (m_character != null)
        {
            // The frame display is not null-checked here, unlike in RefreshForLevelUp.
            m_frameDisplay.SetSpellCard(m_character, -1, false);
            if (m_monsterRarity != null)
            {
                m_monsterRarity.SetRarity(m_character.Definition.Rarity);
            }
        } 
    }

    public override void OnClicked()
    {
        if (Clicked != null)
        {
            // Clicked has no default, so it is checked before invoking.
            Clicked(this);
        }
    }
    #endregion
}
