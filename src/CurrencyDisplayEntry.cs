/*
 * Formats a currency amount into one or two UI Text fields and can animate it from the value on
 * screen to a new one. SetCurrency writes at once, while LerpCurrencyTo runs a coroutine on a
 * MonoBehaviour the caller supplies and steps the value over LERP_SECONDS. Both stop any running
 * animation first. Both end in SetCurrencyInternal, which also records the shown value that the
 * next animation starts from.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Clicker.Core;

[Serializable] 
public class CurrencyDisplayEntry
{
    const string CurrencyFormat = "{0}";
    const string SoftCurrencyFormat = "<img=soft/> {0}";
    const string PremiumCurrencyFormat = "<img=premium/> {0}";
    const string PrestigeCurrencyFormat = "<img=prestige/> {0}";

    /// <summary>
    /// Modes containing Short use the short suffix, and modes ending in Separate put the suffix in
    /// its own Text; NONE takes the short, single-text path.
    /// </summary>
    public enum SuffixMode
    {
        NONE = 0,
        WithSuffix,
        WithSuffixShort,
        WithSuffixSeparate,
        WithSuffixShortSeparate,
    }

    [SerializeField]
    Currency m_currencyType;

    [SerializeField]
    SuffixMode m_suffixType;

    [SerializeField]
    int m_precision = 3;

    [SerializeField]
    Text m_currencyText;

    [SerializeField]
    Text m_currencySuffixText;

    public Currency CurrencyType
    {
        get { return m_currencyType; }
    }

    public SuffixMode SuffixType
    {
        get { return m_suffixType; }
    }

    public int Precision
    {
        get { return m_precision; }
    }

    public Text CurrencyText
    {
        get { return m_currencyText; }
    }

    public Text CurrencySuffixText
    {
        get { return m_currencySuffixText; }
    }
    
    public double CurrentValue
    {
        get { return m_currentValue; }
    }

    public const float LERP_SECONDS = 1.0f;

    /// <summary>
    /// Kept because a coroutine can only be stopped through the MonoBehaviour that started it.
    /// </summary>
    MonoBehaviour m_currentCoroutineRunner = null;
    Coroutine m_currentCoroutine = null;
    double m_currentValue = 0;
    /// <summary>
    /// False until the first write, so the first call draws the text even when the amount equals
    /// the starting 0.
    /// </summary>
    bool m_initialised = false;

    public void SetCurrency(double newCurrency)
    {
        StopCoroutine();
        SetCurrencyInternal(newCurrency);
    }

    void SetCurrencyInternal(double newCurrency)
    {
        // Skips the Text writes when the amount is unchanged, which saves work on animation frames
        // that floor to the same whole number.
        if (m_currentValue != newCurrency || !m_initialised)
        {
            NumberComponents newCurrencyFormatted = null;
            if (m_suffixType == SuffixMode.WithSuffix || m_suffixType == SuffixMode.WithSuffixSeparate)
            {
                newCurrencyFormatted = newCurrency.GetNumberComponents(m_precision);
            }
            else
            {
                newCurrencyFormatted = newCurrency.GetNumberComponents(m_precision, shortSuffix: true);
            }

            if (m_suffixType == SuffixMode.WithSuffixSeparate || m_suffixType == SuffixMode.WithSuffixShortSeparate)
            {
                m_currencyText.SetText(GetCurrencyStringFormat(CurrencyType), newCurrencyFormatted.Number);               
                m_currencySuffixText.SetText(newCurrencyFormatted.Suffix);
            }
            else
            {
                m_currencyText.SetText(GetCurrencyStringFormat(CurrencyType), newCurrencyFormatted.Full);
            }
           
            m_currentValue = newCurrency;
            m_initialised = true;
        }
    }

    public void LerpCurrencyTo(MonoBehaviour coroutineRunner, double newCurrency)
    {
        StopCoroutine();
        m_currentCoroutineRunner = coroutineRunner;
        // The coroutine reads m_currentValue when it starts, so a new lerp begun mid-animation
        // continues from the value on screen.
        m_currentCoroutine = coroutineRunner.StartCoroutine(SetCurrencyCoroutine(newCurrency));
    }

    void StopCoroutine()
    {
        if (m_currentCoroutine != null)
        {
            m_currentCoroutineRunner.StopCoroutine(m_currentCoroutine);
            m_currentCoroutine = null;
        }
    }

    IEnumerator SetCurrencyCoroutine(double newCurrency)
    {
        var initialValue = m_currentValue;
        var targetValue = newCurrency;
        double elapsedSeconds = 0;

        while (elapsedSeconds < LERP_SECONDS)
        {
            elapsedSeconds += Time.deltaTime;
            var progress = elapsedSeconds / LERP_SECONDS;
            // Linear blend: going from 100 to 200 with 0.25 s elapsed, progress is 0.25 and the
            // value is 125.
            var progressValue = initialValue + (progress * (targetValue - initialValue));

            // Intermediate steps are floored so the counter shows whole numbers; the exact target
            // is written after the loop.
            SetCurrencyInternal(System.Math.Floor(progressValue));
            yield return 0;
        }

        SetCurrencyInternal(newCurrency);
    }

    static string GetCurrencyStringFormat(Currency currencyType)
    {
        switch (currencyType)
        {
            case Currency.SoftCurrency: 
                return CurrencyFormat;
            case Currency.PremiumCurrency:
                return CurrencyFormat;
            case Currency.PrestigeCurrency:
                return CurrencyFormat;
            case Currency.RaidKeyCurrency:
                return CurrencyFormat;
            default:
                return CurrencyFormat;
        }
    }
}
