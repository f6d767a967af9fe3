/*
 * Shows a popup that urges the player to renew the monthly card. ShowCoroutine loads the popup,
 * fills it through Populate, and waits for it to close. Populate chooses expired or renewal text
 * from the days left and records an impression. GoToStore records a conversion under the same name
 * and category, then closes this popup and opens the store.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using MelriLor.Localisation;
using MelriLor.UI;

public class MonthlyCardUpsellPopup : Popup
{
  [SerializeField]
  private Text m_headerText;
  [SerializeField]
  private SmartText m_expireText;
  [SerializeField]
  private Text m_renewUpText;
  [SerializeField]
  private Text m_renewPressedText;

  private string m_impressionName;
  private CTAAnalyticGenerator.CTACategory m_category;
  int m_remainingDays;

  /// <summary>
  /// If the current popup after loading is not this type, nothing is populated and the coroutine
  /// ends.
  /// </summary>
  public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, int daysRemaining)
  {
    var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
    yield return coroutineRunner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.MonthlyCardUpsell));
    var popup = sceneManager.GetCurrentPopup<MonthlyCardUpsellPopup>();
    if (popup != null)
    {
      popup.Populate(daysRemaining);
      yield return popup.WaitForClose();
    }
  }
  public void Populate(int remainingDays)
  {
    m_remainingDays = remainingDays;

    // Exactly 0 days selects the expired texts; any other count selects the renewal texts with the
    // count passed as a parameter.
    if(m_remainingDays == 0)
    {
      m_impressionName = "Expired";
      m_category = CTAAnalyticGenerator.CTACategory.MonthlyCard;
      m_headerText.SetText(Localisation.Instance.Translate("MONTHLY_CARD_EXPIRED"));
      m_expireText.SetText(Localisation.Instance.Translate("MONTHLY_CARD_TOP_UP"));
      m_renewUpText.SetText(Localisation.Instance.Translate("GO_TO_VAULT"));    
    }
    else
    {
      m_impressionName = "Upsell_7_day";
      m_category = CTAAnalyticGenerator.CTACategory.MonthlyCard;
      m_headerText.SetText(Localisation.Instance.Translate("SUBSCRIPTION_MYGAMEZ_7_DAYS_UPSELL_TITLE"));
      m_expireText.SetText(Localisation.Instance.TranslateWithParameter("MONTHLY_CARD_7_DAYS_UPSELL_DESCRIPTION", m_remainingDays));
      m_renewUpText.SetText(Localisation.Instance.Translate("MONTHLY_CARD_RENEW"));
    }
    // The pressed-state label copies the up-state label, so both button states read the same in
    // either branch.
    m_renewPressedText.SetText(m_renewUpText.text);
    CTAAnalyticGenerator.GenerateCTAAnalyticEvent(m_impressionName, CTAAnalyticGenerator.CountType.Impression, m_category, "Buy Pressed");
  }
  public void GoToStore()
  {
    CTAAnalyticGenerator.GenerateCTAAnalyticEvent(m_impressionName, CTAAnalyticGenerator.CountType.Conversion, m_category, "Buy Pressed");
    ManagerCollection.Get<PurchaseManager>().SetQueueScoreState(PurchaseManager.StorePosition.MonthlyCard);
    CloseNow();
    // The store coroutine runs on the scene transition manager and starts after CloseNow.
    ManagerCollection.Get<SceneTransitionManager>().StartCoroutine(StorePopup.ShowCoroutine(m_impressionName, m_category, "Purchase Complete"));
  }
}
