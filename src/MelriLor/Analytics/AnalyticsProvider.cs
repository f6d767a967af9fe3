using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Analytics
{
    /// <summary>
    /// Base class for an analytics provider
    /// </summary>
    public abstract class AnalyticsProvider : ScriptableObject
    {
        /// <summary>
        /// Called when the session resumes
        /// </summary>
        public abstract void ResumeSession();

        /// <summary>
        /// Called when the session pauses
        /// </summary>
        public abstract void PauseSession();

        /// <summary>
        /// Sends the specified analytic event
        /// </summary>
        /// <param name="analyticEvent">The analytic event.</param>
        public abstract void Send(AnalyticEvent analyticEvent);

        /// <summary>
        /// Sends a monetisation event
        /// </summary>
        /// <param name="type">The type (i.e. iOS or Android IAP)</param>
        /// <param name="price">The raw decimal price</param>
        /// <param name="currency_code">The currency code</param>
        /// <param name="formatted_price">The string formatted price</param>
        /// <param name="quantity">The quantity</param>
        /// <param name="transactionData">Other transaction data</param>
        public abstract void MonetisationEvent(string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData);

        /// <summary>
        /// Sets the user ID (Optional)
        /// </summary>
        /// <param name="userId">The user ID.</param>
        public virtual void SetUserID(string userId)
        {
            
        }

        /// <summary>
        /// Begins the experiment (Optional)
        /// </summary>
        /// <param name="experimentName">Name of the experiment.</param>
        public virtual void BeginExperiment(string experimentName)
        {
            
        }

        /// <summary>
        /// Ends the experiment (Optional)
        /// </summary>
        public virtual void EndExperiment()
        {
            
        }

        /// <summary>
        /// Starts the named timer (Optional)
        /// </summary>
        public virtual void StartTimer(string timerName)
        {
            
        }

        /// <summary>
        /// Stops all timers (Optional)
        /// </summary>
        public virtual void StopAllTimers()
        {
            
        }
    }
}
