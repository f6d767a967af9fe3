/*
 * Debug menu tab for audits and the leaderboard event. Each frame it shows the seconds until the
 * next audit and the current event's end time, name, rank, tier, score and ID. Its buttons force
 * and start an audit at a typed location and sequence index, step those indices, add or reset XP,
 * claim the current tier's reward and run match-making as a coroutine. The three input fields are
 * saved and loaded under the DebugRaiding key.
 */
using Clicker.Core;

using MelriLor.CloudSave;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class DebugRaidingScreen : DebugMenuTab
{
	private const string DEFAULT_VALUE = "Default";

	[SerializeField]
	private Popup m_popup;

	[SerializeField]
	private Text m_nextRaidText;

	[SerializeField]
	private Text m_lbExpiryText;

	[SerializeField]
	private Text m_lbNameText;

	[SerializeField]
	private Text m_lbTierText;

	[SerializeField]
	private Text m_lbRankText;

	[SerializeField]
	private Text m_lbScoreText;

	[SerializeField]
	private Text m_lbEventIDText;

	[SerializeField]
	private Text m_lastMatchedText;

	[SerializeField]
	private Text m_playerStatText;

	[SerializeField]
	private Text m_matchedOpponentText;

	[SerializeField]
	private Text m_matchingStepText;

	[SerializeField]
	private Text m_consideredRankRangeText;

	[SerializeField]
	private DebugMatchMakingItem m_matchMakingElementTemplate;

	[SerializeField]
	private Transform m_matchMakingContainer;

	[SerializeField]
	private InputField m_locationIndexInput;

	[SerializeField]
	private InputField m_sequenceIndexInput;

	[SerializeField]
	private InputField m_xpAmountInput;

	[SerializeField]
	private DKCButton m_generateMonstersInEmptyDungeonsToggle;

	[SerializeField]
	private DKCButton m_sendDefenseResultsToSelf;

	[SerializeField]
	private DKCButton m_matchAgainstSelfToggle;

	private List<DebugMatchMakingItem> m_matchMakingItems = new List<DebugMatchMakingItem>();

	private void Start()
	{
		RefreshGenerateMonstersInEmptyDungeons();

		RefreshGenerateMonstersInEmptyDungeons();

		RefreshMatchAgainstSelfToggle();

		RefreshSendDefenseResultsToSelf();

		RefreshMatchMaking();
	}

	private void Update()
	{
		int currentEnvID = EnvironmentManager.CurrentEnvironmentIndex;
		double timeTillNextRaid = ManagerCollection.Get<AuditManager>().SecondsRemainingBeforeNextAudit;
		// A negative remaining time shows as '-'. Otherwise N0 rounds to whole seconds with the
		// current culture's group separator, so 1234.6 shows as '1,235s' in English.
		if( timeTillNextRaid >= 0 ) {
			m_nextRaidText.text = string.Format( "{0:N0}s", timeTillNextRaid );
		} else {
			m_nextRaidText.text = "-";
		}

		LeaderboardEventManager eventManager = ManagerCollection.Get<LeaderboardEventManager>();
		TopEmployeeEvent currentEvent = eventManager.CurrentEvent;
		if (currentEvent != null)
		{
			// The event end is held as a timestamp and converted to a DateTime before being shown
			// in local time.
			DateTime dateTime = DKCTime.ToDateTime(currentEvent.EndTimestamp);
			m_lbExpiryText.text = dateTime.LocalLongDateTimeString();
			m_lbNameText.text = currentEvent.LeaderboardName;
			m_lbRankText.text = eventManager.UserScore.rank.ToString();
			m_lbTierText.text = eventManager.UserScore.Tier.ToString();
			m_lbScoreText.text = eventManager.UserScore.score.ToString();
			m_lbEventIDText.text = eventManager.CurrentEventID.ToString();
		}
		else
		{
			// With no event, the event ID text keeps whatever it showed last.
			m_lbExpiryText.text = "No Tournament Active";
			m_lbNameText.text = "No Tournament Active";
			m_lbRankText.text = "-";
			m_lbTierText.text = "-";
			m_lbScoreText.text = "-";
		}
	}

	/// <summary>
	/// Both inputs go through int.Parse, so a non-numeric entry throws before anything is forced.
	/// The environment is set before its sequence index; then the audit starts and the popup
	/// closes.
	/// </summary>
	public void StartRaid()
	{
		AuditManager raidManager = ManagerCollection.Get<AuditManager>();

		raidManager.ForceSetNextAuditEnvironment( int.Parse( m_locationIndexInput.text ) );
		raidManager.ForceSetAuditIndexForEnvironment( int.Parse( m_locationIndexInput.text ), int.Parse( m_sequenceIndexInput.text ) );

		raidManager.StartAudit();

		m_popup.Close();
	}

	/// <summary>
	/// Keeps the location index between -1 and MaxGeneratorGroups. At 5 with a maximum of 5,
	/// incrementing stays at 5; at -1, decrementing stays at -1.
	/// </summary>
	public void ChangeLocationIndex( bool increment )
	{
		int current = int.Parse( m_locationIndexInput.text );

		if( increment ) {
			CurrencyGeneratorManager manager = ManagerCollection.Get<CurrencyGeneratorManager>();
			current = Mathf.Min( current + 1, manager.MaxGeneratorGroups );
		} else {
			current = Mathf.Max( current - 1, -1 );
		}

		m_locationIndexInput.text = current.ToString();
	}

	/// <summary>
	/// Only the lower bound of -1 is enforced; incrementing has no upper limit.
	/// </summary>
	public void ChangeSequenceIndex( bool increment )
	{
		int sequenceIndex = int.Parse( m_sequenceIndexInput.text );

		if( increment ) {
			sequenceIndex++;
		} else {
			sequenceIndex = Mathf.Max( sequenceIndex - 1, -1 );
		}

		m_sequenceIndexInput.text = sequenceIndex.ToString();
	}

	private void RefreshGenerateMonstersInEmptyDungeons()
	{
	}

	public void ToggleGenerateMonstersInEmptyDungeons()
	{
	}

	private void RefreshSendDefenseResultsToSelf()
	{
	}

	public void ToggleSendDefenseResultsToSelf()
	{
	}

	public void SendFakeAttackResult( int score )
	{
	}

	public void ToggleMatchAgainstSelf()
	{
	}

	private void RefreshMatchAgainstSelfToggle()
	{
	}

	/// <summary>
	/// Any typed integer is passed on, including a negative one; text that isn't an integer makes
	/// int.Parse throw.
	/// </summary>
	public void AddXP()
	{
		var playerLevel = ManagerCollection.Get<PlayerLevel>();

		int amount = int.Parse( m_xpAmountInput.text );
		playerLevel.AddXP( amount );
	}

	public void ResetXP()
	{
		ManagerCollection.Get<PlayerLevel>().ResetXP();
	}

	public void ClaimLeaderboardReward()
	{
		LeaderboardEventManager lddr = ManagerCollection.Get<LeaderboardEventManager>();
		if (lddr.CurrentEvent == null)
		{
			DKCLog.Error("No leaderboard active. No Reward to claim =D");
			return;
		}

		string rewardCode = String.Empty;
		// Tiers 1 to 4 map to reward codes. Tier 0 means the player is not ranked, and any other
		// tier is logged as unknown; both cases return before the popup closes.
		switch (lddr.CurrentTier)
		{
			case 0:
				DKCLog.Error("Currently not on the leaderboard. No Reward to claim =D");
				return;
			case 1:
				rewardCode = "pvp_tier_1_event";
				break;
			case 2:
				rewardCode = "pvp_tier_2_event";
				break;
			case 3:
				rewardCode = "pvp_tier_3_event";
				break;
			case 4:
				rewardCode = "pvp_tier_4_event";
				break;
			default:
				DKCLog.Error("Unknown Tier for manager: " + lddr.CurrentTier);
				return;
		}

		m_popup.Close();
		// The event ID, tier and rank all come from the same manager instance read above.
		ManagerCollection.Get<LeaderboardEventManager>().ProcessLeaderboardReward(rewardCode,
			lddr.CurrentEventID,
			lddr.CurrentTier,
			lddr.UserScore.rank );
	}

	public void MatchMakeButtonPressed()
	{
		StartCoroutine(MatchMakeCoroutine());
	}

	/// <summary>
	/// RefreshMatchMaking runs only after the yielded match-making operation has finished.
	/// </summary>
	IEnumerator MatchMakeCoroutine()
	{
		LeaderboardEventManager lddr = ManagerCollection.Get<LeaderboardEventManager>();
		yield return ManagerCollection.Get<PVPAttackRaidManager>().MatchMakeNewOpponent(lddr.CurrentEventID);
		RefreshMatchMaking();
	}

	private void RefreshMatchMaking()
	{
	}

	private string GetLeaderboardEntryString(LeaderboardEntry entry)
	{
		// When entry.u is null, the level column shows 'null' and the monster count shows 'bot'.
		return string.Format("{0}:\n\tTier {1}\n\tRank {2}\n\tUser Level {3}\n\tScore {4}\n\tID {5}\n\tBotType {6}\n\tPower Level {7}\n\tMonsters In Dungeon: {8}", entry.alias, entry.Tier, entry.rank, entry.u == null ? "null" : entry.u.level.ToString(), entry.score, entry.id, entry.bot_type.ToString(), entry.power_level, entry.u == null ? "bot" : entry.u.mon.Count.ToString());
	}

	public override void SaveProfile()
	{
		// Clears the stored dictionary, writes the three input texts, and then FinishBulk closes
		// the bulk update.
		DictionaryValue values = KeyValueStorage.GrabDictionary( "DebugRaiding" );
		values.BulkClear();
		values.BulkSet( "Location", m_locationIndexInput.text );
		values.BulkSet( "Sequence", m_sequenceIndexInput.text );
		values.BulkSet( "XpAmount", m_xpAmountInput.text );
		values.FinishBulk();
	}

	public override void LoadProfile()
	{
		DictionaryValue values;
		// If nothing was saved, the inputs keep their current text. Each key is read with '0'
		// passed to SafeGet as the fallback.
		if( KeyValueStorage.TryGetKeyValue<DictionaryValue>( "DebugRaiding", out values ) ) {
			m_locationIndexInput.text = values.SafeGet<string>( "Location", "0" );
			m_sequenceIndexInput.text = values.SafeGet<string>( "Sequence", "0" );
			m_xpAmountInput.text = values.SafeGet<string>( "XpAmount", "0" );
		}
	}


}
