/*
 * Presents an upsell popup for an expiring or expired monthly subscription and routes the player
 * to the store. ShowCoroutine loads the popup asynchronously, fetches the loaded instance, fills
 * it with the remaining days and waits until it closes. Populate chooses between the expired texts
 * and the days-remaining texts. GoToStore sets the store position, closes the popup and opens the
 * store popup.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;

public class MonthlySubUpsellPopup : Popup
{
    [SerializeField] Text m_headerText;
    [SerializeField] SmartText m_expireText;
    [SerializeField] Text m_renewUpText;
    [SerializeField] Text m_renewPressedText;

    private string m_impressionName;
    private CTAAnalyticGenerator.CTACategory m_category;
    private int m_remainingDays;

    public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, int daysRemaining)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        // Yields until the asynchronous load finishes, so GetCurrentPopup is only called once the
        // popup exists.
        yield return coroutineRunner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.MonthlySubUpsell));

        MonthlySubUpsellPopup popup = sceneManager.GetCurrentPopup<MonthlySubUpsellPopup>();
        // If no popup of this type is current after loading, the coroutine ends at once without
        // waiting.
        if (popup != null)
        {
            popup.Populate(daysRemaining);

            yield return popup.WaitForClose();
        }
    }

    public void Populate(int remainingDays)
    {
        m_remainingDays = remainingDays;

        // Only exactly zero selects the expired texts. Any other value, negative included, takes
        // the days-remaining branch.
        if(m_remainingDays == 0)
        {
            m_headerText.SetText(Singleton<Localisation>.Instance.Translate("MONTHLY_CARD_EXPIRED"));
            m_expireText.SetText(Singleton<Localisation>.Instance.Translate("SUBSCRIPTION_WELSANO_EXPIRED_UPSELL_TITLE"));
            m_renewUpText.SetText(Singleton<Localisation>.Instance.Translate("GO_TO_VAULT"));
        }
        else
        {
            m_headerText.SetText(Singleton<Localisation>.Instance.Translate("SUBSCRIPTION_WELSANO_7_DAYS_UPSELL_TITLE"));
            // The day count is passed as the single format parameter of the localised description.
            m_expireText.SetText(Singleton<Localisation>.Instance.TranslateWithParameter("SUBSCRIPTION_WELSANO_7_DAYS_UPSELL_DESCRIPTION", new object[] { m_remainingDays }));

            m_renewUpText.SetText(Singleton<Localisation>.Instance.Translate("MONTHLY_CARD_RENEW"));
        }

        // Copied after either branch, so the pressed button state always shows the same label as
        // the up state.
        m_renewPressedText.SetText(m_renewUpText.text);
    }

    public void GoToStore()
    {			
        ManagerCollection.Get<PurchaseManager>().SetQueueScoreState(PurchaseManager.StorePosition.Investment);
		CloseNow();
        // The store coroutine runs on the SceneTransitionManager rather than on this popup. Its
        // lifetime therefore does not depend on the popup that has just been closed.
        ManagerCollection.Get<SceneTransitionManager>().StartCoroutine(StorePopup.ShowCoroutine(null, CTAAnalyticGenerator.CTACategory.IAP, null));
    }
}
