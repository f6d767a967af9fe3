/*
 * Menu popup that routes its buttons to platform services: achievements, the leaderboard, and
 * cloud save selection.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;



public class PlayServicesMenu : Popup
{
    public void AchievementsButtonPressed() {
		ManagerCollection.Get<AchievementManager>().ShowAchievements(); 
	}

	public void LeaderboardButtonPressed() {
		ManagerCollection.Get<LeaderboardManager>().ShowLeaderboard(); 
	}

	public void CloudSaveButtonPressed()
	{
		// Cloud save needs a signed-in Social user. If there isn't one, it authenticates first and
		// opens the save picker only when sign-in succeeds; on failure nothing happens.
		if (Social.localUser.authenticated)
		{
			MelriLor.CloudSave.CloudSaveManager.Platform.ShowSaveSelectionUI();
		}
		else
		{
			MelriLor.Core.Singleton<PlatformServices>.Instance.Authenticate(delegate(bool success) {
			    if( success ) {
				      MelriLor.CloudSave.CloudSaveManager.Platform.ShowSaveSelectionUI();
			      }
		    });
		}
	}

	private static Action<bool> cwe;

	public void GamesCenterPressed()
	{
	}
}
