using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Names the main prize of a reward chest: the rarest card it guarantees, or else the first
/// currency it pays, in the order premium, prestige, raid keys, poison, soft.
/// </summary>
public class CollectionRarityPopulator : MonoBehaviour
{
    [SerializeField]
    private Text m_prizeText;

    /// <summary>
    /// Labels recoloured by SetMonsterTextColor.
    /// </summary>
    [SerializeField]
    private Text[] m_textLabels;

    public CollectableType PopulatedType { get; private set; }

    /// <summary>
    /// None when the prize is a currency.
    /// </summary>
    public Rarity PopulatedRarity { get; private set; }

    public void Populate(ChestDefinition chest)
    {
        RewardDefinition reward = ManagerCollection.Get<RewardManager>().FindReward(chest.RewardID);

        PopulatedRarity = Rarity.None;
        PopulatedType = CollectableType.SoftCurrency;

        // On equal rarity the kind picked first stays.
        PickRarestCard(reward.CreateListOfCharacterRewardOptions(), CollectableType.Monster);
        PickRarestCard(reward.CreateListOfSpellRewardOptions(), CollectableType.Spell);
        PickRarestCard(reward.CreateListOfTrapRewardOptions(), CollectableType.Trap);
        PickRarestCard(reward.CreateListOfPetRewardOptions(), CollectableType.Pet);

        if (PopulatedRarity != Rarity.None)
        {
            m_prizeText.SetLocalisedText(LocalisationStrings.GetRarity(PopulatedRarity));
        }
        else if (reward.PremiumCurrencyMin > 0)
        {
            PopulatedType = CollectableType.PremiumCurrency;
            m_prizeText.SetText(reward.PremiumCurrencyMin.CurrencyToString(0));
        }
        else if (reward.PrestigeCurrencyMin > 0)
        {
            PopulatedType = CollectableType.PrestigeCurrency;
            m_prizeText.SetText(reward.PrestigeCurrencyMin.CurrencyToString(0));
        }
        else if (reward.RaidKeysCurrencyMin > 0)
        {
            PopulatedType = CollectableType.RaidKeyCurrency;
            m_prizeText.SetText(reward.RaidKeysCurrencyMin.CurrencyToString(0));
        }
        else if (reward.PoisonCurrencyMin > 0)
        {
            PopulatedType = CollectableType.PoisonCurrency;
            m_prizeText.SetText(reward.PoisonCurrencyMin.CurrencyToString(0));
        }
        else
        {
            PopulatedType = CollectableType.SoftCurrency;
            m_prizeText.SetText(reward.SoftCurrencyMin.CurrencyToString(0));
        }
    }

    public void SetMonsterTextColor(Color color)
    {
        m_prizeText.SetColor(color);

        for (int i = 0; i < m_textLabels.Length; i++)
        {
            m_textLabels[i].SetColor(color);
        }
    }

    /// <summary>
    /// Only options that guarantee at least one card count.
    /// </summary>
    private void PickRarestCard(List<RewardDefinition.CharacterRewardOption> options, CollectableType type)
    {
        for (int i = 0; i < options.Count; i++)
        {
            if (options[i].MinDuplicates > 0 && options[i].Rarity > PopulatedRarity)
            {
                PopulatedRarity = options[i].Rarity;
                PopulatedType = type;
            }
        }
    }
}
