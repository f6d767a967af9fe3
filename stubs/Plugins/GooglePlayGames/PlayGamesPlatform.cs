// Stand-in for Google Play Games' platform entry point (GooglePlayGames.PlayGamesPlatform): the
// phone's local player signs in; activated, it is the engine's social platform; its saved games are
// kept in a folder (see SavedGame.cs).
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    /// <summary>
    /// The Play Games calls the game makes. Authenticate signs in the phone's local player at once,
    /// silently or not; achievements and scores are logged as reported.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        private static PlayGamesPlatform s_instance;
        private bool m_authenticated;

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

        /// <summary>Makes Play Games the engine's social platform (Social.localUser and the reports).</summary>
        public static void Activate()
        {
            Social.Active = Instance;
        }

        /// <summary>Signs in the local player and calls back with true.</summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            m_authenticated = true;
            Debug.Log("Play Games: local player signed in");
            if (callback != null)
            {
                callback(true);
            }
        }

        public bool IsAuthenticated()
        {
            return m_authenticated;
        }

        public ILocalUser localUser
        {
            get { return this; }
        }

        public bool authenticated
        {
            get { return m_authenticated; }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Play Games: score " + score + " on " + board);
            if (callback != null)
            {
                callback(m_authenticated);
            }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Play Games: achievement " + achievementID + " at " + progress);
            if (callback != null)
            {
                callback(m_authenticated);
            }
        }

        /// <summary>Shows nothing.</summary>
        public void ShowLeaderboardUI()
        {
        }

        /// <summary>Shows nothing.</summary>
        public void ShowAchievementsUI()
        {
        }

        /// <summary>The saved games, kept in a folder under Application.persistentDataPath.</summary>
        public ISavedGameClient SavedGame
        {
            get { return m_savedGameClient; }
        }

        private readonly ISavedGameClient m_savedGameClient = new FolderSavedGameClient();
    }
}
