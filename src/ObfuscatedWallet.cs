using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.Events;

public class ObfuscatedWallet : Wallet
{
    public ObfuscatedWallet(Profile profile, Currency currency, string key, double defaultValue) : base (profile, currency, key, defaultValue)
    {
        // Kept so LoadProfile can fall back to it when no stored value exists under Key.
        m_defaultObfuscatedValue = (ObfuscatedDouble)defaultValue;
    }

    public override double Value
    {
        get
        {
            // Reads as 0 until LoadProfile has assigned a value.
            if (m_currentObfuscatedValue == null)
            {
                return 0;
            }
            else
            {
                return m_currentObfuscatedValue;
            }
        }
        protected set
        {
            // Logs when a non-negative balance is about to become negative, but the negative value
            // is still stored.
            if (value < 0 && m_currentObfuscatedValue >= 0)
            {
                DKCLog.Error("Managed to get negative currency: " + Currency + " - now have: " + m_currentObfuscatedValue);
                DKCLog.Error("Report this to Sam with the logs so he can debug it!");
            }

            m_currentObfuscatedValue = (ObfuscatedDouble)value;

            // SoftCurrency changes are not queued here; other currencies queue a save on each set.
            if (Currency != Currency.SoftCurrency)
            {
                Profile.QueueSave(this);
            }
        }
    }

    public override void SaveProfile()
    {
        base.SaveProfile();
    }

    /// <summary>
    /// The stored value must be restored before base.LoadProfile runs, so the base logic sees the
    /// loaded balance rather than the empty one.
    /// </summary>
    public override void LoadProfile()
    {
        double temporaryValue = 0.0f;
        if(KeyValueStorage.TryGetValue<double>(Key, out temporaryValue))
        {
            m_currentObfuscatedValue = (ObfuscatedDouble)temporaryValue;
        }
        else
        {
            m_currentObfuscatedValue = m_defaultObfuscatedValue;
        }

        base.LoadProfile();
    }

    private ObfuscatedDouble m_defaultObfuscatedValue;

    private ObfuscatedDouble m_currentObfuscatedValue;
}
