/*
 * Shows one mission as a row with its name, its description filled with the current stage value, a
 * star row, a progress bar, and either a collect button or a premium reward preview. Initialise
 * binds a mission and subscribes Populate to its OnMissionUpgraded event, so every upgrade redraws
 * the row. OnDisable removes that handler and clears the mission, so the row needs Initialise
 * again after it is re-enabled. CollectButtonPressed redraws the row through Populate after a
 * successful claim.
 */
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class MissionSelectItem : MonoBehaviour {
	[SerializeField]
	private MissionSelectStar m_starTemplate;
	[SerializeField]
	private Transform m_starsRow1Container;
	[SerializeField]
	private Transform m_starsRow2Container;
	[SerializeField]
	private Text m_rewardLabel;
	[SerializeField]
	private SmartText m_rewardText;
	[SerializeField]
	private GameObject m_collectButtonContainer;
	[SerializeField]
	private GameObject m_progressContainer;
	[SerializeField]
	private Image m_progressImage;
	[SerializeField]
	private Text m_progressText;
	[SerializeField]
	private Text m_nameText;
	[SerializeField]
	private SmartText m_descriptionText;
	[SerializeField]
	private GameObject m_completedText;
	protected Mission m_mission;
	[SerializeField]
	private MissionSelectStar[] m_starList;

	public Mission mission => m_mission;

    public void Initialise(Mission mission)
    {
		// Unhooking the previous mission stops it from redrawing this row with the new mission's
		// data. It also keeps Populate from being subscribed twice when the same mission is passed
		// again.
		if (m_mission != null)
			m_mission.OnMissionUpgraded -= Populate;

		m_mission = mission;
		m_mission.OnMissionUpgraded += Populate;
		Populate();
    }

	private void OnDisable() {
		if (m_mission != null) {
			m_mission.OnMissionUpgraded -= Populate;
			m_mission = null;
		}
	}

	private bool IsCurrencyMission() {
		return m_mission.Definition.MissionType == MissionDefinition.Type.TotalGoldMined || 
			mission.Definition.MissionType == MissionDefinition.Type.GoldPerSecond;
	}

	private void PopulateRewards(Mission mission) {
		if (mission.CanClaimReward) {
			m_collectButtonContainer.SetActive(true);
			m_progressContainer.SetActive(false);
		}
		else {
			m_collectButtonContainer.SetActive(false);
			m_progressContainer.SetActive(true);
		}
		// When a mission is completed and its reward is already taken, only the completed marker
		// shows. The reward and progress areas are hidden and the reward lookup is skipped.
		if (mission.IsCompleted && !mission.CanClaimReward) {
			m_rewardLabel.gameObject.SetActive(false);
			m_rewardText.gameObject.SetActive(false);
			m_progressContainer.SetActive(false);
			m_completedText.SetActive(true);
			return;
		}
		m_completedText.SetActive(false);
		m_rewardLabel.gameObject.SetActive(true);
		m_rewardText.gameObject.SetActive(true);
		RewardDefinition rewardDefinition;
		// If the current reward id is missing, a warning is logged and the reward label and text
		// stay visible with whatever they showed before.
		if (!ManagerCollection.Get<RewardManager>().RewardLookup.TryGetValue(mission.CurrentRewardId, out rewardDefinition)) {
			DKCLog.Warning("Mission reward could not be found '" + mission.CurrentRewardId + "'");
			return;
		}
		var premiumCurrencyMin = rewardDefinition.PremiumCurrencyMin;
		var premiumCurrencyMax = rewardDefinition.PremiumCurrencyMax;
		// Only the minimum premium amount is displayed, and a zero minimum hides the text. The
		// label follows the text's activeInHierarchy, so it also hides when the text's parents are
		// inactive.
		m_rewardText.gameObject.SetActive(premiumCurrencyMin != 0);
		m_rewardLabel.gameObject.SetActive(m_rewardText.gameObject.activeInHierarchy);
		m_rewardText.SetText("<img=premium/>" + premiumCurrencyMin.CurrencyToString(0));
	}

	/// <summary>
	/// Builds the single format argument for the description from the bound mission's Values entry
	/// at its current reward index. For UpgradeLocation that number is cast to a generator rarity
	/// and translated; otherwise it goes through CurrencyToString.
	/// </summary>
	private string[] GetParameters(Mission mission) {
		string[] text = new string[1];
		if (mission.Definition.MissionType == MissionDefinition.Type.UpgradeLocation) {
			var val = m_mission.Definition.Values[m_mission.CurrentRewardIndex];
			text[0] = Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetCurrencyGeneratorRarity((Clicker.Core.CurrencyGeneratorRarity)val));
		}
		else {
			var val = m_mission.Definition.Values[m_mission.CurrentRewardIndex];
			text[0] = val.CurrencyToString(0);
		}
		return text;
	}

	public void Populate() {
		m_nameText.SetLocalisedText(LocalisationStrings.GetMissionName(mission.Definition.ID));
		m_descriptionText.SetLocalisedText(LocalisationStrings.GetMissionDescription(mission.Definition.ID), GetParameters(mission));
		// Stars beyond TotalStages are hidden. The activation set here is replaced by the final
		// loop, which activates one star per collected reward, e.g. three stages with one
		// collected reward shows three stars with only the first lit.
		for (int i = 0; i < m_starList.Length; i++) {
			m_starList[i].gameObject.SetActive(i < mission.TotalStages);
			m_starList[i].SetActivated(i < mission.CurrentStageIndex);
		}
		PopulateRewards(mission);
		var nextMissionProgress = mission.NextThreshold();
		var progressThreshold = nextMissionProgress.CurrencyToString(0);
		if (mission.IsCompleted) {
			m_progressText.SetText($"{progressThreshold}/{progressThreshold}");
			m_progressImage.fillAmount = 1f;
		}
		else {
			// Progress is floored before both text and fill, e.g. 37.8 against a threshold of 100
			// gives "37/100" and a fill of 0.37.
			var currentMissionProgress = System.Math.Floor(mission.CurrentStageProgress());
			var currentProgressText = currentMissionProgress.CurrencyToString(0);
			m_progressText.SetText($"{currentProgressText}/{progressThreshold}");
			m_progressImage.fillAmount = (float)(currentMissionProgress / nextMissionProgress);
		}
		for (var i = 0; i < m_starList.Length; i++) {
			var isActivated = i < m_mission.CollectedRewardCount();
			m_starList[i].SetActivated(isActivated);
		}
	}

	public void CollectButtonPressed() {
		// The row redraws only when the manager reports a successful claim, while the analytics
		// event is sent on every press.
		if (ManagerCollection.Get<MissionManager>().CollectReward(mission)) {
			ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_MissionRewardClaim);
			Populate();
		}

		CTAAnalyticGenerator.SendMissionsCollectEvent(CTAAnalyticGenerator.CountType.Conversion);
	}
}
