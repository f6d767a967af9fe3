using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Trap counterpart of MonsterFrameDisplay: name, level and portrait, or the unknown view for a
/// trap not found yet.
/// </summary>
public class TrapFrameDisplay : MonoBehaviour
{
    private int m_lastKnownLevel = -1;

    [SerializeField]
    private Text m_name;

    [SerializeField]
    private Text m_trapLevel;

    [SerializeField]
    private Text m_levelLabel;

    [SerializeField]
    private Image m_portrait;

    [SerializeField]
    private GameObject m_unknownPortrait;

    private bool m_isUnknown;

    private Trap m_trap;

    /// <summary>
    /// An explicit levelDisplay is shown instead of the trap's own level. Level-up callers refresh
    /// the text later themselves.
    /// </summary>
    public void SetTrap(Trap trap, int levelDisplay = -1, bool isLevelUp = false)
    {
        int level = levelDisplay != -1 ? levelDisplay : trap.Level;
        bool levelChanged = m_lastKnownLevel != level;
        m_lastKnownLevel = level;

        // The same trap at the same level is skipped unless the unknown view is showing.
        if (m_trap == trap && !levelChanged && !m_isUnknown)
        {
            return;
        }

        m_trap = trap;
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
            m_name.SetLocalisedText(LocalisationStrings.GetTrapName(m_trap.Definition.ID));
        }

        if (m_portrait != null)
        {
            m_portrait.SetColor(ColorKeys.GetColourValue(ColorKeys.ColorNames.OpaquePortrait));
            m_portrait.SetImage(m_trap.Visuals.PortraitSprite);
            m_portrait.gameObject.Show();
            m_unknownPortrait.Hide();
        }

        if (m_levelLabel != null)
        {
            m_levelLabel.gameObject.SetActive(true);
        }

        if (m_trapLevel != null)
        {
            m_trapLevel.SetText(m_lastKnownLevel.ToString());
        }
    }

    public void DisplayUnknownTrap()
    {
        // Skipped only when the unknown view is already showing.
        if (m_isUnknown)
        {
            return;
        }

        m_isUnknown = true;
        m_trap = null;
        m_lastKnownLevel = -1;

        if (m_name != null)
        {
            m_name.SetText("???");
        }

        if (m_trapLevel != null)
        {
            m_trapLevel.SetText(string.Empty);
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
