/*
 * Fills one skill panel (name, description, icon and an "active" tag) for a defender's active or
 * passive skill, a spell card, a trap or a pet. Only the active-skill setter shows the tag and
 * icon; every other setter hides them. Each setter looks up a localised name and a full
 * description for its subject. The tag and icon holder are optional references; the name,
 * description and icon references are used as assigned.
 */
using MelriLor.Core;
using MelriLor.Core.Collections;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class SkillDescriptionBox : MonoBehaviour
{
    [SerializeField]
    private GameObject m_activeSkillTag;
    [SerializeField]
    private Text m_skillName;
    [SerializeField]
    private SmartText m_skillDescription;
    [SerializeField]
    private Image m_skillIcon;
	[SerializeField]
	private GameObject m_skillIconParent;
    
    public void SetActiveSkill(Defender defender)
    {
        if(m_activeSkillTag != null)
            m_activeSkillTag.Show();

        if (m_skillIconParent != null)
            m_skillIconParent.Show();

        CharacterVisualDefinition visuals = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(defender.Definition);
        // If no visuals are found, the icon keeps whatever sprite it showed before.
        if (visuals != null)
            m_skillIcon.sprite = visuals.SpellIcon;

        m_skillName.SetLocalisedText(LocalisationStrings.GetSpellName(defender.Definition.SpellID));
        // The name comes from the definition's SpellID, while the description comes from the
        // defender's ActiveSpell definition.
        m_skillDescription.SetText(LocalisationStrings.GetFullSpellDescription(defender, defender.ActiveSpell.Definition));
    }

    public void SetPassiveSkill(Defender defender)
    {
        if (m_activeSkillTag != null)
            m_activeSkillTag.Hide();

        if (m_skillIconParent != null)
            m_skillIconParent.Hide();

        m_skillName.SetLocalisedText(LocalisationStrings.GetSpellName(defender.Definition.PassiveID));
        m_skillDescription.SetText(LocalisationStrings.GetFullSpellDescription(defender, defender.PassiveSpell.Definition));
    }

    public void SetSpellSkill(SpellCard spell)
    {
        if (m_activeSkillTag != null)
            m_activeSkillTag.Hide();

        if (m_skillIconParent != null)
            m_skillIconParent.Hide();

        m_skillName.SetLocalisedText(LocalisationStrings.GetSpellSpellName(spell.Definition.SpellID));
        m_skillDescription.SetText(LocalisationStrings.GetFullSpellCardSpellDescription(spell, spell.ActiveSpell.Definition));
    }

    public void SetTrapSkill(Trap trap)
    {
        if (m_activeSkillTag != null)
            m_activeSkillTag.Hide();

        if (m_skillIconParent != null)
            m_skillIconParent.Hide();

        m_skillName.SetLocalisedText(LocalisationStrings.GetTrapSpellName(trap.Definition.SpellID));
        m_skillDescription.SetText(LocalisationStrings.GetFullTrapSpellDescription(trap, trap.Spell.Definition));
    }
    
    public void SetPetSkill(DummyPet pet)
    {
        if (m_activeSkillTag != null) {
            m_activeSkillTag.Hide();
        }
        if (m_skillIconParent != null) {
            m_skillIconParent.Hide();
        }
        if(m_skillName != null)
        {
            // The pet view shows no skill name. None of the other setters shows the name again.
            m_skillName.Hide();
        }

        string spellID = pet.Definition.SpellID;

        // Pets carry only a spell ID, so the full definition is looked up in the character
        // manager's spell database by that string.
        SpellDefinition definition = ManagerCollection.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(spellID);

        // A PetSpellCaster built from the pet's environment stands in as the spell's owner when
        // the description text is generated.
        PetSpellCaster owner = new PetSpellCaster(pet.Definition.Environment);

        m_skillDescription.SetText(LocalisationStrings.GetFullSpellDescription(owner, definition));
    }
}
