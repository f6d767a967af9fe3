/*
 * Runs at most one present spell at a time, cast by a shared PresentSpellCaster, and persists it
 * to key-value storage under per-slot keys. AddSpell creates and casts a spell and raises
 * OnSpellStarted. AddTime and UpdateTime tick every active spell and drop those with no ongoing
 * effects, raising OnSpellEnded for each one. LoadProfile restores spells with their saved state,
 * and PostLoadProfile then recasts them and raises OnSpellStarted, so the two must run in that
 * order. SaveProfile writes every slot and empties the slots that have no live spell.
 */
using System.Collections.Generic;
using MelriLor.Core.Storage;
using System;

public sealed class PresentSpells
{
    public class PresentSpellCaster : NonCharacterCaster { }

    /// <summary>
    /// Caps m_activeSpells and also sizes the slot key arrays, so raising it adds save slots.
    /// </summary>
    private const int MAX_SPELLS = 1;
    private readonly string m_profileSpellKey = "PresentSpells_SpellID";
    private readonly string m_profileSpellStateKey = "PresentSpells_SpellState";

    private struct PresentSpell
    {
        public ISpell Spell;
        public DateTime StartTime;
    }

    private PresentSpellCaster m_caster = new PresentSpellCaster();

    private List<ISpell> m_activeSpells = new List<ISpell>();
    private string[] m_profileSpellKeys = new string[MAX_SPELLS];
    private string[] m_profileSpellStateKeys = new string[MAX_SPELLS];

    public event Action OnSpellStarted;
    public event Action OnSpellEnded;
    public PresentSpellCaster Caster { get { return m_caster; } }
    public List<ISpell> ActiveSpells { get { return m_activeSpells; } }

    public PresentSpells()
    {
        for (int i = 0; i < MAX_SPELLS; i++)
        {
            // Each slot key is the base name with the index appended, so slot 0 uses
            // "PresentSpells_SpellID0".
            m_profileSpellKeys[i] = m_profileSpellKey + i;
        }

        for (int i = 0; i < MAX_SPELLS; i++)
        {
            m_profileSpellStateKeys[i] = m_profileSpellStateKey + i;
        }
    }

    public bool AddSpell(SpellDefinition spell)
    {
        return ActivateSpell(spell);
    }

    private bool ActivateSpell(SpellDefinition spell)
    {
        // When the list is full the spell is rejected and false is returned without creating an
        // instance.
        if (m_activeSpells.Count >= MAX_SPELLS)
        {
            return false;
        }

        ISpell instance = SpellFactory.CreateFromDefinition(m_caster, spell);
        instance.PlayerCast();
        m_activeSpells.Add(instance);
        OnSpellStarted();

        return true;
    }

    public void AddTime(double deltaTime)
    {
        // Tick all of the spell timers.
        for (int i = 0; i < m_activeSpells.Count; ++i)
        {
            ISpell spell = m_activeSpells[i];
            spell.AddTime(deltaTime);
        }

        // Handle timeouts of spells.
        for (int i = m_activeSpells.Count - 1; i >= 0; --i)
        {
            ISpell spell = m_activeSpells[i];
            // Walking backwards lets RemoveAt drop a finished spell without skipping the one after
            // it.
            if (!spell.HasOngoingEffects())
            {
                m_activeSpells.RemoveAt(i);
                OnSpellEnded();
            }
        }
    }

    /// <summary>
    /// Does the same tick-and-expire pass as AddTime, but ticks each spell through UpdateTime.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        // Tick all of the spell timers.
        for (int i = 0; i < m_activeSpells.Count; ++i)
        {
            ISpell spell = m_activeSpells[i];
            spell.UpdateTime(deltaTime);
        }

        // Handle timeouts of spells.
        for (int i = m_activeSpells.Count - 1; i >= 0; --i)
        {
            ISpell spell = m_activeSpells[i];
            if (!spell.HasOngoingEffects())
            {
                m_activeSpells.RemoveAt(i);
                OnSpellEnded();
            }
        }
    }

    public void LoadProfile()
    {
        // A spell ID under the unsuffixed base key is activated straight away, which casts it and
        // raises OnSpellStarted, and the key is then removed so it is read only once.
        if (KeyValueStorage.Contains(m_profileSpellKey))
        {
            string definitionID = (string)KeyValueStorage.GetValue(m_profileSpellKey, string.Empty);
            if (definitionID != string.Empty)
            {
                var db = ManagerCollection.Get<CharacterManager>().SpellDatabase;
                SpellDefinition definition = db.GetDefinitionByStringId(definitionID, true);
                ActivateSpell(definition);
                KeyValueStorage.Remove(m_profileSpellKey);
            }
        }

        // Present spells
        for (int i = 0; i < MAX_SPELLS; ++i)
        {
            string present_profileSpellKey = m_profileSpellKeys[i];
            string present_profileSpellStateKey = m_profileSpellStateKeys[i];

            // Slot spells are only created and given their saved state here; casting waits for
            // PostLoadProfile.
            string presentSpellIDString = (string)KeyValueStorage.GetValue(present_profileSpellKey, string.Empty);
            if (presentSpellIDString != string.Empty)
            {
                var db = ManagerCollection.Get<CharacterManager>().SpellDatabase;
                SpellDefinition presentSpellDefinition = db.GetDefinitionByStringId(presentSpellIDString, true);
                ISpell presentSpell = SpellFactory.CreateFromDefinition(m_caster, presentSpellDefinition);

                // If the factory returns null, the slot stays empty.
                if (presentSpell != null)
                {
                    m_activeSpells.Add(presentSpell);

                    DictionaryValue dictValue;
                    // Without a saved state dictionary the spell keeps its freshly created state.
                    if (KeyValueStorage.TryGetKeyValue(present_profileSpellStateKey, out dictValue))
                    {
                        presentSpell.LoadProfile(dictValue);
                    }
                }
            }
        }
    }

    public void PostLoadProfile()
    {
        ActivateSpells();
    }

    public void SaveProfile()
    {
        // Save current spells.
        for (int i = 0; i < MAX_SPELLS; ++i)
        {
            var spell = i < m_activeSpells.Count ? m_activeSpells[i] : null;
            // A spell with no ongoing effects is saved as an empty ID, and LoadProfile skips empty
            // IDs.
            bool usePresent = spell != null && spell.HasOngoingEffects();
            string definitionID = usePresent ? spell.Definition.ID : string.Empty;
            KeyValueStorage.SetValue(m_profileSpellKeys[i], definitionID);

            var stateValue = KeyValueStorage.GrabDictionary(m_profileSpellStateKeys[i]);
            // The state dictionary is cleared on every save so that an emptied slot keeps no stale
            // state.
            stateValue.BulkClear();
            if (usePresent)
            {
                spell.SaveProfile(stateValue);
            }
            stateValue.FinishBulk();
        }
    }

    private void ActivateSpells()
    {
        for (int i = 0; i < m_activeSpells.Count; ++i)
        {
            var spell = m_activeSpells[i];
            // Recast starts each loaded spell; unlike ActivateSpell, it checks no slot limit.
            spell.Recast();
            OnSpellStarted();
        }
    }
}
