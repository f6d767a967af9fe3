// Stand-in for Amazon Mobile Analytics (Amazon.MobileAnalytics.MobileAnalyticsManager): each event
// recorded is logged as one line; sessions are accepted; nothing is sent.
using System.Collections.Generic;
using Amazon.CognitoIdentity;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    public class MobileAnalyticsManager
    {
        private static MobileAnalyticsManager s_instance;

        private MobileAnalyticsManager()
        {
        }

        /// <summary>Always the same manager; it logs the events it records.</summary>
        public static MobileAnalyticsManager GetOrCreateInstance(string appId, CognitoAWSCredentials credentials, RegionEndpoint region)
        {
            if (s_instance == null)
            {
                s_instance = new MobileAnalyticsManager();
            }
            return s_instance;
        }

        public void ResumeSession()
        {
        }

        public void PauseSession()
        {
        }

        public void RecordEvent(CustomEvent customEvent)
        {
            UnityEngine.Debug.Log("Amazon Mobile Analytics: " + customEvent);
        }

        public void RecordEvent(MonetizationEvent monetizationEvent)
        {
            UnityEngine.Debug.Log("Amazon Mobile Analytics: purchase " + monetizationEvent.ProductId + " " + monetizationEvent.ItemPriceFormatted + " x" + monetizationEvent.Quantity);
        }
    }

    /// <summary>A named event with the attributes and metrics added to it.</summary>
    public class CustomEvent
    {
        private readonly string m_eventType;
        private readonly List<string> m_values = new List<string>();

        public CustomEvent(string eventType)
        {
            m_eventType = eventType;
        }

        public void AddAttribute(string attributeName, string attributeValue)
        {
            m_values.Add(attributeName + "=" + attributeValue);
        }

        public void AddMetric(string metricName, double metricValue)
        {
            m_values.Add(metricName + "=" + metricValue);
        }

        public override string ToString()
        {
            return m_eventType + " " + string.Join(", ", m_values);
        }
    }

    /// <summary>A purchase event, a plain holder of the values the game sets.</summary>
    public class MonetizationEvent
    {
        public string ProductId { get; set; }
        public double ItemPrice { get; set; }
        public string ItemPriceFormatted { get; set; }
        public int Quantity { get; set; }
        public string Currency { get; set; }
        public string TransactionId { get; set; }
        public string Store { get; set; }
    }
}
