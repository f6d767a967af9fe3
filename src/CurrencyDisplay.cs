/*
 * Shows wallet balances in a list of per-currency display entries, optionally animating from the
 * last value the player saw to the current one. Refresh runs on Awake and OnEnable and, when
 * auto-populate is on, pulls each entry's value from Profile.Instance; callers can instead push
 * values through SetCurrency, LerpCurrencyTo or Populate. Both paths find the entry by currency
 * type, and the animated path writes the wallet's ViewedValue back so the next refresh starts from
 * the amount already shown.
 */
using UnityEngine;
using MelriLor.Core.Storage;

public class CurrencyDisplay : MonoBehaviour
{
    [SerializeField] bool m_autoPopulate = false;
    [SerializeField] bool m_lerp = false;
    [SerializeField] private System.Collections.Generic.List<CurrencyDisplayEntry> m_currencyDisplays = new System.Collections.Generic.List<CurrencyDisplayEntry>();
    
    void Awake()
    {
        Refresh();
    }

    void OnEnable()
    {
        Refresh();
    }

    void Refresh()
    {
        if(m_autoPopulate)
        {
            for(int i = 0; i < m_currencyDisplays.Count; i++)
            {
                // The entry starts at ViewedValue, animates to Value, and then Value is recorded
                // as seen; on first activation Awake and OnEnable both run, so the second call
                // starts and ends at the same number.
                if(m_lerp)
                {
                    Wallet wallet = Profile.Instance.GetWallet(m_currencyDisplays[i].CurrencyType);
                    m_currencyDisplays[i].SetCurrency(wallet.ViewedValue);
                    m_currencyDisplays[i].LerpCurrencyTo(this, wallet.Value);
                    wallet.ViewedValue = wallet.Value;
                }
                else
                {
                    m_currencyDisplays[i].SetCurrency(Profile.Instance.GetWallet(m_currencyDisplays[i].CurrencyType).Value);
                }
            }
        }
    }

    public void SetCurrency(Currency currencyType, double newCurrency)
    {
        SetCurrency(m_lerp, currencyType, newCurrency);
    }

    public void LerpCurrencyTo(Currency currencyType, double newCurrency)
    {
        SetCurrency(true, currencyType, newCurrency);
    }

    /// <summary>
    /// When lerping, newCurrency is ignored and the wallet's own ViewedValue and Value drive the
    /// animation; a currency with no matching entry is silently skipped.
    /// </summary>
    void SetCurrency(bool lerp, Currency currencyType, double newCurrency)
    {
        CurrencyDisplayEntry entry = GetDisplayEntry(currencyType);
        if(entry != null)
        {
            if(lerp)
            {
                Wallet wallet = Profile.Instance.GetWallet(currencyType);
                entry.SetCurrency(wallet.ViewedValue);
                entry.LerpCurrencyTo(this, wallet.Value);
                wallet.ViewedValue = wallet.Value;
            }
            else
            {
                entry.SetCurrency(newCurrency);
            }
        }
    }

    /// <summary>
    /// Linear scan that returns the first entry for the type, or null when the list has none.
    /// </summary>
    CurrencyDisplayEntry GetDisplayEntry(Currency currencyType)
    {
        for(int i = 0; i < m_currencyDisplays.Count; i++)
        {
            if(m_currencyDisplays[i].CurrencyType == currencyType)
            {
                return m_currencyDisplays[i];
            }
        }

        return null;
    }

    public void Populate(double soft, double premium, double prestige)
    {
        SetCurrency(Currency.SoftCurrency, soft);
        SetCurrency(Currency.PremiumCurrency, premium);
         SetCurrency(Currency.PrestigeCurrency, prestige);
    }

    public void Populate(double soft, double premium, double prestige, double keys)
    {
        SetCurrency(Currency.SoftCurrency, soft);
        SetCurrency(Currency.PremiumCurrency, premium);
        SetCurrency(Currency.PrestigeCurrency, prestige);
        SetCurrency(Currency.RaidKeyCurrency, keys);
    }
}
