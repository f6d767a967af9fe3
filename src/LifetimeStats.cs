/*
 * Keeps a running record of the player's lifetime progress, such as counts of prestiges, upgrades,
 * raids, logins and purchases, currency gained, play time and highest reached indices, and stores
 * it in key-value storage. Initialise subscribes handlers to events on the managers, the four
 * wallets and the purchase manager, and Shutdown removes the same subscriptions. Each handler
 * bumps its own counter, most also add to the shared action total, and most queue a profile save.
 * SaveProfile and LoadProfile move every value through two storage dictionaries, and
 * PostLoadProfile then fills two values whose load defaults are negative from older mission
 * progress. Initialise must run before loading, saving or Shutdown, because it creates the
 * purchase stats object that they all call into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;

/// <summary>
/// Acts as the profile delegate for these stats: Id names it, SaveProfile and LoadProfile move its
/// data, and the handlers hand it to QueueSave after each change.
/// </summary>
public class LifetimeStats : SingletonInstance<LifetimeStats>, IInitialised, IProfileDelegate
{
    /// <summary>
    /// Storage key for the main stats dictionary; the per-rarity room maxima use a separate key
    /// built from it with a suffix.
    /// </summary>
    public const string PROFILE_KEY = "LifetimeStats";

    // Prestige Credits Earned
    private uint m_totalPrestiges;

    // Room Upgrades Purchased
    private ulong m_totalRoomUpgrades;
    /// <summary>
    /// Filled with four zeroed entries by Initialise, for rarities cast from 0 to 3, before
    /// LoadProfile overwrites any stored values.
    /// </summary>
    private Dictionary<CurrencyGeneratorRarity, uint> m_maxRoomUpgrades = new Dictionary<CurrencyGeneratorRarity, uint>();

    // Character Upgrades Purchased
    private ulong m_totalDefenderUpgrades;

    // Total PVE Raids Completed
    private ulong m_totalPVERaidsCompleted;

    // Soft Ticket Currency Gained
    private double m_lifetimeSoftCurrency;

    // Prestige Credit Currency Gained
    private ObfuscatedDouble m_lifetimePrestigeCurrency = 0.0d;

    // Premium Credit Currency Gained
    private ObfuscatedDouble m_lifetimePremiumCurrency = 0.0d;

    // Key Currency Gained
    private ObfuscatedDouble m_lifetimeRaidKeyCurrency = 0.0d;

    // Total Actions Taken
    private ulong m_totalActions;

    // The Highest Purchased Environment
    private int m_highestEnvironmentIndex;

    // The Highest Purchased Room
    private int m_highestRoomIndex;

    // Total IVI Rewards Claimed
    private uint m_lifetimeIVICompletions;

    // Total PVP Raids Won
    private ObfuscatedInt m_totalPVPRaidsWon = 0;

    // Total Audit Raids Won
    private ObfuscatedInt m_totalAuditRaidsWon = 0;

    // The Highest Tier for the user in Online (0 indexed)
    private int m_lifetimeHighestOnlineTier = -1;

    // The Highest Rank for the user in Online (0 indexed)
    private int m_lifetimeHighestOnlineRank = -1;

    // Total Purchases Recorded
    private int m_lifetimePurchases;

    // Total seconds the player has played
    private double m_secondsPlayed;

    // Total seconds travelled backwards (possible cheating)
    private double m_backwardsSeconds;

    // Detailed Purchase Stat Tracking
    private PurchaseStats m_purchaseStats;

    // Total Daily Logins Claimed
    private int m_dailyLoginsClaimed;

    public uint LifetimePrestiges { get { return m_totalPrestiges; } }
    public ulong LifetimeRoomUpgrades { get { return m_totalRoomUpgrades; } }
    public ulong LifetimeDefenderUpgrades { get { return m_totalDefenderUpgrades; } }
    public ulong LifetimePVERaidsCompleted { get { return m_totalPVERaidsCompleted; } }
    public double LifetimeSoftCurrency { get { return m_lifetimeSoftCurrency; } }
    /// <summary>
    /// The currency totals are held in their own wrapper types and converted to double when they
    /// are read here.
    /// </summary>
    public double LifetimePrestigeCurrency { get { return m_lifetimePrestigeCurrency; } }
    public double LifetimePremiumCurrency { get { return m_lifetimePremiumCurrency; } }
    public double LifetimeRaidKeyCurrency { get { return m_lifetimeRaidKeyCurrency; } }
    public ulong LifetimeActions { get { return m_totalActions; } }
    public uint LifetimeIVICompletions { get { return m_lifetimeIVICompletions; } }

    public int HighestOwnedEnvironment
    {
        get { return m_highestEnvironmentIndex; }
    }
    public int HighestRoomIndex
    {
        get { return m_highestRoomIndex; }
    }
    public int TotalPVPRaidsWon
    {
        get { return m_totalPVPRaidsWon; }
    }

    public int TotalAuditRaidsWon
    {
        get { return m_totalAuditRaidsWon; }
    }

    public int LifetimeHighestOnlineTier
    {
        get { return m_lifetimeHighestOnlineTier; }
    }

    public int LifetimeHighestOnlineRank
    {
        get { return m_lifetimeHighestOnlineRank; }
    }

    public double TotalSeconds
    {
        get { return m_secondsPlayed; }
    }

    public double TotalSecondsTravelledBackwards
    {
        get { return m_backwardsSeconds; }
    }

    public int LifetimePurchases
    {
        get { return m_lifetimePurchases; }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so any change a caller makes lands in the data that
    /// SaveProfile writes.
    /// </summary>
    public Dictionary<CurrencyGeneratorRarity, uint> MaxRoomUpgrades
    {
        get { return m_maxRoomUpgrades; }
    }

    public PurchaseStats LifetimePurchaseStats
    {
        get { return m_purchaseStats; }
    }

    /// <summary>
    /// Must be called once before LoadProfile: a second call would throw when Dictionary.Add meets
    /// a rarity key that is already present, and would subscribe every handler again.
    /// </summary>
    public void Initialise()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
        ManagerCollection.Get<DailyLoginManager>().OnDailyLoginClaimed += HandleDailyLoginClaimed;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnRoomPurchased;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorGroupPurchased += OnEnvironmentPurchased;
        ManagerCollection.Get<CharacterManager>().OnDefenderPurchased += OnDefenderUpgraded;
        ManagerCollection.Get<RaidManager>().OnRaidEnded += OnRaidCompleted;
        ManagerCollection.Get<AdvertisingManager>().OnVideoCompleted += OnVideoCompleted;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).OnCurrencyAdded += OnSoftCurrencyAdded;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).OnCurrencyAdded += OnPrestigeCurrencyAdded;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).OnCurrencyAdded += OnPremiumCurrencyAdded;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyAdded += OnRaidKeyCurrencyAdded;
        ManagerCollection.Get<LeaderboardEventManager>().OnUserScoreChanged += OnUserScoreChanged;
        PurchaseManager.TransactionCompleted += OnPurchaseMade;

        // Seeds rarities 0 to 3 with zero so that a profile with no stored maxima still has an
        // entry for each of them.
        for (int i = 0; i < 4; i++)
        {
            m_maxRoomUpgrades.Add((CurrencyGeneratorRarity)i, 0);
        }

        // Set Up Purchase Stats
        m_purchaseStats = new PurchaseStats();
        // Created here rather than at construction, so SaveProfile, LoadProfile, PostLoadProfile
        // and Shutdown all need Initialise to have run first.
        m_purchaseStats.Initialise();
    }

    /// <summary>
    /// Unsubscribes exactly the handlers that Initialise added, then shuts down the purchase stats.
    /// </summary>
    public void Shutdown()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
        ManagerCollection.Get<DailyLoginManager>().OnDailyLoginClaimed -= HandleDailyLoginClaimed;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnRoomPurchased;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorGroupPurchased -= OnEnvironmentPurchased;
        ManagerCollection.Get<CharacterManager>().OnDefenderPurchased -= OnDefenderUpgraded;
        ManagerCollection.Get<RaidManager>().OnRaidEnded -= OnRaidCompleted;
        ManagerCollection.Get<AdvertisingManager>().OnVideoCompleted -= OnVideoCompleted;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).OnCurrencyAdded -= OnSoftCurrencyAdded;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).OnCurrencyAdded -= OnPrestigeCurrencyAdded;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).OnCurrencyAdded -= OnPremiumCurrencyAdded;
        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyAdded -= OnRaidKeyCurrencyAdded;
        ManagerCollection.Get<LeaderboardEventManager>().OnUserScoreChanged -= OnUserScoreChanged;
        PurchaseManager.TransactionCompleted -= OnPurchaseMade;
        m_purchaseStats.Shutdown();
    }

    /// <summary>
    /// Resolves to the runtime type name, so it reads "LifetimeStats" unless this class is
    /// subclassed.
    /// </summary>
    public string Id
    {
        get { return this.GetType().Name; }
    }

    public void SaveProfile()
    {
        DictionaryValue valueDictionary = KeyValueStorage.GrabDictionary(PROFILE_KEY);
        // The dictionary is cleared before refilling, so the stored set matches exactly the keys
        // written below and FinishBulk commits them as one batch.
        valueDictionary.BulkClear();
        valueDictionary.BulkSet("TotalPrestiges", m_totalPrestiges);
        valueDictionary.BulkSet("TotalRoomUpgrades", m_totalRoomUpgrades);
        // The daily login count is stored under "TotalDailyLogins", and LoadProfile reads it back
        // by that same key.
        valueDictionary.BulkSet("TotalDailyLogins", m_dailyLoginsClaimed);
        valueDictionary.BulkSet("TotalActions", m_totalActions);
        valueDictionary.BulkSet("TotalPVERaidsCompleted", m_totalPVERaidsCompleted);
        valueDictionary.BulkSet("LifetimeSoftCurrency", m_lifetimeSoftCurrency);
        valueDictionary.BulkSet("LifetimePrestigeCurrency", (double)m_lifetimePrestigeCurrency);
        valueDictionary.BulkSet("LifetimePremiumCurrency", (double)m_lifetimePremiumCurrency);
        valueDictionary.BulkSet("LifetimeRaidKeyCurrency", (double)m_lifetimeRaidKeyCurrency);
        valueDictionary.BulkSet("TotalDefenderUpgrades", m_totalDefenderUpgrades);
        valueDictionary.BulkSet("HighestEnvironmentIndex", m_highestEnvironmentIndex);
        valueDictionary.BulkSet("HighestRoomIndex", m_highestRoomIndex);
        valueDictionary.BulkSet("LifetimeIVICompletions", m_lifetimeIVICompletions);
        valueDictionary.BulkSet("TotalPVPRaidsWon", (int)m_totalPVPRaidsWon);
        valueDictionary.BulkSet("TotalAuditRaidsWon", (int)m_totalAuditRaidsWon);
        valueDictionary.BulkSet("LifetimeHighestOnlineTier", m_lifetimeHighestOnlineTier);
        valueDictionary.BulkSet("LifetimeHighestOnlineRank", m_lifetimeHighestOnlineRank);
        valueDictionary.BulkSet("LifetimePurchases", m_lifetimePurchases);
        valueDictionary.BulkSet("SecondsPlayed", m_secondsPlayed);
        valueDictionary.BulkSet("BackwardsSeconds", m_backwardsSeconds);
        valueDictionary.FinishBulk();

        // Each rarity is stored under its enum name from ToString, which LoadProfile turns back
        // into the enum with Enum.Parse.
        DictionaryValue generatorUpgradesDictionary = KeyValueStorage.GrabDictionary("LifetimeStats_MaxRoomUpgrades");
        generatorUpgradesDictionary.BulkClear();

        foreach (KeyValuePair<CurrencyGeneratorRarity, uint> roomUpgrade in m_maxRoomUpgrades)
        {
            string key = roomUpgrade.Key.ToString();
            uint value = roomUpgrade.Value;

            generatorUpgradesDictionary.BulkSet(key, value);
        }

        generatorUpgradesDictionary.FinishBulk();

        // The purchase stats save themselves after both dictionaries here have been committed.
        m_purchaseStats.SaveProfile();
    }

    public void LoadProfile()
    {
        // Get Bulk Stats
        DictionaryValue valueDictionary;
        // Values that are missing fall back to the SafeGet defaults given below, so a fresh
        // profile starts at zero or at the negative markers.
        KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out valueDictionary);

        m_totalPrestiges = valueDictionary.SafeGet("TotalPrestiges", 0U);
        m_totalRoomUpgrades = valueDictionary.SafeGet("TotalRoomUpgrades", 0UL);
        m_dailyLoginsClaimed = valueDictionary.SafeGet("TotalDailyLogins", 0);
        m_totalActions = valueDictionary.SafeGet("TotalActions", 0UL);
        m_totalPVERaidsCompleted = valueDictionary.SafeGet("TotalPVERaidsCompleted", 0UL);
        m_lifetimeSoftCurrency = valueDictionary.SafeGet("LifetimeSoftCurrency", 0.0d);
        m_lifetimePrestigeCurrency = (ObfuscatedDouble)valueDictionary.SafeGet("LifetimePrestigeCurrency", 0.0d);
        m_lifetimePremiumCurrency = (ObfuscatedDouble)valueDictionary.SafeGet("LifetimePremiumCurrency", 0.0d);
        // A missing key yields -1, which MigrateLifetimeStatus reads as a value never recorded and
        // replaces with the key total from missions.
        m_lifetimeRaidKeyCurrency = (ObfuscatedDouble)valueDictionary.SafeGet("LifetimeRaidKeyCurrency", -1.0d);
        m_totalDefenderUpgrades = valueDictionary.SafeGet("TotalDefenderUpgrades", 0UL);
        m_highestEnvironmentIndex = valueDictionary.SafeGet("HighestEnvironmentIndex", 0);
        m_highestRoomIndex = valueDictionary.SafeGet("HighestRoomIndex", 0);
        m_lifetimeIVICompletions = valueDictionary.SafeGet("LifetimeIVICompletions", 0U);
        m_totalPVPRaidsWon = (ObfuscatedInt)valueDictionary.SafeGet("TotalPVPRaidsWon", 0);
        // Same negative marker as the raid key total: a missing entry loads as -1 and is filled
        // during PostLoadProfile.
        m_totalAuditRaidsWon = (ObfuscatedInt)valueDictionary.SafeGet("TotalAuditRaidsWon", -1);
        m_lifetimeHighestOnlineTier = valueDictionary.SafeGet("LifetimeHighestOnlineTier", -1);
        // A default of -1 for tier and rank means no online standing has been recorded yet, and
        // OnUserScoreChanged checks for that case.
        m_lifetimeHighestOnlineRank = valueDictionary.SafeGet("LifetimeHighestOnlineRank", -1);
        m_lifetimePurchases = valueDictionary.SafeGet("LifetimePurchases", 0);
        m_secondsPlayed = valueDictionary.SafeGet("SecondsPlayed", 0.0d);
        m_backwardsSeconds = valueDictionary.SafeGet("BackwardsSeconds", 0.0d);

        // Get Generator Upgrade Stats
        DictionaryValue generatorUpgradesDictionary;

        // The indexer sets or adds an entry, so stored rarities overwrite the zero seeds, while
        // Enum.Parse throws on a name that is not a member of the enum.
        if (KeyValueStorage.TryGetKeyValue("LifetimeStats_MaxRoomUpgrades", out generatorUpgradesDictionary))
        {
            foreach (KeyValuePair<string, Value> pair in generatorUpgradesDictionary)
            {
                CurrencyGeneratorRarity rarity = (CurrencyGeneratorRarity)Enum.Parse(typeof(CurrencyGeneratorRarity), pair.Key);
                m_maxRoomUpgrades[rarity] = (uint)pair.Value;
            }
        }

        // Load Purchase Stats
        m_purchaseStats.LoadProfile();
    }

    /// <summary>
    /// Runs after LoadProfile, so the negative markers set there are in place when the migration
    /// checks them.
    /// </summary>
    public void PostLoadProfile()
    {
        // Post Stats
        m_purchaseStats.PostLoadProfile();

        // Migrate old status to the new tracking
        MigrateLifetimeStatus();
    }

    /// <summary>
    /// Each stat is migrated only while it is negative. After migration it holds a sum of zero or
    /// more, so a later load that finds the saved value does not migrate it again.
    /// </summary>
    private void MigrateLifetimeStatus()
    {
        // If the Raid Key Currency is the migration value
        if ((double)m_lifetimeRaidKeyCurrency < 0.0d)
        {
            // Get lifetime collected key count from old missions system
            double migratedValue = 0.0d;
            GetStatusFromMissions(MissionDefinition.Type.TotalKeysCollected, out migratedValue);
            m_lifetimeRaidKeyCurrency = (ObfuscatedDouble)migratedValue;
        }

        if ((int)m_totalAuditRaidsWon < 0)
        {
            // Get the Audit Total (Total Raid Ladders)
            double migratedValue = 0.0d;
            GetStatusFromMissions(MissionDefinition.Type.TotalRaidLadders, out migratedValue);
            // The summed progress is truncated to an int, so a total of 7.9 becomes 7.
            m_totalAuditRaidsWon = (ObfuscatedInt)(int)migratedValue;
        }
    }

    // Gets the total status from all the old missions
    public void GetStatusFromMissions(MissionDefinition.Type MissionType, out double migratedValue)
    {
        // Sums CurrentStageProgress over every mission of the given type; with no such missions
        // the result stays 0.
        migratedValue = 0.0d;

        // Get Missions
        List<Mission> missions = ManagerCollection.Get<MissionManager>().GetMissions((uint)MissionType);

        // Run Through Missions And Get Progress
        for (int i = 0; i < missions.Count; ++i)
        {
            double missionProgress = missions[i].CurrentStageProgress();
            migratedValue += missionProgress;
        }
    }

    /// <summary>
    /// Rejects negative input with a logged error and leaves the total unchanged, while zero adds
    /// nothing.
    /// </summary>
    public void AddSecondsTravelledBackwards(double seconds)
    {
        if (seconds < 0.0d)
        {
            DKCLog.Error("Negative seconds passed to AddSecondsTravelledBackwards");
            return;
        }

        m_backwardsSeconds += seconds;
    }

    private void Update()
    {
        // Uses unscaled frame time, so lowering or stopping Time.timeScale does not slow down the
        // play time count.
        m_secondsPlayed += Time.unscaledDeltaTime;
    }

    private void OnPrestige()
    {
        m_totalPrestiges++;
        m_totalActions++;

        // Both trackers receive the updated total, so the first prestige reports 1.
        Tracking.TrackProgress(Tracking.ProgressionType.Prestiges, null, (int)m_totalPrestiges);
        Tracking.Instance.SendFunnelEvent(FunnelData.FunnelType.Prestiges, (int)LifetimePrestiges);

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    /// <summary>
    /// The login count feeds the funnel event directly after incrementing, so the third claim sends
    /// 3.
    /// </summary>
    private void HandleDailyLoginClaimed()
    {
        m_dailyLoginsClaimed++;
        m_totalActions++;

        Tracking.Instance.SendFunnelEvent(FunnelData.FunnelType.DailyLogins, m_dailyLoginsClaimed);

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    private void OnRaidCompleted(Raid raid)
    {
        // Only non-PvP raids are counted here; PvP wins come in through OnPVPRaidComplete instead.
        if (!raid.IsPvP())
        {
            m_totalPVERaidsCompleted++;

            if (!raid.IsVictorious())
            {
                m_totalAuditRaidsWon++;
            }

            m_totalActions++;

            SingletonInstance<Profile>.Instance.QueueSave(this);
        }

    }

    /// <summary>
    /// Video completions queue a save but do not add to the action total.
    /// </summary>
    private void OnVideoCompleted()
    {
        m_lifetimeIVICompletions++;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    private void OnRoomPurchased(CurrencyGenerator generator, int count)
    {
        m_totalRoomUpgrades += (ulong)count;
        m_totalActions++;

        var manager = ManagerCollection.Get<CurrencyGeneratorManager>();
        // Flattens group and slot into a single room index: with 10 generators per group, slot 3
        // of group 2 gives 3 + 2 * 10 = 23.
        int index = generator.Index + generator.List.Index * manager.MaxGeneratorsPerGroup;

        // Only a new highest room sends the funnel and progression events; rebuying an earlier
        // room just adds to the counts.
        if (index > m_highestRoomIndex)
        {
            m_highestRoomIndex = index;

            Tracking.Instance.SendFunnelEvent(FunnelData.FunnelType.RoomsUnlocked, m_highestRoomIndex);
            Tracking.TrackProgress(Tracking.ProgressionType.Rooms, null, m_highestRoomIndex);
        }

        // Index 0 is the first room of the first group, which is reported as environment progress
        // 0.
        if(index == 0)
        {
            Tracking.TrackProgress(Tracking.ProgressionType.Environments, null, 0);
        }

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    private void OnEnvironmentPurchased(int index)
    {
        // Only a new highest environment counts as an action and queues a save; a lower or equal
        // index changes nothing.
        if (index > m_highestEnvironmentIndex)
        {
            m_highestEnvironmentIndex = index;
            m_totalActions++;

            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    /// <summary>
    /// The count is added as given, so one event can add several upgrades at once but still counts
    /// as a single action.
    /// </summary>
    private void OnDefenderUpgraded(Defender newDefender, int count)
    {
        m_totalDefenderUpgrades += (ulong)count;
        m_totalActions++;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    /// <summary>
    /// Soft currency only adds to its running total; it neither counts as an action nor queues a
    /// save, so it reaches storage with the next save queued by another handler.
    /// </summary>
    private void OnSoftCurrencyAdded(double amount)
    {
        m_lifetimeSoftCurrency += amount;
    }

    private void OnPrestigeCurrencyAdded(double amount)
    {
        m_lifetimePrestigeCurrency += amount;
        // The leaderboard receives the lifetime total truncated to an int, so 12.7 is reported as
        // 12.
        ManagerCollection.Get<LeaderboardManager>().ReportScore(LeaderboardDatabase.LeaderBoardType.TotalHexCreditsFrauded, (int)m_lifetimePrestigeCurrency);
        m_totalActions++;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    private void OnPremiumCurrencyAdded(double amount)
    {
        m_lifetimePremiumCurrency += amount;
        m_totalActions++;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    private void OnRaidKeyCurrencyAdded(double amount)
    {
        m_lifetimeRaidKeyCurrency += amount;
        m_totalActions++;

        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    /// <summary>
    /// Called from outside this class; a loss changes nothing, and a win adds one, reports the new
    /// total to the leaderboard and queues a save.
    /// </summary>
    public void OnPVPRaidComplete(bool playerWon)
    {
        if (playerWon)
        {
            m_totalPVPRaidsWon++;
            ManagerCollection.Get<LeaderboardManager>().ReportScore(LeaderboardDatabase.LeaderBoardType.TotalPVPRaidsWon, m_totalPVPRaidsWon);
            m_totalActions++;

            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    private void OnUserScoreChanged(int tier, int rank)
    {
        // If either value is still -1, the first reported standing is taken as it is, whatever it
        // is.
        if (LifetimeHighestOnlineRank == -1 || LifetimeHighestOnlineTier == -1)
        {
            m_lifetimeHighestOnlineTier = tier;
            m_lifetimeHighestOnlineRank = rank;

            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
        else
        {
            // A lower number is better, with tier compared first and rank breaking ties: from tier
            // 2 rank 5, tier 2 rank 3 replaces it, while tier 3 rank 0 does not.
            bool isHigherRank = tier < m_lifetimeHighestOnlineTier ||
                (tier == m_lifetimeHighestOnlineTier && rank < m_lifetimeHighestOnlineRank);

            if (isHigherRank)
            {
                m_lifetimeHighestOnlineTier = tier;
                m_lifetimeHighestOnlineRank = rank;

                SingletonInstance<Profile>.Instance.QueueSave(this);
            }
        }
    }

    /// <summary>
    /// Counts every completed transaction without looking at the product, and queues no save.
    /// </summary>
    private void OnPurchaseMade(StoreProduct product, Purchasing purchasing)
    {
        m_lifetimePurchases++;
    }
    public void DEBUG_ClearPurchases()
    {
        m_lifetimePurchases = 0;
    }

    /// <summary>
    /// The summary string covers only some of the stats, with each field name followed directly by
    /// its value.
    /// </summary>
    public override string ToString()
    {
        return "Lifetime Stats:" +
            "m_totalPrestiges" + m_totalPrestiges + "," +
            "m_totalRoomUpgrades" + m_totalRoomUpgrades + "," +
            "m_totalDefenderUpgrades" + m_totalDefenderUpgrades + "," +
            "m_totalPVERaidsCompleted" + m_totalPVERaidsCompleted + "," +
            "m_lifetimeSoftCurrency" + m_lifetimeSoftCurrency + "," +
            "m_lifetimePrestigeCurrency" + m_lifetimePrestigeCurrency + "," +
            "m_lifetimePremiumCurrency" + m_lifetimePremiumCurrency + "," +
            "m_totalActions" + m_totalActions + "," +
            "m_highestEnvironmentIndex" + m_highestEnvironmentIndex + "," +
            "m_highestRoomIndex" + m_highestRoomIndex + "," +
            "m_lifetimeIVICompletions" + m_lifetimeIVICompletions + "," +
            "m_lifetimeHighestOnlineTier" + m_lifetimeHighestOnlineTier + "," +
            "m_lifetimeHighestOnlineRank" + m_lifetimeHighestOnlineRank + ",";
    }
}
