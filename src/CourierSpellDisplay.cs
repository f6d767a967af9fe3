using System.Collections.Generic;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Top bar widget for the spell a courier gave: its name and the time it has left, shown only
/// while such a spell is running.
/// </summary>
public class CourierSpellDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject m_container;

    [SerializeField]
    private SmartText m_spellName;

    [SerializeField]
    private Text m_timerText;

    private PresentManager m_presentManager;
    private double m_displayedTime = -1;

    public void Initialise()
    {
        m_presentManager = ManagerCollection.Get<PresentManager>();
        m_presentManager.OnIVISpellStart += Refresh;
        m_presentManager.OnIVISpellEnded += Refresh;

        Refresh();
    }

    public void Shutdown()
    {
        m_presentManager.OnIVISpellStart -= Refresh;
        m_presentManager.OnIVISpellEnded -= Refresh;
    }

    private ISpell ActiveSpell
    {
        get
        {
            List<ISpell> spells = m_presentManager.SpellController.ActiveSpells;
            return spells.Count > 0 ? spells[0] : null;
        }
    }

    private void Refresh()
    {
        ISpell spell = ActiveSpell;
        m_container.SetActive(spell != null);

        if (spell != null)
        {
            m_spellName.SetLocalisedText(LocalisationStrings.GetSpellName(spell.Definition.ID));
            m_displayedTime = -1;
            RefreshTimer(spell);
        }
    }

    private void Update()
    {
        // Nothing runs before Initialise.
        if (m_presentManager == null)
        {
            return;
        }

        ISpell spell = ActiveSpell;
        if (spell != null)
        {
            RefreshTimer(spell);
        }
    }

    /// <summary>
    /// The text is rewritten only when the whole seconds left change.
    /// </summary>
    private void RefreshTimer(ISpell spell)
    {
        double remaining = System.Math.Ceiling(spell.EffectsTimeRemaining());
        if (remaining != m_displayedTime)
        {
            m_displayedTime = remaining;
            m_timerText.text = TimeFormatterExtensions.TimeToString(remaining);
        }
    }
}
