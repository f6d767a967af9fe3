using System.Collections.Generic;
using UnityEngine;
using MelriLor.Analytics;
using Clicker.Core;

/// <summary>
/// Generates all Analytic Events related to Cross Promotion of IVIs
/// </summary>

public class CTAAnalyticGenerator
{
    /// <summary>
    /// Counts per impression name; static, so it lasts for the process and resets on restart.
    /// </summary>
    private static Dictionary<string, CTAHistory> history = new Dictionary<string, CTAHistory>();


    /// <summary>
    /// All Categories for CTAs
    /// </summary>

    public enum CTACategory
    {
        IVI,
        IAP,
        RateGame,
        EnableNotifications,
        FeatureConsumption,
        Store,
        Wheel,
        Prestige,
        PVP,
        Upsell_7_day,
        Expired,
        MonthlyCard
    }

    /// <summary>
    /// Relies on enum order: Store and every category declared after it are accepted for
    /// subscriptions.
    /// </summary>
    private const CTACategory MIN_SUBSCRIPTION_CATEGORY = CTACategory.Store; // Only log subscriptions with a category of this or higher


    public static readonly string SubscriptionImpressionName = "Subscription";


    // Subcategories for Subscription Analytics
    public enum SubscriptionSubCategory
    {
        ROW,
        welsaNo
    }

    public enum CountType
    {
        Impression,
        Conversion
    }


    private static CTAHistory GetHistory(string name)
    {
        if (!history.ContainsKey(name))
        {
            history[name] = new CTAHistory(name);
        }

        return history[name];
    }

    /// <summary>
    /// Sends the CTA Event
    /// </summary>
    public static void GenerateCTAAnalyticEvent(string name, CountType type, CTACategory category, string subcategory)
    {
        Debug.Log("Debug Message for CTA Analytic Event. Name: " + name + ". Type: " + type + ". Category: " + category + ". Subcategory: " + subcategory);
        GenerateCTAAnalyticEventInternal(name, type, category.ToString(), subcategory);
    }

    /// <summary>
    /// Sends the CTA Event and updates its history
    /// </summary>
    private static void GenerateCTAAnalyticEventInternal(string name, CountType type, string category, string subcategory)
    {
        CTAHistory history = GetHistory(name);

        AnalyticEvent cta = Analytics.Event("CTA Event");
        cta.Add("ImpressionName", name);
        cta.Add("CountType", type.ToString());
        cta.Add("CTA_Category", category);
        cta.Add("CTA_SubCategory", subcategory);
        // Counts are read before being incremented below, so an event carries the totals from
        // before itself.
        cta.AddInt("ImpressionsThisSession", history.numImpressionsThisSession);
        cta.Add("SecondsIntoSession", Time.realtimeSinceStartup.ToString());
        cta.AddInt("ov:ImpressionCount", history.totalImpressions);
        cta.AddInt("ov:ConversionCount", history.totalConversions);

        TrackingHelper.AddOveralls(cta, true);

        Analytics.Send(cta);
        TrackingHelper.LogEvent(cta);

        if (type == CountType.Impression)
        {
            history.IncrementViews();
        }
        else if (type == CountType.Conversion)
        {
            history.IncrementConversions();
        }
    }

    /// <summary>
    /// Send Analytic when user taps on Wheel Popup IVI button
    /// </summary>
    public static void SendWheelIVIEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_to_IVI", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Send Analytic when user completes Wheel Popup IVI video
    /// </summary>
    public static void SendWheelCompletionEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_IVI_Completion", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Send Analytic when user taps Courier
    /// </summary>
    public static void SendCourierEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Courier_To_Popup", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Send Analytic when user taps on popup IVI button
    /// </summary>
    public static void SendIVIPopupEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Courier_Popup_To_IVI", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Send Analytic when user completes the courier popup IVI video
    /// </summary>
    public static void SendIVICompletionEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Courier_IVI_Completion", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Send Analytic when user taps on daily login IVI button
    /// </summary>
    public static void SendDailyLoginCollectEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("DailyLogin_Popup_To_Collect", type, CTACategory.FeatureConsumption, "DailyLogin");
    }

    /// <summary>
    /// Send Analytic when user taps on missions IVI button
    /// </summary>
    public static void SendMissionsCollectEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Missions_Popup_To_Collect", type, CTACategory.FeatureConsumption, "Missions");
    }

    /// <summary>
    /// Send Analytic when user taps on Limited Time Offers IVI button
    /// </summary>
    public static void SendLimitedTimeOfferEvent(string origin, string product, string subcategory,CountType type)
    {
        string impressionName = null;

        // A null product uses the origin alone as the name.
        if (product != null)
        {
            impressionName = string.Format("{0}_{1}", origin, product);
        }
        else
        {
            impressionName = origin.ToString();
        }

        GenerateCTAAnalyticEvent(impressionName, type, CTACategory.IAP, subcategory);
    }

    /// <summary>
    /// Subscription Event
    /// </summary>
    public static void SendSubscriptionEvent(CTACategory category, SubscriptionSubCategory subcategory, CountType type)
    {
        if (category >= MIN_SUBSCRIPTION_CATEGORY)
        {
            GenerateCTAAnalyticEvent(SubscriptionImpressionName, type, category, subcategory.ToString());
        }
        else
        {
            DKCLog.Error("Invalid CTACategory for subscription event: " + category, new object[] { });
        }
    }

    /// <summary>
    /// Sends informs that a wheel for a Respin IVI was presented.
    /// </summary>
    public static void SendWheelRespinEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_to_IVI_respin", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Sends informs that a wheel for a Respin IVI was watched
    /// </summary>
    public static void SendWheelRespinCompletionEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_IVI_respin_Completion", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Sends informs that a wheel for a Respin IVI with the given multiplier was watched
    /// </summary>
    public static void SendWheelRespinCompletionMultiplierEvent(CountType type, int multiplier)
    {
        GenerateCTAAnalyticEvent(string.Format("Wheel_IVI_Completion_respin_{0}x", multiplier), type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Sends informs that a wheel for a Extend IVI was presented.
    /// </summary>
    public static void SendWheelExtendEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_to_IVI_extend_multiplier", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Sends informs that a wheel for a Extend IVI was watched
    /// </summary>
    public static void SendWheelExtendCompletionEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_IVI_Completion_extend_multiplier", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Sends informs that a wheel for a Extend IVI, user already had teh max possible free boost, event was presented.
    /// </summary>
    public static void SendWheelExtendMaxedEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_to_IVI_extend_multiplier_maxed", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Sends informs that a wheel for a Extend IVI, user already had teh max possible free boost, event was watched
    /// </summary>
    public static void SendWheelExtendCompletionMaxedEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Wheel_IVI_Completion_extend_multiplier_maxed", type, CTACategory.IVI, "Gacha");
    }

    /// <summary>
    /// Sends informs that a wheel for a Doubler IVI -> Super Collector IVI was presented.
    /// </summary>
    public static void SendDoublerGoldIVIEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Doubler_gold_to_IVI", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Sends informs that a wheel for a Doubler IVI -> Super Collector IVI was watched
    /// </summary>
    public static void SendDoublerGoldIVICompletionEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Doubler_gold_to_IVI_completion", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Sends informs that a Courier Alert was triggered.
    /// </summary>
    public static void CourierAlertEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Courier_alert", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Sends informs that a Courier Popup IVI TapBonus Showdown was presented.
    /// </summary>
    public static void CourierPopupIVITapBonusShowdownEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Courier_popup_to_IVI_TapBonus_Showdown", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Sends informs that a Courier Popup IVI TapBonus Showdown was Completed.
    /// </summary>
    public static void CourierPopupIVITapBonusShowdownCompletionEvent(CountType type)
    {
        GenerateCTAAnalyticEvent("Courier_popup_IVI_TapBonus_Showdown_Completion", type, CTACategory.IVI, "Premium");
    }

    /// <summary>
    /// Sends informs that a Courier Popup IVI of a given Spell type was Presented.
    /// </summary>
    public static void CourierPopupIVIEvent(CountType type, PresentDefinition.IVISpellType spellType, bool isCompleted = false)
    {
        // Spell types without a case leave the name empty, giving "Courier_popup_to_IVI_".
        string impressionName = string.Empty;
        switch (spellType)
        {
            case PresentDefinition.IVISpellType.TapDamageDefense:
                {
                    impressionName = "TapBonus_Raid";
                }
                break;
            case PresentDefinition.IVISpellType.TapDamageOffense:
                {
                    impressionName = "TapBonus_Showdown";
                }
                break;
            case PresentDefinition.IVISpellType.GoldProduction:
                {
                    impressionName = "IncreaseGoldValues";
                }
                break;
            case PresentDefinition.IVISpellType.GoldProductionSpeed:
                {
                    impressionName = "IncreaseGoldProdSpeed";
                }
                break;
        }
        if(!isCompleted)
        {
            impressionName = string.Format("Courier_popup_to_IVI_{0}", impressionName);
        }
        else
        {
            impressionName = string.Format("Courier_popup_IVI_{0}_Completion", impressionName);
        }
        GenerateCTAAnalyticEvent(impressionName, type, CTACategory.IVI, "Premium");
    }
}
