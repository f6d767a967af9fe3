// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): crash reporting records nothing and sends nothing.
using System.Diagnostics;

namespace Fabric.Crashlytics
{
    /// <summary>
    /// Crash reporting calls the game makes. Nothing is recorded or sent; custom exceptions and
    /// log lines go to the engine stand-in's log so they stay visible.
    /// </summary>
    public static class Crashlytics
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log("[Crashlytics] " + message);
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
        }

        public static void SetUserIdentifier(string identifier)
        {
        }
    }
}
