// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): each record handed to it is logged as one line; nothing is sent.
using System.Diagnostics;

namespace Fabric.Crashlytics
{
    /// <summary>
    /// Crash reporting calls the game makes. Nothing is sent; each log line, custom exception, key
    /// and user identifier goes to the engine stand-in's log as one line.
    /// </summary>
    public static class Crashlytics
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log("[Crashlytics] " + message.Replace('\n', ' '));
        }

        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            UnityEngine.Debug.Log("[Crashlytics] " + name + ": " + reason);
        }

        public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
        {
            UnityEngine.Debug.Log("[Crashlytics] " + name + ": " + reason);
        }

        public static void SetKeyValue(string key, string value)
        {
            UnityEngine.Debug.Log("[Crashlytics] " + key + "=" + value);
        }

        public static void SetUserIdentifier(string identifier)
        {
            UnityEngine.Debug.Log("[Crashlytics] user " + identifier);
        }
    }
}
