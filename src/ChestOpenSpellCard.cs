/*
 * Builds one spell card entry in the chest summary. The title shows only for new cards and names
 * the rarity unless it is Common. The quantity reads "x" plus duplicates, and the cell receives
 * the level gain. The two-argument overload resolves the card from the reward ID through
 * SpellCardManager before delegating.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;

public class ChestOpenSpellCard : MonoBehaviour
{
    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private Text m_quantityText;

    [SerializeField]
    private ChestOpenSpellCardCell m_monsterCell;

    public void ShowSpellCard(CharacterReward reward, bool isNewHire, SpellCard spellCard)
    {
        m_titleText.gameObject.SetActive(isNewHire);
        if (isNewHire)
        {
            if (spellCard.Definition.Rarity != Rarity.Common)
            {
                // The rarity name is translated first and passed as the parameter of the localised
                // format string.
                m_titleText.SetLocalisedText("NEW_SPELL_SPECIAL", Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetRarity(spellCard.Definition.Rarity)));
            }
            else
            {
                m_titleText.SetLocalisedText("NEW_SPELL");
            }
        }
        m_quantityText.text = "x" + reward.Duplicates;

        // An Add reward is a gain; for Set rewards Levels is a target and the current level is
        // subtracted.
        if (reward.Type == CharacterReward.RewardType.Add)
        {
            m_monsterCell.Initialise(spellCard, reward.Duplicates, reward.Levels);
        }
        else
        {
            // Example: a Set reward with Levels 4 on a level 1 card passes a gain of 3.
            m_monsterCell.Initialise(spellCard, reward.Duplicates, reward.Levels - spellCard.Level);
        }
    }

    public void ShowSpellCard(CharacterReward reward, bool isNewHire)
    {
        SpellCard spellCard = ManagerCollection.Get<SpellCardManager>().GetSpellCardByStringId(reward.ID);
        ShowSpellCard(reward, isNewHire, spellCard);
    }
}
