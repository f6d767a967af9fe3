using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;

/// <summary>
/// Unlocks the platform achievements tied to mission stages. Achievements are only reported while
/// enabled and signed in; a full check resends every stage reached so far.
/// </summary>
public class AchievementManager : MonoBehaviour, IProfileDelegate
{
	private const string PROFILE_KEY = "dojo:ach";

	/// <summary>
	/// The achievement unlocked once the mission has reached the stage index.
	/// </summary>
	[Serializable]
	private class MissionAchievement
	{
		public string MissionID;
		public int StageIndex;
		public string AchievementID;
	}

	[SerializeField]
	private List<MissionAchievement> m_achievements = new List<MissionAchievement>();

	private bool m_achievementsEnabled = true;

	public bool AchievementsEnabled
	{
		get { return m_achievementsEnabled; }
		set { m_achievementsEnabled = value; }
	}

	public string Id { get { return GetType().Name; } }

	public void SaveProfile()
	{
		DictionaryValue dictionary = KeyValueStorage.GrabDictionary(PROFILE_KEY);
		dictionary.BulkSet("Enabled", m_achievementsEnabled);
		dictionary.FinishBulk();
	}

	public void LoadProfile()
	{
		DictionaryValue dictionary;
		if (KeyValueStorage.TryGetKeyValue<DictionaryValue>(PROFILE_KEY, out dictionary))
		{
			m_achievementsEnabled = dictionary.Get("Enabled", true);
		}
		else
		{
			m_achievementsEnabled = true;
		}
	}

	public void PostLoadProfile()
	{
	}

	/// <summary>
	/// Reports each achievement whose stage the mission has reached.
	/// </summary>
	public void UpdateMission(string missionId, int stageIndex)
	{
		for (int i = 0; i < m_achievements.Count; ++i)
		{
			MissionAchievement achievement = m_achievements[i];
			if (achievement.MissionID == missionId && stageIndex >= achievement.StageIndex)
			{
				ReportAchievement(achievement.AchievementID);
			}
		}
	}

	/// <summary>
	/// Sends the stage of every mission, one mission per frame. Ends at once when disabled or
	/// signed out.
	/// </summary>
	public IEnumerator CheckAllAchievements()
	{
		if (!m_achievementsEnabled || !Social.localUser.authenticated)
		{
			yield break;
		}

		List<Mission> missions = ManagerCollection.Get<MissionManager>().Missions;
		for (int i = 0; i < missions.Count; ++i)
		{
			UpdateMission(missions[i].Definition.ID, missions[i].CurrentStageIndex);
			yield return null;
		}
	}

	/// <summary>
	/// Opens the platform's achievements screen, signing in first when needed.
	/// </summary>
	public void ShowAchievements()
	{
		if (Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
		}
		else
		{
			Singleton<PlatformServices>.Instance.Authenticate((success) =>
			{
				if (success)
				{
					Social.ShowAchievementsUI();
				}
			});
		}
	}

	private void ReportAchievement(string achievementId)
	{
		if (!m_achievementsEnabled || !Social.localUser.authenticated)
		{
			return;
		}

		// 100 percent unlocks the achievement; reporting an unlocked one again changes nothing.
		Social.ReportProgress(achievementId, 100.0, (success) =>
		{
			if (!success)
			{
				DKCLog.Warning("Failed to report achievement {0}", achievementId);
			}
		});
	}
}
