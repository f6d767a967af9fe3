using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spell card counterpart of MonsterFrameDisplay: name, description, level and portrait, or the
/// unknown view for a card not found yet.
/// </summary>
public class SpellCardFrameDisplay : MonoBehaviour
{
    private int m_lastKnownLevel = -1;

    [SerializeField]
    private Text m_name;

    [SerializeField]
    private Text m_description;

    [SerializeField]
    private Text m_spellCardLevel;

    [SerializeField]
    private Text m_levelLabel;

    [SerializeField]
    private Image m_portrait;

    [SerializeField]
    private GameObject m_unknownPortrait;

    private bool m_isUnknown;

    private SpellCard m_spellCard;

    /// <summary>
    /// An explicit levelDisplay is shown instead of the card's own level. Level-up callers refresh
    /// the text later themselves.
    /// </summary>
    public void SetSpellCard(SpellCard spellCard, int levelDisplay = -1, bool isLevelUp = false)
    {
        int level = levelDisplay != -1 ? levelDisplay : spellCard.Level;
        bool levelChanged = m_lastKnownLevel != level;
        m_lastKnownLevel = level;

        // The same card at the same level is skipped unless the unknown view is showing.
        if (m_spellCard == spellCard && !levelChanged && !m_isUnknown)
        {
            return;
        }

        m_spellCard = spellCard;
        m_isUnknown = false;

        if (!isLevelUp)
        {
            RefreshDisplay();
        }
    }

    public void RefreshDisplay()
    {
        if (m_name != null)
        {
            m_name.SetLocalisedText(LocalisationStrings.GetSpellCardName(m_spellCard.Definition.ID));
        }

        if (m_portrait != null)
        {
            m_portrait.SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.OpaquePortrait));
            m_portrait.SetImage(m_spellCard.VisualDefinition.PortraitSprite);
            m_portrait.gameObject.Show();
            m_unknownPortrait.Hide();
        }

        if (m_levelLabel != null)
        {
            m_levelLabel.gameObject.SetActive(true);
        }

        if (m_description != null)
        {
            m_description.SetLocalisedText(LocalisationStrings.GetSpellCardDescription(m_spellCard.Definition.ID));
        }

        if (m_spellCardLevel != null)
        {
            m_spellCardLevel.SetText(m_lastKnownLevel.ToString());
        }
    }

    public void DisplayUnknownSpellCard()
    {
        // Skipped only when the unknown view is already showing.
        if (m_isUnknown)
        {
            return;
        }

        m_isUnknown = true;
        m_spellCard = null;
        m_lastKnownLevel = -1;

        if (m_name != null)
        {
            m_name.SetText("???");
        }

        if (m_description != null)
        {
            m_description.SetText(string.Empty);
        }

        if (m_spellCardLevel != null)
        {
            m_spellCardLevel.SetText(string.Empty);
        }

        if (m_portrait != null)
        {
            m_portrait.gameObject.Hide();
            m_unknownPortrait.Show();
        }

        if (m_levelLabel != null)
        {
            m_levelLabel.gameObject.SetActive(false);
        }
    }
}
