/*
 * Shows, for one rarity fixed in the inspector, the minimum guaranteed number of rewards of that
 * rarity in a chest, as a label such as "3+" with an icon. Initialise looks up the reward
 * definition by the chest's RewardID. It builds the character, trap and spell option lists and
 * sums MinDuplicates over entries whose rarity matches.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterChestRarity : MonoBehaviour
{
    [SerializeField]
    private Text                        m_countLabel;

    [SerializeField]
    private Image                       m_icon;

    [SerializeField]
    private Rarity                      m_monsterRarity;

    // ------------------------------------------------------------------------
    public void Initialise(ChestDefinition chestDefinition)
    {
        RewardManager rewardManager = ManagerCollection.Get<RewardManager>();
        RewardDefinition rewardData = rewardManager.FindReward(chestDefinition.RewardID);
        // For example, two matching characters with MinDuplicates 1 and 2 plus a matching spell
        // with 0 give 3, shown as "3+".
        int rewardCount = 0;

        System.Collections.Generic.List<RewardDefinition.CharacterRewardOption> characters = rewardData.CreateListOfCharacterRewardOptions();
        System.Collections.Generic.List<RewardDefinition.CharacterRewardOption> traps = rewardData.CreateListOfTrapRewardOptions();
        System.Collections.Generic.List<RewardDefinition.CharacterRewardOption> spells = rewardData.CreateListOfSpellRewardOptions();

        for (int i = 0; i < characters.Count; ++i)
        {
            if (characters[i].Rarity == m_monsterRarity)
            {
                rewardCount += characters[i].MinDuplicates;
            }
        }

        for (int i = 0; i < traps.Count; ++i)
        {
            if (traps[i].Rarity == m_monsterRarity)
            {
                rewardCount += traps[i].MinDuplicates;
            }
        }

        for (int i = 0; i < spells.Count; ++i)
        {
            if (spells[i].Rarity == m_monsterRarity)
            {
                rewardCount += spells[i].MinDuplicates;
            }
        }

        // The label is optional. With a count of zero the label is emptied and the icon hidden.
        if( m_countLabel != null )
        {
            m_countLabel.text = rewardCount > 0 ? rewardCount.ToString() + "+" : string.Empty;
        }

        UIExtensions.SetVisible( (MonoBehaviour)m_icon, rewardCount > 0 );
    }
}
