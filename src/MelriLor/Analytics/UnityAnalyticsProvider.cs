/*
 * Relays analytic events and purchases to Unity Analytics, and passes the user ID and AutoTune
 * experiment and timer calls through. Send drops skipped attribute keys, renames any mapped keys
 * and hands the result to SendEventInternal; purchases go through SendMonetisationEventInternal.
 * When Unity answers TooManyRequests, each internal sender starts a coroutine on the Analytics
 * singleton. That coroutine waits one second and calls the sender again with a higher retry count,
 * stopping after NUM_RETRIES_ON_FAILURE resends. Every attempt is logged through ProcessResult,
 * including one that triggers a retry.
 */
namespace MelriLor.Analytics
{
    using MelriLor.Core;
    using System.Collections.Generic;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Analytics;

    public class UnityAnalyticsProvider : AnalyticsProvider
    {
        /// <summary>
        /// The first attempt passes 0, so one event can be sent at most six times: the original
        /// plus five resends, each a second apart.
        /// </summary>
        const int NUM_RETRIES_ON_FAILURE = 5;
        readonly Dictionary<string, string> s_keyReplacements = new Dictionary<string, string>()
        {
            // Add any key replacement mappings here
        };

        /// <summary>
        /// Attributes whose key is in this set never reach Unity Analytics.
        /// </summary>
        readonly HashSet<string> s_keysToSkip = new HashSet<string>()
        {
            "Receipt", // Skip Receipt
        };

        public UnityAnalyticsProvider()
        {
        }

        /// <summary>
        /// Resumes the session on this provider
        /// </summary>
        public override void ResumeSession()
        {
        }

        /// <summary>
        /// Pauses the session on this provider.
        /// </summary>
        public override void PauseSession()
        {
        }

        /// <summary>
        /// Send the specified appEvent. Splits apart the application defined event class
        /// into whatever the underlying provider needs.
        /// </summary>
        /// <param name='analyticEvent'>
        /// App event.
        /// </param>
        public override void Send(AnalyticEvent analyticEvent)
        {
            var unityAttribs = new Dictionary<string, object>();
            foreach (var attrib in analyticEvent.Attributes)
            {
                var key = attrib.Key;
                // Skip stuff on the skip list
                if (s_keysToSkip.Contains(key))
                {
                    continue;
                }

                // TryGetValue writes null into key when no mapping exists, so the next line
                // restores the original name; unmapped keys pass through unchanged.
                if (!s_keyReplacements.TryGetValue(attrib.Key, out key))
                {
                    key = attrib.Key;
                }

                // Indexer assignment means that if two source keys map to the same name, the later
                // one in enumeration order wins.
                unityAttribs[key] = attrib.Value;
            }

            SendEventInternal(analyticEvent.Name, unityAttribs, 0);
        }

        public override void MonetisationEvent(string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData)
        {
            SendMonetisationEventInternal(type, price, currency_code, formatted_price, quantity, transactionData, 0);
        }

        public override void SetUserID(string userId)
        {
            UnityEngine.Analytics.Analytics.SetUserId(userId);
        }

        public override void BeginExperiment(string experimentName)
        {
            Unity.AutoTune.AutoTune.GetPerfRecorder().BeginExperiment(experimentName);
        }

        public override void EndExperiment()
        {
            Unity.AutoTune.AutoTune.GetPerfRecorder().EndExperiment();
        }

        public override void StartTimer(string timerName)
        {
            Unity.AutoTune.AutoTune.GetPerfRecorder().StartTimer(timerName);
        }

        public override void StopAllTimers()
        {
            // Stops the recorder's timer through its parameterless StopTimer, without naming any
            // one timer.
            Unity.AutoTune.AutoTune.GetPerfRecorder().StopTimer();
        }

        private void SendMonetisationEventInternal(string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData, int retries)
        {
            // Check if the transaction data has a signature and receipt
            string receipt = null;
            string signature = null;
            object value;

            // Check if an object exists in the dictionary for signature and check if it's a string
            if (transactionData != null && transactionData.TryGetValue("Signature", out value) && value is string)
            {
                signature = value.ToString();
            }

            // Check if an object exists in the dictionary for receipt and check if it's a string
            if (transactionData != null && transactionData.TryGetValue("Receipt", out value) && value is string)
            {
                receipt = value.ToString();
            }
            
            AnalyticsResult result = UnityEngine.Analytics.Analytics.Transaction(type, System.Convert.ToDecimal(price), currency_code, receipt, signature);
            if (result == AnalyticsResult.TooManyRequests && retries < NUM_RETRIES_ON_FAILURE)
            {
                // The resend carries the same arguments, so the signature and receipt are
                // extracted again from transactionData on each attempt.
                Singleton<Analytics>.Instance.StartCoroutine(ResendTransaction(type, price, currency_code, formatted_price, quantity, transactionData, retries + 1));
            }

            // Log it out
            ProcessResult("Unity.Transaction", result);
        }

        /// <summary>
        /// Runs as a coroutine: it yields a one-second wait, then makes the next attempt with the
        /// retry count it was given.
        /// </summary>
        public IEnumerator ResendTransaction(string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData, int retries)
        {
            // Wait a second
            yield return new WaitForSeconds(1);

            SendMonetisationEventInternal(type, price, currency_code, formatted_price, quantity, transactionData, retries);
        }

        public IEnumerator ResendEvent(string name, Dictionary<string, object> parameters, int retries)
        {
            // Wait a second
            yield return new WaitForSeconds(1);
            SendEventInternal(name, parameters, retries);
        }

        private void SendEventInternal(string name, Dictionary<string, object> parameters, int retries)
        {
            AnalyticsResult result = UnityEngine.Analytics.Analytics.CustomEvent(name, parameters);
            if (result == AnalyticsResult.TooManyRequests && retries < NUM_RETRIES_ON_FAILURE)
            {
                // The parameters dictionary is the same instance built in Send, reused by every
                // resend.
                Singleton<Analytics>.Instance.StartCoroutine(ResendEvent(name, parameters, retries + 1));
            }

            // Log it out
            ProcessResult(name, result, parameters.Count);
        }

        /// <summary>
        /// numParameters defaults to -1 for transactions, which carry no parameter dictionary;
        /// event sends pass the parameter count so a failure warning shows how many attributes were
        /// sent.
        /// </summary>
        private void ProcessResult(string name, AnalyticsResult result, int numParameters = -1)
        {
            if (result != AnalyticsResult.Ok)
            {
                Log.Warning(string.Format("[Unity Analytics] Failed to send event {0}, Error {1} (Had {2} parameters)", name, result, numParameters));
            }
            else
            {
                Log.Debug(string.Format("[Unity Analytics] Sent Event {0}", name));
            }
        }
    }
}
