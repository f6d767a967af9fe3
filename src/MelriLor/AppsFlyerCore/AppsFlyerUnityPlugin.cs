namespace MelriLor.AppsFlyerCore
{
	using System;
	using System.Collections.Generic;
	using MelriLor.Core;

	using UnityEngine;

	/// <summary>
	/// The AppsFlyer Core Config.
	/// </summary>
	public class AppsFlyerConfig : ScriptableObject
	{
		/// <summary>
		/// The dev key for AppsFlyer
		/// </summary>
		public string DevKey;

		/// <summary>
		/// If set to true, all purchases will be done in sandbox mode.
		/// </summary>
		public bool SandboxPurchases;

		/// <summary>
		/// Should debug logging be enabled?
		/// </summary>
		public bool EnableDebugLogging;
	}

	/// <summary>
	/// App's flyer manager.
	/// </summary>
	public class AppsFlyerManager : Singleton<AppsFlyerManager>
	{        
		/// <summary>
		/// The configuration.
		/// </summary>
		private AppsFlyerConfig m_config;
        
		/// <summary>
		/// Raises the received conversion data event.
		/// </summary>
		public event Action<string> ReceivedConversionData;
        
		/// <summary>
		/// Raises the received conversion data with error event.
		/// </summary>
		public event Action<string> ReceivedConversionDataWithError;

		/// <summary>
		/// Raises the finished validate receipt success event.
		/// </summary>
		public event Action<string> FinishedValidateReceiptSuccess;

		/// <summary>
		/// Raises the finished validate receipt with error event.
		/// </summary>
		public event Action<string> FinishedValidateReceiptWithError;

		/// <summary>
		/// Raises the app opened attribution event.
		/// </summary>
		public event Action<string> AppOpenedAttribution;

		/// <summary>
		/// Raises the app opened attribution failure event.
		/// </summary>
		public event Action<string> AppOpenedAttributionFailure;

		/// <summary>
		/// Raises the in app billing validate success event.
		/// </summary>
		public event Action InAppBillingValidateSuccess;

		/// <summary>
		/// Raises the in app billing validate failure event.
		/// </summary>
		public event Action<string> InAppBillingValidateFailure;

		/// <summary>
		/// Gets the conversion data raw.
		/// Conversion data is a JSON sent from AppsFlyer after analyzing if the install
		/// is from organic users or from a campaign/publisher.
		/// </summary>
		/// <value>The conversion data raw.</value>
		public string ConversionDataRaw
		{
			// Holds the last conversion JSON exactly as received, even if parsing it fails.
			get;
			private set;
		}

		/// <summary>
		/// Conversion data is a JSON sent from AppsFlyer after analyzing if the install
		/// is from organic users or from a campaign/publisher.
		/// 
		/// This object is a Dictionary&lt;string, object&gt;, parsed from the <see cref="ConversionDataRaw"/>
		/// JSON
		/// </summary>
		/// <value>The conversion data.</value>
		public Dictionary<string, object> ConversionData
		{
			get;
			private set;
		}

		/// <summary>
		/// Does conversion data exist?
		/// </summary>
		public bool HasConversionData
		{
			// This is false both before data arrives and when the received JSON is not an object,
			// because the "as" cast then yields null.
			get { return ConversionData != null; }
		}

		/// <summary>
		/// The error message for conversion data retrieval (if any)
		/// </summary>
		/// <value>The conversion error.</value>
		public string ConversionError
		{
			get;
			private set;
		}

		/// <summary>
		/// The attribution link, provided by AppsFlyer for deep-linking purposes
		/// </summary>
		public string AttributionLink
		{
			get;
			private set;
		}

		/// <summary>
		/// The error message for attribution link retrieval (if any)
		/// </summary>
		public string AttributionError
		{
			get;
			private set;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			// Must clear any conversion data. We don't keep conversion data from 
			// a previous open-up. This is very important since we might use
			// AppsFlyer for the Unity Editor.
			ConversionData = null;
			
			// Get our configuration containing the DevKey for AppsFlyer
			AppsFlyerConfig config = ConfigManager.Instance.GetConfig<AppsFlyerConfig>();
			// Without a config the SDK is never initialised. m_config stays null, so later
			// notifications skip debug logging but still raise their events.
			if (config == null)
			{
				UnityEngine.Debug.LogWarning("AppsFlyerConfig is not set on ConfigManager! AppsFlyer will not function!", this);
				return;
			}

			// Store our config
			m_config = config;

			// Initialise AppsFlyer
			AppsFlyer.init(config.DevKey);

			// Set our AppID
			AppsFlyer.setAppID(Parameters.BundleIdentifier);

			// Should we enable debug logging?
			if (config.EnableDebugLogging)
			{
				// Debug mode is only ever switched on here; a false setting leaves the SDK default
				// alone.
				AppsFlyer.setIsDebug(true);
			}

			// Create Validate in App listener
			AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess",
				"onInAppBillingFailure");
			
			// get conversion data
			AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
		}

		/// <summary>
		/// Notifies that we've received conversion data
		/// </summary>
		/// <param name="conversionData">Conversion data.</param>
		public void NotifyReceivedConversionData(string conversionData)
		{
			// Log the conversion data if required
			if (m_config != null && m_config.EnableDebugLogging)
			{
				// The raw conversion payload is only logged when debug logging is enabled in the
				// config.
				UnityEngine.Debug.Log(conversionData);
			}

			// Store the conversion data raw
			ConversionDataRaw = conversionData;

			// Deserialise
			ConversionData = JSON.Deserialise(ConversionDataRaw) as Dictionary<string, object>;

			// Callback for clients
			if (ReceivedConversionData != null)
				ReceivedConversionData(conversionData);
		}

		/// <summary>
		/// Notifies that received conversion dat awith error.
		/// </summary>
		/// <param name="error">Error.</param>
		public void NotifyReceivedConversionDataWithError (string error)
		{
			// Log the conversion data if required
			if (m_config != null && m_config.EnableDebugLogging)
			{
				// The error is only logged when debug logging is enabled in the config.
				UnityEngine.Debug.Log(error);
			}

			// Store the error, we may query this later
			ConversionError = error;

			// Callback for clients
			if (ReceivedConversionDataWithError != null)
				ReceivedConversionDataWithError(error);
		}

		/// <summary>
		/// Notifies that we've validated the receipt!
		/// </summary>
		/// <param name="validateResult">The results of the validation, if any.</param>
		public void NotifyFinishedValidateReceipt (string validateResult)
		{
			// The validate-receipt notifications store nothing, so only current subscribers see
			// the result.
			if (FinishedValidateReceiptSuccess != null)
				FinishedValidateReceiptSuccess(validateResult);
		}

		/// <summary>
		/// Notifies that there was an error validating the receipt
		/// </summary>
		/// <param name="error">The error that occurred</param>
		public void NotifyFinishedValidateReceiptWithError (string error)
		{
			if (FinishedValidateReceiptWithError != null)
				FinishedValidateReceiptWithError(error);
		}

		/// <summary>
		/// Notifies that the app opened due to an attribution
		/// </summary>
		/// <param name="validateResult">Validate result.</param>
		public void NotifyAppOpenedAttribution (string validateResult)
		{
			// Each callback overwrites the previous link; an earlier AttributionError is not
			// cleared.
			AttributionLink = validateResult;

			if (AppOpenedAttribution != null)
				AppOpenedAttribution(validateResult);
		}

		/// <summary>
		/// Notifies that the app opened attribution failed
		/// </summary>
		/// <param name="error">The error message</param>
		public void NotifyAppOpenedAttributionFailure (string error)
		{
			// Only the latest failure message is kept; AttributionLink is not reset.
			AttributionError = error;

			if (AppOpenedAttributionFailure != null)
				AppOpenedAttributionFailure(error);
		}

		/// <summary>
		/// Notifies the app that the in-app billing have been validated successfully
		/// </summary>
		public void NotifyInAppBillingSuccess ()
		{
			// Success carries no payload; listeners only learn that validation passed.
			if (InAppBillingValidateSuccess != null)
				InAppBillingValidateSuccess();
		}

		/// <summary>
		/// Notifies the app that in-app billing has failed to validate
		/// </summary>
		/// <param name="error">The error message</param>
		public void NotifyInAppBillingFailure (string error)
		{
			if (InAppBillingValidateFailure != null)
				InAppBillingValidateFailure(error);
		}
		
	}
}
