/*
 * Stats panel for a raider candidate. After the base shows the panel, it fills the frame, status,
 * health, stats and skill displays from the character. It then sets the assign button from the
 * picker's state.
 */
using MelriLor.Localisation;
using UnityEngine;
using MelriLor.UI;

public class RaiderSelectStats : ASelectStats<Character>
{
    [SerializeField] private MonsterFrameDisplay m_frameDisplay;
    [SerializeField] public MonsterStatus m_statusDisplay;
    [SerializeField] private MonsterStatsDisplay m_statsDisplay;
    [SerializeField] private MonsterSkillsDisplay m_skillsDisplay;
    [SerializeField] private MonsterHealthDisplay m_healthDisplay;

    public override Rarity ItemRarity
    {
        get { return m_item.Definition.Rarity; }
    }


    #region Public
    public override void Populate()
    {
        base.Populate();

        m_frameDisplay.SetDefender(m_item, -1, false);
        // These casts give null when the character is not a Defender.
        m_statusDisplay.SetDefender(m_item as Defender);
        m_healthDisplay.SetDefender(m_item, false);
        m_statsDisplay.SetDefender(m_item as Defender, Character.DungeonOfInterest.Enemy);
        m_skillsDisplay.SetDefender(m_item as Defender);
        m_monsterRarity.SetRarity(m_item.Definition.Rarity);

        // An already picked character gets an enabled remove button. Otherwise the button offers
        // choose, disabled when the picked list is full, so no more can be added past the limit.
        if (m_raiderPicker.IsThisCharacterPicked(m_item))
        {
            m_assignButton.SetState(DKCButton.ButtonStates.Normal);
            m_assignButton.SetLocalisedText("PVP_REMOVE");
        }
        else
        {
            if (m_raiderPicker.isPickedListFull())
            {
                m_assignButton.SetState(DKCButton.ButtonStates.Disabled);
                m_assignButton.SetLocalisedText("PVP_CHOOSE");
            }
            else
            {
                m_assignButton.SetState(DKCButton.ButtonStates.Normal);
                m_assignButton.SetLocalisedText("PVP_CHOOSE");
            }
        }
    }

    public override void AssignPressed()
    {
        base.AssignPressed();
    }
    #endregion
}
