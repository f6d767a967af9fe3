using UnityEngine;

/// <summary>
/// Asks the player to confirm buying a FOMO store offer with raid keys.
/// </summary>
public class ConfirmCollectablePurchasePopup : Popup
{
	[SerializeField]
	private CollectablePopulator m_collectablePopulator;

	[SerializeField]
	private DKCButton m_purchaseButton;

	private FomoOffer m_offer;
	private LimitedTimeOfferFactory.FomoRewardOverride m_offerOverride;

	/// <summary>
	/// Shows the collectable that would be granted, the override's when it has one, at the price of
	/// the store offer.
	/// </summary>
	public void Populate(FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride)
	{
		m_offer = offer;
		m_offerOverride = offerOverride;

		if (offerOverride != null && offerOverride.Collectable != null)
		{
			m_collectablePopulator.Populate(offerOverride.Collectable);
		}
		else
		{
			m_collectablePopulator.Populate(offer.Collectable);
		}

		int currencyCost = FomoStoreManager.GetPriceForOffer(offer);
		m_purchaseButton.SetSpecifiedText("<img=attack_key/> " + NumberFormatterExtensions.CurrencyToString(currencyCost, 0, true, false));
	}

	/// <summary>
	/// Bound to the purchase button. The popup closes only when the purchase went through; when the
	/// keys are short the store shows its own popup above this one.
	/// </summary>
	public void _ConfirmPressed()
	{
		if (ManagerCollection.Get<FomoStoreManager>().PurchaseOffer(m_offer, m_offerOverride))
		{
			Close();
		}
	}
}
