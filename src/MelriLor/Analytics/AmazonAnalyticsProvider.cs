/*
 * Forwards the program's analytic events and purchases to Amazon Mobile Analytics. Every public
 * entry point first calls CreateManagerIfNeeded, which makes sure a UnityInitializer component is
 * on the Analytics singleton's object and silences AWS SDK logging. It then selects the
 * UnityWebRequest HTTP client, builds Cognito credentials from the public identifier fields and
 * keeps the resulting MobileAnalyticsManager in m_manager. Send maps each attribute by type code:
 * numbers become metrics, strings are split into chunks of at most 255 characters, and other
 * values become text attributes. A purchase is recorded only when its transaction data holds a
 * string TransactionId.
 */
using UnityEngine;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.Analytics
{
    public class AmazonAnalyticsProvider : AnalyticsProvider
    {
        /// <summary>
        /// These identifiers and regions are read only when m_manager is first built, so changing
        /// them afterwards has no effect on the existing manager.
        /// </summary>
        public string AccountIdentifier = "YOUR_AWS_ACCOUNT_ID";
        public string MobileAnalyticsApplicationIdentifier = string.Empty;
        public string IdentityPoolIdentifier = string.Empty;
        public string UnauthenticatedRole = string.Empty;
        public string AuthenticatedRole = string.Empty;
        public RegionEndpoint CognitoRegion = RegionEndpoint.USEast1;
        public RegionEndpoint MobileAnalyticsRegion = RegionEndpoint.USEast1;

        /// <summary>
        /// Stays null until the first call to ResumeSession, PauseSession, Send or
        /// MonetisationEvent, and once assigned it is never rebuilt.
        /// </summary>
        private MobileAnalyticsManager m_manager;

        private void CreateManagerIfNeeded ()
        {
            // The AWS Unity SDK needs a UnityInitializer component, so one is attached to the
            // Analytics singleton's game object when none exists yet.
            if (UnityInitializer.Instance == null)
            {
                UnityEngine.Debug.LogWarning("Adding amazon web services UnityInitializer component");
                Analytics.Instance.gameObject.AddComponent<UnityInitializer>();
            }

            if (m_manager == null)
            {
                
                // By default Amazon Mobile Analytics prints debug messages during initialisation, this switches that off
                
                AWSConfigs.LoggingConfig.LogMetrics = false;
                AWSConfigs.LoggingConfig.LogResponses = ResponseLoggingOption.Never;
                AWSConfigs.LoggingConfig.LogTo = LoggingOptions.None;
                var urlEncodingCrapToWorkAroundAnAndroidBug = UnityWebRequest.EscapeURL(String.Empty);
                // This global HTTP client setting is made before the credentials and manager below
                // are created.
                AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;

                // Simplest method to construct CognitoAWSCredentials with UnauthRole and UnityInitializer
                CognitoAWSCredentials m_awsCredentials = new CognitoAWSCredentials(
                    AccountIdentifier,
                    IdentityPoolIdentifier,
                    UnauthenticatedRole,
                    AuthenticatedRole,
                    CognitoRegion);

                // The instance is keyed by the application identifier, and the null check above
                // limits this to one call per provider.
                m_manager = MobileAnalyticsManager.GetOrCreateInstance(
                    MobileAnalyticsApplicationIdentifier,
                    m_awsCredentials,
                    MobileAnalyticsRegion);
            }
        }

        public override void ResumeSession()
        {
            CreateManagerIfNeeded();
            if (m_manager != null)
                m_manager.ResumeSession();
        }

        public override void PauseSession()
        {
            CreateManagerIfNeeded();
            if (m_manager != null)
                m_manager.PauseSession();
        }

        public override void Send(AnalyticEvent analyticEvent)
        {
            CreateManagerIfNeeded();

            if (m_manager == null)
                return;

            CustomEvent amazonEvent = new CustomEvent(analyticEvent.Name);
            
            foreach (KeyValuePair<string, IConvertible> pair in analyticEvent.Attributes)
            {
                // For example, an Int32 of 3 becomes metric 3.0 and a string goes through
                // AddEventString. Boolean, Byte, SByte, Decimal, Char and DateTime values fall to
                // default and are stored as their ToString text.
                switch (pair.Value.GetTypeCode())
                {
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                        // UInt64 and Int64 values above 2^53 can lose precision once converted to
                        // double.
                        amazonEvent.AddMetric(pair.Key, pair.Value.ToDouble(null));
                        break;

                    case TypeCode.String:
                        AddEventString(amazonEvent, pair.Key, pair.Value.ToString());
                        break;

                    default:
                        amazonEvent.AddAttribute(pair.Key, pair.Value.ToString());
                        break;
                }
            }

            m_manager.RecordEvent(amazonEvent);
        }

        /// <summary>
        /// Null or empty values become a single space. A null event or an empty name adds nothing.
        /// Values longer than 255 characters are stored as numbered attributes in place of the
        /// plain name.
        /// </summary>
        private void AddEventString(CustomEvent amazonEvent, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = " ";
            }

            if (amazonEvent != null && !string.IsNullOrEmpty(name))
            {
                if (value.Length > 255)
                {
                    // For a 600-character value named Path this adds Path0 (characters 0 to 254),
                    // Path1 (255 to 509) and Path2 (510 to 599), and it adds no attribute named
                    // Path itself.
                    for (int i = 0; i * 255 < value.Length; i++)
                    {
                        var from = i * 255;
                        amazonEvent.AddAttribute(string.Format("{0}{1}", name, i), value.Substring(from, Math.Min(255, value.Length - from)));
                    }
                }
                else
                {
                    amazonEvent.AddAttribute(name, value);
                }
            }
        }

        public override void MonetisationEvent (string product, float price, string localised_price, string currency_code, int quantity, Dictionary<string, object> transactionData)
        {
            CreateManagerIfNeeded();
            object orderId;

            // Nothing is recorded unless the manager exists, transactionData is non-null and its
            // TransactionId entry is a string.
            if (m_manager != null && transactionData != null && transactionData.TryGetValue("TransactionId", out orderId) && orderId is string)
            {
                MonetizationEvent evt = new MonetizationEvent();

                evt.ItemPrice = price;
                evt.ProductId = product;
                evt.ItemPriceFormatted = localised_price;
                evt.Quantity = quantity;
                evt.Currency = currency_code;
                evt.TransactionId = orderId as string;
                // The store name is fixed, whatever platform the purchase came from.
                evt.Store = "Google Play";

                m_manager.RecordEvent(evt);
            }
        }
    }
}
