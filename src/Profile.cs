/*
 * Keeps the player's saved profile: five currency wallets plus any other registered delegates,
 * each saved and loaded inside its own storage context keyed by its Id. Delegates queue saves that
 * Update drains once saving is allowed, and SaveAll writes every delegate at once when focus is
 * lost; PostSave then clears the queue and stamps the save time. Load reads every delegate and
 * falls back once to a base64 PlayerPrefs backup, which is refreshed whenever storage compacts. On
 * its first success, Load credits the time since the last save as away earnings. Routine profile
 * snapshots go to the server at most once every ten minutes, and a separate submission is sent
 * after profile loss.
 */
using Fabric.Crashlytics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using MelriLor.Analytics;
using AppServer;
using MelriLor.Core.Storage;

public class Profile : ObservableManager<Profile, IProfileDelegate>, IInitialised
{
    /// <summary>
    /// Snapshot of one away-earnings pass, used for display; every field stays zero when the clock
    /// has moved backwards. ToString gives for example "$1200, 600s, $50-&gt;$1250, at $2/s".
    /// </summary>
    public struct AwayEarnings { public double earnings, timeAway, beforeCurrency, curCurrency, offlineCurrencyPerSecond; public override string ToString() { return $"${earnings}, {timeAway}s, ${beforeCurrency}->${curCurrency}, at ${offlineCurrencyPerSecond}/s"; } }

    /// <summary>
    /// Starting balances handed to the wallets in Initialise; only soft currency starts at 1, while
    /// the others keep the default double value of 0.
    /// </summary>
    public static readonly double DefaultSoftCurrency = 1;
    public static readonly double DefaultPremiumCurrency;
    public static readonly double DefaultPrestigeCurrency;
    public static readonly double DefaultRaidKeyCurrency;
    public static readonly double DefaultPreTranscendCurrency;

    public int DEBUG_OfflineTime;

    private const string LAST_SAVE_TIME = "LastSaveTime";
    private const string PLAYER_PREFS_BACKUP_KEY = "kvsdata";
    /// <summary>
    /// Minimum gap between routine profile submissions: 600 seconds, which is ten minutes.
    /// </summary>
    private const double PROFILE_SUBMIT_INTERVAL_SECONDS = 600.0;
    private const long MEGABYTE = 1048576L;

    public Action OnProfileSaved;
    public Action OnProfileLoaded;

    /// <summary>
    /// One wallet per Currency, indexed by the enum's integer value; Initialise fills the slots by
    /// casting each Currency to int.
    /// </summary>
    private Wallet[] m_wallets = new Wallet[5];

    private bool m_loaded = false;
    /// <summary>
    /// Set by ProcessSaveQueueNow and consumed by the next Update that is allowed to save, which
    /// then triggers a cloud save.
    /// </summary>
    private bool m_queuedCloudSave = false;
    /// <summary>
    /// Set before the backup is imported, so Load falls back to the PlayerPrefs backup at most
    /// once, even when that import fails.
    /// </summary>
    private bool m_backupRestored = false;
    private bool m_isEnabled = true;

    /// <summary>
    /// Timestamp after which a focus gain or cloud save may submit profile data; it moves ten
    /// minutes ahead only when a submission actually happens.
    /// </summary>
    private double m_nextProfileSubmitTime = 0.0;
    /// <summary>
    /// Base time for away earnings; it is replaced on every save, when read back during Load, and
    /// after each away-earnings pass.
    /// </summary>
    private DateTime m_lastSaveTime = DateTime.UtcNow;
    private AwayEarnings m_lastAwayEarnings = new AwayEarnings();

    private RemoteSettingsManager m_remoteSettingsManager;

    /// <summary>
    /// The queue keeps save order while the set rejects duplicates, so a delegate queued many times
    /// between drains is saved only once.
    /// </summary>
    private Queue<IProfileDelegate> m_toSaveQueue = new Queue<IProfileDelegate>();
    private HashSet<IProfileDelegate> m_toSaveHashSet = new HashSet<IProfileDelegate>();

    public bool IsLoaded { get { return m_loaded; } }
    public bool IsEnabled { get { return m_isEnabled;} set{ m_isEnabled = value;} }
    public DateTime LastSaveTime { get { return m_lastSaveTime; } set { m_lastSaveTime = value; } }
    public AwayEarnings LastAwayEarnings { get { return m_lastAwayEarnings; } }

    /// <summary>
    /// Must run before Load and saving. It creates and registers the wallets so they take part in
    /// save and load, subscribes the backup writer to storage compaction, and sets the submit time
    /// to now so the first check may submit at once.
    /// </summary>
    public void Initialise()
    {

        m_wallets[(int)Currency.SoftCurrency] = new Wallet(this, Currency.SoftCurrency, "sc", DefaultSoftCurrency);
        m_wallets[(int)Currency.PremiumCurrency] = new ObfuscatedWallet(this, Currency.PremiumCurrency, "pc", DefaultPremiumCurrency);
        m_wallets[(int)Currency.PrestigeCurrency] = new ObfuscatedWallet(this, Currency.PrestigeCurrency, "ptc", DefaultPrestigeCurrency);
        m_wallets[(int)Currency.RaidKeyCurrency] = new ObfuscatedWallet(this, Currency.RaidKeyCurrency, "rkc", DefaultRaidKeyCurrency);
        m_wallets[(int)Currency.PreTranscendCurrency] = new ObfuscatedWallet(this, Currency.PreTranscendCurrency, "prtc", DefaultPreTranscendCurrency);

        for (int i = 0; i < m_wallets.Length; i++)
        {
            Register(m_wallets[i]);
        }

        KeyValueStorage.Instance.Compacted += StorageCompacted;

        m_nextProfileSubmitTime = VALVANIATime.UtcNowTimestamp;
        m_remoteSettingsManager = ManagerCollection.Get<RemoteSettingsManager>();
    }

    /// <summary>
    /// Undoes Initialise: unsubscribes from compaction and deregisters the wallets.
    /// </summary>
    public void Shutdown()
    {
        KeyValueStorage.Instance.Compacted -= StorageCompacted;

        for (int i = 0; i < m_wallets.Length; i++)
        {
            Deregister(m_wallets[i]);
        }
    }

    private void StorageCompacted()
    {
        // The backup is refreshed only once a profile has loaded and the remote setting allows it,
        // so an unloaded profile cannot replace the last backup.
        if (!m_loaded || m_remoteSettingsManager == null || !m_remoteSettingsManager.RemoteSettings.Settings.IsSavingProfileBackup)
            return;

        // PlayerPrefs holds strings, so the exported storage bytes are kept as base64 text;
        // LoadPlayerPrefsBackup reverses this step.
        string profileData = System.Convert.ToBase64String(KeyValueStorage.Instance.Export());
        PlayerPrefs.SetString(PLAYER_PREFS_BACKUP_KEY, profileData);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sends the latest PlayerPrefs backup string, not a fresh export, to the user service; it does
    /// so only when remote settings allow it and the dedicated server is connected.
    /// </summary>
    private void SubmitProfileData()
    {
        if (m_remoteSettingsManager == null || !m_remoteSettingsManager.RemoteSettings.Settings.IsReportingProfileUpdatesEnabled)
            return;

        OnlineServiceManager onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        UserService userService = onlineServiceManager.GetService<UserService>();

        if(onlineServiceManager.IsDedicatedServerConnected())
        {
            // The interval restarts only on an actual submission, so while the server is
            // unreachable each later focus gain or cloud save tries again.
            m_nextProfileSubmitTime = VALVANIATime.UtcNowTimestamp + PROFILE_SUBMIT_INTERVAL_SECONDS;
            string profileData = PlayerPrefs.GetString(PLAYER_PREFS_BACKUP_KEY);
            IEnumerator request = userService.SubmitProfileData(profileData);
            StartCoroutine(request);
        }
    }

    /// <summary>
    /// Unlike routine submission, this exports storage right away, so the server receives the
    /// profile as it stood when keys were found missing, before any backup import.
    /// </summary>
    private void SubmitProfileDataAfterProfileLoss()
    {
        if (m_remoteSettingsManager == null || !m_remoteSettingsManager.RemoteSettings.Settings.IsReportingProfileLossEnabled)
            return;

        string profileData = System.Convert.ToBase64String(KeyValueStorage.Instance.Export());
        StartCoroutine(SubmitProfileDataAfterProfileLossCoroutine(profileData));
    }

    /// <summary>
    /// Polls once per frame for up to 60 seconds for a server connection, then sends the data only
    /// if connected; otherwise the data is dropped.
    /// </summary>
    private IEnumerator SubmitProfileDataAfterProfileLossCoroutine(string data)
    {
        OnlineServiceManager onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        UserService userService = onlineServiceManager.GetService<UserService>();

        double timeoutTimestamp = VALVANIATime.UtcNowTimestamp + 60.0;

        while (!onlineServiceManager.IsDedicatedServerConnected())
        {
            yield return 0;

            if (VALVANIATime.UtcNowTimestamp >= timeoutTimestamp)
                break;
        }

        if (onlineServiceManager.IsDedicatedServerConnected())
        {
            IEnumerator request = userService.SubmitProfileDataAfterProfileLoss(data);
            StartCoroutine(request);
        }
    }

    /// <summary>
    /// Submits once the current time reaches the scheduled timestamp; for example, a submit at 1000
    /// schedules the next one for 1600.
    /// </summary>
    private void ConsiderSubmittingProfileData()
    {
        if (m_nextProfileSubmitTime <= VALVANIATime.UtcNowTimestamp)
        {
            SubmitProfileData();
        }
    }

    /// <summary>
    /// Imports the base64 backup into storage, replacing what Load will read on its retry. An
    /// import failure or an empty backup is reported to Crashlytics instead of being thrown.
    /// </summary>
    public void LoadPlayerPrefsBackup()
    {
        DKCLog.Warning("Attempting to load profile backup.");

        m_backupRestored = true;

        string profileData = PlayerPrefs.GetString(PLAYER_PREFS_BACKUP_KEY);
        if(!string.IsNullOrEmpty(profileData))
        {
            byte[] data = System.Convert.FromBase64String(profileData);

            try
            {
                KeyValueStorage.Instance.Import(data);
                DKCLog.Info("Player prefs backup data imported.");
            }
            catch (Exception exception)
            {
                Crashlytics.RecordCustomException("LoadBackupProfileFailed", exception.Message, exception.StackTrace);
            }
        }
        else
        {
            Crashlytics.RecordCustomException("LoadBackupProfileFailed", "No backup data available.", new StackTrace(true));
        }
    }

    /// <summary>
    /// Unity focus message. Regaining focus credits the time away and may submit data; losing focus
    /// saves every delegate at once instead of waiting for Update to drain the queue.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        DKCLog.Log(string.Format("Profile OnApplicationFocus: IsFocused: {0}, IsEnabled: {1}, IsLoaded: {2}", focus, m_isEnabled, m_loaded));
        if (!m_isEnabled)
        {
            return;
        }

        if (m_loaded)
        {
            if (focus)
            {
                ApplyAwayEarnings();

                ConsiderSubmittingProfileData();
            }
            else
            {
                SaveAll();
            }
        }
    }

    /// <summary>
    /// All three conditions must hold: saving is enabled, the app has initialised and the profile
    /// has loaded, so nothing is written before stored data has been read.
    /// </summary>
    private bool CanSave()
    {
        return (m_isEnabled && App.HasInitialized && m_loaded);
    }

    /// <summary>
    /// Drains the save queue each frame once saving is allowed, then handles a requested cloud
    /// save; that request waits here until CanSave holds.
    /// </summary>
    void Update()
    {
        if (!CanSave())
        {
            return;
        }

        if (m_toSaveQueue.Count > 0)
        {
            SaveQueue();
        }

        if (m_queuedCloudSave)
        {
            // Cleared before the attempt, so one request triggers exactly one cloud save.
            m_queuedCloudSave = false;
            DKCCloudSaveHelper.Instance.AttemptSaveNow(true);

            ConsiderSubmittingProfileData();
        }
    }

    public Wallet GetWallet(Currency currency)
    {
        return m_wallets[(int)currency];
    }

    /// <summary>
    /// Ignored while saving is disabled. Queueing still works before load, but Load clears any such
    /// entries.
    /// </summary>
    public void QueueSave(IProfileDelegate delegateToSave)
    {

        if (!m_isEnabled)
        {
            return;
        }
        if (m_toSaveHashSet.Add(delegateToSave))
        {
            m_toSaveQueue.Enqueue(delegateToSave);
        }
    }

    /// <summary>
    /// Saves queued delegates immediately if CanSave holds and may flag a cloud save for the next
    /// Update. Because the flag is OR-ed, a false cloudSaveToo leaves an earlier request in place.
    /// </summary>
    public void ProcessSaveQueueNow(bool cloudSaveToo = false, bool flushStorage = false)
    {
        SaveQueue();

        m_queuedCloudSave |= cloudSaveToo;
    }

    /// <summary>
    /// Saves each queued delegate in FIFO order inside its own storage context. A failure in one
    /// delegate is logged and reported while the rest still save, and PostSave runs afterwards.
    /// </summary>
    private void SaveQueue()
    {

        if (!CanSave())
        {
            return;
        }

        while (m_toSaveQueue.Count > 0)
        {
            IProfileDelegate toSave = m_toSaveQueue.Dequeue();
            try
            {
                string id = toSave.Id;

                KeyValueStorage.PushContext(id);
                toSave.SaveProfile();
            }
            catch (Exception exception)
            {
                DKCLog.Exception(exception);
                Crashlytics.RecordCustomException("SaveQueueException", exception.Message, exception.StackTrace);
            }

            // The pop sits outside the try, so the outer context becomes current again even when
            // SaveProfile throws.
            KeyValueStorage.PopContext();
        }

        PostSave();
    }

    /// <summary>
    /// Saves every registered delegate, wallets included, whatever the queue holds, with the same
    /// per-context handling as SaveQueue; PostSave then discards the queue because everything has
    /// been written.
    /// </summary>
    public void SaveAll()
    {
        bool canSave = CanSave();
        DKCLog.Log(string.Format("Profile SaveAll: CanSave: {0}", canSave));

        if (!canSave)
        {
            return;
        }

        for (int i = 0; i < m_observables.Count; i++)
        {
            IProfileDelegate toSave = m_observables[i];

            try
            {
                string id = toSave.Id;
                KeyValueStorage.PushContext(id);
                toSave.SaveProfile();
            }
            catch (Exception exception)
            {
                DKCLog.Exception(exception);
                Crashlytics.RecordCustomException("SaveAllException", exception.Message, exception.StackTrace);
            }

            KeyValueStorage.PopContext();
        }

        PostSave();
    }

    /// <summary>
    /// Clears the queue and its duplicate set, records the save time in storage for the next load's
    /// away earnings, and notifies listeners.
    /// </summary>
    private void PostSave()
    {

        m_toSaveQueue.Clear();
        m_toSaveHashSet.Clear();

        m_lastSaveTime = DateTime.UtcNow;
        KeyValueStorage.SetValue(LAST_SAVE_TIME, m_lastSaveTime);

        if (OnProfileSaved != null)
        {
            OnProfileSaved();
        }
    }

    /// <summary>
    /// Reads every delegate in its own context and checks after each one whether keys it asked for
    /// were missing. Missing keys or a load exception stop Load before PostLoadProfile, and on the
    /// first such failure Load imports the backup and runs again. The retry cannot recurse further
    /// because m_backupRestored is then set.
    /// </summary>
    public void Load()
    {
        if (!m_isEnabled)
        {
            return;
        }

        // Pending saves are discarded before the state they belong to is reloaded.
        m_toSaveQueue.Clear();
        m_toSaveHashSet.Clear();

        bool loadExceptionTriggered = false;
        bool dataAccessMismatchTriggered = false;

        // A missing save time defaults to now, which gives zero seconds of away earnings on a
        // fresh profile.
        m_lastSaveTime = KeyValueStorage.GetValue(LAST_SAVE_TIME, DateTime.UtcNow);

        for (int i = 0; i < m_observables.Count; i++)
        {
            try
            {
                string id = m_observables[i].Id;
                KeyValueStorage.PushContext(id);
                m_observables[i].LoadProfile();
                {
                    // Only contexts that were read from are checked, so a delegate that loads
                    // nothing is never flagged.
                    if (KeyValueStorage.DataAccessedInContext())
                    {
                        List<string> missingKeys = KeyValueStorage.MissingKeysInContext();
                        if (missingKeys != null && missingKeys.Count > 0)
                        {
                            dataAccessMismatchTriggered = true;
                            string keysString = String.Join(",", missingKeys.ToArray());
                            string message = string.Format("Missing Data: {0} expected to find the following keys: {1}", id, keysString);
                            DKCLog.Error(message);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DKCLog.Exception(exception);
                Crashlytics.RecordCustomException("LoadException", exception.Message, exception.StackTrace);
                // Marks the profile unloaded so CanSave blocks saves of the partly loaded state.
                m_loaded = false;
                loadExceptionTriggered = true;
            }

            KeyValueStorage.PopContext();
        }


        // Missing keys take priority over exceptions, and both paths skip PostLoadProfile and
        // OnProfileLoaded. Only the missing-keys path reports the loss and sends the current data
        // to the server before the backup is tried.
        if (dataAccessMismatchTriggered)
        {
            DKCLog.Warning("Some expected sections were missing when loading profile");
            Crashlytics.RecordCustomException("LoadFailed", "Some expected sections were missing when loading profile. See log.", new StackTrace(true));
            SubmitProfileDataAfterProfileLoss();

            // This guard limits the fallback to one retry; a failure after the backup has been
            // restored simply returns.
            if (!m_backupRestored)
            {
                LoadPlayerPrefsBackup();
                Load();
                DKCLog.Debug("Player prefs backup finished loading.");
            }
            return;
        }
        else if (loadExceptionTriggered)
        {
            if (!m_backupRestored)
            {
                LoadPlayerPrefsBackup();
                Load();
                DKCLog.Debug("Player prefs backup finished loading.");
            }
            return;
        }

        // Post-load hooks run only after every delegate has loaded cleanly; the first hook that
        // throws stops the rest and leaves the profile unloaded.
        for (int i = 0; i < m_observables.Count; i++)
        {
            try
            {
                m_observables[i].PostLoadProfile();
            }
            catch (Exception exception)
            {
                DKCLog.Exception(exception);
                Crashlytics.RecordCustomException("PostLoadException", exception.Message, exception.StackTrace);
                m_loaded = false;
                return;
            }
        }

        if (m_backupRestored)
        {
            AnalyticEvent analyticEvent = new AnalyticEvent("BackupRestored");
            analyticEvent.Send();
            DKCLog.Info("Player prefs backup loaded successfully!");
        }

        if (OnProfileLoaded != null)
        {
            OnProfileLoaded();
        }

        // Away earnings are credited only on the first successful load, before m_loaded is set, so
        // reloading an already loaded profile does not pay them again; focus gains handle later
        // returns.
        if (!m_loaded)
        {
            ApplyAwayEarnings();
        }

        m_loaded = true;
    }



    /// <summary>
    /// Advances the game by the time since the last save and reports the soft-currency gain. For
    /// example, with a last save at 10:00:00 and now at 10:10:00, 600 seconds are passed to
    /// AddTime, and a gain of 1200 gives 2 per second. If the clock is behind the last save,
    /// nothing is credited, the security score manager is told, and the result stays zero.
    /// </summary>
    private AwayEarnings ApplyAwayEarnings()
    {
        AwayEarnings earnings = new AwayEarnings();

        TimeManager.Instance.CacheTime();

        DateTime now = DateTime.UtcNow;
        DateTime lastSaveTime = m_lastSaveTime;

        if (now >= lastSaveTime)
        {
            var totalSeconds = (now - lastSaveTime).TotalSeconds;

            // The balance is sampled before and after AddTime only to fill the display values.
            double beforeCurrency = m_wallets[(int)Currency.SoftCurrency].Value;
            double curCurrency;

            Clicker.Core.UpdatableManager.Instance.AddTime(totalSeconds);

            double currencyGain = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().LastAddTimeGain;
            double offlineCurrencyPerSecond = currencyGain / totalSeconds;

            curCurrency = m_wallets[(int)Currency.SoftCurrency].Value;

            // Queued instead of saved, because CanSave is still false during Load; Update writes
            // it once saving is allowed.
            QueueSave(m_wallets[(int)Currency.SoftCurrency]);

            //display stuff:
            earnings.earnings = currencyGain;
            earnings.timeAway = totalSeconds;
            earnings.beforeCurrency = beforeCurrency;
            earnings.curCurrency = curCurrency;
            earnings.offlineCurrencyPerSecond = offlineCurrencyPerSecond;
        }
        else
        {
            ManagerCollection.Get<SecurityScoreManager>().OnTimeTravel(lastSaveTime, now);
        }

        DKCLog.Debug("$$$ Applied away earnings $$$");

        // Reset in both branches, so the next focus gain measures only the time since this pass.
        m_lastSaveTime = now;
        m_lastAwayEarnings = earnings;
        return earnings;
    }


    /// <summary>
    /// Turns off loading, queueing and saving from this point on.
    /// </summary>
    public void DebugDisableSaveLoad()
    {
        m_isEnabled = false;
    }

    public void DEBUG_ApplyAwayEarnings()
    {
        ApplyAwayEarnings();
    }
}
