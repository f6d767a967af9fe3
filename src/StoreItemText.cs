/*
 * Inspector-serialized helper that shows a product's price on a purchase button and cost texts, or
 * disables them when no price can be shown. One overload prices the product's default purchasing,
 * optionally with a sale product; the other prices a named bundle and manages a loading spinner.
 * Both show a price only when the restrictions manager enables IAP, the service is connected and
 * pricing exists.
 */
using MelriLor;
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class StoreItemText
{
    [SerializeField]
    private Text m_oldCostText = null;
    [SerializeField]
    private Text[] m_costText = null;
    [SerializeField]
    private DKCButton m_purchaseButton = null;
    [SerializeField]
    private GameObject m_loadingSpinner = null;
    [SerializeField]
    private GameObject m_nowBadge = null;

    public void PopulateText(MelriLor.Store.StoreProduct product, MelriLor.Store.StoreProduct saleProduct = null)
    {
        // Returns before touching anything else, including the spinner and badges, when neither a
        // button nor cost texts are assigned.
        if (m_purchaseButton == null && m_costText == null)
        {
            return;
        }

        bool productAvailable = product.DefaultPurchaseInformation != null && product.DefaultPurchaseInformation.Pricing != null;
        bool connectedToService = ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected();
        RestrictionsManager restrictionManager = ManagerCollection.Get<RestrictionsManager>();
        bool enabledInRestrictions = restrictionManager.Restrictions.EnableIAP;

        if (m_oldCostText != null)
        {
            // hide sale stuff before early out, otherwise price is displayed too soon
            m_oldCostText.gameObject.SetActive(enabledInRestrictions && (saleProduct != null && productAvailable && connectedToService));
        }

        if (m_loadingSpinner != null)
        {
            // This overload never shows the spinner.
            m_loadingSpinner.SetActive(false);
        }

        // The "now" badge depends only on there being a sale product and a connection, not on
        // pricing being available.
        if (m_nowBadge != null)
        {
            m_nowBadge.SetActive(enabledInRestrictions && (saleProduct != null && connectedToService));
        }

        if (enabledInRestrictions && productAvailable && connectedToService)
        {
            // At the regular price, the button is set to Normal and the button and cost texts show
            // the default price.
            if (saleProduct == null)
            {
                if (m_purchaseButton != null)
                {
                    m_purchaseButton.SetState(DKCButton.ButtonStates.Normal);
                    m_purchaseButton.SetText(product.DefaultPurchaseInformation.Pricing.GetLocalisedPrice());
                }

				if(m_costText != null)
				{
					m_costText.SetText(product.DefaultPurchaseInformation.Pricing.GetLocalisedPrice());
				}
            }
            else
            {
                // sale
                if (m_oldCostText != null)
                {
                    // On sale, the old-price text shows the product's default price, while the
                    // button and cost texts show the sale product's price.
                    m_oldCostText.SetLocalisedTextParams(product.DefaultPurchaseInformation.Pricing.GetLocalisedPrice());
                }

                if (m_purchaseButton != null)
                {
                    m_purchaseButton.SetText(saleProduct.DefaultPurchaseInformation.Pricing.GetLocalisedPrice());
                }

				if(m_costText != null)
				{
					m_costText.SetText(saleProduct.DefaultPurchaseInformation.Pricing.GetLocalisedPrice());
				}
            }
        }
        else
        {
			// If any condition fails, the button is disabled and the cost texts are blanked.
			if (m_purchaseButton != null)
			{
			    m_purchaseButton.SetState(DKCButton.ButtonStates.Disabled);
			}

			if(m_costText != null)
			{
				m_costText.SetText(string.Empty);
			}
        }
    }

    /// <summary>
    /// Here availability requires a purchasing entry named bundleName that has pricing, plus a
    /// connection; the old-price text and "now" badge are hidden.
    /// </summary>
    public void PopulateText(MelriLor.Store.StoreProduct product, string bundleName)
    {
        DKCLog.Log("StoreItemText::bundleName {0}", bundleName);
        if (m_purchaseButton == null && m_costText == null)
        {
            return;
        }

        bool connectedToService = ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected();
        RestrictionsManager restrictionManager = ManagerCollection.Get<RestrictionsManager>();
        bool enabledInRestrictions = restrictionManager.Restrictions.EnableIAP;

        MelriLor.Store.Purchasing purchasing = product.GetPurchasingByName(bundleName);
        bool productAvailable = purchasing != null && purchasing.Pricing != null && connectedToService;
        DKCLog.Log("StoreItemText::purchasing {0} avaialble {1}", purchasing != null ? purchasing.Name : "null", productAvailable);

        if (m_oldCostText != null)
        {
            // hide sale stuff before early out, otherwise price is displayed too soon
            m_oldCostText.gameObject.SetActive(false);
        }

        if (m_loadingSpinner != null)
        {
            // The spinner marks a pending price: IAP is enabled but the bundle price is not yet
            // available.
            m_loadingSpinner.SetActive(enabledInRestrictions && !productAvailable);
        }

        if (m_nowBadge != null)
        {
            m_nowBadge.SetActive(false);
        }

        if (enabledInRestrictions && productAvailable)
        {
            if (m_purchaseButton != null)
            {
                m_purchaseButton.SetState(DKCButton.ButtonStates.Normal);
                m_purchaseButton.SetText(purchasing.Pricing.GetLocalisedPrice());
            }

            if(m_costText != null)
            {
                m_costText.SetText(purchasing.Pricing.GetLocalisedPrice());
            }
        }
        else
        {
            if (m_purchaseButton != null)
            {
                m_purchaseButton.SetState(DKCButton.ButtonStates.Disabled);
            }

            if(m_costText != null)
            {
                m_costText.SetText(string.Empty);
            }
        }
    }

    /// <summary>
    /// Toggles only the spinner, for example to switch it off while offline.
    /// </summary>
    public void EnableSpinners(bool isEnabled) {
        if (m_loadingSpinner != null)
            {
                m_loadingSpinner.SetActive(isEnabled);
            }
    }
}
