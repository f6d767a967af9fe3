using System.Collections.Generic;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;

using Chest = Definitions.Chest;
using RewardDefinition = Definitions.RewardDefinition;

/// <summary>
/// Bridges app-store-initiated purchases to the game's purchase flow. A product id arrives from the
/// store callback, and the purchase waits until promoted-product visibility has been pushed once.
/// </summary>
public class AppStorePurchaseManager : MonoBehaviour, IInitialised
{
	/// <summary>
	/// True while the store manager reports an app-store purchase can continue. This is independent
	/// of whether m_deferredProductId is set.
	/// </summary>
	public bool HasDeferredTransaction { get { return m_storeManager.CanContinueAppStorePurchase(); } }

	public bool IsProcessingTransaction
	{
		get { return m_purchaseManager.IsProcessingTransaction; }
	}

	private StoreManager	m_storeManager;
	private PurchaseManager m_purchaseManager;
    /// <summary>
    /// Holds the last product id reported by the store. It is cleared to empty once a purchase has
    /// been started, so the same id is never purchased twice.
    /// </summary>
    private string			m_deferredProductId;
    private bool    m_hasUpdatedProductVisibility = false;

    private const string ANALYTICS_SOURCE = "PROMOTED";

	/// <summary>
	/// Subscribes to static store events. Shutdown must remove the same handlers, or a destroyed
	/// instance would keep receiving them.
	/// </summary>
	public void Initialise()
	{
		m_storeManager = Singleton<StoreManager>.Instance;

		m_purchaseManager = ManagerCollection.Get<PurchaseManager>();

		StoreManager.AppStorePaymentInfoReceieved += AppStorePaymentInfoReceieved;
		StoreManager.StoreUpdated += MakeProductsVisibleInStore;
	}

	public void Shutdown()
	{
		StoreManager.AppStorePaymentInfoReceieved -= AppStorePaymentInfoReceieved;
		StoreManager.StoreUpdated -= MakeProductsVisibleInStore;
	}

	/// <summary>
	/// Only records the id and starts nothing. The purchase begins later, from
	/// MakeProductsVisibleInStore or an external call to ProcessDeferredTransaction. A second
	/// callback before then overwrites the first id.
	/// </summary>
	private void AppStorePaymentInfoReceieved(string productId, int purchaseState)
	{
		DKCLog.Log("AppStorePurchaseManager::AppStorePaymentInfoReceieved | Product id: {0}", productId);

        m_deferredProductId = productId;
	}

    /// <summary>
    /// Finds the catalogue product whose iTunesConnect id matches the stored id. It returns with
    /// nothing purchased if no id is stored, the product is missing, or the matching entry has no
    /// pricing. Failed attempts keep the id so it can be retried.
    /// </summary>
    public void ProcessDeferredTransaction()
    {
        DKCLog.Log("AppStorePurchaseManager::ProcessDeferredPayment | Starting deferred payment of: {0}", m_deferredProductId);

        if(string.IsNullOrEmpty(m_deferredProductId))
        {
            return;
        }

        StoreProduct product = null;

        IPurchaseInformation pricingInfo = null;
        for (int i = 0, count = m_storeManager.Catalogue.Products.Count; i < count; i++)
        {
            for (int j = 0, purchaseCount = m_storeManager.Catalogue.Products[i].ProductPurchasing.Count; j < purchaseCount; j++)
            {
                // The break leaves only the inner loop, so later products are still scanned. A
                // later match would replace product and pricingInfo.
                if (m_storeManager.Catalogue.Products[i].ProductPurchasing[j].iTunesConnect == m_deferredProductId)
                {
                    product = m_storeManager.Catalogue.Products[i];
                    pricingInfo = m_storeManager.Catalogue.Products[i].ProductPurchasing[j].Pricing;

                    if(pricingInfo == null)
                    {
                        DKCLog.Error("AppStorePurchaseManager::ProcessDeferredPayment | Could not find product pricing info for deferred purchase: {0}", m_deferredProductId);

                        return;
                    }

                    break;
                }
            }
        }

        if (product == null)
        {
            DKCLog.Error("AppStorePurchaseManager::ProcessDeferredPayment | Could not find product in catalogue for deferred purchase: {0}", m_deferredProductId);

            return;
        }

        // Any category containing "gempack", in any letter case, counts as a reward purchase.
        // Every other category goes down the chest path.
        if (product.Category.ToLower().Contains("gempack"))
        {
            DKCLog.Log("AppStorePurchaseManager::ProcessDeferredPayment | Starting reward purchase: {0}", m_deferredProductId);

            m_purchaseManager.PurchaseProductWithReward(product, null, null, ANALYTICS_SOURCE, true);

        }
        else // chest
        {
            DKCLog.Log("AppStorePurchaseManager::ProcessDeferredPayment | Starting chest purchase: {0}", m_deferredProductId);

            m_purchaseManager.PurchaseProductWithChest(product, null, null, ANALYTICS_SOURCE, true);
        }

        // processed deferred transaction
        m_deferredProductId = string.Empty;
    }

    /// <summary>
    /// Runs on every StoreUpdated event but does its work once per instance, because the flag is
    /// set after the first full pass.
    /// </summary>
    private void MakeProductsVisibleInStore()
    {
        if(m_hasUpdatedProductVisibility)
        {
            return;
        }

        // DEPRECIATED NOTE: Promoted Products not currently used in our app, but they are *required* to be set to some visibility mode by Apple's rules
        // otherwise ALL validations are rejected in testing!
        DKCLog.Log("AppStorePurchaseManager::MakeProductsVisibleInStore");

        ProductCatalogue  catalogue = m_storeManager.Catalogue;
        List<StoreProduct> products  = catalogue.Products;

        for(int i = 0; i < products.Count; i++)
        {
            List<Purchasing> purchasing = products[i].ProductPurchasing;

            if(purchasing == null || purchasing.Count == 0)
            {
                continue;
            }

            // Only the first purchasing entry of each product gets a visibility update. Products
            // with a null or empty list are skipped.
            Purchasing purchasingMode = purchasing[0];

            PromotedProductVisibility productVisibility = new PromotedProductVisibility(purchasingMode.iTunesConnect, PromotedProductVisibility.PRODUCT_VISIBLE_VISIBILITY);
            m_storeManager.UpdatePromotedProductVisibility(productVisibility);

            DKCLog.Log("AppStorePurchaseManager::MakeProductsVisibleInStore | Updating visibility of {0} (attempting)", productVisibility.ProductId);
        }

        // The flag is set before the deferred purchase, so a StoreUpdated event raised during that
        // purchase does not repeat this pass.
        m_hasUpdatedProductVisibility = true;

        // Hack to let us now the OnAppStorePromotedProductVisibilityUpdate function has been called in native code, gotta do this to work around asynchronous responses from native code
        if (HasDeferredTransaction)
        {
            ProcessDeferredTransaction();
        }
        else
        {
            DKCLog.Log("AppStorePurchaseManager::MakeProductsVisibleInStore - NOT processing deferred transaction because none is pending");
        }

    }
}
