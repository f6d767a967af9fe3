using UnityEngine;

namespace MelriLor.Analytics
{
    /// <summary>
    /// A scriptable instance that allows developers to modify AppsFlyer events
    /// before they're sent off to the Apps Flyer API.
    /// </summary>
    public abstract class AppsFlyerAppEventHandler : ScriptableObject
    {
        /// <summary>
        /// Processes any optional modifications to the analytic event
        /// </summary>
        /// <returns>
        /// The app event.
        /// </returns>
        /// <param name='appEvent'>
        /// App event.
        /// </param>
        public abstract AnalyticEvent ProcessAppEvent(AnalyticEvent appEvent, out bool shouldSend);
    }
}
