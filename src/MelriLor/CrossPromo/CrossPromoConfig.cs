/*
 * Builds the cross-promo request URL from UrlBase, the app short name and the UrlOptions template,
 * then fills the template with session, device, screen, timing and language values.
 */
using System;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;

namespace MelriLor.CrossPromo
{
	[Serializable]
	public class CrossPromoConfig : ScriptableObject
	{
		private string m_currentLanguage = string.Empty;
		public string UrlBase = "https://xpromo.example/xpromo/?games[]=";
		public string UrlOptions = "&sessions={0}&last_id={1}&platform={2}&hardware={3}&version={4}&resolution={5}x{6}&seconds_since_last={7}&os_version={8}&locale={9}&xpromo_version=2&language={10}";

		public CrossPromoConfig ()
		{
			
		}

		public string GetUrl (CrossPromo crosspromo)
		{
			// The language is worked out once and cached. It is the whole lower-cased header
			// string, for German "de,en;q=0.7,*;q=0.5", unless SetLanguage has replaced it.
			if (string.IsNullOrEmpty (this.m_currentLanguage)) {
				this.m_currentLanguage = SystemLanguageHeaderMappings.GetCodeFromSystemLanguage (UnityEngine.Application.systemLanguage).ToLower ();
			}

			// String.Format fills the eleven placeholders in argument order; a 1080 by 1920 screen
			// gives resolution=1080x1920.
			String uriString = this.UrlBase + Parameters.AppShortName + this.UrlOptions;

			uriString = String.Format (uriString, 
				Parameters.SessionCount, 						// sessions
				crosspromo.PreviousPromo, 						// lastId
				Uri.EscapeDataString(Parameters.OS), 					// platform
				Uri.EscapeDataString(SystemInfo.deviceModel), 					// hardware
				Uri.EscapeDataString(Parameters.AppVersion), 			// version
				Screen.width, Screen.height, 					// resolution
				crosspromo.DiffTime, 							// secondsSince
				Uri.EscapeDataString(Parameters.OsVersion), 			// OSVersion
				Parameters.Locale, 							// Locale
				this.m_currentLanguage
			);
			Log.Debug("CrossPromo: url="+uriString);
			return uriString;
		}

		public void SetLanguage(string language)
		{
			this.m_currentLanguage = language.ToLower();
		}
	}
} // module close
