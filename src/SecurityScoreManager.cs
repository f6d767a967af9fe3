/*
 * Keeps a bitmask of suspicious-behaviour flags, merges it into Parameters.SecurityScore and saves
 * it, and bits once set are never cleared here. Additions to the premium and prestige wallets
 * trigger currency checks, and backward clock jumps past a threshold trip a flag. Each tripped
 * flag leads to sending the public user state to the online service, with the send forced the
 * first time per instance. Initialise subscribes to the wallets and Shutdown unsubscribes, so
 * Initialise must run first.
 */
using UnityEngine;
using System;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;
using MelriLor.PCubed;

public class SecurityScoreManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    /// <summary>
    /// Each value is a single bit, so flags combine with bitwise OR into one integer score.
    /// </summary>
    public enum CheaterFlag
    {
        BashInstalled = 0x1,
        CanCreateProcess = 0x2,
        RunningRoot = 0x4,
        CydiaInstalled = 0x8,
        CopiedProfile = 0x10,
        DebuggerAttached = 0x400,
        IapVerificationFailed = 0x800,
        StatManipulation = 0x1000,
        SuspiciousPremiumCurrency = 0x2000,
        SuspiciousSoftCurrency = 0x4000,
        ShippedDataTamperedWith = 0x8000,
        PayloadDataTamperedWith = 0x10000,
    }

    /// <summary>
    /// Number of seconds the clock may move backwards before a flag trips.
    /// </summary>
    [SerializeField]
    private double m_timeBackwardThreshold = 1d;
    [SerializeField]
    private double m_premiumCurrencyThreshold;
    [SerializeField]
    private double m_prestigeCurrencyThreshold;

    private int m_securityScore;
    private Wallet m_prestigeWallet;
    private Wallet m_premiumWallet;
    private bool m_sentPublicUserState;
    /// <summary>
    /// Not saved, so each new instance forces its first upload again.
    /// </summary>
    private bool m_hasSentForSuspiciousUser;

    public int SecurityScore { get { return m_securityScore; } }

    public void Initialise()
    {
        // Starts from the shared parameter; LoadProfile ORs the saved value into it.
        m_securityScore = Parameters.SecurityScore;

        m_premiumWallet = Profile.Instance.GetWallet(Currency.PremiumCurrency);
        m_premiumWallet.OnCurrencyAdded += OnPremiumChanged;

        m_prestigeWallet = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
        m_prestigeWallet.OnCurrencyAdded += OnPrestigeChanged;
    }

    public void Shutdown()
    {
        m_premiumWallet.OnCurrencyAdded -= OnPremiumChanged;
        m_prestigeWallet.OnCurrencyAdded -= OnPrestigeChanged;
    }

    private void OnPremiumChanged(double delta) { CheckCurrency(Currency.PremiumCurrency, m_premiumWallet.Value); }
    private void OnPrestigeChanged(double delta) { CheckCurrency(Currency.PrestigeCurrency, m_prestigeWallet.Value); }

    public void OnTimeTravel(DateTime previousTime, DateTime now)
    {
        // Forward moves are ignored. For example, a clock going from 12:00:10 back to 12:00:05
        // records 5 seconds, which is above the default threshold of 1 and trips a flag.
        if (previousTime > now)
        {
            TimeSpan travelledBy = (previousTime - now);
            
            var secondsTravelled = travelledBy.TotalSeconds;
            SingletonInstance<LifetimeStats>.Instance.AddSecondsTravelledBackwards(secondsTravelled);

            if (secondsTravelled > m_timeBackwardThreshold)
            {
                UpdateSuspiciousUser(CheaterFlag.SuspiciousSoftCurrency);
            }
        }
    }

    private void CheckCurrency(Currency type, double amount)
    {
        if (HasTooMuchCurrency(type, amount) || HasSpentMoreCurrencyThanEarned(type))
        {
            UpdateSuspiciousUser(CheaterFlag.SuspiciousPremiumCurrency);
        }
    }

    private bool HasTooMuchCurrency(Currency type, double amount)
    {
        double threshold = 0d;

        // Only premium currency is compared with a threshold; prestige and any other type return
        // false.
        if (type == Currency.PremiumCurrency)
        {
            threshold = m_premiumCurrencyThreshold;
        }
        else if (type == Currency.PrestigeCurrency)
        {
            threshold = m_prestigeCurrencyThreshold;
            return false;
        }
        else
        {
            // no other types supported
            return false ;
        }
        
        return (amount > threshold);
    }

    private bool HasSpentMoreCurrencyThanEarned(Currency type)
    {
        double totalEarned = 0;
        double totalCurrent = 0;

        if (type == Currency.PremiumCurrency)
        {
            totalEarned = SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency;
            totalCurrent = Profile.Instance.GetWallet(Currency.PremiumCurrency).Value;
        } else if (type == Currency.PrestigeCurrency)
        {
            totalEarned = SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency;
            totalCurrent = Profile.Instance.GetWallet(Currency.PrestigeCurrency).Value;
        }

        // Flags when the absolute gap exceeds the lifetime total. For example, with 100 earned, a
        // balance of 250 gives a gap of 150 and flags, while a balance of 0 gives 100 and does
        // not. Other currency types compare 0 with 0 and never flag.
        double diff = Math.Abs(totalEarned - totalCurrent);
        return (diff > totalEarned);
    }

    private void UpdateSuspiciousUser(CheaterFlag flag)
    {
        DKCLog.Log("SecurityScore | Security score flag tripped: " + flag.ToString());
        // OR keeps earlier flags, so tripping the same flag twice leaves the score unchanged.
        m_securityScore |= (int) flag;
        
        Parameters.SecurityScore |= m_securityScore;
        DKCLog.Log("SecurityScore | Security score updated: " + m_securityScore);

        // Only the first trip forces the upload. Later trips call UploadUser without force, which
        // sends nothing once a state has been sent.
        bool isFirst = !m_hasSentForSuspiciousUser;
        UploadUser(isFirst);
        m_hasSentForSuspiciousUser = true;
    }

    public void UploadUser(bool forceSend = false)
    {
        if(!m_sentPublicUserState || forceSend)
        {
            // Set before the services are checked, so the state counts as sent even when the
            // services are missing.
            m_sentPublicUserState = true;
            var deviceService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<DeviceService>();
            if(deviceService != null)
            {
                deviceService.RegisterDeviceInformation();
            }
            DKCLog.Log("SecurityScore | Send public user state");
            // Built before the null checks, and used only when both the state service and a
            // current user exist.
            string userState = DKCUserStateHelper.CreateCSV();
	        var publicUserStateSvc = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<PublicUserStateService>();
	        var currentUser = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>().CurrentUser;
	        if(publicUserStateSvc != null && currentUser != null){
				DKCLog.Log("SecurityScore | Sending public user state: {0}", userState);
				publicUserStateSvc.SetCurrentUserState(userState, ManagerCollection.Get<FactionsManager>().GetFaction(), x => {
					DKCLog.Log("SecurityScore | Sent public user state: {0}", x);
				});
			}
        }
    }

    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        KeyValueStorage.SetValue("dojo:ssm", m_securityScore);
        DKCLog.Log("SecurityScore | Security score saved: " + m_securityScore);
    }

    public void LoadProfile()
    {
        // OR merges the saved bits with any set since Initialise instead of replacing them.
        m_securityScore |= (int)KeyValueStorage.GetValue("dojo:ssm", 0);
        Parameters.SecurityScore |= m_securityScore;
        DKCLog.Log("SecurityScore | Security score loaded: " + m_securityScore);
    }

    public void PostLoadProfile()
    {
    }
}
