/*
 * Debug tab for editing missions. Awake fills a dropdown with each mission's ID in
 * MissionManager.Missions order, and the dropdown's value is then used directly as an index into
 * that list to pick the mission being edited. Mission edits are followed by Populate, which
 * rewrites the stars, progress and reward labels as "x / y" text. The achievements toggle flips
 * the manager's flag, saves its profile and relabels the button. SaveProfile and LoadProfile keep
 * the selected index and the upgrade-amount text in KeyValueStorage.
 */
using System.Collections.Generic;
using MelriLor.Core.Storage;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class DebugMissionScreen : DebugMenuTab
{
	[SerializeField]
	private UberButton m_toggleAchievementsButton;
	
	[SerializeField]
	private Dropdown m_editMissionDropdown;
	[SerializeField]
	private Text m_editMissionStars;
	[SerializeField]
	private Text m_editMissionProgress;
	[SerializeField]
	private Text m_editMissionLastReward;
	[SerializeField]
	private InputField m_editMissionUpgradeInput;

	private MissionManager m_missionManager;
	private AchievementManager m_achievementManager;

	public override void Awake()
	{
		base.Awake();

		m_missionManager = ManagerCollection.Get<MissionManager>();
		m_achievementManager = ManagerCollection.Get<AchievementManager>();

		// Option i holds the ID of Missions[i], and CurrentEditedMission relies on this same
		// order.
		var missions = new List<string>();
		for (int i = 0; i < m_missionManager.Missions.Count; i++)
		{
			missions.Add(m_missionManager.Missions[i].Definition.ID);
		}
		m_editMissionDropdown.AddOptions(missions);
		RefreshAchievementsButton();
		Populate();
	}

	public void ResetAllMissions()
	{
		var all = m_missionManager.Missions;
		for (int i = 0; i < all.Count; i++)
		{
			m_missionManager.ResetMission(all[i]);
		}
		Populate();
	}

	public void SetAllProgress99()
	{
		var all = m_missionManager.Missions;
		for (int i = 0; i < all.Count; i++)
		{
			var current = all[i];
			// Completed missions keep their state here, whereas SetAllStars99 and
			// CompleteAllMissions change every mission.
			if (!current.IsCompleted)
			{
				current.DBG_SetAlmostCompleteStage();
			}
		}
		Populate();
	}

	public void SetAllStars99()
	{
		var all = m_missionManager.Missions;
		for (int i = 0; i < all.Count; i++)
		{
			var current = all[i];
			current.DBG_SetAlmostComplete();
		}
		Populate();
	}

	public void CompleteAllMissions()
	{
		var all = m_missionManager.Missions;
		for (int i = 0; i < all.Count; i++)
		{
			var current = all[i];
			current.DBG_SetComplete();
		}
		Populate();
	}

	private void RefreshAchievementsButton()
	{
		if (m_achievementManager.AchievementsEnabled)
		{
			m_toggleAchievementsButton.SetText("Achievements Enabled");
		}
		else
		{
			m_toggleAchievementsButton.SetText("Achievements Disabled");
		}
	}

	public void ToggleAchievements()
	{
		m_achievementManager.AchievementsEnabled = !m_achievementManager.AchievementsEnabled;
		// The new flag is saved at once, before the button label is refreshed.
		m_achievementManager.SaveProfile();
		RefreshAchievementsButton();
	}

	public void Populate()
	{
		var mission = CurrentEditedMission();
		if (mission == null)
		{
			m_editMissionStars.text = "? / ?";
			m_editMissionProgress.text = "? / ?";
			m_editMissionLastReward.text = "? / ?";
		}
		else
		{
			// For example, stage index 2 of 5 stages shows "2 / 5"; the last-reward label uses the
			// same stage count as its denominator.
			m_editMissionStars.text = string.Format("{0} / {1}", mission.CurrentStageIndex, mission.TotalStages);
			m_editMissionProgress.text = string.Format("{0} / {1}", mission.CurrentStageProgress(), mission.NextThreshold());
			m_editMissionLastReward.text = string.Format("{0} / {1}", mission.CollectedRewardCount(), mission.TotalStages);
		}
	}

	public void ChangeMission(bool increment)
	{
		var index = m_editMissionDropdown.value;
		// Adding count before the modulo keeps the result in range: with 3 options, incrementing
		// from 2 gives (2+1+3)%3 = 0 and decrementing from 0 gives (0-1+3)%3 = 2. With zero
		// options the modulo divides by zero and throws.
		var count = m_editMissionDropdown.options.Count;
		if (increment)
		{
			m_editMissionDropdown.value = (index + 1 + count) % count;
		}
		else
		{
			m_editMissionDropdown.value = (index - 1 + count) % count;
		}
		Populate();
	}

	/// <summary>
	/// Populate reads the selection from the dropdown's own value, not from the index argument.
	/// </summary>
	public void SetMission(int index)
	{
		Populate();
	}

	public void ChangeStars(bool increase)
	{
		var mission = CurrentEditedMission();
		mission.DBG_AdjustCurrentIndex(increase);
		Populate();
	}

	public void ChangeProgress(bool increase)
	{
		var mission = CurrentEditedMission();
		// Progress and reward changes are refused for completed missions and leave the labels as
		// they are; ChangeStars has no such check.
		if (mission.IsCompleted)
		{
			return;
		}

		mission.DBG_AdjustProgress(increase);
		Populate();
	}

	public void ChangeRewardIndex(bool increase)
	{
		var mission = CurrentEditedMission();
		if (mission.IsCompleted)
		{
			return;
		}

		mission.DBG_AdjustRewardIndex(increase);
		Populate();
	}

	public void ChangeUpgradeAmount(bool increase)
	{
		// double.Parse uses the current culture and throws on empty or non-numeric text, such as a
		// cleared field; "2.5" becomes "3.5" after an increase.
		double value = double.Parse(m_editMissionUpgradeInput.text);
		if (increase)
		{
			value++;
		}
		else
		{
			value--;
		}
		m_editMissionUpgradeInput.text = value.ToString();

		Populate();
	}

	public void UpgradeMission()
	{
		double upgradeAmount = double.Parse(m_editMissionUpgradeInput.text);
		// The typed amount is passed on unchanged, whether it is zero or negative.
		m_missionManager.UpgradeMission(CurrentEditedMission(), upgradeAmount);
		Populate();
	}

	private Mission CurrentEditedMission()
	{
		return ManagerCollection.Get<MissionManager>().Missions[m_editMissionDropdown.value];
	}

	public override void SaveProfile()
	{
		KeyValueStorage.SetValue("DebugMission.SelectedMission", m_editMissionDropdown.value);
		KeyValueStorage.SetValue("DebugMission.UpgradeAmount", m_editMissionUpgradeInput.text);
	}
	public override void LoadProfile()
	{
		// The stored value is cast to int, so it must have been saved as an int; the current
		// selection is the fallback when the key is absent. Unity's Dropdown clamps the assigned
		// value to the option range.
		m_editMissionDropdown.value = (int)KeyValueStorage.GetValue("DebugMission.SelectedMission", m_editMissionDropdown.value);
		// The default, the int 1, is read through Value as the text "1".
		m_editMissionUpgradeInput.text = (string)KeyValueStorage.GetValue("DebugMission.UpgradeAmount", 1);
	}
}
