using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one gem pack in the store and forwards its buy button to the owning store popup.
/// </summary>
public class IAPGemStoreItemPopulator : MonoBehaviour
{
	[SerializeField]
	private Text m_nameText;
	[SerializeField]
	private StoreItemText m_costText;
	[SerializeField]
	private Text m_currenyEarnedText;
	[SerializeField]
	private Image m_image;
	[SerializeField]
	private GemIconData m_iconData;

	private StoreProduct m_product = null;
	private StoreProduct m_saleProduct = null;
	private StorePopup m_storeScreen = null;

	private RewardDefinition m_reward = null;

	/// <summary>
	/// The sale product takes precedence whenever one was passed to Populate, so purchases go
	/// through the sale variant.
	/// </summary>
	public StoreProduct Product
	{
		get
		{
			if(m_saleProduct == null)
			{
				return m_product;
			}
			else
			{
				return m_saleProduct;
			}
		}
	}

	public RewardDefinition Reward
	{
		get
		{
			return m_reward;
		}
	}

	public bool Populate(StorePopup storeScreen, StoreProduct product, StoreProduct saleProduct = null)
	{
		// Try and load reward information from the product
		m_storeScreen = storeScreen;
		m_product = product;
		m_saleProduct = saleProduct;
		// The reward always comes from the base product, even when a sale product is shown.
		bool success =  PurchaseManager.LoadRewardFromProduct(m_product, out m_reward);

		if (!success)
		{
			//There's no reward for this product definition! Deactivate this display object -> Should not happen anyway
			gameObject.SetActive(false);
			// Callers must treat false as "skip this item"; the object is already deactivated.
			return false;
		}

		// populate cost, name and icon, etc:
		m_costText.PopulateText(product, saleProduct);

		if(m_saleProduct == null)
		{
			m_nameText.SetLocalisedText(m_product.Properties["key"]);
		}
		else
		{
			m_nameText.SetLocalisedText(m_saleProduct.Properties["key"]);
		}

		// find the right gem icon to display
		if (m_image != null && m_iconData != null)
		{
			// The icon is keyed on the base product identifier, so a sale variant shares the base
			// pack's icon.
			m_image.SetImage(m_iconData.GetGemIcon(m_product.Identifier));
		}

		// gems earned currency
		m_currenyEarnedText.SetText(m_reward.PremiumCurrencyMin.CurrencyToString(0));

		//Return
		return true;
	}

	public void _Purchase()
	{
		// Ignores presses before Populate has run.
		if(m_storeScreen == null || m_product == null) { return; }

		m_storeScreen.PurchaseItem(this);
	}
}
