// Stand-in for the AWS SDK for Unity's global settings (Amazon.AWSConfigs, its logging settings and options): values are kept, nothing reads them.

namespace Amazon
{
    public static class AWSConfigs
    {
        private static readonly LoggingConfig s_loggingConfig = new LoggingConfig();

        public static LoggingConfig LoggingConfig
        {
            get { return s_loggingConfig; }
        }

        public static HttpClientOption HttpClient { get; set; }

        public enum HttpClientOption
        {
            UnityWebRequest
        }
    }

    public class LoggingConfig
    {
        public bool LogMetrics { get; set; }
        public ResponseLoggingOption LogResponses { get; set; }
        public LoggingOptions LogTo { get; set; }
    }

    public enum ResponseLoggingOption
    {
        Never
    }

    public enum LoggingOptions
    {
        None
    }
}
