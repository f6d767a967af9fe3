// Stand-in for Google Play Games' platform entry point (GooglePlayGames.PlayGamesPlatform): never signed in;
// its saved games are kept in a folder (see SavedGame.cs).
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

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

        /// <summary>The saved games, kept in a folder under Application.persistentDataPath.</summary>
        public ISavedGameClient SavedGame
        {
            get { return m_savedGameClient; }
        }

        private readonly ISavedGameClient m_savedGameClient = new FolderSavedGameClient();
    }
}
