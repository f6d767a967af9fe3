/*
 * Stats panel for a spell card. After the base shows the panel and rarity, it draws the card frame
 * and a description translated from a key built from the card's definition ID. Assigning just
 * closes the panel.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;

public class SpellCardSelectStats : ASelectStats<SpellCard>
{
    [SerializeField] private SpellCardFrameDisplay m_frameDisplay;
    [SerializeField] private SmartText m_descriptionText;

    public override Rarity ItemRarity
    {
        get { return m_item.Definition.Rarity; }
    }

    public override void Populate()
    {
        base.Populate();

        m_frameDisplay.SetSpellCard(m_item, -1, false);

        m_descriptionText.text = Localisation.Instance.Translate(LocalisationStrings.GetSpellCardDescription(m_item.Definition.ID));
    }

    public override void AssignPressed()
    {
        base.AssignPressed();
    }
}
