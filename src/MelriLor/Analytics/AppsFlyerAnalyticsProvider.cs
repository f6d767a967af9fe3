/*
 * Forwards selected events and Google Play receipts to AppsFlyer. An event is sent if its name is
 * in the serialized m_eventsToTrack list, or if the optional m_appEventHandler reports that it
 * changed the event. The event the handler returns replaces the original for both name and
 * attributes. Attribute values are flattened to strings, and the session methods do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.Analytics
{
    public class AppsFlyerAnalyticsProvider : AnalyticsProvider
    {
        [SerializeField]
        private string[] m_eventsToTrack;

        [SerializeField]
        private string m_googleIABPublicKey;

        [SerializeField]
        private AppsFlyerAppEventHandler m_appEventHandler;

        /// <summary>
        /// Built from m_eventsToTrack on the first Send and then reused, so later edits to the
        /// array are not seen. A null array makes the HashSet constructor throw
        /// ArgumentNullException.
        /// </summary>
        private HashSet<string> m_optimisedEventsToTrack;

        public AppsFlyerAnalyticsProvider() : base ()
        {
        }

        public override void ResumeSession ()
        {
        }

        public override void PauseSession ()
        {
        }

        public override void Send(AnalyticEvent analyticEvent)
        {
            InitEventsIfNecessary();

            bool bShouldSend = false;

            bShouldSend |= m_optimisedEventsToTrack.Contains(analyticEvent.Name);

            bool bHasEventBeenModified = false;
            if (m_appEventHandler != null)
            {
                // The name check above uses the original event's name, while the send below uses
                // the returned event's name and attributes.
                analyticEvent = m_appEventHandler.ProcessAppEvent(analyticEvent, out bHasEventBeenModified);
                bShouldSend |= bHasEventBeenModified;

            }

            if (!bShouldSend)
            {
                return;
            }

            var afEvent = new Dictionary<string, string>();
            foreach (KeyValuePair<string, IConvertible> pair in analyticEvent.Attributes)
            {
                afEvent[pair.Key] = pair.Value.ToString();
            }

            AppsFlyer.trackRichEvent(analyticEvent.Name, afEvent);
        }

        /// <summary>
        /// Receipt validation runs only when transactionData has both Signature and PurchaseData as
        /// strings. The price is converted with float.ToString, which follows the current culture.
        /// </summary>
        public override void MonetisationEvent (string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData)
        {
            object signature, purchaseData;
            if (transactionData != null &&
                transactionData.TryGetValue("Signature", out signature) && (signature is string) &&
                transactionData.TryGetValue("PurchaseData", out purchaseData) && (purchaseData is string))
            {
                AppsFlyer.validateReceipt(m_googleIABPublicKey, purchaseData as string, signature as string, price.ToString(), currency_code, null);
            }
        }

        private void InitEventsIfNecessary()
        {
            if(m_optimisedEventsToTrack == null)
            {
                m_optimisedEventsToTrack = new HashSet<string>(m_eventsToTrack);
            }
        }
    }
}
