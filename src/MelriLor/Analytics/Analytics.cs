/*
 * Provides a static facade over a singleton that holds a list of AnalyticsProvider instances.
 * Session pause and resume, event sending and purchase reporting each go to the providers in list
 * order. Unity focus changes drive the session calls. Callers build an event with Event(name) and
 * chained Add calls, then pass it to Send. ProductPurchasedEvent sends the monetisation call to
 * providers straight away, but it only returns the purchase event, which the caller still has to
 * send.
 */
using MelriLor.Core;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace MelriLor.Analytics
{
    public class Analytics : Singleton<Analytics>
    {
        public int EventCountPastHour
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Each static method walks this list in order, so a provider added at runtime receives
        /// only later calls.
        /// </summary>
        public List<AnalyticsProvider> Providers = new List<AnalyticsProvider>();

        public Analytics ()
        {
        }

        void Awake ()
        {
        }

        void Start ()
        {
        }

        /// <summary>
        /// Unity passes true when the app gains focus and false when it loses it, so leaving the
        /// app pauses every provider's session.
        /// </summary>
        void OnApplicationFocus (bool focus)
        {
            if (focus)
            {
                ResumeSession ();
            }
            else
            {
                PauseSession ();
            }
        }

        /// <summary>
        /// Unlike Send, this loop has no try/catch, so an exception from one provider stops the
        /// loop and later providers are not resumed.
        /// </summary>
        public static void ResumeSession ()
        {            
            for (int i = 0; i < Instance.Providers.Count; i++)
            {
                var provider = Instance.Providers[i];
                provider.ResumeSession ();
            }
        }

        public static void PauseSession ()
        {
            for (int i = 0; i < Instance.Providers.Count; i++)
            {
                var provider = Instance.Providers[i];
                provider.PauseSession ();
            }
        }

        /// <summary>
        /// The event is built but not sent. Reading Parameters here creates the Parameters
        /// singleton on first use, and creating it adds one to the stored session count.
        /// </summary>
        public static AnalyticEvent UserInfoEvent ()
        {
            return Event ("User Info")
                .Add ("Platform", Parameters.OS)
                .Add ("OS", Parameters.OsVersion)
                .Add ("Version", Parameters.AppVersion)
                .Add ("VersionCode", Parameters.AppVersionCode)
                .Add ("Language", Parameters.Language)
                .Add ("Locale", Parameters.Locale)
                .Add ("Device", Parameters.DeviceName)
                .Add ("DeviceType", Parameters.DeviceType)
                .Add ("Carrier", Parameters.Carrier)
                .Add ("UDID", Parameters.UDID);
        }

        /// <summary>
        /// Returns null and calls no provider when product_id is null or empty. Otherwise each
        /// provider's MonetisationEvent runs first, and the purchase event is returned unsent.
        /// </summary>
        public static AnalyticEvent ProductPurchasedEvent (string product_id, string category, float price, 
                                                            string localised_price, string currency_code, 
                                                            bool verified, string transactionIdentifier, string receipt, string lteId,
                                                            string pricingType,
                                                            string subscription_type,
                                                            string purchaseDetails,
                                                            Dictionary<string, object> transactionData = null)
        {
            if (!string.IsNullOrEmpty(product_id))
            {
                for (int i = 0; i < Instance.Providers.Count; i++)
                {
                    var provider = Instance.Providers[i];
                    
                    // Each provider is wrapped separately, so one failing provider is logged and
                    // the rest still get the purchase.
                    try
                    {
                        provider.MonetisationEvent (product_id, price, currency_code, localised_price, 1, transactionData);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Analytics | Could not send MonetisationEvent with provider");
                    }
                }
            
                // An explicit transactionIdentifier wins. Failing that, the TransactionId entry is
                // used only if it is a string, and in any other case the event carries an empty
                // string.
                if (transactionIdentifier == null && transactionData != null)
                {
                    object o;
                    transactionData.TryGetValue("TransactionId", out o);
                    transactionIdentifier = o as string;
                }

                // Amount is always 1, which matches the quantity of 1 passed to the providers
                // above.
                var analyticsEvent = Event("Real Purchase Success")
                    .Add("Type", product_id)
                    .Add("Category", category)
                    .Add("Amount", 1)
                    .Add("Price", price)
                    .Add("CurrencyCode", currency_code)
                    .Add("LocalisedPrice", localised_price)
                    .Add("Receipt", receipt)
                    .Add("SubscriptionType", subscription_type ?? "0") // For reporting purposes tag all non-subscriptions with 0
                    .Add("TransactionId", transactionIdentifier ?? string.Empty)
                    .Add("Verified Status", verified ? "True" : "False")
                    .Add ("Details", purchaseDetails);

                // LTEID and PreviousUI are added only when they are non-empty, so their absence in
                // reports means no value was given.
                if (!string.IsNullOrEmpty(lteId))
                {
                         analyticsEvent.Add("LTEID", lteId);
                }

                if (!string.IsNullOrEmpty(pricingType))
                {
                    analyticsEvent.Add ("PreviousUI", pricingType);
                }

                return analyticsEvent;
            }

            return null;
        }
        
        public static AnalyticEvent Event (string name)
        {
            return new AnalyticEvent(name);
        }

        /// <summary>
        /// Every provider gets the same event object, and an exception from one is logged without
        /// stopping the others.
        /// </summary>
        public static void Send (AnalyticEvent analyticEvent)
        {
            for (int i = 0; i < Instance.Providers.Count; i++)
            {
                var provider = Instance.Providers[i];
                
                try
                {
                    provider.Send(analyticEvent);
                }
                catch (Exception exception)
                {
                    Log.Error("Analytics | Could not send MonetisationEvent with provider");
                }
            }
        }
    }
}
