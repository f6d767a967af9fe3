namespace MelriLor.AppsFlyerCore
{
	using MelriLor.Core;

	using UnityEngine;

	/// <summary>
	/// Receives AppsFlyer callbacks and forwards them to the <see cref="AppsFlyerManager"/>.
	/// </summary>
	public class AppsFlyerMelriLorCallbacks : MonoBehaviour
	{
		/// <summary>
		/// Dids the receive conversion data.
		/// </summary>
		/// <param name="conversionData">A string representation of a JSON dictionary, containing the conversion data</param>
        public void didReceiveConversionData(string conversionData)
        {
			// Method names must match the strings passed to the SDK listener registration in
			// AppsFlyerManager.Start, because the SDK invokes them by name. Renaming any of them
			// silently stops that callback.
			Singleton<AppsFlyerManager>.Instance.NotifyReceivedConversionData(conversionData);
        }

		/// <summary>
        /// Dids the receive conversion data with error.
        /// </summary>
        /// <param name="error">Error.</param>
        public void didReceiveConversionDataWithError(string error)
        {
			// Forwards the error unchanged; the manager stores it as ConversionError for later
			// queries.
			Singleton<AppsFlyerManager>.Instance.NotifyReceivedConversionDataWithError(error);
        }

		/// <summary>
        /// Dids the finish validate receipt.
        /// </summary>
        /// <param name="validateResult">Validate result.</param>
        public void didFinishValidateReceipt(string validateResult)
        {
        	// Called by name from the SDK, so the method signature must stay a single string
        	// parameter.
        	Singleton<AppsFlyerManager>.Instance.NotifyFinishedValidateReceipt(validateResult);
        }

		/// <summary>
        /// Dids the finish validate receipt with error.
        /// </summary>
        /// <param name="error">Error.</param>
        public void didFinishValidateReceiptWithError(string error)
        {
        	Singleton<AppsFlyerManager>.Instance.NotifyFinishedValidateReceiptWithError(error);
        }

        /// <summary>
        /// Ons the app open attribution.
        /// </summary>
        /// <param name="validateResult">Validate result.</param>
        public void onAppOpenAttribution(string validateResult)
        {
        	// The manager keeps this value as AttributionLink, so the latest call replaces any
        	// earlier one.
        	Singleton<AppsFlyerManager>.Instance.NotifyAppOpenedAttribution(validateResult);
        }

        /// <summary>
        /// Ons the app open attribution failure.
        /// </summary>
        /// <param name="error">Error.</param>
        public void onAppOpenAttributionFailure(string error)
        {
        	Singleton<AppsFlyerManager>.Instance.NotifyAppOpenedAttributionFailure(error);
        }

        /// <summary>
        /// Ons the in app billing success.
        /// </summary>
        public void onInAppBillingSuccess()
        {
        	// Takes no argument, matching the parameterless success event in the manager.
        	Singleton<AppsFlyerManager>.Instance.NotifyInAppBillingSuccess();
        }

        /// <summary>
        /// Ons the in app billing failure.
        /// </summary>
        /// <param name="error">Error.</param>
        public void onInAppBillingFailure(string error)
        {
        	Singleton<AppsFlyerManager>.Instance.NotifyInAppBillingFailure(error);
        }
		
		
	}
}
