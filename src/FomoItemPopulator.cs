/*
 * Fills one limited-time store slot from an offer, with an optional override collectable shown in
 * its place. Initialise stores the manager, offer and override, then redraws. The purchase button
 * sends the same offer and override to the manager's confirmation.
 */
using UnityEngine;
using UnityEngine.UI;

public class FomoItemPopulator : MonoBehaviour
{
	[SerializeField] private CollectablePopulator m_collectablePopulator;
	[SerializeField] private GameObject m_notLoadedContainer;
	[SerializeField] private Button m_purchaseButton;
	[SerializeField] private Button m_portraitButton;

	[SerializeField] private DKCButton m_purchaseButtonParent;

	private FomoOffer m_offer;
	private FomoStoreManager m_manager;
	private LimitedTimeOfferFactory.FomoRewardOverride m_offerOverride;

	public void Initialise(FomoStoreManager manager, FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride)
	{
		m_manager = manager;
		m_offer = offer;
		m_offerOverride = offerOverride;

		Refresh();
	}

	private void Refresh()
	{
		// Until the offer's collectable is loaded, the slot shows only the placeholder and skips
		// button state and price.
		if (m_offer.Collectable == null)
		{
			m_collectablePopulator.gameObject.SetActive(false);
			m_notLoadedContainer.SetActive(true);
			return;
		}

		// The override changes only the collectable shown; stock and price still come from
		// m_offer.
		if (m_offerOverride != null && m_offerOverride.Collectable != null)
		{
			m_collectablePopulator.Populate(m_offerOverride.Collectable);
		}
		else
		{
			m_collectablePopulator.Populate(m_offer.Collectable);
		}		
		m_collectablePopulator.ShowBadge(false);

		int stockLimit = FomoStoreManager.GetMaxStockForOffer(m_offer);
		// Purchases strictly under the stock limit keep the button usable; e.g. a limit of 3 with
		// 3 bought disables it.
		bool shouldEnable = m_offer.PurchaseCount < stockLimit;

		if (shouldEnable)
		{
			m_purchaseButtonParent.SetState(DKCButton.ButtonStates.Normal);
		}
		else
		{
			m_purchaseButtonParent.SetState(DKCButton.ButtonStates.Disabled);
		}

		int currencyCost = FomoStoreManager.GetPriceForOffer(m_offer);
		string currency = NumberFormatterExtensions.CurrencyToString(currencyCost, 0, true, false);
		m_purchaseButtonParent.SetSpecifiedText("<img=attack_key/> " + currency);
	}

	public void _Pressed()
	{
		Purchase();
	}

	private void Purchase()
	{
		m_manager.OpenPurchaseConfirmation(m_offer, m_offerOverride);
	}
}
