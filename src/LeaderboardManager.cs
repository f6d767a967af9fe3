/*
 * Reports scores to and opens the platform leaderboard UI through Unity's Social API, using a
 * database that maps each leaderboard type to a platform ID.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using MelriLor.Core;

public class LeaderboardManager : MonoBehaviour {
    [SerializeField] private LeaderboardDatabase m_database;

    /// <summary>
    /// Does nothing when the local user is not signed in, the type has no definition or its
    /// googlePlayId is empty.
    /// </summary>
    public void ReportScore(LeaderboardDatabase.LeaderBoardType type, long score) {
        if(!Social.localUser.authenticated) {
            return;
        }
        LeaderboardDatabase.LeaderboardDefinition definition = m_database.GetLeaderboardDefinition(type);
        if(definition == null) {
            return;
        }

        if(definition.googlePlayId != string.Empty) {
            Social.ReportScore(score, definition.googlePlayId, HandleScoreReported);
        }
    }

    public void HandleScoreReported(bool success) {
        if(UnityEngine.Debug.isDebugBuild) {
            DKCLog.Log("HandleScoreReported: success = " + success);
        }
    }

    /// <summary>
    /// When signed out, it authenticates first and opens the UI only if that succeeds.
    /// </summary>
    public void ShowLeaderboard() {

        if(Social.localUser.authenticated) {
            Social.ShowLeaderboardUI();
        } else {
            Singleton<PlatformServices>.Instance.Authenticate((success) => {
                if (success)
                    Social.ShowLeaderboardUI();
            });
        }
    }
}
