// Stand-in for Amazon Mobile Analytics (Amazon.MobileAnalytics.MobileAnalyticsManager): sessions and events are accepted and dropped; nothing is sent.
using Amazon.CognitoIdentity;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    public class MobileAnalyticsManager
    {
        private static MobileAnalyticsManager s_instance;

        private MobileAnalyticsManager()
        {
        }

        /// <summary>Always the same manager; it records nothing.</summary>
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
        }

        public void RecordEvent(MonetizationEvent monetizationEvent)
        {
        }
    }

    /// <summary>A named event; attributes and metrics are accepted and dropped.</summary>
    public class CustomEvent
    {
        public CustomEvent(string eventType)
        {
        }

        public void AddAttribute(string attributeName, string attributeValue)
        {
        }

        public void AddMetric(string metricName, double metricValue)
        {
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
