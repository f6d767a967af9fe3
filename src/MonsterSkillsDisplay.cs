/*
 * Fills up to two skill description boxes for exactly one subject: a defender, trap, spell card or
 * pet. Each Set method clears the other three references and works out which skill type belongs in
 * each field. It then sets the fields' visibility and calls RefreshSpell, which passes the subject
 * to the matching SkillDescriptionBox setter. Only a defender that has both a passive and an
 * active skill uses the second field: passive goes first, active second. In single-field mode,
 * _ToggleSkill switches between the two.
 */
using MelriLor.Core.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector-editable pairing of a tab state with the objects shown when that tab is active or
/// disabled.
/// </summary>
[Serializable]
public class TabGroup
{
    public TabState TabState;
    public GameObject TabActive;
    public GameObject TabDisabled;
}

public class MonsterSkillsDisplay : MonoBehaviour 
{
    public enum SkillType
    {
        None,
        Active,
        Passive
    }

    [SerializeField]
    private bool m_isSingleField;
    /// <summary>
    /// Starts false, so in single-field mode the first field (the passive) is the one shown until a
    /// toggle.
    /// </summary>
    private bool m_displayedIsActiveSpell;
    private bool m_hasPassive;
    private bool m_hasActive;
    [SerializeField]
    private SkillDescriptionBox m_skillField1;
    [SerializeField]
    private SkillDescriptionBox m_skillField2;

    /// <summary>
    /// SkillType.None marks an empty field. HasSpell1 and HasSpell2 read these values.
    /// </summary>
    private SkillType m_skillField1Type;
    private SkillType m_skillField2Type;

    /// <summary>
    /// After any Set call, only one of these four references is non-null.
    /// </summary>
    private Defender m_defender;
    private Trap m_trap;
    private SpellCard m_spellCard;
    private DummyPet m_pet;

    public bool HasSpell1
    {
        get
        {
            return m_skillField1Type != SkillType.None;
        }
    }

    public bool HasSpell2
    {
        get
        {
            return m_skillField2Type != SkillType.None;
        }
    }
    
    public void SetDefender(Defender defender)
    {
        m_defender = defender;
        m_trap = null;
        m_spellCard = null;
        m_pet = null;
        // Reads Definition directly, so a null defender throws here.
        m_hasPassive = !string.IsNullOrEmpty(m_defender.Definition.PassiveID);
        m_hasActive = !string.IsNullOrEmpty(m_defender.Definition.SpellID);
        // With both skills, the passive takes field 1 and the active takes field 2. With only one
        // skill, that skill takes field 1.
        if (m_hasActive)
        {
            if (m_hasPassive)
            {
                m_skillField1Type = SkillType.Passive;
                m_skillField2Type = SkillType.Active;
            }
            else
            {
                m_skillField1Type = SkillType.Active;
                m_skillField2Type = SkillType.None;
            }
        }
        else if (m_hasPassive)
        {
            m_skillField1Type = SkillType.Passive;
            m_skillField2Type = SkillType.None;
        }
        else
        {
            // When the defender has neither skill, both fields are set to None.
            m_skillField1Type = SkillType.None;
            m_skillField2Type = SkillType.None;
        }

        m_skillField1.SetVisible(m_skillField1Type != SkillType.None);
        // In single-field mode field 2 stays hidden even when it holds the active skill.
        // _ToggleSkill is what brings it into view.
        m_skillField2.SetVisible(m_skillField2Type != SkillType.None && !m_isSingleField);

        RefreshSpell1();
        RefreshSpell2();
    }

    public void SetTrap(Trap trap)
    {
        m_defender = null;
        m_trap = trap;
        m_spellCard = null;
        m_pet = null;
        // A trap's spell is counted as a passive, so it can only ever occupy field 1.
        m_hasPassive = !string.IsNullOrEmpty(m_trap.Definition.SpellID);
        m_hasActive = false;

        // With no spell, both fields are set to None.
        if (m_hasPassive)
        {
            m_skillField1Type = SkillType.Passive;
            m_skillField2Type = SkillType.None;
        }
        else
        {
            m_skillField1Type = SkillType.None;
            m_skillField2Type = SkillType.None;
        }

        m_skillField1.SetVisible(m_skillField1Type != SkillType.None);
        // Traps, spell cards and pets never use the second field, so it is hidden unconditionally.
        m_skillField2.SetVisible(false);

        RefreshSpell1();
    }

    public void SetSpellCard(SpellCard spellCard)
    {
        m_defender = null;
        m_trap = null;
        m_spellCard = spellCard;
        m_pet = null;
        m_hasPassive = !string.IsNullOrEmpty(m_spellCard.Definition.SpellID);
        m_hasActive = false;

        if (m_hasPassive)
        {
            m_skillField1Type = SkillType.Passive;
            m_skillField2Type = SkillType.None;
        }
        else
        {
            m_skillField1Type = SkillType.None;
            m_skillField2Type = SkillType.None;
        }

        m_skillField1.SetVisible(m_skillField1Type != SkillType.None);
        m_skillField2.SetVisible(false);

        RefreshSpell1();
    }

    public void SetPet(DummyPet dummyPet)
    {
        m_defender = null;
        m_trap = null;
        m_spellCard = null;
        m_pet = dummyPet;
        m_hasPassive = false;
        m_hasActive = !string.IsNullOrEmpty(m_pet.Definition.SpellID);

        if(m_hasActive)
        {
            m_skillField1Type = SkillType.Active;
            m_skillField2Type = SkillType.None;
        }
        else
        {
            m_skillField1Type = SkillType.None;
            m_skillField2Type = SkillType.None;
        }

        m_skillField1.SetVisible(m_skillField1Type != SkillType.None);
        m_skillField2.SetVisible(false);

        RefreshSpell1();
    }

    public void RefreshSpell1()
    {
        RefreshSpell(m_skillField1Type, m_skillField1);
    }

    public void RefreshSpell2()
    {
        RefreshSpell(m_skillField2Type, m_skillField2);
    }

    private void RefreshSpell(SkillType skillType, SkillDescriptionBox skillDescriptionBox)
    {
        // An unassigned box is skipped, so a display wired with only one field still works.
        if (skillDescriptionBox == null)
        {
            return;
        }
        // For a defender, SkillType.None matches no case, so an empty field is left untouched.
        if (m_defender != null)
        {
            switch (skillType)
            {
                case SkillType.Active:
                    skillDescriptionBox.SetActiveSkill(m_defender);
                    break;
                case SkillType.Passive:
                    skillDescriptionBox.SetPassiveSkill(m_defender);
                    break;
            }
        }
        // For traps, spell cards and pets, skillType is ignored and the box is filled even when
        // its type is None. The Set methods have already hidden it in that case.
        if (m_trap != null)
        {
            skillDescriptionBox.SetTrapSkill(m_trap);
        }
        if (m_spellCard != null)
        {
            skillDescriptionBox.SetSpellSkill(m_spellCard);
        }
        if (m_pet != null)
        {
            skillDescriptionBox.SetPetSkill(m_pet);
        }
    }

    /// <summary>
    /// Acts only for a defender that has both skills and only in single-field mode. Each call flips
    /// the shown field: false shows field 1 (passive), true shows field 2 (active). It toggles the
    /// GameObjects directly rather than calling SetVisible.
    /// </summary>
    public void _ToggleSkill()
    {
        if (m_defender == null || !m_hasPassive || !m_hasActive || !m_isSingleField)
        {
            return;
        }

        m_displayedIsActiveSpell = !m_displayedIsActiveSpell;

        m_skillField1.gameObject.SetActive(!m_displayedIsActiveSpell);
        m_skillField2.gameObject.SetActive(m_displayedIsActiveSpell);
    }
}
