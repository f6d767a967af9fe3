using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the pay grades list: the tier's name and rank band, its reward chest, whether the
/// current offer's event card comes with it, and a highlight for the player's own tier.
/// </summary>
public class PrizeTierPopulator : MonoBehaviour
{
	[SerializeField] private Text m_tierText;
	[SerializeField] private Image m_chestImage;
	[SerializeField] private GameObject m_eventCard;
	[SerializeField] private GameObject m_currentTierHighlight;

	public void Populate(TopEmployeeTier tier, List<LimitedTimeOfferFactory.LeaderboardReward> rewards)
	{
		if (m_tierText != null)
		{
			LeaderboardEntryPopulator.PopulateTierText(tier, m_tierText, true);
		}

		if (m_chestImage != null)
		{
			string chestId = tier.Reward != null ? tier.Reward.ChestReward : string.Empty;
			Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(chestId);
			ChestType chestType = chest != null ? chest.Definition.Type : ChestType.None;
			m_chestImage.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetClosedSpriteForChestType(chestType);
		}

		if (m_eventCard != null)
		{
			m_eventCard.SetActive(HasEventCard(tier, rewards));
		}
	}

	public void SetCurrentTier(bool isCurrentTier)
	{
		if (m_currentTierHighlight != null)
		{
			m_currentTierHighlight.SetActive(isCurrentTier);
		}
	}

	/// <summary>
	/// The reward lists only hold tiers that come with an event card.
	/// </summary>
	private static bool HasEventCard(TopEmployeeTier tier, List<LimitedTimeOfferFactory.LeaderboardReward> rewards)
	{
		for (int i = 0; i < rewards.Count; i++)
		{
			List<LimitedTimeOfferDefinition.RewardTierData> tiers = rewards[i].RewardTierData;
			for (int j = 0; j < tiers.Count; j++)
			{
				if (tiers[j].TopEmployeeTier == tier.ID && tiers[j].HasEventCard)
				{
					return true;
				}
			}
		}

		return false;
	}
}
