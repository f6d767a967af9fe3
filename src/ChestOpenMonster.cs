using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;

/// <summary>
/// One reward card for a monster, titled only when it is newly hired.
/// </summary>
public class ChestOpenMonster : MonoBehaviour
{
    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private Text m_quantityText;

    [SerializeField]
    private ChestOpenMonsterCell m_monsterCell;

    public void ShowMonster(CharacterReward reward, bool isNewHire, Defender defender)
    {
        m_titleText.gameObject.SetActive(isNewHire);
        if (isNewHire)
        {
            // Non-common rarities get a title carrying the translated rarity name; common ones use
            // the plain title.
            if (defender.Definition.Rarity != Rarity.Common)
            {
                m_titleText.SetLocalisedText("NEW_HIRE_SPECIAL", Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetRarity(defender.Definition.Rarity)));
            }
            else
            {
                m_titleText.SetLocalisedText("NEW_HIRE");
            }
        }
        m_quantityText.text = "x" + reward.Duplicates;

        // Add rewards carry a level gain already; for Set rewards Levels is a target level, so the
        // current level is subtracted. Example: Levels 5 on a level 3 defender shows a gain of 2.
        if (reward.Type == CharacterReward.RewardType.Add)
        {
            m_monsterCell.Initialise(defender, reward.Duplicates, reward.Levels);
        }
        else
        {
            m_monsterCell.Initialise(defender, reward.Duplicates, reward.Levels - defender.Level);
        }
    }

    /// <summary>
    /// Looks the defender up by the reward's string ID; the lookup result is passed on unchecked.
    /// </summary>
    public void ShowMonster(CharacterReward reward, bool isNewHire)
    {
        Defender defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId(reward.ID);
        ShowMonster(reward, isNewHire, defender);
    }
}
