// Stand-in for Google Play Games' platform entry point (GooglePlayGames.PlayGamesPlatform): never signed in.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    /// <summary>
    /// The Play Games calls the game makes. There is no Play Games service here: every
    /// Authenticate reports failure at once and IsAuthenticated is always false.
    /// </summary>
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform s_instance;

        private PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new PlayGamesPlatform();
                }
                return s_instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            s_instance = new PlayGamesPlatform();
        }

        public static void Activate()
        {
        }

        /// <summary>Calls back at once with false: sign-in never succeeds here.</summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public bool IsAuthenticated()
        {
            return false;
        }
    }
}
