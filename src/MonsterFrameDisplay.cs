/*
 * Shows one character in a frame: name, flavour text, level, portrait and a limited-edition trim,
 * or an unknown placeholder. SetDefender decides whether anything changed and stores the
 * character. It calls RefreshDisplay unless a level-up is in progress. DisplayUnknownMonster
 * blanks the frame, and m_isUnknown lets the next SetDefender redraw even for the same character.
 * The text, label, portrait and trim fields are each checked for null before use.
 */
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class MonsterFrameDisplay : MonoBehaviour
{
    /// <summary>
    /// Starts at -1, so the first SetDefender for a character whose level isn't -1 counts as a
    /// level change.
    /// </summary>
    private int m_lastKnownLevel = -1;

    [SerializeField]
    private Text m_name;

    [SerializeField]
    private Text m_description;

    [SerializeField]
    private Text m_monsterLevel;

    [SerializeField]
    private Text m_levelLabel;

    [SerializeField]
    private Image m_portrait;

    [SerializeField]
    private GameObject m_unknownPortrait;

    private bool m_isUnknown;

    private Character m_character;

    bool isLimited;

    [SerializeField]
    private GameObject limitedEdTrims;

    public void SetDefender(Character character, int levelDisplay = -1, bool isLevelUp = false)
    {
        bool levelChanged = false;
        // && binds tighter than ||, so a change is either an explicit levelDisplay differing from
        // the stored level, or the stored level differing from character.Level. For example, with
        // stored 5, levelDisplay -1 and Level 6, it counts as a change and the stored level
        // becomes 6.
        if (levelDisplay != -1 && m_lastKnownLevel != levelDisplay || m_lastKnownLevel != character.Level)
        {
            // An explicit levelDisplay wins over the character's own level, and this stored value
            // is what RefreshDisplay prints.
            int lastKnownLevel = levelDisplay != -1 ? levelDisplay : character.Level;

            m_lastKnownLevel = lastKnownLevel;
            levelChanged = true;
        }

        // The redraw is skipped only for the same character, with no level change and no unknown
        // view showing.
        if (m_character == character && !levelChanged && !m_isUnknown)
        {
            return;
        }

        m_character = character;

        // During a level-up, the character and level are stored but the text and portrait are left
        // as they are; the trim below is still updated.
        if (!isLevelUp)
        {
            RefreshDisplay();
        }

        bool isLimitedEd = false;

        if (character != null)
        {
            CharacterUnlockDefinition unlockDef = ManagerCollection.Get<CharacterManager>().CharacterUnlockDatabase.
                    GetDefinitionByStringId(character.Definition.ID, false);

            // Matches only the all-upper or all-lower spelling of the word inside the unlock
            // location.
            isLimitedEd = unlockDef.UnlockLocation.Contains("LIMITED") || unlockDef.UnlockLocation.Contains("limited");
        }

        if (limitedEdTrims != null)
        {
            limitedEdTrims.SetActive(isLimitedEd);
        }
    }

    public void RefreshDisplay()
    {
        m_isUnknown = false;

        if (m_name != null)
        {
            m_name.SetLocalisedText(LocalisationStrings.GetCharacterName(m_character.Definition.ID));
        }

        if (m_portrait != null)
        {
            // Unhide portrait if it was hidden.
            m_portrait.gameObject.SetActive(true);

            m_portrait.SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.OpaquePortrait));
            CharacterVisualDefinition visualDef = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(m_character.Definition);

            // With no visual definition, the previous sprite stays in place.
            if (visualDef != null)
            {
                m_portrait.sprite = visualDef.PortraitSprite;
            }

            m_portrait.gameObject.Show();
            m_unknownPortrait.Hide();
        }

        if (m_levelLabel != null)
        {
            m_levelLabel.gameObject.SetActive(true);
        }

        if (m_description != null)
        {
            m_description.SetLocalisedText(LocalisationStrings.GetCharacterFlavour(m_character.Definition.ID));
        }

        if (m_monsterLevel != null)
        {
            m_monsterLevel.SetText(m_lastKnownLevel.ToString());
        }
    }

    public void DisplayUnknownMonster()
    {
        // Skipped only when the unknown view is already showing; the first call with no character
        // still applies the unknown view.
        if (m_isUnknown)
        {
            return;
        }

        m_isUnknown = true;

        if (m_name != null)
        {
            m_name.SetText("???");
        }

        if (m_description != null)
        {
            m_description.SetText(string.Empty);
        }

        if (m_monsterLevel != null)
        {
            m_monsterLevel.SetText(string.Empty);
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
