/*
 * Renders a subscription offer from a store product and switches between the subscribed and
 * unsubscribed layouts. Populate sets the title, disclaimer, links and bonus text, then asks the
 * subscription manager whether the product is active. Active products get the personalised
 * subtitle; others get the default subtitle and PopulatePricing. SetSubtitleText is static and is
 * also used by the monthly card view. Purchase buys the product given to the last Populate and
 * sends a tracking event.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core.Storage;

public class SubscriptionPopulator : MonoBehaviour
{
    [SerializeField]
    private LocaliseText m_titleText;
    [SerializeField]
    private LocaliseText m_disclaimerText;
    [SerializeField]
    private Text m_subtitleText;
    [SerializeField]
    private DKCButton m_subscribeButton;
    [SerializeField]
    private Text m_pricing;
    [SerializeField]
    private Text m_multiplierBonus;
    [SerializeField]
    private GameObject m_unsubscribedSubtitle;
    [SerializeField]
    private GameObject m_subscribedSubtitle;
    [SerializeField]
    private GameObject m_loadingSpinner;
    [SerializeField]
    private GameObject m_privacyLink;
    [SerializeField]
    private GameObject m_termsLink;

    private StoreProduct m_product;

    public void Populate(StorePopup store, StoreProduct product, CTAAnalyticGenerator.CTACategory carrotedCategory)
    {
        m_product = product;
        string key;
        if (!product.Properties.TryGetValue("key", out key))
        {
            key = "NOT AVAILABLE";
        }
        m_titleText.SetKey(key);

        m_disclaimerText.SetKey("SUBSCRIPTION_DISCLAIMER_ANDROID");
        m_privacyLink.Show();
        m_termsLink.Show();

        // Get Multiplier
        m_multiplierBonus.SetText("×2");

        var subMgr = ManagerCollection.Get<SubscriptionManager>();
        // Subscription state is looked up by the product identifier, not by the sub_id property.
        bool isSubscribed = subMgr.IsActive(product.Identifier);
        if(isSubscribed)
        {
            SetSubtitleText(m_subtitleText);
        }
        else
        {
            m_subtitleText.text = Localisation.Instance.Translate("SUBSCRIPTION_SUBTITLE");
            PopulatePricing();
        }

        // The subscribe button, price and unsubscribed subtitle share one visibility, which is the
        // opposite of the subscribed subtitle.
        m_subscribeButton.gameObject.SetActive(!isSubscribed);
        m_pricing.gameObject.SetActive(!isSubscribed);
        m_unsubscribedSubtitle.SetActive(!isSubscribed);
        m_subscribedSubtitle.SetActive(isSubscribed);
    }

    public static void SetSubtitleText(Text subtitleText)
    {
        // The alias is used only when a non-empty name override is stored under the pvp name key.
        // In any other case, including no user or no alias, the no-name subtitle is shown.
        string pvpName = null;
        var userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();
        if(userService != null && userService.CurrentUser != null && userService.CurrentUser.Alias != null)
        {
            string nameOverride = (string)KeyValueStorage.GetValue("dkc.pvp.name", string.Empty);
            bool hasNameOverride = !string.IsNullOrEmpty(nameOverride);
            if(hasNameOverride)
            {
                pvpName = userService.CurrentUser.Alias;
            }
        }

        if(pvpName != null)
        {
            subtitleText.text = Localisation.Instance.TranslateWithParameter("SUBSCRIPTION_SUBTITLE_SUBSCRIBED", pvpName);
        }
        else
        {
            subtitleText.text = Localisation.Instance.Translate("SUBSCRIPTION_SUBTITLE_SUBSCRIBED_NONAME");
        }
    }

    private void PopulatePricing()
    {
        // Skips all work only when both the button and the price text are absent.
        if (m_subscribeButton == null && m_pricing == null) { return; }

        bool configured = m_product.DefaultPurchaseInformation != null && m_product.DefaultPurchaseInformation.Pricing != null;
        bool isConnectedToService = ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected();
        RestrictionsManager rm = ManagerCollection.Get<RestrictionsManager>();
        bool renderPrice = rm.Restrictions.EnableIAP;
        if(m_loadingSpinner != null)
        {
            // The spinner shows while IAP is enabled but the product has no pricing or the service
            // is not connected. With IAP disabled it stays hidden.
            m_loadingSpinner.SetActive(renderPrice && (!configured || !isConnectedToService));
        }

        // The price is shown and the button set to CTA only when IAP is enabled, pricing is
        // configured and the service is connected. Any other case disables the button and blanks
        // the price.
        if (renderPrice && configured && isConnectedToService)
        {
            m_subscribeButton.SetState(DKCButton.ButtonStates.CTA);
            if (m_pricing != null)
            {
                string localisedPrice = m_product.DefaultPurchaseInformation.Pricing.GetLocalisedPrice();
                m_pricing.text = Localisation.Instance.TranslateWithParameter("SUBSCRIPTION_PRICE", localisedPrice);
            }
        }
        else
        {
            if (m_subscribeButton != null)
            {
                m_subscribeButton.SetState(DKCButton.ButtonStates.Disabled);
            }
            if (m_pricing != null)
            {
                m_pricing.SetText(string.Empty);
            }
        }
    }

    public void Purchase()
    {
        ManagerCollection.Get<PurchaseManager>().PurchaseProduct(m_product);
        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.PressesButton);
    }

    public void PrivacyPolicyOnClick()
    {
        UnityEngine.Application.OpenURL("http://studio.example/privacy-policy/");
    }

    public void TermsOfUseOnClick()
    {
        UnityEngine.Application.OpenURL("http://studio.example/terms-of-use/");
    }
}
