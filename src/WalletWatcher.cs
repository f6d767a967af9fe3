/*
 * Keeps a currency display current. Premium, prestige and raid-key amounts are pushed through
 * their wallets' change events. Soft currency and the soft output per second are polled every
 * frame and sent to the display only when they differ from the last value shown. OnEnable
 * subscribes and fills in every amount at once, and OnDisable unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class WalletWatcher : MonoBehaviour
{
    [SerializeField]
    private CurrencyDisplay m_currentDisplay;
    [SerializeField]
    private CurrencyDisplay m_goldPerSecondDisplay;

    /// <summary>
    /// Fetched once in Awake and reused for per-frame polling.
    /// </summary>
    Wallet m_softWallet;
    double m_softCurrency;
    /// <summary>
    /// Starts at 0, so a non-zero rate is sent on the first Update, while a zero rate is not sent
    /// until it changes.
    /// </summary>
    double m_softPerSecond;


    void Awake()
    {
        m_softWallet = Profile.Instance.GetWallet(Currency.SoftCurrency);
        m_softCurrency = m_softWallet.Value;
    }

    void OnEnable()
    {
        Profile.Instance.GetWallet(Currency.PremiumCurrency).OnCurrencyChanged += PremiumCurrencyChanged;
        Profile.Instance.GetWallet(Currency.PrestigeCurrency).OnCurrencyChanged += PrestigeCurrencyChanged;
        Profile.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyChanged += RaidKeyCurrencyChanged;

        // Fills in all four amounts, because changes made while disabled raised no handled events.
        Refresh();
    }

    void OnDisable()
    {
        Profile.Instance.GetWallet(Currency.PremiumCurrency).OnCurrencyChanged -= PremiumCurrencyChanged;
        Profile.Instance.GetWallet(Currency.PrestigeCurrency).OnCurrencyChanged -= PrestigeCurrencyChanged;
        Profile.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyChanged -= RaidKeyCurrencyChanged;
    }

    void Refresh()
    {
        Wallet premium = Profile.Instance.GetWallet(Currency.PremiumCurrency);
        Wallet prestige = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
        Wallet raidKeys = Profile.Instance.GetWallet(Currency.RaidKeyCurrency);

        m_currentDisplay.Populate(m_softWallet.Value, premium.Value, prestige.Value, raidKeys.Value);
    }

    void Update()
    {
        if (m_goldPerSecondDisplay != null)
        {
            // Compared exactly as doubles, so any change in the total causes a redraw.
            double currentSoftPerSecond = Clicker.Core.CurrencyGeneratorManager.Instance.TotalUnmultipliedOutputPerSecond();
            if (m_softPerSecond != currentSoftPerSecond)
            {
                m_goldPerSecondDisplay.SetCurrency(Currency.SoftCurrency, currentSoftPerSecond);
                m_softPerSecond = currentSoftPerSecond;
            }
        }

        // Catches balance changes from any source, including ones made while the component was
        // disabled.
        if (m_softCurrency != m_softWallet.Value)
        {
            m_currentDisplay.SetCurrency(Currency.SoftCurrency, m_softWallet.Value);
            m_softCurrency = m_softWallet.Value;
        }
    }

    private void PrestigeCurrencyChanged()
    {
        Wallet prestige = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
        m_currentDisplay.SetCurrency(Currency.PrestigeCurrency, prestige.Value);
    }

    private void PremiumCurrencyChanged()
    {
        Wallet premium = Profile.Instance.GetWallet(Currency.PremiumCurrency);
        m_currentDisplay.SetCurrency(Currency.PremiumCurrency, premium.Value);
    }

    private void RaidKeyCurrencyChanged()
    {
        Wallet raidKeys = Profile.Instance.GetWallet(Currency.RaidKeyCurrency);
        m_currentDisplay.SetCurrency(Currency.RaidKeyCurrency, raidKeys.Value);
    }
}
