/*
 * A read-only debug tab that copies the LifetimeStats counters into text fields each time it is
 * enabled. It can also show a list of recorded purchases, one row per PurchaseInfo, cloned from a
 * template and filled by searching for child names at any depth. A further button wipes the
 * purchase history and saves the emptied stats. SaveProfile and LoadProfile are empty, so the tab
 * keeps no state of its own.
 */
using System.Collections.Generic;

using UnityEngine;
using MelriLor.Core.Storage;
using UnityEngine.UI;
using MelriLor.UI;

public class DebugStatsScreen : DebugMenuTab 
{
	[SerializeField] private Text       m_prestigesText		         = null;
	[SerializeField] private Text       m_roomUpgradesText	         = null;
	[SerializeField] private Text       m_auditsCompeltedText        = null;
	[SerializeField] private Text       m_DefenderUpgradesText       = null;
	[SerializeField] private SmartText  m_softText			         = null;
	[SerializeField] private SmartText  m_premiumText		         = null;
	[SerializeField] private SmartText  m_prestigeText		         = null;
	[SerializeField] private SmartText  m_raidKeysText                = null;
	[SerializeField] private Text       m_totalActionsText               = null;
	[SerializeField] private Text       m_ivisCompletedText              = null;
	[SerializeField] private Text       m_highestEnvironmentText         = null;
	[SerializeField] private Text       m_highestRoomText                = null;
	[SerializeField] private Text       m_pvpsWonText                    = null;
	[SerializeField] private Text       m_auditsWonText                  = null;
	[SerializeField] private Text       m_highestPVPTierText             = null;
	[SerializeField] private Text       m_highestPVPRankText             = null;
	[SerializeField] private Text       m_totalSecondsText               = null;
	[SerializeField] private Text       m_totalBackSecondsText           = null;
	[SerializeField] private Text       m_maxRoomUpgradesLabel           = null;
	[SerializeField] private Text       m_maxRoomUpgradesText            = null;
	[SerializeField] private Text       m_gemPackLadderIndexText         = null;

	[SerializeField] private Text       m_totalPurchasesText             = null;
	[SerializeField] private Text       m_averageSpendingText            = null;
	[SerializeField] private UberButton m_showPurchasesButton            = null;
	[SerializeField] private GameObject m_purchasesToShowContainer       = null;
	[SerializeField] private GameObject m_purchasingRowTemplate          = null;

	
	/// <summary>
	/// Set in Awake. Unity calls Awake before OnEnable on the same object, so Populate can rely on
	/// this reference.
	/// </summary>
	private LifetimeStats               m_lifetimeStats                  = null;

	#region Init Functions

	override public void Awake()
	{
		base.Awake();
		
		m_lifetimeStats = LifetimeStats.Instance;
	}
	
	#endregion

	#region Main Functions

	/// <summary>
	/// The values are read only when the tab is enabled; they do not change while it stays open,
	/// unless a button calls Populate.
	/// </summary>
	void OnEnable()
	{
		Populate();
	}

	private void Populate()
	{
		m_prestigesText.text               = m_lifetimeStats.LifetimePrestiges.ToString();
		m_roomUpgradesText.text            = m_lifetimeStats.LifetimeRoomUpgrades.ToString();
		m_auditsCompeltedText.text         = m_lifetimeStats.LifetimePVERaidsCompleted.ToString();
		m_DefenderUpgradesText.text        = m_lifetimeStats.LifetimeDefenderUpgrades.ToString();
		m_softText.text                    = m_lifetimeStats.LifetimeSoftCurrency.CurrencyToString();
		m_premiumText.text                 = m_lifetimeStats.LifetimePremiumCurrency.CurrencyToString();
		m_prestigeText.text                = m_lifetimeStats.LifetimePrestigeCurrency.CurrencyToString();
		m_raidKeysText.text                = m_lifetimeStats.LifetimeRaidKeyCurrency.CurrencyToString();
		m_totalActionsText.text            = m_lifetimeStats.LifetimeActions.ToString();
		m_ivisCompletedText.text           = m_lifetimeStats.LifetimeIVICompletions.ToString();
		m_highestEnvironmentText.text      = m_lifetimeStats.HighestOwnedEnvironment.ToString();
		m_highestRoomText.text             = m_lifetimeStats.HighestRoomIndex.ToString();
		m_pvpsWonText.text                 = m_lifetimeStats.TotalPVPRaidsWon.ToString();
		m_auditsWonText.text               = m_lifetimeStats.TotalAuditRaidsWon.ToString();
		m_highestPVPTierText.text          = m_lifetimeStats.LifetimeHighestOnlineTier.ToString();
		m_highestPVPRankText.text          = m_lifetimeStats.LifetimeHighestOnlineRank.ToString();
		
		// Truncated to whole seconds, then shown twice on two lines: as formatted time and as the
		// raw number.
		double totalSeconds                = m_lifetimeStats.TotalSeconds.Truncate();
		m_totalSecondsText.text            = string.Format("{0}\n{1}", totalSeconds.TimeToString(), totalSeconds.ToString());
		
		double totalSecondsBackwards       = m_lifetimeStats.TotalSecondsTravelledBackwards.Truncate();
		m_totalBackSecondsText.text        = string.Format("{0}\n{1}", totalSecondsBackwards.TimeToString(), totalSecondsBackwards.ToString());

		m_gemPackLadderIndexText.text      = ManagerCollection.Get<PurchaseManager>().DiscoutLadderIndex.ToString();
		m_totalPurchasesText.text          = m_lifetimeStats.LifetimePurchases.ToString();
		// The average is cut to two decimal places.
		m_averageSpendingText.text         = m_lifetimeStats.LifetimePurchaseStats.AverageSpendings.Truncate(2).ToString();
		
		string maxRoomUpgradeText          = string.Empty;
		string maxRoomUpgradeNumberText    = string.Empty;
		// Each rarity adds one line to the label text and one to the number text, so the two
		// fields line up row by row.
		foreach(KeyValuePair<Clicker.Core.CurrencyGeneratorRarity, uint> entry in m_lifetimeStats.MaxRoomUpgrades)
		{
			maxRoomUpgradeText             += string.Format("Max {0} Upgraded Rooms:\n", entry.Key.ToString());
			maxRoomUpgradeNumberText       += string.Format("{0}\n", entry.Value.ToString());
		}
		m_maxRoomUpgradesLabel.text        = maxRoomUpgradeText;
		m_maxRoomUpgradesText.text         = maxRoomUpgradeNumberText;
	}

	public void ShowPurchasesButtonPressed()
	{
		m_showPurchasesButton.ToggleCTA();
		
		// The CTA state after the toggle decides the outcome: off hides the list and stops here,
		// on rebuilds it and shows it.
		if (!m_showPurchasesButton.IsCTA)
		{
			m_purchasesToShowContainer.Hide();
			return;
		}
		
		var purchases = m_lifetimeStats.LifetimePurchaseStats.Purchases;
		
		//  clone the template
		while (purchases.Count > m_purchasesToShowContainer.transform.childCount)
		{
			Instantiate(m_purchasingRowTemplate, m_purchasesToShowContainer.transform);
		}
		
		//  set the properties of the children depending on every Purchase Info
		for (int i = 0; i < purchases.Count; i++)
		{
			var itemInfo = purchases[i];
			var transformChild = m_purchasesToShowContainer.transform.GetChild(i);
			transformChild.gameObject.Show();
			// The row's parts are found by name at any depth, so the template's layout can nest
			// them.
			FindDeepChild(transformChild, "ProductNameText").GetComponent<Text>().SetText(itemInfo.Identifier);
			FindDeepChild(transformChild, "BundleNameText").GetComponent<Text>().SetText(itemInfo.PurchasingName);
			FindDeepChild(transformChild, "CostText").GetComponent<Text>().SetText(itemInfo.PurchaseCost.ToString());
			FindDeepChild(transformChild, "PurchaseCountText").GetComponent<Text>().SetText(itemInfo.PurchaseCount.ToString());
			
			var datesConcatenated = string.Empty;
			// One line per timestamp, shown as local date and time. PurchaseCount is the number of
			// timestamps, so this reads every entry.
			for (int times = 0; times < itemInfo.PurchaseCount; times++)
			{
				// we are assuming this is UTC
				var date = DKCTime.ToDateTime(itemInfo.PurchasedTimeStamps[times]);
				var itemText = string.Format(
					"{0} @ {1}",
					date.ToLocalTime().ToShortDateString(),
					date.ToLocalTime().ToShortTimeString());
				datesConcatenated += itemText + "\n";
			}

			FindDeepChild(transformChild, "PurchaseTimesText").GetComponent<Text>().SetText(datesConcatenated);
		}
		
		//  now this is ready to show :)
		m_purchasesToShowContainer.Show();
	}
	
	/// <summary>
	/// Transform.Find checks the direct children first, then the search recurses into each child in
	/// order. It returns the first match it finds, or null if nothing matches in the whole subtree.
	/// </summary>
	public Transform FindDeepChild(Transform aParent, string aName)
	{
		var result = aParent.Find(aName);
		if (result != null)
			return result;
		foreach(Transform child in aParent)
		{
			result = FindDeepChild(child, aName);
			if (result != null)
				return result;
		}
		return null;
	}

	#endregion

	#region Debug Button Functions
	
	public void _OnClearPurchaseHistory()
	{
		// Empties the list behind LifetimePurchaseStats.Purchases. With an empty list,
		// RefreshAverageSpendings sets the average to 0. QueueSave then persists the emptied
		// stats.
		var purchaseStats = SingletonInstance<LifetimeStats>.Instance.LifetimePurchaseStats;
		LifetimeStats.Instance.DEBUG_ClearPurchases();
		purchaseStats.Purchases.Clear();
		purchaseStats.RefreshAverageSpendings();
		Profile.Instance.QueueSave(LifetimeStats.Instance.LifetimePurchaseStats);

		// Refreshes the totals, but not the purchase rows already built; those update on the next
		// time the list is shown.
		Populate();
	}

	#endregion

	#region Persistence

	override public void SaveProfile() {}
	override public void LoadProfile() {}

	#endregion
}
