using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sums up what a chest mainly gives: its rarest collectable roll with the guaranteed count, or
/// its currency when it has no collectables.
/// </summary>
public class CollectionRarityPopulator : MonoBehaviour
{
	[SerializeField]
	private Text m_monsterText;

	public CollectableType PopulatedType { get; private set; }

	/// <summary>
	/// None for a currency reward.
	/// </summary>
	public Rarity PopulatedRarity { get; private set; }

	/// <summary>
	/// The rarest roll among monsters, traps and spell cards wins, monsters before traps before
	/// spell cards at equal rarity. The text shows the sum of the minimum duplicates of that type
	/// and rarity, such as "3+".
	/// </summary>
	public void Populate(ChestDefinition chest)
	{
		RewardDefinition reward = ManagerCollection.Get<RewardManager>().FindReward(chest.RewardID);

		PopulatedType = reward.PremiumCurrencyMin > 0 ? CollectableType.PremiumCurrency : CollectableType.SoftCurrency;
		PopulatedRarity = Rarity.None;
		List<RewardDefinition.CharacterRewardOption> populatedOptions = null;

		ConsiderOptions(reward.CreateListOfCharacterRewardOptions(), CollectableType.Monster, ref populatedOptions);
		ConsiderOptions(reward.CreateListOfTrapRewardOptions(), CollectableType.Trap, ref populatedOptions);
		ConsiderOptions(reward.CreateListOfSpellRewardOptions(), CollectableType.Spell, ref populatedOptions);

		if (populatedOptions == null)
		{
			m_monsterText.text = string.Empty;
			return;
		}

		int count = 0;
		for (int i = 0; i < populatedOptions.Count; ++i)
		{
			if (populatedOptions[i].Rarity == PopulatedRarity)
			{
				count += populatedOptions[i].MinDuplicates;
			}
		}
		m_monsterText.text = count.ToString() + "+";
	}

	public void SetMonsterTextColor(Color color)
	{
		m_monsterText.color = color;
	}

	private void ConsiderOptions(List<RewardDefinition.CharacterRewardOption> options, CollectableType type, ref List<RewardDefinition.CharacterRewardOption> populatedOptions)
	{
		for (int i = 0; i < options.Count; ++i)
		{
			if (options[i].Rarity > PopulatedRarity)
			{
				PopulatedRarity = options[i].Rarity;
				PopulatedType = type;
				populatedOptions = options;
			}
		}
	}
}
