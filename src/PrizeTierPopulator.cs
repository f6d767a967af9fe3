using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the pay grades list: the tier's rank range, its chest and currencies, the event card
/// the running offers add for it, and a highlight on the player's own tier.
/// </summary>
public class PrizeTierPopulator : MonoBehaviour
{
	[SerializeField]
	private Text m_tierText;

	[SerializeField]
	private Image m_chestIcon;

	[SerializeField]
	private GameObject m_softCurrencyContainer;

	[SerializeField]
	private Text m_softCurrencyText;

	[SerializeField]
	private GameObject m_premiumCurrencyContainer;

	[SerializeField]
	private Text m_premiumCurrencyText;

	[SerializeField]
	private GameObject m_eventCardContainer;

	[SerializeField]
	private CollectablePopulator m_eventCard;

	[SerializeField]
	private Text m_eventCardQuantityText;

	[SerializeField]
	private GameObject m_currentTierHighlight;

	/// <summary>
	/// The first offer reward with event cards for this tier is shown; without one the event card
	/// is hidden.
	/// </summary>
	public void Populate(TopEmployeeTier tier, List<LimitedTimeOfferFactory.LeaderboardReward> rewards)
	{
		LeaderboardEntryPopulator.PopulateTierText(tier, m_tierText, true);

		TopEmployeeReward reward = tier.Reward;
		Chest chest = reward != null ? ManagerCollection.Get<ChestManager>().MakeChest(reward.ChestReward) : null;
		m_chestIcon.gameObject.SetActive(chest != null);
		if (chest != null)
		{
			m_chestIcon.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetSmallSpriteForChestType(chest.Definition.Type);
		}

		int softCurrency = reward != null ? reward.SoftCurrency : 0;
		m_softCurrencyContainer.SetActive(softCurrency > 0);
		m_softCurrencyText.text = "<img=soft/> " + softCurrency.CurrencyToString();

		int premiumCurrency = reward != null ? reward.PremiumCurrency : 0;
		m_premiumCurrencyContainer.SetActive(premiumCurrency > 0);
		m_premiumCurrencyText.text = "<img=premium/> " + premiumCurrency.CurrencyToString();

		ICollectable eventCard = null;
		LimitedTimeOfferDefinition.RewardTierData eventTier = null;
		for (int i = 0; i < rewards.Count && eventCard == null; ++i)
		{
			for (int j = 0; j < rewards[i].RewardTierData.Count; ++j)
			{
				if (rewards[i].RewardTierData[j].TopEmployeeTier == tier.ID)
				{
					eventCard = ICollectableUtils.GetCollectable(rewards[i].RewardType, rewards[i].RewardID);
					eventTier = rewards[i].RewardTierData[j];
					break;
				}
			}
		}

		m_eventCardContainer.SetActive(eventCard != null);
		if (eventCard != null)
		{
			m_eventCard.Populate(eventCard);
			// A fixed amount shows as "x2", a range as "x1-3".
			m_eventCardQuantityText.text = eventTier.MinDuplicates == eventTier.MaxDuplicates
				? string.Format("x{0}", eventTier.MinDuplicates)
				: string.Format("x{0}-{1}", eventTier.MinDuplicates, eventTier.MaxDuplicates);
		}
	}

	public void SetCurrentTier(bool isCurrentTier)
	{
		m_currentTierHighlight.SetActive(isCurrentTier);
	}
}
