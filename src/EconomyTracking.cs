/*
 * Sends analytics events for gains and spends of currency, chests and event collectables, each
 * carrying lifetime totals. Every Change method first adds the amount to a stored gained or spent
 * total in TrackingStorage. Unless the context is excluded, it then flushes storage, reads the
 * other total, and builds an AnalyticEvent with type, amount, context string, balance, play time
 * and both totals. It sends that event and also logs it locally. The public Gained and Spent
 * wrappers pick the direction and event name. IAP and FOMO context strings read the static
 * LastIAPId and AdditionalContextId, which callers must set before the call.
 */
using Clicker.Core;
using MelriLor.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EconomyTracking : MonoBehaviour
{
    /// <summary>
    /// Except for IAP, Gem_to_Keys_Conversion and FOMO, a member's name is sent as the ExchangedFor
    /// value through ToString, so renaming a member changes the reported string.
    /// </summary>
    public enum Context
    {
        Debug,
        Raid_Steal,
        Prestige_Event,
        Relic_Purchase,
        Relic_Upgrade,
        Collection_Chest_Purchase,
        Chest_Open,
        Monster_Spells,
        Location_Unlock,
        Room_Unlock,
        Room_Upgrade,
        Room,
        Monster_Leveling,
        Courier,
        IAP,
        Missions,
        Quick_Revive,
        Start_Raid,
        Gold_to_Gem_Conversion,
        PvP_Attack,
        PvP_Defence,
        PvP_Event,
        AI_Defence,
        Free_Chest,
        Store_Chest_Purchase,
        Inbox,
        NUF,
        Energy_Reset,
        Energy_Bonus,
        PvP_Key_Chest,
        PvP_Key_Bonus,
        Quick_RechargeTrap,
        Gem_to_Keys_Conversion,
        FOMO,
        FOMO_Purchase,
        Calendar_Reward,
        Poison_Use,
        Gems_to_Poison_Conversion,
        LeaderboardChest,
        Gems_to_Wheel_Conversion,
        Gems_to_Bat_Conversion,
        Monthly_Card_Inbox_Message,
        Offerwall
    }

    /// <summary>
    /// Sent in place of the context name for both IAP and Gem_to_Keys_Conversion, so a stale or
    /// null value is reported as given.
    /// </summary>
    public static string LastIAPId { get; set; }
    public static string AdditionalContextId { get; set; }

    private static string GetContextString(Context context)
    {
        switch (context)
        {
            case Context.FOMO:
                // For example, AdditionalContextId "Spring" gives "FOMO_Spring"; a null id gives
                // "FOMO_".
                return context.ToString() + "_" + AdditionalContextId;
            case Context.Gem_to_Keys_Conversion:
            case Context.IAP:
                return LastIAPId;
            default:
                return context.ToString();
        }
    }

    private static string GetCurrencyTypeString(Currency currency)
    {
        return currency.ToString();
    }

    private static string GetChestTypeString(Chest chest)
    {
        return chest.Definition.ID;
    }

    /// <summary>
    /// Room, Room_Upgrade, Monster_Spells and Courier still update the stored totals, but the
    /// callers return before flushing or sending an event for them.
    /// </summary>
    private static bool ShouldLogContext(Context context)
    {
        return !(context == Context.Room ||
                 context == Context.Room_Upgrade ||
                 context == Context.Monster_Spells ||
                 context == Context.Courier);
    }

    public static void CurrencyChange(Currency currency, double delta, double balance, Context context, string lteID, TrackingStorage.CurrencyChange change, string event_name)
    {
        // NaN marks the total that this call did not touch, so the later checks know to read it
        // from storage instead.
        double spendToDate = double.NaN;
        double gainToDate = double.NaN;
        if (change == TrackingStorage.CurrencyChange.Spend)
        {
            string overallKey = TrackingStorage.GetOverallCurrencyKey(currency, TrackingStorage.CurrencyChange.Spend);
            // For example, a stored spend of 100 with delta 25 saves 125. The delta is added as
            // passed, with no sign change for spends.
            spendToDate = TrackingStorage.GetDouble(overallKey, 0.0);
            spendToDate += delta;

            TrackingStorage.SetDouble(overallKey, spendToDate);
        }
        else
        {
            string overallKey = TrackingStorage.GetOverallCurrencyKey(currency, TrackingStorage.CurrencyChange.Gain);
            gainToDate = TrackingStorage.GetDouble(overallKey, 0.0);
            gainToDate += delta;

            TrackingStorage.SetDouble(overallKey, gainToDate);
        }

        // For excluded contexts the new total is saved to storage but not flushed here.
        if (!ShouldLogContext(context))
        {
            return;
        }

        // Persists the updated total before the event goes out.
        TrackingStorage.Flush();

        if (double.IsNaN(spendToDate))
        {
            string overallKey = TrackingStorage.GetOverallCurrencyKey(currency, TrackingStorage.CurrencyChange.Spend);
            spendToDate = TrackingStorage.GetDouble(overallKey, 0.0);
        }

        if (double.IsNaN(gainToDate))
        {
            string overallKey = TrackingStorage.GetOverallCurrencyKey(currency, TrackingStorage.CurrencyChange.Gain);
            // 0.0f is widened to double, so this default is the same 0 as above.
            gainToDate = TrackingStorage.GetDouble(overallKey, 0.0f);
        }

        AnalyticEvent evt = new AnalyticEvent(event_name);
        evt.AddString("CurrencyType", GetCurrencyTypeString(currency));
        // Amount and Balance are sent as floats, about seven significant digits, while the two
        // totals below are sent as doubles.
        evt.AddFloat("Amount", (float)delta);
        evt.AddString("ExchangedFor", GetContextString(context));
        evt.AddFloat("Balance", (float)balance);
        TrackingHelper.AddPlayTime(evt);

        // LTEID is only added when it is non-empty, so events without one carry no LTEID field.
        if (!string.IsNullOrEmpty(lteID))
        {
            evt.AddString("LTEID", lteID);
        }

        evt.AddDouble("ov:Gained", gainToDate);
		evt.AddDouble("ov:Spent", spendToDate);

        TrackingHelper.AddOveralls(evt);

        evt.Send();
        
        //Log information locally for debugging when needed.
        TrackingHelper.LogEvent(evt);
    }

    /// <summary>
    /// Groups the rewards by tier and sends one event per tier carrying the count of rewards in it.
    /// For example, tiers [1, 1, 2] send tier 1 with count 2 and tier 2 with count 1. Every event
    /// uses the LeaderboardChest context. The per-tier calls skip flushing, so storage is flushed
    /// once at the end, even for an empty list.
    /// </summary>
    public static void DailyRewardsGained(List<LeaderboardDailyReward> dailyRewards, Context context)
    {
        Dictionary<int, DailyRewardTrack> tierToRewardTrack = new Dictionary<int, DailyRewardTrack>();
        for (int i = 0; i < dailyRewards.Count; i++)
        {
            LeaderboardDailyReward reward = dailyRewards[i];

            DailyRewardTrack track = null;
            if (!tierToRewardTrack.TryGetValue(reward.Tier, out track))
            {
                // The first reward seen for a tier supplies the Chest used for that tier's totals.
                track = new DailyRewardTrack()
                {
                    Chest = reward.Chest,
                    Tier = reward.Tier,
                    Count = 1
                };

                tierToRewardTrack.Add(track.Tier, track);
            }
            else
            {
                track.Count++;
            }
        }

        foreach (KeyValuePair<int, DailyRewardTrack> tier in tierToRewardTrack)
        {
            DailyRewardTrack track = tier.Value;
            LeaderboardRewardChange(track.Chest, track.Count, track.Tier, Context.LeaderboardChest, TrackingStorage.CurrencyChange.Gain, "CurrencyGained", "Leaderboard_Daily", false);
        }

        TrackingStorage.Flush();
    }

    private class DailyRewardTrack
    {
        public Chest Chest;
        public int Tier;
        public int Count = 0;
    }

    public static void FinalLeaderboardRewardGained(Chest chest, int tier, Context context)
    {
        LeaderboardRewardChange(chest, 1, tier, context, TrackingStorage.CurrencyChange.Gain, "CurrencyGained", "Leaderboard_Weekly");
    }

    /// <summary>
    /// Totals are kept per chest and count, as floats. The CurrencyType reported is rewardName plus
    /// the tier, for example "Leaderboard_Daily_Tier_2", with Balance fixed at 0.
    /// </summary>
    private static void LeaderboardRewardChange(Chest chest, int count, int tier, Context context, TrackingStorage.CurrencyChange change, string event_name, string rewardName, bool flushStorage = true)
    {
        float spendToDate = float.NaN;
        float gainToDate = float.NaN;
        if (change == TrackingStorage.CurrencyChange.Spend)
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Spend);
            spendToDate = TrackingStorage.GetFloat(overallKey, 0f);
            spendToDate += count;

            TrackingStorage.SetFloat(overallKey, spendToDate);
        }
        else
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Gain);
            gainToDate = TrackingStorage.GetFloat(overallKey, 0f);
            gainToDate += count;

            TrackingStorage.SetFloat(overallKey, gainToDate);
        }

        if (!ShouldLogContext(context))
        {
            return;
        }

        // When false, the caller flushes once after a batch instead of once per event.
        if (flushStorage)
        {
            TrackingStorage.Flush();
        }

        if (float.IsNaN(spendToDate))
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Spend);
            spendToDate = TrackingStorage.GetFloat(overallKey, 0f);
        }

        if (float.IsNaN(gainToDate))
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Gain);
            gainToDate = TrackingStorage.GetFloat(overallKey, 0f);
        }

        AnalyticEvent evt = new AnalyticEvent(event_name);
        evt.AddString("CurrencyType", rewardName + "_Tier_" + tier);
        evt.AddFloat("Amount", count);
        evt.AddString("ExchangedFor", GetContextString(context));
        evt.AddFloat("Balance", 0);

        TrackingHelper.AddPlayTime(evt);

        evt.AddFloat("ov:Gained", gainToDate);
        evt.AddFloat("ov:Spent", spendToDate);

        TrackingHelper.AddOveralls(evt);
        evt.Send();

        TrackingHelper.LogEvent(evt);
    }

    /// <summary>
    /// The stored total moves by exactly one per call whatever the amount, while the event's Amount
    /// field carries the amount given.
    /// </summary>
    public static void ChestChange(Chest chest, int amount, Context context, TrackingStorage.CurrencyChange change, string event_name)
    {
        float spendToDate = float.NaN;
        float gainToDate = float.NaN;
        if (change == TrackingStorage.CurrencyChange.Spend)
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Spend);
            spendToDate = TrackingStorage.GetFloat(overallKey, 0f);
            spendToDate++;

            TrackingStorage.SetFloat(overallKey, spendToDate);
        }
        else
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Gain);
            gainToDate = TrackingStorage.GetFloat(overallKey, 0f);
            gainToDate++;

            TrackingStorage.SetFloat(overallKey, gainToDate);
        }

        if (!ShouldLogContext(context))
        {
            return;
        }

        TrackingStorage.Flush();

        if (float.IsNaN(spendToDate))
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Spend);
            spendToDate = TrackingStorage.GetFloat(overallKey, 0f);
        }

        if (float.IsNaN(gainToDate))
        {
            string overallKey = TrackingStorage.GetOverallChestKey(chest, TrackingStorage.CurrencyChange.Gain);
            gainToDate = TrackingStorage.GetFloat(overallKey, 0f);
        }

        AnalyticEvent evt = new AnalyticEvent(event_name);
        evt.AddString("CurrencyType", GetChestTypeString(chest));
        evt.AddFloat("Amount", amount);
        evt.AddString("ExchangedFor", GetContextString(context));
        evt.AddFloat("Balance", 0);

        TrackingHelper.AddPlayTime(evt);

        evt.AddFloat("ov:Gained", gainToDate);
        evt.AddFloat("ov:Spent", spendToDate);

        TrackingHelper.AddOveralls(evt);
        evt.Send();

        TrackingHelper.LogEvent(evt);
    }

    /// <summary>
    /// The reported CurrencyType is "LTE" joined to the id, so id "42" is sent as "LTE42". Totals
    /// are stored per collectable id, as floats.
    /// </summary>
    public static void CollectableChange(string collectableId, int delta, Context context, string lteID, TrackingStorage.CurrencyChange change, string event_name)
    {
        float spendToDate = float.NaN;
        float gainToDate = float.NaN;
        if (change == TrackingStorage.CurrencyChange.Spend)
        {
            string overallKey = TrackingStorage.GetOverallCollectableKey(collectableId, TrackingStorage.CurrencyChange.Spend);
            spendToDate = TrackingStorage.GetFloat(overallKey, 0f);
            spendToDate += delta;

            TrackingStorage.SetFloat(overallKey, spendToDate);
        }
        else
        {
            string overallKey = TrackingStorage.GetOverallCollectableKey(collectableId, TrackingStorage.CurrencyChange.Gain);
            gainToDate = TrackingStorage.GetFloat(overallKey, 0f);
            gainToDate += delta;

            TrackingStorage.SetFloat(overallKey, gainToDate);
        }

        if (!ShouldLogContext(context))
        {
            return;
        }

        TrackingStorage.Flush();

        if (float.IsNaN(spendToDate))
        {
            string overallKey = TrackingStorage.GetOverallCollectableKey(collectableId, TrackingStorage.CurrencyChange.Spend);
            spendToDate = TrackingStorage.GetFloat(overallKey, 0f);
        }

        if (float.IsNaN(gainToDate))
        {
            string overallKey = TrackingStorage.GetOverallCollectableKey(collectableId, TrackingStorage.CurrencyChange.Gain);
            gainToDate = TrackingStorage.GetFloat(overallKey, 0f);
        }

        AnalyticEvent evt = new AnalyticEvent(event_name);
        evt.AddString("CurrencyType", "LTE" + collectableId);
        evt.AddFloat("Amount", delta);
        evt.AddString("ExchangedFor", GetContextString(context));
        evt.AddFloat("Balance", 0);

        TrackingHelper.AddPlayTime(evt);

        if (!string.IsNullOrEmpty(lteID))
        {
            evt.AddString("LTEID", lteID);
        }

        evt.AddFloat("ov:Gained", gainToDate);
        evt.AddFloat("ov:Spent", spendToDate);

        TrackingHelper.AddOveralls(evt);

        evt.Send();

        //Log information locally for debugging when needed.
        TrackingHelper.LogEvent(evt);
    }

    public static void CurrencyGained(Currency currency, double delta, double balance, Context context, string lteID = null)
    {
        // A zero delta sends nothing and leaves the stored totals unchanged.
        if (delta == 0) return;

        CurrencyChange(currency, delta, balance, context, lteID, TrackingStorage.CurrencyChange.Gain, "CurrencyGained");
    }
    
    public static void CurrencySpent(Currency currency, double delta, double balance, Context context, string lteID = null)
    {
        if (delta == 0) return;

        CurrencyChange(currency, delta, balance, context, lteID, TrackingStorage.CurrencyChange.Spend, "CurrencySpent");
    }

    /// <summary>
    /// Calls ChestChange once for each reward whose content has not yet been tracked, and marks
    /// that content as tracked. A chest with three unmarked contents therefore sends three events,
    /// each with amont as Amount, and raises the gained total by three. A chest whose contents are
    /// all marked, or are null, sends nothing.
    /// </summary>
    public static void ChestGained(Chest chest, int amont, Context context)
    {
        for (int i = 0; i < chest.Contents.Count; ++i)
        {
            Chest.ChestReward reward = chest.Contents[i];
            if (reward.Content != null && !reward.Content.TrackingEventSent)
            {
                reward.Content.TrackingEventSent = true; // Don't track the same collectable from multiple chests

                ChestChange(chest, amont, context, TrackingStorage.CurrencyChange.Gain, "CurrencyGained");
            }
        }
    }

    /// <summary>
    /// Single-item form; it records a count of 1.
    /// </summary>
    public static void LTECollectableGained(string collectableId, Context context, string lteID = null)
    {
        CollectableChange(collectableId, 1, context, lteID, TrackingStorage.CurrencyChange.Gain, "CurrencyGained");
    }

    public static void LTECollectableGained(string collectableId, int count, Context context, string lteID = null)
    {
        CollectableChange(collectableId, count, context, lteID, TrackingStorage.CurrencyChange.Gain, "CurrencyGained");
    }
}
