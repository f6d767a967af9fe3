/*
 * Loads the GoogleGameSettings asset from Resources on first access and caches it; if the load
 * fails, Instance returns null and tries again on the next access.
 */
using UnityEngine;

namespace MelriLor.GoogleGames
{
	public class GoogleGameSettings : ScriptableObject
	{
		private static GoogleGameSettings s_instance = null;
		public static GoogleGameSettings Instance
		{
			get
			{
				if (s_instance == null) {
					s_instance = Resources.Load ("GoogleGameSettings") as GoogleGameSettings;
				}
				return s_instance;
			}
		}

		public string GoogleAppId;
		public string IosOauthClientId;
	}
}
