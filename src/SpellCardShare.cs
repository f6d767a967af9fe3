using UnityEngine;

/// <summary>
/// Share card of a spell card: the card's frame is the whole picture.
/// </summary>
public class SpellCardShare : ShareObject
{
    [SerializeField]
    private SpellCardFrameDisplay m_frameDisplay;
    [SerializeField]
    private CollectableFramePopulator m_framePopulator;

    private SpellCard m_spellCard;

    public void Populate(SpellCard spellCard)
    {
        m_spellCard = spellCard;
        // Rarity is set first so the share popup can colour its frame from it.
        m_objectRarity = spellCard.Rarity;

        MelriLor.Localisation.Localisation localisation = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance;
        string name = localisation.Translate(LocalisationStrings.GetSpellCardName(m_spellCard.Definition.ID));

        // The spell card name fills the parameter of a randomly chosen message key.
        m_message = localisation.TranslateWithParameter(RandomMessageKey, name);
        m_title = localisation.Translate(m_titleKey);

        m_frameDisplay.SetSpellCard(m_spellCard, m_spellCard.Level);

        if (m_framePopulator != null)
        {
            m_framePopulator.Populate(spellCard);
        }

        CreateVisual(0, 0f);
    }

    /// <summary>
    /// A spell card has no model to pose; the frame set in Populate shows it.
    /// </summary>
    protected override void CreateVisual(int animNameHash, float animNormalisedTime)
    {
    }

    public override void OnClicked()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(m_spellCard.VisualDefinition.AttackSound);
    }
}
