/*
 * Static helpers for analytics. They attach user id, raid mode, lifetime totals and install
 * attribution to analytic events. They also keep persistent counters in TrackingStorage through
 * read-increment-write calls. Some counter updates flush the storage right away and the purchase
 * updates do not. Progress events for environments and rooms are deduplicated against a stored
 * maximum that StoreProgressEvent keeps.
 */
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.AppsFlyerCore;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using Clicker.Core;
using System.Collections.Generic;

public static class TrackingHelper
{
    /// <summary>
    /// Indexed by the integer value of the faction enum, so the order must match the enum's values.
    /// An out-of-range value throws IndexOutOfRangeException.
    /// </summary>
    public static readonly string[] FACTION_NAMES = { "None", "FuriousFist", "SteadyPalm", "HiddenClaw" };

    public static string GetFactionNames(Faction faction) => FACTION_NAMES[(int)faction];
    
    // Add id for server cross referencing
    public static void AddUserId(AnalyticEvent e)
    {
        // The id is added only when the tracking singleton exists, a service manager is present
        // and a current user is known. Otherwise the event is left unchanged.
        if (Singleton<Tracking>.Exists && CoreObjectManager.ServiceManager != null)
        {
            UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
            // Check for null for early starting services
            if (userService != null && userService.CurrentUser != null)
            {
                e.AddString("PCubedID", userService.CurrentUser.PCubedID.ToString());
            }
        }
    }

    public static void AddRaidType(AnalyticEvent e, Raid raid)
    {
        e.Add<string>("Mode", raid.IsPvP() ? "PVP" : "AI");
    }

    public static void IncrementPurchaseCount()
    {
        int purchaseCount = TrackingStorage.GetInt(TrackingStorage.OverallValue.PurchaseCount);
        ++purchaseCount;
        TrackingStorage.SetInt(TrackingStorage.OverallValue.PurchaseCount, purchaseCount);
    }
    
    /// <summary>
    /// A missing stored amount counts as 0, so the first purchase stores just its own amount.
    /// </summary>
    public static void IncrementPurchaseAmount(float amount)
    {
        float value = TrackingStorage.GetFloat(TrackingStorage.OverallValue.PurchaseAmount, 0.0f) + amount;
        TrackingStorage.SetFloat(TrackingStorage.OverallValue.PurchaseAmount, value);
    }
    
    public static void SetPurchaseCurrency(string currencyCode)
    {
        TrackingStorage.SetString(TrackingStorage.OverallValue.PurchaseCurrency, currencyCode);
    }

    /// <summary>
    /// The flush persists the new count at once, unlike the purchase helpers above.
    /// </summary>
    public static void IncrementCounter(TrackingStorage.OverallValue type)
    {
        int counter = TrackingStorage.GetInt(type);
        counter++;
        TrackingStorage.SetInt(type, counter);

        TrackingStorage.Flush();
    }

    /// <summary>
    /// Builds sub-keys from an environment index and a 1/0 PvP flag, so PvP and AI starts for the
    /// same environment get separate counters.
    /// </summary>
    private static KeyCache<int, int> m_raidEnvSubKey = new KeyCache<int, int>(string.Empty, ".");

    public static void IncrementOvRaidStartsThisEnvironment(Raid raid)
    {
        int counter = TrackingStorage.GetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment, 
            GetRaidEnvironmentSubKey(raid.Environment.Index, raid.IsPvP()));
        counter++;
        TrackingStorage.SetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment, 
            GetRaidEnvironmentSubKey(raid.Environment.Index, raid.IsPvP()), counter);

        TrackingStorage.Flush();
    }

    private static string GetRaidEnvironmentSubKey(int index, bool is_pvp)
    {
        return m_raidEnvSubKey.GetKey(index, is_pvp ? 1 : 0);
    }

    public static int GetOvRaidStartsThisEnvironment(Raid raid)
    {
        int value = TrackingStorage.GetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment, 
            GetRaidEnvironmentSubKey(raid.Environment.Index, raid.IsPvP()));
        
        return value;
    }

    public static void ResetOvRaidStartsAllEnvironments()
    {
        CurrencyGeneratorManager generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();

        // Both modes are zeroed for each index from 0 to MaxGeneratorGroups - 1. Counters stored
        // under higher indexes are not touched.
        for(int envIdx = 0; envIdx < generatorManager.MaxGeneratorGroups; envIdx++)
        {
            TrackingStorage.SetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment,
                GetRaidEnvironmentSubKey(envIdx, false), 0);
            TrackingStorage.SetInt(TrackingStorage.OverallValue.RaidStartsThisEnvironment,
                GetRaidEnvironmentSubKey(envIdx, true), 0);
        }

        TrackingStorage.Flush();
    }

    public static void IncrementOvLevelEnds()
    {
        int counter = TrackingStorage.GetInt(TrackingStorage.OverallValue.LevelEnds);
        counter++;    
        TrackingStorage.SetInt(TrackingStorage.OverallValue.LevelEnds, counter);

        TrackingStorage.Flush();
    }

    /// <summary>
    /// Only Environments and Rooms progress are deduplicated: a value not above the stored max counts as a
    /// repeat. With no stored max (-1) any value from 0 up is new.
    /// </summary>
    public static bool IsRepeatProgressEventAndThisMatters(Tracking.ProgressionType type, int value)
    {
        if(type == Tracking.ProgressionType.Environments || type == Tracking.ProgressionType.Rooms)
        {
            string storeKey = type == Tracking.ProgressionType.Environments ? "eu:max" : "ru:max";

            // For example, with a stored max of 5, a value of 5 is a repeat and a value of 6 is
            // new.
            int storedMax = TrackingStorage.GetInt(storeKey, -1);
            return value <= storedMax;
        }
       
        return false;
    }
    
    public static void StoreProgressEvent(Tracking.ProgressionType type, int value)
    {
        if(type == Tracking.ProgressionType.Environments || type == Tracking.ProgressionType.Rooms)
        {
            string storeKey = type == Tracking.ProgressionType.Environments ? "eu:max" : "ru:max";

            // The stored max is overwritten without comparison, so storing a lower value also
            // lowers the threshold used by IsRepeatProgressEventAndThisMatters.
            TrackingStorage.SetInt(storeKey, value);
            TrackingStorage.Flush();
        }
    }

    /// <summary>
    /// Environments and Rooms always report "None" as sub-type; other types fall back to "None" when the id
    /// is null.
    /// </summary>
    public static string GetValidProgressSubType(Tracking.ProgressionType type, string progressId, int value)
    {
        if(type == Tracking.ProgressionType.Environments || type == Tracking.ProgressionType.Rooms)
        {
            return "None";
        }

        return progressId ?? "None";
    }

    // Add overalls to event.
    public static void AddOveralls(AnalyticEvent e, bool addCurrency = true)
    {
        e.AddInt("ov:LevelEnds", TrackingStorage.GetInt(TrackingStorage.OverallValue.LevelEnds));
        e.AddInt("ov:LevelStarts", TrackingStorage.GetInt(TrackingStorage.OverallValue.LevelStarts));
        e.AddInt("ov:PurchaseCount", TrackingStorage.GetInt(TrackingStorage.OverallValue.PurchaseCount));
        e.AddFloat("ov:PurchaseAmount", TrackingStorage.GetFloat(TrackingStorage.OverallValue.PurchaseAmount, 0.0f));
        // The lifetime statistics are cast to int before being added to the event.
        e.AddInt("ov:PlayerProgress", (int)SingletonInstance<LifetimeStats>.Instance.LifetimePrestiges);
        e.AddInt("ov:WorldProgress", (int)SingletonInstance<LifetimeStats>.Instance.HighestRoomIndex);
        e.AddInt("ov:BestOnlineRank", (int)SingletonInstance<LifetimeStats>.Instance.LifetimeHighestOnlineRank);
        e.AddInt("ov:BestOnlineTier", (int)SingletonInstance<LifetimeStats>.Instance.LifetimeHighestOnlineTier);
        e.AddInt("ov:IVIsCompleted", (int)SingletonInstance<LifetimeStats>.Instance.LifetimeIVICompletions);
        e.AddInt("ov:PlayTime", (int)Singleton<SessionTracking>.Instance.SecondsPlayedSinceFirstBoot);
        e.AddInt("ov:Sessions", Singleton<SessionTracking>.Instance.SessionCount);
        e.AddInt("ov:ActiveDays", Singleton<SessionTracking>.Instance.DaysActive);
        e.AddInt("OnlineRank", (int)ManagerCollection.Get<LeaderboardEventManager>().UserScore.rank);
        // Uses the same enum-to-index lookup as GetFactionNames, with the same bounds rule.
        e.AddString("Faction",FACTION_NAMES[(int)ManagerCollection.Get<FactionsManager>().GetFaction()]);
        e.AddInt("OnlineTier", ManagerCollection.Get<LeaderboardEventManager>().UserScore.Tier);
        e.AddString("ov:Cohort", string.Format("{0:yyyy-MM-dd hh:mm:ss}", Singleton<SessionTracking>.Instance.Cohort));
        // Any non-zero security score marks the user as suspicious.
        e.Add<bool>("SuspiciousUser", ManagerCollection.Get<SecurityScoreManager>().SecurityScore != 0);

        TrackingHelper.AddUserId(e);
        TrackingHelper.AddAdvertisingID(e);

        string purchaseCurrency = TrackingStorage.GetString(TrackingStorage.OverallValue.PurchaseCurrency);
        // The currency field is sent only once a currency has been stored. Until then the event
        // has no such field.
        if (!string.IsNullOrEmpty(purchaseCurrency))
        {
            e.AddString("ov:PurchaseCurrency", purchaseCurrency);
        }

        // This always adds the three attribution fields, either with real values or with
        // placeholders.
        TrackingHelper.AddAppsflyerConversionData(e);
    }

    public static void AddPlayTime(AnalyticEvent e)
    {
        if (Singleton<Tracking>.Exists)
        {
            e.AddInt("PlayTime", (int)Singleton<SessionTracking>.Instance.SecondsSinceSessionStart);
        }
    }

    public static void AddAdvertisingID(AnalyticEvent e)
    {
        if (Singleton<Tracking>.Exists)
        {
            // When ad tracking is disabled, the literal string "null" is sent. The field name
            // comes from AdvertisingIDType rather than being fixed.
            string adId = Parameters.IsAdvertisingTrackingEnabled ? Parameters.AdvertisingID : "null";
            e.AddString(Parameters.AdvertisingIDType, adId);
        }
    }

    public static void AddAppsflyerConversionData(AnalyticEvent e)
    {
        if(Singleton<AppsFlyerManager>.Exists && Singleton<AppsFlyerManager>.Instance.HasConversionData)
        {
            string publisherID;
            
            // "None" is passed as the fallback for a key missing from the conversion data.
            // "Unknown" in the else branch marks that no conversion data was available at all, so
            // the two cases stay distinguishable.
            Helpers.TryGetTypedValue((IDictionary<string, object>)Singleton<AppsFlyerManager>.Instance.ConversionData, "af_siteid", "None", out publisherID);
            e.AddString("AdNetworkPublisherID", publisherID);

            string campaign;
            Helpers.TryGetTypedValue((IDictionary<string, object>)Singleton<AppsFlyerManager>.Instance.ConversionData, "campaign", "None", out campaign);
            e.AddString("AdCampaign", campaign);

            string mediaSource;
            Helpers.TryGetTypedValue((IDictionary<string, object>)Singleton<AppsFlyerManager>.Instance.ConversionData, "media_source", "None", out mediaSource);
            e.AddString("MediaSource", mediaSource);

        }
        else
        {
            e.AddString("AdNetworkPublisherID", "Unknown");
            e.AddString("AdCampaign", "Unknown");
            e.AddString("MediaSource", "Unknown");
        }
    }

    public static void LogEvent(AnalyticEvent e)
    {
    }
}
