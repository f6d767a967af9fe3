using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives the player a chest: rolls its contents, applies them to the profile and then shows them
/// on the chest open screen.
/// </summary>
public class ChestRewardManager : MonoBehaviour
{
	/// <summary>
	/// Runs ObtainChestRoutine on this manager; use the routine to wait for the screen to close.
	/// </summary>
	public void ObtainChest(Chest chest, EconomyTracking.Context context, LimitedTimeOffer offer = null)
	{
		StartCoroutine(ObtainChestRoutine(chest, context, offer));
	}

	/// <summary>
	/// The rewards are applied and saved before the screen loads, so leaving during the opening
	/// animation loses nothing. The offer, if any, adds its featured collectable to the roll.
	/// </summary>
	public IEnumerator ObtainChestRoutine(Chest chest, EconomyTracking.Context context, LimitedTimeOffer offer = null)
	{
		chest.CreateChestContents(context, offer);

		// Worked out before applying, while a collectable given for the first time is not owned yet.
		List<PendingReward> pendingRewards = CreatePendingRewards(chest.GetCombinedContent());

		RewardManager rewardManager = ManagerCollection.Get<RewardManager>();
		for (int i = 0; i < chest.Contents.Count; ++i)
		{
			rewardManager.ApplyRewardContents(chest.Contents[i].Content, chest.Contents[i].Context);
		}

		EconomyTracking.ChestGained(chest, 1, context);
		ManagerCollection.Get<MissionManager>().Tracker.OnChestOpened();

		SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		yield return sceneManager.LoadPopupAysnc(PopupType.ChestSummary);

		ChestOpenScreen screen = sceneManager.GetCurrentPopup<ChestOpenScreen>();
		if (screen != null)
		{
			screen.Populate(chest, pendingRewards);
			yield return screen.WaitForClose();
		}
	}

	/// <summary>
	/// Collectables first, as monsters, traps, spell cards and pets, then each currency above zero.
	/// </summary>
	private static List<PendingReward> CreatePendingRewards(RewardContent content)
	{
		var rewards = new List<PendingReward>();

		AddCollectableRewards(rewards, content.Characters, ManagerCollection.Get<CharacterManager>(), PendingRewardType.NewCharacter, PendingRewardType.DuplicateCharacter);
		AddCollectableRewards(rewards, content.Traps, ManagerCollection.Get<TrapManager>(), PendingRewardType.NewTrap, PendingRewardType.DuplicateTrap);
		AddCollectableRewards(rewards, content.Spells, ManagerCollection.Get<SpellCardManager>(), PendingRewardType.NewSpellCard, PendingRewardType.DuplicateSpellCard);

		for (int i = 0; i < content.Pets.Count; ++i)
		{
			rewards.Add(new PendingReward(PendingRewardType.NewPet, content.Pets[i], 0));
		}

		AddCurrencyReward(rewards, PendingRewardType.PremiumCurrency, content.PremiumCurrency);
		AddCurrencyReward(rewards, PendingRewardType.SoftCurrency, content.SoftCurrency);
		AddCurrencyReward(rewards, PendingRewardType.PrestigeCurrency, content.PrestigeCurrency);
		AddCurrencyReward(rewards, PendingRewardType.RaidKeyCurrency, content.RaidKeysCurrency);
		AddCurrencyReward(rewards, PendingRewardType.PoisonCurrency, content.PoisonCurrency);

		return rewards;
	}

	/// <summary>
	/// A collectable the player does not own yet counts as new; unknown IDs are left out.
	/// </summary>
	private static void AddCollectableRewards(List<PendingReward> rewards, List<CharacterReward> characterRewards, ICollectableManager manager, PendingRewardType newType, PendingRewardType duplicateType)
	{
		for (int i = 0; i < characterRewards.Count; ++i)
		{
			ICollectable collectable = manager.GetCollectableById(characterRewards[i].ID);
			if (collectable == null)
			{
				continue;
			}
			rewards.Add(new PendingReward(collectable.IsOwned ? duplicateType : newType, characterRewards[i], 0));
		}
	}

	private static void AddCurrencyReward(List<PendingReward> rewards, PendingRewardType type, double amount)
	{
		if (amount > 0)
		{
			rewards.Add(new PendingReward(type, null, amount));
		}
	}
}
