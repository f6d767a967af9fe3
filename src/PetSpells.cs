/*
 * Tracks the spells cast by pets, capped at MAX_SPELLS active at once. AddSpell builds a spell for
 * the pet's environment, starts its timer, adds it to ActiveSpells and raises OnSpellStarted. The
 * profile key arrays hold per-slot names built by appending the slot index.
 */
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;

public sealed class PetSpells
{
    private const int MAX_SPELLS = 1;

    public event System.Action OnSpellStarted;
    public event System.Action OnSpellEnded;

    private List<ISpell> m_activeSpells = new List<ISpell>();
    private readonly string m_profileSpellKey = "PetSpells_SpellID";
    private readonly string m_profileSpellStateKey = "PetSpells_SpellState";
    private string[] m_profileSpellKeys = new string[MAX_SPELLS];
    private string[] m_profileSpellStateKeys = new string[MAX_SPELLS];

    public List<ISpell> ActiveSpells
    {
        get { return m_activeSpells; }
    }

    public PetSpells()
    {
        for (int i = 0; i < MAX_SPELLS; ++i)
        {
            // With MAX_SPELLS of 1, this yields the single key "PetSpells_SpellID0", and the loop
            // below yields "PetSpells_SpellState0".
            m_profileSpellKeys[i] = m_profileSpellKey + i;
        }

        for (int i = 0; i < MAX_SPELLS; ++i)
        {
            m_profileSpellStateKeys[i] = m_profileSpellStateKey + i;
        }
    }

    private struct PetSpell
    {
        public ISpell Spell;
        public System.DateTime StartTime;
    }

    public bool AddSpell(BasePet pet, SpellDefinition spell)
    {
        return ActivateSpell(pet, spell);
    }

    /// <summary>
    /// Returns false without creating anything once the cap is reached. OnSpellStarted is raised
    /// directly, so it expects at least one subscriber.
    /// </summary>
    private bool ActivateSpell(BasePet pet, SpellDefinition spell)
    {
        if (m_activeSpells.Count >= MAX_SPELLS)
        {
            return false;
        }

        PetSpellCaster spellCaster = new PetSpellCaster(pet.Definition.Environment);

        ISpell newSpell = SpellFactory.CreateFromDefinition(spellCaster, spell);
        newSpell.OnTimer();

        m_activeSpells.Add(newSpell);
        OnSpellStarted();

        return true;
    }

    /// <summary>
    /// Each visited spell has its effects stopped before it is removed from the list.
    /// </summary>
    public void StopSpells()
    {
        for (int i = 0; i < m_activeSpells.Count; ++i)
        {
            ISpell spell = m_activeSpells[i];
            spell.StopAllEffects();
            m_activeSpells.RemoveAt(i);
        }
    }

    public void AddTime(double deltaTime)
    {

    }

    public void UpdateTime(double deltaTime)
    {

    }

    public void LoadProfile()
    {

    }

    public void PostLoadProfile()
    {

    }

    public void SaveProfile()
    {

    }

    /// <summary>
    /// Recasts each listed spell and raises OnSpellStarted once per spell.
    /// </summary>
    private void ActivateSpells()
    {
        for (int i = 0; i < m_activeSpells.Count; ++i)
        {
            ISpell spell = m_activeSpells[i];
            spell.Recast();
            OnSpellStarted();
        }
    }
}
