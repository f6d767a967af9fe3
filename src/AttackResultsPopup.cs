/*
 * Shows the end-of-raid summary for a PvP attack. Populate takes the local and remote results
 * built by PvPAttackResult.GetPlayerResults and compares the two scores against the
 * generator-group size to pick the title, the win, lose or draw panel, the prestige or payoff
 * panel, the key and point labels and the survivor labels. It also starts the PlaySounds
 * coroutine, which plays a result sting before switching the music. Because Result is a struct
 * passed by value, filling in local.Name here changes only this method's copy, not the caller's.
 */
using System;
using System.Collections;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed.Services;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class AttackResultsPopup : Popup
{
	[Serializable]
	private class PlayerNameGroup
	{
		/// <summary>
		/// Filled with the player's display name.
		/// </summary>
		public Text playerName;

		/// <summary>
		/// Shown only when that side has an active subscription.
		/// </summary>
		public GameObject subsIcon;
	}

	[SerializeField]
	private Text m_versusText;

	[SerializeField]
	private PlayerNameGroup m_player;

	[SerializeField]
	private PlayerNameGroup m_opponent;

	[SerializeField]
	private Text m_resultTitle;

	[SerializeField]
	private MonsterCollectionDungeonBanner m_locationBanner;

	[SerializeField]
	private GameObject m_winParent;

	[SerializeField]
	private GameObject m_loseParent;

	[SerializeField]
	private GameObject m_drawParent;

	[SerializeField]
	private GameObject m_prestigeEarnedParent;

	[SerializeField]
	private GameObject m_payoffParent;

	[SerializeField]
	private SmartText m_prestigeGainedText;

	[SerializeField]
	private Text m_keysEarnedText;

	[SerializeField]
	private Text m_pointsText;

	[SerializeField]
	private Text m_pointsLostText;

	[SerializeField]
	private GameObject m_continueWithoutKeysButton;

	[SerializeField]
	private GameObject m_continueWithKeysButton;

	[SerializeField]
	private GameObject m_withKeysParent;

	[SerializeField]
	private GameObject m_pointsOnlyParent;

	/// <summary>
	/// Every label in this array receives the same survivor text.
	/// </summary>
	[SerializeField]
	private Text[] m_employeesSurvived;

	/// <summary>
	/// Hidden together when no employees survived.
	/// </summary>
	[SerializeField]
	private GameObject[] m_employeesSurvivedParents;

	public void Populate(PVPResultPlayerPopulator.Result local, PVPResultPlayerPopulator.Result remote)
	{
		// Prefers the online account alias over the name carried in the result, which
		// GetPlayerResults leaves empty for the local side.
		UserService pCubedService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();
		if (pCubedService != null && pCubedService.CurrentUser != null)
		{
			local.Name = pCubedService.CurrentUser.Alias;
		}
		// Covers both a missing service or user and an empty alias.
		if (string.IsNullOrEmpty(local.Name))
		{
			local.Name = MelriLor.Core.Singleton<Localisation>.Instance.Translate("NAME_MANAGER");
		}
		m_versusText.SetLocalisedTextParams(local.Name, remote.Name);
		m_player.playerName.text = local.Name;
		m_player.subsIcon.SetActive(local.IsSubscribed);
		m_opponent.playerName.text = remote.Name;
		m_opponent.subsIcon.SetActive(remote.IsSubscribed);
		Clicker.Core.CurrencyGeneratorManager currencyGeneratorManager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
		// The scores of both sides add up to this group size, so half of it marks an even split.
		int maxGeneratorsPerGroup = currencyGeneratorManager.MaxGeneratorsPerGroup;
		// Integer division: with 6 the midpoint is 3, and with 5 it is 2.
		int midpointScore = maxGeneratorsPerGroup / 2;
		string resultTitleKey = string.Empty;
		// Order matters, because a full score must be caught before the midpoint and
		// above-midpoint tests. With 6 generators: 6 gives RESULT_1, 3 gives RESULT_3, 4 or 5 give
		// RESULT_2, 0 gives RESULT_5, and 1 or 2 give RESULT_4.
		if (local.Score == maxGeneratorsPerGroup)
		{
			resultTitleKey = "PVP_ATTACK_RESULT_1";
		}
		else if (local.Score == midpointScore)
		{
			resultTitleKey = "PVP_ATTACK_RESULT_3";
		}
		else if (local.Score > midpointScore)
		{
			resultTitleKey = "PVP_ATTACK_RESULT_2";
		}
		else if (local.Score == 0)
		{
			resultTitleKey = "PVP_ATTACK_RESULT_5";
		}
		else
		{
			resultTitleKey = "PVP_ATTACK_RESULT_4";
		}
		m_resultTitle.SetLocalisedText(resultTitleKey);
		m_locationBanner.Initialise(remote.Location);
		// Exactly one of the three outcome panels is left visible. A draw plays the same sound as
		// a loss.
		if (local.Score == remote.Score)
		{
			m_winParent.Hide();
			m_loseParent.Hide();
			m_drawParent.Show();
			StartCoroutine(PlaySounds(SFXAudioKey.RaidAIDefeat));
		}
		else if (local.Score > remote.Score)
		{
			m_winParent.Show();
			m_loseParent.Hide();
			m_drawParent.Hide();
			StartCoroutine(PlaySounds(SFXAudioKey.RaidAIVictory));
		}
		else
		{
			m_winParent.Hide();
			m_loseParent.Show();
			m_drawParent.Hide();
			StartCoroutine(PlaySounds(SFXAudioKey.RaidAIDefeat));
		}
		bool canEarnMoreKeys = ManagerCollection.Get<EnergyManager>().CanEarnMoreKeys();
		// These two panels are mutually exclusive, one for when more keys can be earned and one
		// for when only points apply.
		m_withKeysParent.SetVisible(canEarnMoreKeys);
		m_pointsOnlyParent.SetActive(!canEarnMoreKeys);
		// A score of zero shows the plain continue button, and any positive score shows the keys
		// button instead.
		bool hasScore = local.Score > 0;
		m_continueWithoutKeysButton.SetVisible(!hasScore);
		m_continueWithKeysButton.SetVisible(hasScore);
		double lastPVPRaidPrestigeEarnAmount = ManagerCollection.Get<PrestigeManager>().GetLastPVPRaidPrestigeEarnAmount();
		// Prestige is shown only for a win with at least 1 prestige earned while keys can still be
		// earned. Otherwise the payoff panel takes its place.
		if (local.Score <= remote.Score || lastPVPRaidPrestigeEarnAmount < 1.0 || !canEarnMoreKeys)
		{
			m_prestigeGainedText.Hide();
			m_prestigeEarnedParent.Hide();
			m_payoffParent.Show();
		}
		else
		{
			m_prestigeEarnedParent.Show();
			m_prestigeGainedText.Show();
			m_payoffParent.Hide();
			m_prestigeGainedText.SetText("<img=prestige/> " + NumberFormatterExtensions.CurrencyToString(lastPVPRaidPrestigeEarnAmount));
		}
		// For example, a score of 4 shows as "+4".
		m_keysEarnedText.SetText("+" + local.Score.ToStringStandard());
		// Picks the singular translation key only for exactly 1 point. Both labels receive the
		// same text.
		if (local.Score == 1)
		{
			m_pointsText.SetText(MelriLor.Core.Singleton<Localisation>.Instance.TranslateWithParameter("PVP_POINT_SINGULAR", local.Score.ToStringStandard()));
			m_pointsLostText.SetText(MelriLor.Core.Singleton<Localisation>.Instance.TranslateWithParameter("PVP_POINT_SINGULAR", local.Score.ToStringStandard()));
		}
		else
		{
			m_pointsText.SetText(MelriLor.Core.Singleton<Localisation>.Instance.TranslateWithParameter("PVP_POINT_MULTIPLE", local.Score.ToStringStandard()));
			m_pointsLostText.SetText(MelriLor.Core.Singleton<Localisation>.Instance.TranslateWithParameter("PVP_POINT_MULTIPLE", local.Score.ToStringStandard()));
		}
		// The survivor section is optional in the prefab, so with no labels assigned the method
		// ends here.
		if (m_employeesSurvived == null || m_employeesSurvived.Length <= 0)
		{
			return;
		}
		// For example, 5 sent with 3 casualties gives 2 survivors, which uses PVP_POINT_MULTIPLE
		// with "2".
		int survivors = local.TotalSent - local.Casualties;
		// When nobody survived, the survivor parents are hidden instead of showing a zero count,
		// but only if those parents are assigned.
		if (survivors == 0 && m_employeesSurvivedParents != null && m_employeesSurvivedParents.Length > 0)
		{
			for (int i = 0; i < m_employeesSurvivedParents.Length; i++)
			{
				m_employeesSurvivedParents[i].Hide();
			}
			return;
		}
		string survivorsText = survivors.ToStringStandard();
		string key = (survivors != 1) ? "PVP_POINT_MULTIPLE" : "PVP_POINT_SINGULAR";
		string survivorsLabel = MelriLor.Core.Singleton<Localisation>.Instance.TranslateWithParameter(key, survivorsText);
		for (int j = 0; j < m_employeesSurvived.Length; j++)
		{
			m_employeesSurvived[j].SetText(survivorsLabel);
		}
	}

	private IEnumerator PlaySounds(SFXAudioKey summarySound)
	{
		ManagerCollection.Get<MusicManager>().StopCurrentSong();
		ManagerCollection.Get<SoundManager>().PlaySoundType(summarySound);
		// Uses real time, so the two-second pause still runs when Time.timeScale is changed.
		yield return new WaitForSecondsRealtime(2f);
		ManagerCollection.Get<MusicManager>().PlayMusic(MusicKey.PVPPopup, 0f, MusicKey.NotPlaying);
	}

	public void OkayButtonPressed()
	{
		Close();
	}
}
