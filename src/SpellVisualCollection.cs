/*
 * A database of spell visuals keyed by spell ID. Each SpellVisualsData holds an icon and a list of
 * templates. Each SpellVisualTemplateData describes one visual: its prefab, whether it is UI,
 * whether it can be flipped, its cast sound, what it targets, what triggers it and whether a
 * caster may have several at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpellVisualCollection : Database<SpellVisualsData>
{
}

[Serializable]
public class SpellVisualsData : DatabaseDefinition
{
    [SerializeField] private Sprite m_spellIcon;
    [SerializeField] private string m_id = string.Empty;
    
    [SerializeField] private List<SpellVisualTemplateData> m_templates = new List<SpellVisualTemplateData>();

    public override string ID
    {
        get { return m_id; }
    }

    public Sprite SpellIcon
    {
        get
        {
            // A missing icon is logged as a warning with the spell ID, but null is still returned,
            // so callers must handle it.
            if (m_spellIcon == null)
                DKCLog.Warning("Missing sprite for spell {0}", m_id);
            return m_spellIcon;
        }
    }

    public List<SpellVisualTemplateData> Templates
    {
        get { return m_templates; }
    }
}

[Serializable]
public class SpellVisualTemplateData
{
    [SerializeField] private SpellVisual m_template;
    [SerializeField] private bool m_ui;
    [SerializeField] private bool m_canBeFlipped;
    [SerializeField] private SFXAudioKey m_castSound;
    /// <summary>
    /// Defaults to targeting Targets, to the Invalid trigger until set in data, and to allowing
    /// several per caster.
    /// </summary>
    [SerializeField] private SpellVisualTargets m_target = SpellVisualTargets.Targets;
    [SerializeField] private SpellVisualTriggers m_trigger = SpellVisualTriggers.Invalid;
    [SerializeField] private bool m_allowMultiplePerCaster = true;

    public SpellVisual Template
    {
        get { return m_template; }
    }

    public bool UI
    {
        get { return m_ui; }
    }

    public SpellVisualTargets Target
    {
        get { return m_target; }
    }

    public SpellVisualTriggers Trigger
    {
        get { return m_trigger; }
    }

    public bool AllowMultiplePerCaster
    {
        get { return m_allowMultiplePerCaster; }
    }

    public bool CanBeFlipped
    {
        get { return m_canBeFlipped; }
    }

    public SFXAudioKey SpellCastSound
    {
        get { return m_castSound; }
    }
}
