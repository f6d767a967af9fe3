/*
 * Timestamps cloud-save messages with realtime seconds since startup and sends them to
 * Crashlytics.
 */
using UnityEngine;

namespace MelriLor.CloudSave
{
   public static class CloudSaveLog
    {
        public static void Log(string tag)
        {
            // F4 keeps four decimals, e.g. "[CLOUD]: 12.3456 - tag".
            string logText = string.Format("[CLOUD]: {0:F4} - {1}", Time.realtimeSinceStartup, tag);

            Fabric.Crashlytics.Crashlytics.Log(logText);
        }
    }
}
