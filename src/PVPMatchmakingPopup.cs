/*
 * Runs the matchmaking popup, which opens on the searching animation and switches to a matchup
 * page showing both players. Populate fills each Challenger group with faction banner,
 * subscription badge, name, ID, power, rank and level emblem. It then starts a coroutine that
 * speeds up the searching animation and reveals the matchup page once it finishes. Back presses
 * are ignored until the animation-complete callback has set m_animationCompleted. The Show*
 * methods only play sounds.
 */
using System;
using System.Collections;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class PVPMatchmakingPopup : Popup, IAnimationStateCompleteListener
{
	[Serializable]
	private class Challenger
	{
		public Text nameText;

		public SmartText melrilorId;

		public SmartText powerLevel;

		public Text rank;

		public Image badge;

		public GameObject subscription;

		public FactionVisualElement.Pair[] factionBanners;

		/// <summary>
		/// Activates only the banner whose faction matches and deactivates every other one.
		/// </summary>
		public void HideAllFactionsExcept(Faction faction)
		{
			foreach (FactionVisualElement.Pair pair in factionBanners)
			{
				pair.element.SetActive(faction == pair.faction);
			}
		}
	}

	[SerializeField]
	private PVPMatchmakingAnim m_searchingPage;

	[SerializeField]
	private GameObject m_matchupPage;

	[Header("Matchup")]
	[SerializeField]
	private Challenger player;

	[SerializeField]
	private Challenger opponent;

	[SerializeField]
	private Sprite[] m_levelEmblems;

	/// <summary>
	/// Becomes true only in OnAnimationComplete, and gates BackPressed.
	/// </summary>
	private bool m_animationCompleted;

	/// <summary>
	/// Resets to the searching state each time the popup is enabled, so a reused popup never opens
	/// straight onto an old matchup.
	/// </summary>
	public void OnEnable()
	{
		m_searchingPage.Show();
		m_matchupPage.Hide();
	}

	/// <summary>
	/// The opponent parameter hides the field of the same name, so this.opponent refers to the UI
	/// group and opponent refers to the leaderboard entry.
	/// </summary>
	public void Populate(PvPRaidSetup setup, LeaderboardEntry opponent)
	{
		player.HideAllFactionsExcept(SingletonInstance<FactionsManager>.Instance.GetFaction());
		this.opponent.HideAllFactionsExcept(SingletonInstance<FactionsManager>.Instance.GetRaidFaction());
		SubscriptionManager subscriptionManager = ManagerCollection.Get<SubscriptionManager>();
		player.subscription.SetActive(subscriptionManager.AnyAreActive);
		this.opponent.subscription.SetActive(opponent.IsSubscriber);
		int localPlayerCurrentRank = LeaderboardEventManagerUtilities.GetLocalPlayerCurrentRank();
		if (string.IsNullOrEmpty(opponent.alias))
		{
			this.opponent.nameText.SetText(MelriLor.Core.Singleton<Localisation>.Instance.Translate("PVP_ANONYMOUS"));
		}
		else
		{
			this.opponent.nameText.SetText(opponent.alias);
		}
		// The local name comes from the stored PvP name, falling back to the translated default.
		player.nameText.SetText(KeyValueStorage.GetValue("dojo.pvp.name", MelriLor.Core.Singleton<Localisation>.Instance.Translate("NAME_MANAGER")));
		long pCubedId = App.LoadedPCubedID;
		// An ID of zero or less leaves the ID label empty, and the same rule applies to the
		// opponent.
		if (pCubedId > 0)
		{
			player.melrilorId.text = "MelriLor Plus ID: " + pCubedId;
		}
		else
		{
			player.melrilorId.text = string.Empty;
		}
		if (opponent.id > 0)
		{
			this.opponent.melrilorId.text = "MelriLor Plus ID: " + opponent.id.ToString();
		}
		else
		{
			this.opponent.melrilorId.text = string.Empty;
		}
		int powerMultiplier = 1;
		PlayerLevel playerLevel = ManagerCollection.Get<PlayerLevel>();
		// Only the player's power is scaled. For example, a power of 100 with a multiplier of 2
		// shows 300, while the opponent's power is shown as given.
		powerMultiplier += playerLevel.AttackDamageMultiplier;
		player.powerLevel.text = string.Format("<img=power_level/> {0}", (setup.AttackerPowerLevel * powerMultiplier).ToStringStandard());
		this.opponent.powerLevel.text = string.Format("<img=power_level/> {0}", setup.OpponentPowerLevel.ToStringStandard());
		// A rank of -1 shows the no-rank text instead of "#-1".
		if (localPlayerCurrentRank != -1)
		{
			player.rank.text = string.Format("#{0}", localPlayerCurrentRank.ToStringStandard());
		}
		else
		{
			player.rank.text = MelriLor.Core.Singleton<Localisation>.Instance.Translate("PVP_HUB_NORANK");
		}
		this.opponent.rank.text = string.Format("#{0}", opponent.rank.ToStringStandard());
		int level = playerLevel.DetermineLevel();
		// Level 1 maps to emblem 0, and any level beyond the array uses the last emblem.
		int playerEmblemIndex = Mathf.Clamp(level - 1, 0, m_levelEmblems.Length - 1);
		player.badge.sprite = m_levelEmblems[playerEmblemIndex];
		int opponentLevelIndex = opponent.u.level - 1;
		int opponentEmblemIndex = Mathf.Clamp(opponentLevelIndex, 0, m_levelEmblems.Length - 1);
		this.opponent.badge.sprite = m_levelEmblems[opponentEmblemIndex];
		StartCoroutine(TransitionToMatchMade());
	}

	private IEnumerator TransitionToMatchMade()
	{
		// Runs the searching animation at three times its speed so the match reveal comes sooner.
		m_searchingPage.SetSpeed(3f);
		yield return new WaitUntil(() => m_searchingPage.IsComplete);
		m_matchupPage.Show();
	}

	public void OkayButtonPressed()
	{
		Close();
	}

	public override void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		m_animationCompleted = true;
	}

	public override bool BackPressed()
	{
		if (IsOpen && m_animationCompleted)
		{
			OkayButtonPressed();
		}
		// Always reports the back press as handled, even when it does not close the popup.
		return true;
	}

	public void ShowMatchupOpponent()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidMatchUp);
	}

	public void ShowMatchupTopBanner()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Matchmaking_TopBanner_Clan);
	}

	public void ShowMatchupBottomBanner()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Matchmaking_BottomBanner_Clan);
	}

	public void ShowMatchupVersus()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.Matchmaking_popup);
	}
}
