/*
 * The settings tab content. OnEnable fills in the version and id labels and hides or shows buttons
 * according to RestrictionsManager flags. The other public methods are button handlers that open
 * popups or URLs. Restoring purchases subscribes three StoreManager events, and whichever of
 * finished or failed fires first removes all three. On finish, a thank-you popup is shown at most
 * once per enable.
 */
using System.Collections;
using UnityEngine;
using Application = UnityEngine.Application;
using UnityEngine.UI;

using MelriLor.UI;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed.Services;
using MelriLor.Store;

public class SettingsTab : MonoBehaviour
{
    [SerializeField] private Text m_versionText = null;
    [SerializeField] private Text m_melrilorIdText = null;
    [SerializeField] private Text m_networkText = null;
    [SerializeField] private GameObject m_languageButtonContainer;
    [SerializeField] private GameObject m_termsButtonContainer = null;
    [SerializeField] private GameObject m_supportButtonContainer = null;
    [SerializeField] private GameObject m_manageSubscriptionsButtonContainer = null;
    [SerializeField] private GameObject m_restorePurchasesButtonContainer = null;
    [SerializeField] private GameObject m_twitterButtonContainer = null;
    [SerializeField] private GameObject m_facebookButtonContainer = null;
    [SerializeField] private GameObject m_moreGamesButtonContainer = null;

    private WebView m_webView;
    /// <summary>
    /// Set false when a restore starts and true by each purchase-succeeded event during it.
    /// </summary>
    private bool m_purchaseOccured;

    /// <summary>
    /// Reset on every OnEnable. It stops ShowThankYou from opening a second thank-you popup after
    /// one has been initialised.
    /// </summary>
    private bool m_showedThankYou;

    private void OnEnable()
    {
        var remoteConfig = ManagerCollection.Get<OnlineServiceManager>();
        int configVersion = remoteConfig.RemoteConfigManager.ConfigVersion;

        m_showedThankYou = false;
        // The version label joins the app version and the remote config version, as in "1.2.3
        // (45)".
        m_versionText.SetLocalisedText(LocalisationStrings.Version, string.Format("{0} ({1})", UnityEngine.Application.version, configVersion));

        long pid = App.LoadedPCubedID;
        // Only a positive id is shown; zero or negative leaves the label empty.
        if (pid > 0)
        {
            m_melrilorIdText.text = pid.ToString();
        }
        else
        {
            m_melrilorIdText.text = string.Empty;
        }

        var restrictionManager = ManagerCollection.Get<RestrictionsManager>();

        // Each hide is applied only when its restriction flag is false. A flag that is true leaves
        // the container as it already is.
        if (!restrictionManager.Restrictions.ShowSelectLanguageButtonUI)
        {
            UIExtensions.Hide(m_languageButtonContainer);
        }

        if (!restrictionManager.Restrictions.ShowSocialButtonsUI)
        {
            UIExtensions.Hide(m_facebookButtonContainer);
            UIExtensions.Hide(m_twitterButtonContainer);
        }

        if (!restrictionManager.Restrictions.ShowTermsButtonUI)
        {
            UIExtensions.Hide(m_termsButtonContainer);
        }

        if (!restrictionManager.Restrictions.ShowSupportButtonUI)
        {
            UIExtensions.Hide(m_supportButtonContainer);
        }

        bool showSubscriptionButtons = restrictionManager.Restrictions.EnableSubscriptionIAPs;
        // Subscription buttons are shown or hidden explicitly both ways, unlike the others, which
        // are only ever hidden.
        UIExtensions.SetVisible(m_manageSubscriptionsButtonContainer, showSubscriptionButtons);
        UIExtensions.SetVisible(m_restorePurchasesButtonContainer, showSubscriptionButtons);

        if (!restrictionManager.Restrictions.ShowMoreGamesButtonUI)
        {
            UIExtensions.Hide(m_moreGamesButtonContainer);
        }
    }

    public void OnLanguage()
    {
        SceneTransitionManager m_sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        m_sceneManager.ShowPopup(PopupType.LanguageSelection);
    }

    public void OnGFX()
    {
    }

    public void OnSupport()
    {
        UserService userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();

        // With no user service or no current user, no support link is opened.
        if (userService == null ||
            userService.CurrentUser == null)
            return;

        string pCubedID = userService.CurrentUser.PCubedID.ToString();
        string memoryUsed = "unknown";
        string memoryFree = "unknown";
        string memoryAllocated = "unknown";

        string url = Links.CustomerSupport();
        // Appends query parameters to the support link: id, three memory fields sent as the text
        // "unknown", uptime and advertising id. Convert.ToInt64 rounds the float uptime to the
        // nearest whole second, so 12.6 becomes 13.
        url += string.Format("&currentid={0}&memused={1}&memfree={2}&totalmemused={3}&uptime={4}&advertisingid={5}",
                            pCubedID,
                            memoryUsed,
                            memoryFree,
                            memoryAllocated,
                            System.Convert.ToInt64(Time.realtimeSinceStartup),
                            Parameters.AdvertisingID
        );

        UnityEngine.Application.OpenURL(url);
    }

    public void OnFAQ()
    {
        UnityEngine.Application.OpenURL("http://links.example/dojo/faq");
    }

    public void OnTermsAndServices()
    {
        UnityEngine.Application.OpenURL("http://links.example/dojo/terms");
    }

    public void OnCredits()
    {
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.Credits);
    }

    public void OnManage()
    {
        string url = "https://links.example/play/dojo";
        UnityEngine.Application.OpenURL(url);
    }

    public void OnRestore()
    {
        // Ignored while a restore is already running, so the handlers are never added twice for
        // one restore.
        if (StoreManager.Instance.RestoringPurchases)
            return;

        m_purchaseOccured = false;
        StoreManager.RestorePurchasesFinished += HandleRestorePurchasesFinished;
        StoreManager.PurchaseSucceeded += HandlePurchaseSucceeded;
        StoreManager.RestorePurchasesFailed += HandleRestorePurchasesFailed;
        // Handlers are subscribed before the restore starts, so events raised during it are not
        // missed.
        StoreManager.Instance.RestorePurchases();
    }

    private IEnumerator ShowThankYou()
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        if (sceneManager != null)
        {
            // Checked before loading, so a second finish in the same enable loads nothing.
            if (m_showedThankYou) yield break;
            yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.ThankYou));
            ThankYouPopup popup = sceneManager.GetCurrentPopup<ThankYouPopup>();

            // If the loaded popup can't be found, the flag stays false and a later restore may try
            // again.
            if (popup == null) yield break;
            popup.Initialise();
            m_showedThankYou = true;
        }
    }

    private void HandlePurchaseSucceeded(Transaction transaction)
    {
        DKCLog.Log("Purchases succesfully restored.");
        m_purchaseOccured = true;
    }

    private void HandleRestorePurchasesFinished()
    {
        // Unsubscribes all three handlers so a later restore starts with a single subscription of
        // each.
        StoreManager.RestorePurchasesFinished -= HandleRestorePurchasesFinished;
        StoreManager.RestorePurchasesFailed -= HandleRestorePurchasesFailed;
        StoreManager.PurchaseSucceeded -= HandlePurchaseSucceeded;

        StartCoroutine(ShowThankYou());
    }

    private void HandleRestorePurchasesFailed(string fail)
    {
        // A failed restore only removes the handlers and shows no popup.
        StoreManager.RestorePurchasesFinished -= HandleRestorePurchasesFinished;
        StoreManager.RestorePurchasesFailed -= HandleRestorePurchasesFailed;
        StoreManager.PurchaseSucceeded -= HandlePurchaseSucceeded;
    }

    public void OnFacebook()
    {
        UnityEngine.Application.OpenURL("http://links.example/dojo/facebook");
    }

    public void OnTwitter()
    {
        UnityEngine.Application.OpenURL("http://links.example/dojo/twitter");
    }

    public void OnMore()
    {
        string url = Links.MoreGames();
        UnityEngine.Application.OpenURL(url);
    }

    private void HandleWebViewLoaded(bool success)
    {
        if (!success)
        {
            m_webView.Hide();
        }
    }
}
