/*
 * Builds analytics events from game activity and sends each through the Analytics layer, logging
 * it with TrackingHelper. Most events get overall counters appended by TrackingHelper.AddOveralls.
 * Raid, prestige, video, area and XP events reach it through manager callbacks subscribed in
 * Initialise; purchase, choice, revive and session events come from static calls made elsewhere.
 * Funnel events go through the serialized FunnelData, whose per-funnel current index only moves
 * forward, so each funnel step is sent at most once per stored index. A PvP raid's end event is
 * held back in a static field until FirePvpRaidScoreUpdated sends it.
 */
using Fabric.Crashlytics;
using MelriLor;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Store;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Tracking : Singleton<Tracking>, IInitialised
{
	/// <summary>
	/// Sent by name through ToString as the ProgressionType field of a Progress event, and passed
	/// to TrackingHelper to filter repeats.
	/// </summary>
	public enum ProgressionType
	{
		Environments,
		Rooms,
		Prestiges,
		Missions,
		Relics,
		PlayerLevel,
		LTECards
	}

	/// <summary>
	/// Values start at 1 and are used directly as RateGame funnel step indices, so their order is
	/// the order the funnel must advance in.
	/// </summary>
	public enum RateGameStates
	{
		PreRateGamePopup = 1,
		ClicksThumbsUp,
		SeesRateGame,
		OptsToRateGame,
		RatesGame
	}

	public enum EnableNotifications
	{
		PresentedWithDialog = 1,
		EnablesNotifications,
		NotificationsEnabled
	}

	/// <summary>
	/// Values 1 to 5 are funnel step indices shared by several button-style funnels;
	/// ButtonActionSucceeds (4) is promoted to 5 by SendButtonActionEvent when step 4 was already
	/// reached.
	/// </summary>
	public enum Button
	{
		AbleToAccessButton = 1,
		AccessedScreenWithButton,
		PressesButton,
		ButtonActionSucceeds,
		ButtonActionSucceedsSecondTime
	}

	/// <summary>
	/// Static, so the user-info event and the manager subscriptions in Initialise happen once per
	/// process even if the component is recreated.
	/// </summary>
	private static bool s_initialized = false;

	/// <summary>
	/// Holds a PvP LevelEnd event built by RaidEnd until FirePvpRaidScoreUpdated sends and clears
	/// it; a later PvP raid end replaces any event still held.
	/// </summary>
	private static AnalyticEvent s_cachedPvpRaidEvent = null;

	/// <summary>
	/// Holds the funnel definitions and each one's current step; SendFunnelEvent reads and advances
	/// those steps.
	/// </summary>
	[SerializeField]
	private FunnelData m_funnelData;

	public Tracking()
	{
	}

	/// <summary>
	/// The first instance to wake claims the singleton slot; any later duplicate destroys its own
	/// GameObject and leaves the existing instance in place.
	/// </summary>
	public void Awake()
	{
		if (Singleton<Tracking>.s_instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		Singleton<Tracking>.s_instance = this;
	}

	/// <summary>
	/// Runs its body only on the first call: sends the user-info event with user and advertising
	/// IDs, hooks the handlers onto the managers, then sends the initial funnel steps.
	/// </summary>
	public void Initialise()
	{
		if (!Tracking.s_initialized)
		{
			AnalyticEvent analyticEvent = Analytics.UserInfoEvent();
			TrackingHelper.AddUserId(analyticEvent);
			TrackingHelper.AddAdvertisingID(analyticEvent);
			Analytics.Send(analyticEvent);
			TrackingHelper.LogEvent(analyticEvent);
			Tracking.s_initialized = true;
			// RaidStart, RaidEnd and HandleXpAdded are static, so they are subscribed without an
			// instance target; the others are bound to this instance.
			ManagerCollection.Get<RaidManager>().OnRaidStarted += new Action<Raid>(Tracking.RaidStart);
			ManagerCollection.Get<RaidManager>().OnRaidEnded += new Action<Raid>(Tracking.RaidEnd);
			ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += new Action(this.Prestige);
			ManagerCollection.Get<AdvertisingManager>().OnPostVideoCompleted += new Action(this.IVICompleted);
			ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated += new Action<IGameAreaState>(this.OnAreaUnlocked);
			ManagerCollection.Get<PlayerLevel>().XpAdded += new Action<PlayerLevel>(Tracking.HandleXpAdded);
			// Called after the subscriptions and after the user-info event, so funnel data is
			// loaded from prefs before any handler can send a funnel step.
			this.SendInitialFunnelEvents();
		}
	}

	/// <summary>
	/// Removing a freshly built delegate works because delegate equality compares target and
	/// method, so each line undoes the matching subscription in Initialise.
	/// </summary>
	public void Shutdown()
	{
		ManagerCollection.Get<RaidManager>().OnRaidStarted -= new Action<Raid>(Tracking.RaidStart);
		ManagerCollection.Get<RaidManager>().OnRaidEnded -= new Action<Raid>(Tracking.RaidEnd);
		ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= new Action(this.Prestige);
		ManagerCollection.Get<AdvertisingManager>().OnPostVideoCompleted -= new Action(this.IVICompleted);
		ManagerCollection.Get<GameAreaManager>().OnGameAreaUpdated -= new Action<IGameAreaState>(this.OnAreaUnlocked);
		ManagerCollection.Get<PlayerLevel>().XpAdded -= new Action<PlayerLevel>(Tracking.HandleXpAdded);
	}

	/// <summary>
	/// Returns without sending when no Tracking instance exists; otherwise sends LevelStart with
	/// environment, per-environment start count and both power levels.
	/// </summary>
	public static void RaidStart(Raid raid)
	{
		if (!Singleton<Tracking>.Exists)
		{
			return;
		}
		AnalyticEvent analyticEvent = Analytics.Event("LevelStart");
		TrackingHelper.AddRaidType(analyticEvent, raid);
		// Incremented before being read on the LevelIndex line, so the reported index already
		// counts this start.
		TrackingHelper.IncrementOvRaidStartsThisEnvironment(raid);
		analyticEvent.Add<int>("WorldIndex", raid.Environment.Index);
		analyticEvent.Add<int>("LevelIndex", TrackingHelper.GetOvRaidStartsThisEnvironment(raid));
		analyticEvent.Add<int>("EnemyPower", Tracking.GetOpponentPowerLevel(raid));
		analyticEvent.Add<int>("PlayerPower", Tracking.GetPlayerPowerLevel(raid));
		analyticEvent.Add<string>("PVPRaid", (!raid.IsPvP()) ? "false" : "true");
		// Faction fields are only added for PVPRaid instances; the PVPRaid flag above comes from
		// IsPvP instead.
		if (raid is PVPRaid)
		{
			analyticEvent.Add<string>("EnemyPvPFaction", Tracking.GetOpponentFaction(raid));
			analyticEvent.Add<string>("FirstPlaceFaction", Tracking.GetFactionAtRank(1));
			analyticEvent.Add<string>("SecondPlaceFaction", Tracking.GetFactionAtRank(2));
			analyticEvent.Add<string>("ThirdPlaceFaction", Tracking.GetFactionAtRank(3));
		}
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Non-PvP raids report the name TrackingHelper gives for Faction.Null.
	/// </summary>
	private static string GetOpponentFaction(Raid raid)
	{
		if (raid is PVPRaid)
		{
			PVPRaid pvpRaid = raid as PVPRaid;
			return TrackingHelper.GetFactionNames(pvpRaid.RaidSetup.OpponentFaction);
		}
		return TrackingHelper.GetFactionNames(Faction.Null);
	}

	/// <summary>
	/// Returns null when no SchoolRankManager is registered, so the faction fields can be null on
	/// RaidStart.
	/// </summary>
	private static string GetFactionAtRank(int place)
	{
		SchoolRankManager schoolRankManager = ManagerCollection.Get<SchoolRankManager>();
		if (schoolRankManager == null)
		{
			return null;
		}
		return TrackingHelper.GetFactionNames(schoolRankManager.GetFactionAtRank(place));
	}

	/// <summary>
	/// For PvP the opponent's power comes from the raid setup; otherwise the audit manager's raid
	/// level offset stands in as enemy power.
	/// </summary>
	private static int GetOpponentPowerLevel(Raid raid)
	{
		if (raid is PVPRaid)
		{
			PVPRaid pvpRaid = raid as PVPRaid;
			return pvpRaid.RaidSetup.OpponentPowerLevel;
		}
		return ManagerCollection.Get<AuditManager>().GetRaidLeveloffset();
	}

	/// <summary>
	/// Non-PvP player power is computed for the player's own audit defense at the raid's
	/// environment index and truncated to int.
	/// </summary>
	private static int GetPlayerPowerLevel(Raid raid)
	{
		if (raid is PVPRaid)
		{
			PVPRaid pvpRaid = raid as PVPRaid;
			return pvpRaid.RaidSetup.AttackerPowerLevel;
		}
		return (int)PowerLevel.CalculateForLocation(DefenseSetupType.OwnAuditDefense, raid.Environment.Index, Character.Side.Defense);
	}

	/// <summary>
	/// Builds LevelEnd; non-PvP events are sent at the end of this method, while PvP events are
	/// only cached and go out later through FirePvpRaidScoreUpdated.
	/// </summary>
	public static void RaidEnd(Raid raid)
	{
		if (!Singleton<Tracking>.Exists)
		{
			return;
		}
		AnalyticEvent analyticEvent = Analytics.Event("LevelEnd");
		// The event is cached before its fields are filled; because the field holds a reference,
		// everything added below still ends up in the cached event.
		if (raid.IsPvP())
		{
			Tracking.s_cachedPvpRaidEvent = analyticEvent;
		}
		TrackingHelper.AddRaidType(analyticEvent, raid);
		TrackingHelper.IncrementCounter(raid.IsPvP() ? TrackingStorage.OverallValue.NumPvPRaids : TrackingStorage.OverallValue.NumRaids);
		analyticEvent.AddInt("WorldIndex", raid.Environment.Index);
		analyticEvent.AddInt("LevelIndex", TrackingHelper.GetOvRaidStartsThisEnvironment(raid));
		// Stays empty for non-PvP raids, where no MonsterState field is added.
		string monsterState = string.Empty;
		if (raid.IsPvP())
		{
			List<Defender> defenders = ManagerCollection.Get<CharacterManager>().Defenders;
			List<Raider> aliveRaiders = raid.RaidingParty.AliveRaiders;
			List<Raider> deadRaiders = raid.RaidingParty.DeadRaiders;
			StringBuilder stringBuilder = new StringBuilder();
			// Writes one id:state pair per defender, comma separated, matching raiders by
			// Definition reference: 0 not owned, 1 owned and not in the party, 2 alive raider, 3
			// owned dead raider. With defenders A (owned, idle), B (not owned) and C (alive
			// raider) the field reads A:1,B:0,C:2.
			for (int i = 0; i < defenders.Count; i++)
			{
				if (i > 0)
				{
					stringBuilder.AppendFormat(",", new object[0]);
				}
				bool isOwned = defenders[i].IsOwned;
				bool isAliveRaider = false;
				for (int j = 0; j < aliveRaiders.Count; j++)
				{
					if (defenders[i].Definition == aliveRaiders[j].Definition)
					{
						isAliveRaider = true;
						break;
					}
				}
				bool isDeadRaider = false;
				if (!isAliveRaider)
				{
					for (int k = 0; k < deadRaiders.Count; k++)
					{
						if (defenders[i].Definition == deadRaiders[k].Definition)
						{
							isDeadRaider = true;
							break;
						}
					}
				}
				// The dead-raider loop is skipped when an alive match was found, so a defender
				// matching both lists counts as alive.
				bool isOwnedNotRaiding = isOwned && !isAliveRaider && !isDeadRaider;
				int state;
				// Ownership is checked first, so a defender that is not owned reports 0 even if it
				// matches a raider.
				if (!isOwned)
				{
					state = 0;
				}
				else if (isOwnedNotRaiding)
				{
					state = 1;
				}
				else if (isAliveRaider)
				{
					state = 2;
				}
				else
				{
					state = 3;
				}
				// Uses the Definition's ID, so two defenders with the same definition produce
				// repeated IDs.
				stringBuilder.AppendFormat("{0}:{1}", defenders[i].Definition.ID, state);
			}
			monsterState = stringBuilder.ToString();
			analyticEvent.Add<string>("MonsterState", monsterState);
			PVPRaid pvpRaid = raid as PVPRaid;
			if (pvpRaid != null)
			{
				analyticEvent.AddInt("EnemyLevel", pvpRaid.RaidSetup.OpponentLevel);
				analyticEvent.AddInt("PlayerLevel", pvpRaid.RaidSetup.AttackerLevel);
				FactionsManager factionsManager = ManagerCollection.Get<FactionsManager>();
				SchoolRankManager schoolRankManager = ManagerCollection.Get<SchoolRankManager>();
				analyticEvent.AddString("EnemyPvpFaction", TrackingHelper.GetFactionNames(factionsManager.GetRaidFaction()));
				analyticEvent.AddString("FirstPlaceFaction", TrackingHelper.GetFactionNames(schoolRankManager.GetFactionAtRank(1)));
				analyticEvent.AddString("SecondPlaceFaction", TrackingHelper.GetFactionNames(schoolRankManager.GetFactionAtRank(2)));
				analyticEvent.AddString("ThirdPlaceFaction", TrackingHelper.GetFactionNames(schoolRankManager.GetFactionAtRank(3)));
			}
		}
		analyticEvent.AddInt("EnemyPower", Tracking.GetOpponentPowerLevel(raid));
		analyticEvent.AddInt("PlayerPower", Tracking.GetPlayerPowerLevel(raid));
		analyticEvent.Add<int>("Score", raid.RoomIndexReached);
		analyticEvent.Add<int>("Looters", raid.PlayersRemainingAlive);
		analyticEvent.AddInt("Time", (int)raid.TimeElapsed);
		analyticEvent.Add<int>("Moves", raid.RaidingPartyHits);
		// PvP and campaign raids use different codes: PvP reports win 1, loss 0, forfeit 2;
		// campaign reports win 0, loss 1, and a Conflict win state 2.
		int resultCode = 0;
		if (raid.IsPvP())
		{
			resultCode = ((!raid.IsVictorious()) ? 0 : 1);
			// A forfeit overrides the win/loss result regardless of IsVictorious.
			if (ManagerCollection.Get<OnlineServiceManager>().AttackRaidManager.DidForfeit)
			{
				resultCode = 2;
			}
		}
		else
		{
			// Campaign codes are the reverse of the PvP ones for win and loss.
			resultCode = ((!raid.IsVictorious()) ? 1 : 0);
			if (raid.WinCondition == Raid.WinState.Conflict)
			{
				resultCode = 2;
			}
		}
		analyticEvent.AddInt("Result", resultCode);
		// Only campaign raids send here; the PvP event keeps waiting in the cache for its score
		// update.
		if (!raid.IsPvP())
		{
			TrackingHelper.AddOveralls(analyticEvent, true);
			Analytics.Send(analyticEvent);
			TrackingHelper.LogEvent(analyticEvent);
		}
	}

	/// <summary>
	/// Has no Tracking.Exists guard, unlike the raid and session senders; reports the current
	/// leaderboard event ID and the player's prize tier.
	/// </summary>
	public static void LTEEnd()
	{
		AnalyticEvent analyticEvent = new AnalyticEvent("LTEEnd");
		analyticEvent.Add<string>("LTEID", ManagerCollection.Get<LeaderboardEventManager>().CurrentEventID.ToString());
		analyticEvent.Add<string>("PrizeTier", Tracking.LTEGetPrizeTier());
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// The prize tier is the player's faction rank from SchoolRankManager, converted to text.
	/// </summary>
	private static string LTEGetPrizeTier()
	{
		SchoolRankManager schoolRankManager = ManagerCollection.Get<SchoolRankManager>();
		return schoolRankManager.GetFactionRank(ManagerCollection.Get<FactionsManager>().GetFaction()).ToString();
	}

	/// <summary>
	/// Does nothing unless a PvP LevelEnd is cached; adds overall counters at send time, so they
	/// reflect any changes since the raid ended, then clears the cache so the event goes out once.
	/// </summary>
	public static void FirePvpRaidScoreUpdated()
	{
		if (Tracking.s_cachedPvpRaidEvent != null)
		{
			TrackingHelper.AddOveralls(Tracking.s_cachedPvpRaidEvent, true);
			Analytics.Send(Tracking.s_cachedPvpRaidEvent);
			TrackingHelper.LogEvent(Tracking.s_cachedPvpRaidEvent);
			Tracking.s_cachedPvpRaidEvent = null;
		}
	}

	/// <summary>
	/// Clears every environment's raid-start count, so LevelIndex in RaidStart and RaidEnd starts
	/// again after a prestige.
	/// </summary>
	public void Prestige()
	{
		TrackingHelper.ResetOvRaidStartsAllEnvironments();
	}

	/// <summary>
	/// Returns without sending when no Tracking instance exists; the Coldboot flag comes from
	/// SessionTracking.
	/// </summary>
	public static void SessionStart()
	{
		if (!Singleton<Tracking>.Exists)
		{
			return;
		}
		AnalyticEvent analyticEvent = Analytics.Event("SessionStart");
		analyticEvent.Add<bool>("Coldboot", Singleton<SessionTracking>.Instance.IsColdBoot);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Returns without sending when no Tracking instance exists; time values from SessionTracking
	/// are truncated to whole seconds, except boot time, which is sent as a float.
	/// </summary>
	public static void SessionEnd()
	{
		if (!Singleton<Tracking>.Exists)
		{
			return;
		}
		AnalyticEvent analyticEvent = Analytics.Event("SessionEnd");
		analyticEvent.Add<int>("CourierCount", SingletonInstance<SessionStats>.Instance.CouriersSpawned);
		analyticEvent.Add<int>("CouriersTappedCount", SingletonInstance<SessionStats>.Instance.CouriersTapped);
		analyticEvent.AddInt("SecondsSinceLastSession", (int)Singleton<SessionTracking>.Instance.SecondsBetweenSessions);
		analyticEvent.AddInt("SecondsSinceStart", (int)Singleton<SessionTracking>.Instance.SecondsSinceSessionStart);
		analyticEvent.AddInt("MonsterAssignments", SingletonInstance<SessionStats>.Instance.MonstersAssigned);
		analyticEvent.AddInt("MonstersGained", SingletonInstance<SessionStats>.Instance.MonstersGained);
		analyticEvent.AddFloat("Boottime", (float)Singleton<SessionTracking>.Instance.SecondsToCompleteBoot);
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Sent once per completed post-video callback from AdvertisingManager, carrying only the
	/// overall counters.
	/// </summary>
	private void IVICompleted()
	{
		AnalyticEvent analyticEvent = Analytics.Event("IVICompleted");
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Skips values TrackingHelper reports as repeats, sends a Progress event, then stores the
	/// value so the same progress is filtered next time. Any exception is caught and recorded to
	/// Crashlytics and DKCLog, so callers such as XP and collection handlers never see it.
	/// </summary>
	public static void TrackProgress(Tracking.ProgressionType type, string progressId, int value)
	{
		try
		{
			if (!TrackingHelper.IsRepeatProgressEventAndThisMatters(type, value))
			{
				string validProgressSubType = TrackingHelper.GetValidProgressSubType(type, progressId, value);
				AnalyticEvent analyticEvent = Analytics.Event("Progress");
				analyticEvent.AddString("ProgressionType", type.ToString());
				analyticEvent.AddString("ProgressionSubType", validProgressSubType);
				analyticEvent.AddString("ProgressAchieved", value.ToString());
				TrackingHelper.AddOveralls(analyticEvent, true);
				Analytics.Send(analyticEvent);
				TrackingHelper.LogEvent(analyticEvent);
				// Stored only after a successful send, so a failure before this line leaves the
				// value eligible to be sent again.
				TrackingHelper.StoreProgressEvent(type, value);
			}
		}
		catch (Exception e)
		{
			// The exception's type name is part of the recorded title, so different exception
			// types are grouped separately.
			Crashlytics.RecordCustomException(string.Format("TrackProgressException ({0})", e.GetType().Name), e.Message, e.StackTrace);
			DKCLog.Exception(e);
		}
	}

	/// <summary>
	/// Linear search of the product's purchasing entries; the first entry with a matching
	/// identifier supplies the pricing, and pricing stays null when none matches.
	/// </summary>
	private static bool TryGetPricingForProduct(StoreProduct product, string productIdentifier, out IPurchaseInformation pricing)
	{
		bool result = false;
		pricing = null;
		int num = 0;
		while (num < product.ProductPurchasing.Count)
		{
			Purchasing purchasing = product.ProductPurchasing[num];
			if (purchasing.ProductIdentifier == productIdentifier)
			{
				pricing = purchasing.Pricing;
				result = true;
				break;
			}
			num++;
		}
		return result;
	}

	/// <summary>
	/// Unpacks the transaction and forwards its product, IDs, receipt and dictionary form to the
	/// full overload.
	/// </summary>
	public static void TrackPurchaseAnalytics(Transaction transaction, string details, string lteId, string pricingType, string subscriptionType)
	{
		Tracking.TrackPurchaseAnalytics(transaction.Product, transaction.ProductIdentifier, transaction.TransactionId, transaction.Receipt, details, lteId, pricingType, subscriptionType, transaction.ToDictionary());
	}

	/// <summary>
	/// Pricing is looked up in order: the purchasing entry matching the identifier, then the
	/// product's purchase information, then its default purchase information.
	/// </summary>
	public static void TrackPurchaseAnalytics(StoreProduct product, string productIdentifier, string transactionIdentifier, string receipt, string details, string lteId, string pricingType, string subscriptionType, Dictionary<string, object> transactionData = null)
	{
		IPurchaseInformation purchaseInformation = null;
		Tracking.TryGetPricingForProduct(product, productIdentifier, out purchaseInformation);
		// The fallbacks are used whenever the search leaves pricing null, whether no entry matched
		// or the matched entry had null pricing.
		if (purchaseInformation == null)
		{
			if (product.PurchaseInformation.Pricing != null)
			{
				purchaseInformation = product.PurchaseInformation.Pricing;
			}
			else if (product.DefaultPurchaseInformation.Pricing != null)
			{
				purchaseInformation = product.DefaultPurchaseInformation.Pricing;
			}
		}
		// Without any pricing nothing is counted or sent; only a debug line is written.
		if (purchaseInformation == null)
		{
			Log.Debug("No pricing was available for product: " + product.name);
			return;
		}
		float price = (float)purchaseInformation.GetPrice();
		string currencyCode = purchaseInformation.GetCurrencyCode();
		string localisedPrice = purchaseInformation.GetLocalisedPrice();
		// Purchase count, amount and currency are updated and flushed to storage before the event
		// is built, so they are kept even if event creation yields null.
		TrackingHelper.IncrementPurchaseCount();
		TrackingHelper.IncrementPurchaseAmount(price);
		TrackingHelper.SetPurchaseCurrency(currencyCode);
		TrackingStorage.Flush();
		// The price passed here is the double from GetPrice narrowed to float.
		AnalyticEvent analyticEvent = Analytics.ProductPurchasedEvent(productIdentifier, product.Category, price, localisedPrice, currencyCode, Singleton<StoreManager>.Instance.Catalogue.VerifyPurchases, transactionIdentifier, receipt, lteId, pricingType, subscriptionType, details, transactionData);
		// ProductPurchasedEvent can return null, in which case the event is neither logged nor
		// sent; this path passes false to AddOveralls and sends through the event itself.
		if (analyticEvent != null)
		{
			TrackingHelper.AddPlayTime(analyticEvent);
			TrackingHelper.AddOveralls(analyticEvent, false);
			TrackingHelper.LogEvent(analyticEvent);
			analyticEvent.Send();
		}
	}

	public static void TrackSubscriptionCancellationpAnalytics()
	{
		AnalyticEvent analyticEvent = Analytics.Event("Subscription Cancellation");
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// isMonthly is 1 while the monthly gem card still has daily rewards left, otherwise 0.
	/// </summary>
	public static void TrackUserGroupAnalytics()
	{
		AnalyticEvent analyticEvent = Analytics.Event("User Group");
		bool isMonthly = ManagerCollection.Get<MonthlyGemCardManager>().DailyRewardsRemaining > 0;
		analyticEvent.AddInt("isMonthly", isMonthly ? 1 : 0);
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Cost is the full revive cost when no revive time remains, otherwise the cost to revive
	/// immediately.
	/// </summary>
	public static void TrackReviveAnalytics(Defender defender, string cause = "NA")
	{
		AnalyticEvent analyticEvent = Analytics.Event("Revive");
		analyticEvent.Add<int>("RemainingTime", defender.DetermineTimeToRevive());
		analyticEvent.Add<int>("MaxTime", defender.Definition.ReviveTime);
		analyticEvent.Add<string>("MonsterID", defender.Definition.ID);
		analyticEvent.Add<int>("MonsterLevel", defender.Level);
		analyticEvent.Add<string>("Screen", cause);
		// Compares the remaining time with 0f, so the int result is promoted to float for the
		// test.
		analyticEvent.Add<int>("Cost", (defender.DetermineTimeToRevive() <= 0f) ? defender.DetermineMaxReviveCost() : defender.DetermineCostToReviveNow());
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Same shape as the revive event; the remaining seconds are computed once and reused for both
	/// the time field and the cost choice.
	/// </summary>
	public static void TrackRechargeTrapAnalytics(Trap trap, string cause = "NA")
	{
		AnalyticEvent analyticEvent = Analytics.Event("RechargeTrap");
		int remainingSeconds = trap.CalculateRemainingSecondsToFullyRecharge();
		analyticEvent.Add<int>("RemainingTime", remainingSeconds);
		analyticEvent.Add<int>("MaxTime", trap.CalculateMaxSecondsToFullyRecharge());
		analyticEvent.Add<string>("TrapID", trap.Definition.ID);
		analyticEvent.Add<int>("TrapLevel", trap.Level);
		analyticEvent.Add<string>("Screen", cause);
		// A trap with no recharge time left reports its maximum recharge price rather than the
		// current total.
		analyticEvent.Add<int>("Cost", (remainingSeconds <= 0f) ? trap.CalculateMaxRechargePrice() : trap.CalculateTotalRechargePrice());
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Builds one status per present in the database, comma separated: 0 not offered, 1 offered but
	/// not picked, 2 offered and picked. With three presents where choice 0 matches the second and
	/// choice 1 matches the third and selection is 1, the result is 0,1,2.
	/// </summary>
	public static void TrackCourierChoice(SpellDefinition[] spellChoices, int selection)
	{
		string optionStatuses = string.Empty;
		PresentDatabase presentDatabase = ManagerCollection.Get<PresentManager>().PresentDatabase;
		for (int i = 0; i < presentDatabase.Count; i++)
		{
			if (i > 0)
			{
				optionStatuses += ",";
			}
			// Only the first two spell choices are checked; each is guarded for null and array
			// length so a missing choice yields 0.
			if (spellChoices != null && spellChoices.Length > 0 && spellChoices[0] != null && spellChoices[0].ID == presentDatabase[i].IVISpellID)
			{
				optionStatuses += ((selection != 0) ? 1 : 2);
			}
			else if (spellChoices != null && spellChoices.Length > 1 && spellChoices[1] != null && spellChoices[1].ID == presentDatabase[i].IVISpellID)
			{
				optionStatuses += ((selection != 1) ? 1 : 2);
			}
			else
			{
				// Appending the int 0 to the string adds the character 0.
				optionStatuses += 0;
			}
		}
		Tracking.SendChoice("CourierChoice", string.Empty, optionStatuses);
	}

	/// <summary>
	/// Reports which faction was recommended, neutral and not recruiting at the moment of joining,
	/// together with the faction actually joined.
	/// </summary>
	public static void TrackFactionChoice()
	{
		SchoolRankManager schoolRankManager = ManagerCollection.Get<SchoolRankManager>();
		FactionsManager factionsManager = ManagerCollection.Get<FactionsManager>();
		string recommended = TrackingHelper.GetFactionNames(schoolRankManager.GetFactionRecruitmentState(Recruitment.badly_needed));
		string neutral = TrackingHelper.GetFactionNames(schoolRankManager.GetFactionRecruitmentState(Recruitment.recruiting));
		string nonrecruiting = TrackingHelper.GetFactionNames(schoolRankManager.GetFactionRecruitmentState(Recruitment.not_recruiting));
		string joined = TrackingHelper.GetFactionNames(factionsManager.GetFaction());
		Tracking.SendChoice("Join Faction", recommended, neutral, nonrecruiting, joined);
	}

	/// <summary>
	/// ChoiceSubType is added only when it is non-empty; the courier choice always passes an empty
	/// subtype.
	/// </summary>
	private static void SendChoice(string choiceType, string choiceSubType, string csvData)
	{
		AnalyticEvent analyticEvent = Analytics.Event("Choice");
		analyticEvent.Add<string>("OptionStatusArray", csvData);
		analyticEvent.Add<string>("ChoiceType", choiceType);
		if (!string.IsNullOrEmpty(choiceSubType))
		{
			analyticEvent.Add<string>("ChoiceSubType", choiceSubType);
		}
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Sends the faction fields as given, with no check for null or empty values.
	/// </summary>
	private static void SendChoice(string choiceType, string recommended, string neutral, string nonrecruiting, string joined)
	{
		AnalyticEvent analyticEvent = Analytics.Event("Choice");
		analyticEvent.Add<string>("ChoiceType", choiceType);
		analyticEvent.Add<string>("RecommendedFaction", recommended);
		analyticEvent.Add<string>("NeutralFaction", neutral);
		analyticEvent.Add<string>("NotRecruitingFaction", nonrecruiting);
		analyticEvent.Add<string>("Choice", joined);
		TrackingHelper.AddOveralls(analyticEvent, true);
		Analytics.Send(analyticEvent);
		TrackingHelper.LogEvent(analyticEvent);
	}

	/// <summary>
	/// Every XP gain reports the current level; TrackProgress drops the repeats, so only level
	/// changes reach analytics.
	/// </summary>
	public static void HandleXpAdded(PlayerLevel playerLevel)
	{
		Tracking.TrackProgress(Tracking.ProgressionType.PlayerLevel, null, playerLevel.DetermineLevel());
	}

	/// <summary>
	/// Sends one funnel step, with -1 meaning the step after the current one, and only when that
	/// step is ahead of the funnel's stored index; it then records the step as current. For
	/// example, with current index 2, a request for 2 is dropped and a request for -1 sends 3.
	/// </summary>
	public void SendFunnelEvent(FunnelData.FunnelType type, int funnelIndex, int branch = 0, string addtionalinfo = "", int versionOverride = -1)
	{
		// No funnel event is sent at all while the security score is non-zero.
		if (ManagerCollection.Get<SecurityScoreManager>().SecurityScore != 0)
		{
			return;
		}
		FunnelData.FunnelDefintion funnelDefinition = this.m_funnelData.GetFunnelDefinition(type);
		if (funnelDefinition == null)
		{
			return;
		}
		// Must run before the forward-only check, which it always passes because it picks current
		// + 1.
		if (funnelIndex == -1)
		{
			funnelIndex = funnelDefinition.CurrentFunnelIndex + 1;
		}
		// Keeps funnels monotonic: repeated or backward steps are ignored, which is why button and
		// collection handlers can call this freely.
		if (funnelDefinition.CurrentFunnelIndex >= funnelIndex)
		{
			return;
		}
		string funnelId = funnelDefinition.ID;
		// The two limited-time funnels append the additional info to their ID, so each event gets
		// its own funnel name; null info appends nothing.
		if (type == FunnelData.FunnelType.LTEFOMO || type == FunnelData.FunnelType.LTEAcquire)
		{
			funnelId = funnelDefinition.ID + (addtionalinfo ?? string.Empty);
		}
		AnalyticEvent analyticEvent = Analytics.Event("funnel." + funnelId);
		TrackingHelper.AddUserId(analyticEvent);
		int version = (versionOverride != -1) ? versionOverride : this.m_funnelData.Version;
		analyticEvent.AddInt("Progression", funnelIndex);
		analyticEvent.AddInt("Branch", branch);
		analyticEvent.AddInt("Version", version);
		if (addtionalinfo != string.Empty)
		{
			analyticEvent.AddString("AdditionalInformation", addtionalinfo);
		}
		// First-time-offer funnel events also carry the funnel type name as additional
		// information.
		if (type == FunnelData.FunnelType.FirstTimeOffer)
		{
			analyticEvent.AddString("AdditionalInformation", type.ToString());
		}
		TrackingHelper.LogEvent(analyticEvent);
		Analytics.Send(analyticEvent);
		// The stored index is advanced only after the event is logged and sent, and only on this
		// path.
		funnelDefinition.CurrentFunnelIndex = funnelIndex;
		DKCLog.Log("SendFunnelEvent: " + type.ToString() + " " + funnelIndex, new object[0]);
	}

	/// <summary>
	/// Loads stored funnel progress first so the forward-only check in SendFunnelEvent uses saved
	/// indices.
	/// </summary>
	private void SendInitialFunnelEvents()
	{
		this.m_funnelData.LoadPrefs();
		for (int i = 0; i < this.m_funnelData.FunnelDefinitions.Length; i++)
		{
			// Requests step 0 of every funnel, which SendFunnelEvent drops for any funnel already
			// at 0 or beyond; only the boot funnel carries APP_START as additional info.
			this.SendFunnelEvent(this.m_funnelData.FunnelDefinitions[i].Type, 0, 0, (this.m_funnelData.FunnelDefinitions[i].Type != FunnelData.FunnelType.Boot) ? string.Empty : "APP_START", -1);
		}
	}

	/// <summary>
	/// The monster funnel step equals the number of owned defenders, so the funnel advances only as
	/// the collection grows; limited-edition cards also report the total limited-edition count as
	/// progress.
	/// </summary>
	public void OnDefenderAdopted(ICollectable collectable)
	{
		CharacterManager characterManager = ManagerCollection.Get<CharacterManager>();
		this.SendFunnelEvent(FunnelData.FunnelType.Monsters, characterManager.OwnedDefendersCount(), 0, string.Empty, -1);
		if (collectable.IsLimitedEdition)
		{
			Tracking.TrackProgress(Tracking.ProgressionType.LTECards, collectable.Id, this.GetAllLimitedEditionCardsCount());
		}
	}

	public void OnTrapAcquired(ICollectable collectable)
	{
		TrapManager trapManager = ManagerCollection.Get<TrapManager>();
		this.SendFunnelEvent(FunnelData.FunnelType.Traps, trapManager.OwnedTrapsCount(), 0, string.Empty, -1);
		if (collectable.IsLimitedEdition)
		{
			Tracking.TrackProgress(Tracking.ProgressionType.LTECards, collectable.Id, this.GetAllLimitedEditionCardsCount());
		}
	}

	public void OnSpellCardAcquired(ICollectable collectable)
	{
		SpellCardManager spellCardManager = ManagerCollection.Get<SpellCardManager>();
		this.SendFunnelEvent(FunnelData.FunnelType.Spellcards, spellCardManager.OwnedSpellCardCount(), 0, string.Empty, -1);
		if (collectable.IsLimitedEdition)
		{
			Tracking.TrackProgress(Tracking.ProgressionType.LTECards, collectable.Id, this.GetAllLimitedEditionCardsCount());
		}
	}

	/// <summary>
	/// Counts limited-edition entries across the defender, trap and spell card collections
	/// combined.
	/// </summary>
	public int GetAllLimitedEditionCardsCount()
	{
		CharacterManager characterManager = ManagerCollection.Get<CharacterManager>();
		TrapManager trapManager = ManagerCollection.Get<TrapManager>();
		SpellCardManager spellCardManager = ManagerCollection.Get<SpellCardManager>();
		return characterManager.Collectables.CountIf(new Predicate<ICollectable>((ICollectable entry) => entry.IsLimitedEdition)) + trapManager.Collectables.CountIf(new Predicate<ICollectable>((ICollectable entry) => entry.IsLimitedEdition)) + spellCardManager.Collectables.CountIf(new Predicate<ICollectable>((ICollectable entry) => entry.IsLimitedEdition));
	}

	/// <summary>
	/// Only areas becoming available matter, and only the IVI wheel and the IAP store feed a
	/// funnel, each at the first button step.
	/// </summary>
	public void OnAreaUnlocked(IGameAreaState area)
	{
		if (area.IsAvailable)
		{
			if (area.GameArea == GameAreas.IVIWheel)
			{
				this.SendButtonActionEvent(FunnelData.FunnelType.IVI, Tracking.Button.AbleToAccessButton);
			}
			else if (area.GameArea == GameAreas.IAPStore)
			{
				this.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.AbleToAccessButton);
			}
		}
	}

	/// <summary>
	/// The enum value is the step index, so the rate-game funnel only records states later than the
	/// last one sent.
	/// </summary>
	public void SendRateGameEvent(Tracking.RateGameStates state)
	{
		this.SendFunnelEvent(FunnelData.FunnelType.RateGame, (int)state, 0, string.Empty, -1);
	}

	public void SendPushPermissionsEvent(Tracking.EnableNotifications state)
	{
		this.SendFunnelEvent(FunnelData.FunnelType.EnableNotifications, (int)state, 0, string.Empty, -1);
	}

	/// <summary>
	/// A success reported when the funnel already stands at the success step (4) is promoted to the
	/// second-success step (5); a null definition stops here, matching what SendFunnelEvent would
	/// do.
	/// </summary>
	public void SendButtonActionEvent(FunnelData.FunnelType type, Tracking.Button state)
	{
		if (state == Tracking.Button.ButtonActionSucceeds)
		{
			FunnelData.FunnelDefintion funnelDefinition = this.m_funnelData.GetFunnelDefinition(type);
			if (funnelDefinition == null)
			{
				return;
			}
			// Only a stored index of exactly 4 triggers the promotion; from 5 onward the step is
			// dropped as a repeat.
			if (funnelDefinition.CurrentFunnelIndex == (int)state)
			{
				state = Tracking.Button.ButtonActionSucceedsSecondTime;
			}
		}
		this.SendFunnelEvent(type, (int)state, 0, string.Empty, -1);
	}

	/// <summary>
	/// Every purchase advances the monetization funnel; first-time offers also advance their own
	/// funnel.
	/// </summary>
	public void SendPurchaseSuccessEvent(bool firstTimeOffer)
	{
		this.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.ButtonActionSucceeds);
		if (firstTimeOffer)
		{
			this.SendButtonActionEvent(FunnelData.FunnelType.FirstTimeOffer, Tracking.Button.ButtonActionSucceeds);
		}
		else
		{
			FunnelData.FunnelDefintion funnelDefinition = this.m_funnelData.GetFunnelDefinition(FunnelData.FunnelType.FirstTimeOffer);
			// A regular purchase made after a first-time offer already reached step 4 records the
			// second-success step 5 on the first-time-offer funnel.
			if (funnelDefinition != null && funnelDefinition.CurrentFunnelIndex == 4)
			{
				this.SendButtonActionEvent(FunnelData.FunnelType.FirstTimeOffer, Tracking.Button.ButtonActionSucceedsSecondTime);
			}
		}
	}
}
