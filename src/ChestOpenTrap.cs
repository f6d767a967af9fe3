/*
 * Builds one trap entry in the chest summary. The title shows only for new traps and names the
 * rarity unless it is Common. The quantity reads "x" plus duplicates, and the cell receives the
 * level gain. The two-argument overload resolves the trap from the reward ID through TrapManager
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;

public class ChestOpenTrap : MonoBehaviour
{
    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private Text m_quantityText;

    [SerializeField]
    private ChestOpenTrapCell m_monsterCell;

    public void ShowTrap(CharacterReward reward, bool isNewHire, Trap trap)
    {
        m_titleText.gameObject.SetActive(isNewHire);
        if (isNewHire)
        {
            if (trap.Definition.Rarity != Rarity.Common)
            {
                // The translated rarity name fills the parameter of the localised title format.
                m_titleText.SetLocalisedText("NEW_TRAP_SPECIAL", Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetRarity(trap.Definition.Rarity)));
            }
            else
            {
                m_titleText.SetLocalisedText("NEW_TRAP");
            }
        }
        m_quantityText.text = "x" + reward.Duplicates;

        // An Add reward is a gain; for Set rewards Levels is a target, so the current level is
        // subtracted.
        if (reward.Type == CharacterReward.RewardType.Add)
        {
            m_monsterCell.Initialise(trap, reward.Duplicates, reward.Levels);
        }
        else
        {
            // Example: a Set reward with Levels 6 on a level 4 trap passes a gain of 2.
            m_monsterCell.Initialise(trap, reward.Duplicates, reward.Levels - trap.Level);
        }
    }

    public void ShowTrap(CharacterReward reward, bool isNewHire)
    {
        Trap trap = ManagerCollection.Get<TrapManager>().GetTrapByStringId(reward.ID);
        ShowTrap(reward, isNewHire, trap);
    }
}
