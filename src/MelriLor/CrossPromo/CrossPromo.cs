/*
 * Fetches one cross-promotion from a web service and shows it in a web view once. Start reads the
 * last promo id and time from KeyValueStorage and builds the request URL through CrossPromoConfig.
 * OpenWebLink then parses the reply and loads the promo page, OnWebViewLoaded shows it, and
 * OnWebViewClosed stores its id and the close time for the next request. Stop drops the web view,
 * and when the app comes back from a pause with no web view held, Restart runs the whole sequence
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.UI;


namespace MelriLor.CrossPromo
{
	public class CrossPromo : Singleton<CrossPromo>
	{
		private CrossPromo ()
		{
		}

		private void Awake()
		{
		}

		public void Start ()
		{
			if(Parameters.AppShortName == null ||
				Parameters.AppShortName.Length == 0)
			{
				Log.Error("Parameters.AppShortName not set for this project! CrossPromo will not work until this is fixed.");
				return;
			}

			CrossPromoConfig config = ConfigManager.Instance.GetConfig<CrossPromoConfig>();

			PreviousPromo = (int)KeyValueStorage.GetValue(LastIdKey, (Value)0);
			long currentTime = GetCurrentTime();
			// With nothing stored, the last time reads as 0, so DiffTime is the full number of
			// seconds since 1970.
			this.DiffTime   = currentTime - (long)KeyValueStorage.GetValue (LastTimeKey, (Value)0); 

			if(config == null)
			{
				Log.Error("Cross promo config not found. Add the cross promo config to the build config");
				return;
			}

			StartCoroutine(OpenWebLink(config.GetUrl (this)));
		}

		IEnumerator OpenWebLink (string urlString)
		{
			WWW www = new WWW(urlString);
			yield return www;


			if (!string.IsNullOrEmpty(www.error))
			{
				Log.Error(www.error);
				yield break;
			}
			else if(www.bytesDownloaded > 0)
			{
				Dictionary<string,object> data = JSON.Deserialise (www.text) as Dictionary<string, object>;
				if (data == null) {
					yield break;
				}

				// The reply must be a JSON object whose ResponseObject holds url and id; if either
				// key is missing, the indexer throws inside the coroutine.
				Dictionary<string,object> sub = data ["ResponseObject"] as Dictionary<string, object>;
				m_lastPromoUrl = sub ["url"] as string;
				m_lastPromoId = Convert.ToInt32 (sub ["id"]);

				m_webView = new WebView("CrossClose");
				m_webView.WebViewLoaded += OnWebViewLoaded;
				m_webView.WebViewClosed += OnWebViewClosed;
				Uri uri = new Uri (m_lastPromoUrl);
				m_webView.Load (uri);

				Log.Debug("Loading CrossPromo "+m_lastPromoId);
				m_shown = false;
			}
		}

		public void Stop()
		{
			if (m_webView != null) {
				m_webView.Hide();
			}
			m_shown = false;
			m_webView = null;;
		}

		public int PreviousPromo {
			get;
			private set;
		}

		public long DiffTime {
			get;
			private set;
		}

		public void Pause()
		{
			this.m_paused = true;
		}

		public void Resume()
		{
			this.m_paused = false;
		}

		/// <summary>
		/// True as soon as a web view exists, even before its page has loaded.
		/// </summary>
		public bool Ready()
		{
			if(m_webView != null)
			{
				return true;
			}
			return false;
		}

		private void Restart()
		{
			Stop();
			Start();
		}

		void OnApplicationPaused(bool appPaused)
		{
			if(	!appPaused
				&& Ready() == false
				&& !m_paused)
			{
				Restart();
			}
		}

		void OnWebViewLoaded (bool success)
		{
			if (!success) { 
				return;
			}

			// m_shown keeps a second load event from showing the page again, and a load that
			// arrives while paused is not shown.
			if(!m_paused && m_shown == false)
			{
				m_webView.Show();
				m_shown = true;
			}
		}

		void OnWebViewClosed ()
		{
			// Only a promo that was actually shown is recorded, so closing an unshown view leaves
			// the stored id and time as they were.
			if (m_shown == true) { 
				Stop ();
				KeyValueStorage.SetValue(LastIdKey,(Value)m_lastPromoId);
				KeyValueStorage.SetValue(LastTimeKey,(Value)GetCurrentTime());
			}
		}

		static long GetCurrentTime()
		{
			DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
			// Seconds since the Unix epoch, rounded to the nearest whole second by
			// Convert.ToInt64.
			long timestamp = Convert.ToInt64(new TimeSpan(System.DateTime.UtcNow.Ticks - epochStart.Ticks).TotalSeconds);
			return timestamp;
		}

		bool	 m_paused = false;
		bool	 m_shown = false;
		WebView  m_webView = null;
		int		 m_lastPromoId = 0;
		string	 m_lastPromoUrl = null;

		const string LastIdKey = "xp:li";
		const string LastTimeKey = "xp:lt";
	}
}
