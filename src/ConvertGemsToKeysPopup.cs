/*
 * Shows a confirmation popup that trades premium currency for raid keys. ShowPopup starts
 * ShowCoroutine on the caller. That coroutine loads the popup, stores the callback and purchase
 * id, fills the labels through Populate, and waits for the popup to close. _ConvertPressed records
 * the purchase id for economy tracking and tries the spend. It then grants keys and saves, or
 * opens the not-enough-gems popup, and closes in either case. Unlike the gold popup, ShowCoroutine
 * doesn't change the scene manager's UI state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.UI;

public class ConvertGemsToKeysPopup : Popup
{
  [SerializeField] private SmartText[] m_premiumTexts = null;
  [SerializeField] private Text m_keysText = null;
  [SerializeField] private DKCButton m_button = null;
  [SerializeField] private BasicTopBar m_topbar = null;
  [SerializeField] private Image m_icon = null;
  /// <summary>
  /// Shows the player's current raid key balance, read fresh each time Populate runs.
  /// </summary>
  [SerializeField] private SmartText m_myKeysText;

  private System.Action m_purchasedCallback;

  private double m_premium;
  private double m_keys;
  /// <summary>
  /// Item id of the conversion, copied into EconomyTracking.LastIAPId when the convert button is
  /// pressed.
  /// </summary>
  private string m_purchaseId;

  private void Start()
  {
    ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
  }

  public static void ShowPopup(MonoBehaviour coroutineRunner, Sprite icon, string purchaseId, double premium, double soft, System.Action purchasedCallback)
  {
      coroutineRunner.StartCoroutine(ShowCoroutine(coroutineRunner, icon, purchaseId, premium, soft, purchasedCallback));
  }

  public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, Sprite icon, string purchaseId, double premium, double keys, System.Action purchasedCallback)
  {
    SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
    // Waits until the popup has loaded. If GetCurrentPopup returns null, the callback and purchase
    // id are never set and nothing waits for a close.
    yield return coroutineRunner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.GemsToKeys));
    ConvertGemsToKeysPopup popup = sceneManager.GetCurrentPopup<ConvertGemsToKeysPopup>();

    if (popup != null)
    {
      // The callback and id must be assigned before Populate and before any button press, because
      // _ConvertPressed reads both.
      popup.m_purchasedCallback = purchasedCallback;
      popup.m_purchaseId = purchaseId;
      popup.Populate(icon, premium, keys);
      yield return popup.WaitForClose();
    }
  }

    public void Populate(Sprite icon, double premium, double keys)
    {
        Wallet raidKeys = SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency);
        m_myKeysText.text = $"<img=attack_key/> {raidKeys.Value.CurrencyToString(0)}";

        m_premium = premium;
        m_keys = keys;

        m_icon.sprite = icon;
        // Keys are shown with argument 0, the same as the premium price.
        m_keysText.SetText(keys.CurrencyToString(0));

        string premiumString = string.Format("{0} {1}", "<img=premium/>", premium.CurrencyToString(0));
        for (int i = 0; i < m_premiumTexts.Length; i++)
        {
            m_premiumTexts[i].SetText(premiumString);
        }

        Profile m_profile = SingletonInstance<Profile>.Instance;
        // The CTA state is applied only when affordable. An unaffordable price leaves the button
        // state as authored, but pressing it still attempts the spend.
        if (m_profile.GetWallet(Currency.PremiumCurrency).CanAfford(m_premium))
        {
            m_button.SetState(DKCButton.ButtonStates.CTA);
        }

        m_topbar.Initialize(this);
    }

    public void _ConvertPressed()
    {
        Profile profile = SingletonInstance<Profile>.Instance;
        // Set before Spend, so tracking sees this id on both successful and failed attempts.
        EconomyTracking.LastIAPId = m_purchaseId;

        if (profile.GetWallet(Currency.PremiumCurrency).Spend(m_premium, EconomyTracking.Context.Gem_to_Keys_Conversion))
        {
            // Keys are added only after a successful spend, under the same tracking context as the
            // debit.
            profile.GetWallet(Currency.RaidKeyCurrency).Add(m_keys, EconomyTracking.Context.Gem_to_Keys_Conversion);

            if (m_purchasedCallback != null)
            {
                m_purchasedCallback();
            }

            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_RoomPurchase50X);

            // Premium and raid key wallets are queued and then flushed at once, so both balances
            // are written in one save pass.
            profile.QueueSave(profile.GetWallet(Currency.PremiumCurrency));
            profile.QueueSave(profile.GetWallet(Currency.RaidKeyCurrency));
            profile.ProcessSaveQueueNow(true);
        }
        else
        {
            SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
            StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.NotEnoughGems));
        }

        // Closes whether or not the conversion succeeded.
        Close();
    }

    public override void Close()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
        base.Close();
    }
}
