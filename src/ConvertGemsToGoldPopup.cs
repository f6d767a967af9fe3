/*
 * Shows a confirmation popup that trades premium currency for soft currency. A caller's ShowPopup
 * starts ShowCoroutine on the caller's MonoBehaviour. That coroutine loads the popup, passes it
 * the callback and amounts through Populate, and waits for the popup to close. On the popup,
 * _ConvertPressed either completes the exchange or opens the not-enough-gems popup. Either way it
 * then closes, and the coroutine puts the UI state back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.UI;

public class ConvertGemsToGoldPopup : Popup
{
  [SerializeField] private SmartText[] m_premiumTexts = null;
  [SerializeField] private Text m_softText = null;
  [SerializeField] private DKCButton m_button = null;
  [SerializeField] private BasicTopBar m_topbar = null;
  [SerializeField] private Image m_icon = null;

  /// <summary>
  /// Set by ShowCoroutine before Populate. Invoked only after a successful exchange, before the
  /// wallets are saved.
  /// </summary>
  private System.Action purchasedCallback;

  /// <summary>
  /// Premium cost and soft reward cached by Populate, so _ConvertPressed spends and grants exactly
  /// what the popup displayed.
  /// </summary>
  private double m_premium;
  private double m_keys;

  private void Start()
  {
    ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
  }

  public static void ShowPopup(MonoBehaviour coroutineRunner, Sprite icon, double premium, double soft, System.Action purchasedCallback)
  {
      coroutineRunner.StartCoroutine(ShowCoroutine(coroutineRunner, icon, premium, soft, purchasedCallback));
  }

  public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, Sprite icon, double premium, double soft, System.Action purchasedCallback)
  {
    SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
    // The popup must finish loading before GetCurrentPopup can find it. If it can't be found,
    // nothing is set up and the UI state is left unchanged.
    yield return coroutineRunner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.GemsToGold));
    ConvertGemsToGoldPopup popup = sceneManager.GetCurrentPopup<ConvertGemsToGoldPopup>();

    if (popup != null)
    {
      sceneManager.SetUIState(PopupType.GemsToGold);

      popup.purchasedCallback = purchasedCallback;
      popup.Populate(icon, premium, soft);

      yield return popup.WaitForClose();
      // Runs only after WaitForClose completes, and restores the UI state to whichever popup type
      // the scene manager now reports as current.
      sceneManager.SetUIState(sceneManager.CurrentPopupType);
    }
  }

    public void Populate(Sprite icon, double premium, double soft)
    {
        m_premium = premium;
        m_keys = soft;

        m_icon.sprite = icon;
        // The soft amount is formatted with argument 3 and the premium price with 0, so the two
        // labels can differ in precision.
        m_softText.SetText(soft.CurrencyToString(3));

        string premiumString = string.Format("{0} {1}", "<img=premium/>", premium.CurrencyToString(0));
        // Every premium label gets the same icon-tagged price string.
        for (int i = 0; i < m_premiumTexts.Length; i++)
        {
            m_premiumTexts[i].SetText(premiumString);
        }


        Profile m_profile = SingletonInstance<Profile>.Instance;
        // The button is switched to CTA only when the wallet can cover the cost. Otherwise it
        // stays in whatever state it already had.
        if (m_profile.GetWallet(Currency.PremiumCurrency).CanAfford(m_premium))
        {
            m_button.SetState(DKCButton.ButtonStates.CTA);
        }

        m_topbar.Initialize(this);
    }

    public void _ConvertPressed()
    {
        Profile m_profile = SingletonInstance<Profile>.Instance;

        // Spend reports success as a bool. The soft reward is granted only inside this branch, so
        // a failed spend changes neither wallet.
        if (m_profile.GetWallet(Currency.PremiumCurrency).Spend(m_premium, EconomyTracking.Context.Gold_to_Gem_Conversion))
        {
            m_profile.GetWallet(Currency.SoftCurrency).Add(m_keys, EconomyTracking.Context.Gold_to_Gem_Conversion);

            if(purchasedCallback != null)
            {
                purchasedCallback();
            }

            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_RoomPurchase50X);

            // Both touched wallets are queued before the queue is processed immediately, so the
            // debit and the credit are saved together.
            m_profile.QueueSave(m_profile.GetWallet(Currency.PremiumCurrency));
            m_profile.QueueSave(m_profile.GetWallet(Currency.SoftCurrency));
            m_profile.ProcessSaveQueueNow(true);
        }
        else
        {
            SceneTransitionManager m_sceneManager = ManagerCollection.Get<SceneTransitionManager>();
            StartCoroutine(m_sceneManager.LoadPopupAysnc(PopupType.NotEnoughGems));
        }

        // Reached on both success and failure. On failure the not-enough-gems popup has already
        // been requested.
        Close();
    }

    public override void Close()
    {
        // Plays the popup-open sound effect on close as well, then defers to the base popup close.
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
        base.Close();
    }
}
