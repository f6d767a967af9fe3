/*
 * Renders a monthly card offer from a store product and keeps a payout countdown running while the
 * player owns the card. Populate reads the product's key and sub_id, finds the subscription's
 * daily chest reward and the product's own chest reward, fills the price, then picks the owned
 * view or the offer view. When a card is owned and a daily chest exists, Populate starts a
 * repeating RefreshTime that counts down and calls Populate again once payout is due.
 * CardMessagesExist, Purchase and Collect back the pending-reward check and the buy and collect
 * buttons.
 */
using System;
using System.Collections.Generic;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core.Storage;
using MelriLor.Core;
using MelriLor.Localisation;

public class MonthlyCardPopulator : MonoBehaviour
{
	/// <summary>
	/// Number of daily payouts counted in the total. With a daily chest worth 100 premium currency,
	/// the total reads 3000.
	/// </summary>
	private const int DAYS = 30;

	[SerializeField]
	private string m_expectedProductIdentifier;

	[SerializeField]
	private LocaliseText m_titleText;

	[SerializeField]
	private Text m_subtitleText;


	[SerializeField][Header("Left Area")]
	private GameObject m_leftSide;

	[SerializeField]
	private Text m_nowText;

	[SerializeField]
	private Text m_totalText;

	[SerializeField]
	private StoreItemText m_costText;

	[SerializeField]
	private GameObject m_extendText;

	[SerializeField]
	private DKCButton m_buyButton;

	[SerializeField]
	private GameObject m_onlyBadge;


	[SerializeField][Header("Right Areas")]
	private GameObject m_normalArea;

	[SerializeField]
	private GameObject m_remainingArea;

	[SerializeField]
	private Text m_daysRemaining;

	[SerializeField]
	private GameObject m_nextPayoutString;

	[SerializeField]
	private Text m_nextPayoutTime;

	[SerializeField]
	private DKCButton m_collectButton;

	private bool m_haveCard = false;
	private DateTime m_nextPayout;
	/// <summary>
	/// Holds the last seconds value written to the countdown label, so the label is only rewritten
	/// when the value changes.
	/// </summary>
	private double m_displayedSecondsRemaining = 0.0;
	private StoreProduct m_product;
	private MonthlyCardManager m_manager;

	public string ExpectedProductIdentifier
	{
		get
		{
			return m_expectedProductIdentifier;
		}
	}

	public void Populate(StoreProduct product)
	{
		m_manager = ManagerCollection.Get<MonthlyCardManager>();

		m_product = product;
		string key;
		if (!product.Properties.TryGetValue("key", out key))
		{
			key = "NOT AVAILABLE";
		}
		m_titleText.SetKey(key);

		string subscriptionId;
		product.Properties.TryGetValue("sub_id", out subscriptionId);
		// A missing sub_id leaves subscriptionId null, and the card is hidden. The title key has
		// already been set by then.
		if (subscriptionId == null)
		{
			DKCLog.Error("No sub_id defined for " + product.Identifier + "!");
			this.Hide();
			return;
		}

		var chestMgr = ManagerCollection.Get<ChestManager>();
		var rewardMgr = ManagerCollection.Get<RewardManager>();
		var subMgr = ManagerCollection.Get<SubscriptionManager>();

		var def = subMgr.Database.GetDefinitionByStringId(subscriptionId, true);
		// Remainder of reward stuff
		ChestDefinition dailyChestDef = chestMgr.GetChestDefinition(def.DailyChestId);
		RewardDefinition dailyReward = null;
		if (dailyChestDef != null)
		{
			dailyReward = rewardMgr.FindReward(dailyChestDef.RewardID);
		}

		// Populate our data elements
		Chest chest;
		RewardDefinition todayReward = null;
		if (PurchaseManager.LoadChestFromProduct(m_product, out chest))
		{
			todayReward = rewardMgr.FindReward(chest.Definition.RewardID);
		}
		if (todayReward != null && m_nowText != null)
		{
			m_nowText.Show();
			m_nowText.text = todayReward.PremiumCurrencyMax.CurrencyToString(0);
		}
		if (dailyReward != null && m_totalText != null)
		{
			m_totalText.Show();
			m_totalText.text = (dailyReward.PremiumCurrencyMax * DAYS).CurrencyToString(0);
		}

		m_costText.PopulateText(m_product);

		MonthlyCard card = m_manager.GetMonthlyCard(product.Identifier);
		m_haveCard = (card != null);

		// Clears any countdown from an earlier call. Populate is also re-entered from RefreshTime,
		// and without this the repeating invocations would stack.
		CancelInvoke("RefreshTime");
		// The owned view is also used when no card exists but monthly-card reward messages are
		// waiting. In that case days remaining reads 0 and no countdown runs.
		if (m_haveCard || CardMessagesExist())
		{
			if (m_subtitleText != null)
			{
				SubscriptionPopulator.SetSubtitleText(m_subtitleText);
			}

			m_normalArea.Hide();
			m_remainingArea.Show();
			m_extendText.Show();
			m_daysRemaining.Show();
			if (card != null)
			{
				m_daysRemaining.SetText(card.DailyRewardsRemaining.ToString());
			}
			else
			{
				m_daysRemaining.SetText("0");
			}

			if(dailyChestDef != null && card != null)
			{
				m_nextPayoutString.Show();
				m_nextPayoutTime.Show();
				m_nextPayout = card.NextRewardTime;
				// -1 can never equal a clamped TotalSeconds, so the first tick always writes the
				// label.
				m_displayedSecondsRemaining = -1;
				// Called by method name, first after 0.5 seconds and then every 0.1 seconds.
				// Renaming RefreshTime breaks this string.
				InvokeRepeating("RefreshTime", 0.5f, 0.1f);
			}
			else
			{
				m_nextPayoutString.Hide();
				m_nextPayoutTime.Hide();
			}
		}
		else
		{
			if (m_subtitleText != null)
			{
				m_subtitleText.text = Localisation.Instance.Translate("SUBSCRIPTION_SUBTITLE");
			}
			m_normalArea.Show();
			m_remainingArea.Hide();
			m_extendText.Hide();
			m_daysRemaining.Hide();
			m_nextPayoutTime.Hide();
		}
		// Collect is enabled only while reward messages are pending. The badge follows the buy
		// button's current state, which this method never sets.
		m_collectButton.SetState(CardMessagesExist() ? DKCButton.ButtonStates.Normal : DKCButton.ButtonStates.Disabled);
		m_onlyBadge.SetActive(m_buyButton.CurrentState == DKCButton.ButtonStates.Normal);
	}

	private void RefreshTime()
	{
		if(m_haveCard)
		{
			DateTime now = DKCTime.UtcNow;
			var timeService = CoreObjectManager.ServiceManager.GetService<TimeService>();
			if(timeService.ServerTimeReliability == TimeService.Reliability.TimeReliable)
			{
				now = timeService.ComputedCurrentServerTime;
			}

			TimeSpan timeToPayout = m_nextPayout - now;
			// Clamps overdue payouts to zero so the label never shows negative time.
			if(m_nextPayout < now)
			{
				timeToPayout = TimeSpan.Zero;
			}

			if(timeToPayout.TotalSeconds != m_displayedSecondsRemaining)
			{
				m_displayedSecondsRemaining = timeToPayout.TotalSeconds;
				m_nextPayoutTime.SetText(TimeFormatter.TimeToString(timeToPayout));
			}

			// Once payout is due, Populate runs again to read the card's new reward time and
			// remaining days.
			if (timeToPayout.TotalSeconds <= 0)
			{
				Populate(m_product);
			}
		}
	}

	public static bool CardMessagesExist()
	{
		// Do we have any messages?
		InboxManager inbox = ManagerCollection.Get<InboxManager>();
		// Returns true on the first customer support message whose monthly card reward flag is
		// set. An unset flag counts as false, and an empty list gives false.
		List<IInboxMessage> subMessages = inbox.GetMessages(InboxMessageType.CustomerSupport);
		for(int i = 0; i < subMessages.Count; i++)
		{
			bool isMonthlyCardReward = subMessages[i].IsBoolToggled(InboxManager.Fields.MonthlyCardReward, false);
			if(isMonthlyCardReward)
			{
				return true;
			}
		}
		return false;
	}

	public void Purchase()
	{
		ManagerCollection.Get<PurchaseManager>().PurchaseProduct(m_product);
		Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.PressesButton);
	}

	public void Collect()
	{
		ManagerCollection.Get<InboxManager>().ClaimAllRewardMessages();
	}
}
