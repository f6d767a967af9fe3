/*
 * Holds what a chest gives and how its rewards are produced and merged. Chest asks RewardManager
 * for one RewardContent on each CreateChestContents call, tags it from a process-wide counter and
 * stores it with its tracking context. GetCombinedContent folds several entries into one through
 * RewardContent.AddContents, which sums currencies and merges the character lists by ID.
 * ChestDefinition is the serialized row that supplies the reward ID and cost, and LimitedTimeOffer
 * carries an offer's timing, purchase state and event data. FakeChest and FakeChestDefinition
 * build chests from ready-made contents without going through the reward manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using UnityEngine;

using Clicker.Core;
using MelriLor;
using MelriLor.PCubed.Services;

// Represents a chest the user is carrying
[SuppressMessage("Microsoft.Performance", "CA1814:PreferJaggedArraysOverMultidimensional", MessageId = "Existing code")]
[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Long", Justification = "Want to store as long")]
public class Chest
{
	/// <summary>
	/// Pairs one reward with the tracking context it was granted under, so entries from different
	/// sources can share one chest.
	/// </summary>
	public struct ChestReward
	{
		public RewardContent Content;
		public EconomyTracking.Context Context;
	}

	protected ChestDefinition m_definition;
	/// <summary>
	/// Initial capacity 1 matches CreateChestContents, which leaves exactly one entry.
	/// </summary>
	protected List<ChestReward> m_contents = new List<ChestReward>(1);

	protected EconomyTracking.Context m_context;

	protected LimitedTimeOffer m_offer;

	protected bool m_isSaveable = true;

	/// <summary>
	/// Shared by Chest and FakeChest and never reset, so identifiers keep growing across all chests
	/// for the life of the process, starting at 0.
	/// </summary>
	protected static int s_nextChestRewardID = 0;

	public Chest(ChestDefinition definition)
	{
		m_definition = definition;
	}

	/// <summary>
	/// Returns the live list, so a caller that adds or removes entries changes this chest directly.
	/// </summary>
	public List<ChestReward> Contents
	{
		get { return m_contents; }
	}

	public EconomyTracking.Context EconomyTrackingContext
	{
		get { return m_context; }
		set { m_context = value; }
	}

	public ChestDefinition Definition
	{
		get { return m_definition; }
	}

	public LimitedTimeOffer Offer
	{
		get { return m_offer; }
	}

	public bool IsSaveable
	{
		get { return m_isSaveable; }
		set { m_isSaveable = value; }
	}


	/// <summary>
	/// Replaces earlier contents: the offer and context are overwritten and the list is cleared
	/// before one new reward is added, so two calls still leave a single entry.
	/// </summary>
	public virtual void CreateChestContents(EconomyTracking.Context context, LimitedTimeOffer offer = null)
	{
		m_offer = offer;

		m_context = context;
		m_contents.Clear();

		var rewardManager = ManagerCollection.Get<RewardManager>();
		var reward = rewardManager.CreateRewardContents(m_definition.RewardID, MultiplierTypes.Spell | MultiplierTypes.Trophy | MultiplierTypes.Wheel | MultiplierTypes.OnlyOnline, offer);
		// Post-increment, so the first reward gets 0, the next 1, and so on.
		reward.SetChestRewardIdentifier(s_nextChestRewardID++);
		m_contents.Add(new ChestReward() { Content = reward, Context = m_context });
	}

	public void ClearContents()
	{
		m_contents.Clear();
	}

	/// <summary>
	/// Zero entries give a fresh empty RewardContent. One entry returns that same instance, not a
	/// copy, so changing the result changes the chest. Two or more are summed into a new object
	/// whose identifier stays -1.
	/// </summary>
	public RewardContent GetCombinedContent()
	{
		RewardContent combinedReward;
		if (m_contents.Count == 1)
		{
			combinedReward = m_contents[0].Content;
		}
		else
		{
			combinedReward = new RewardContent();
			for (int i = 0; i < m_contents.Count; i++)
			{
				combinedReward.AddContents(m_contents[i].Content);
			}
		}
		return combinedReward;
	}
}

/// <summary>
/// Totals for each currency plus four lists of character-style rewards. The constructor swaps each
/// null list for an empty one, so AddContents can walk all four without null checks.
/// </summary>
[Serializable]
public class RewardContent
{
	public double SoftCurrency;
	public int PremiumCurrency;
	public int PrestigeCurrency;
	public int RaidKeysCurrency;
	public int PoisonCurrency;

	public List<CharacterReward> Characters;
	public List<CharacterReward> Traps;
	public List<CharacterReward> Spells;
	public List<CharacterReward> Pets;

	/// <summary>
	/// -1 means no identifier has been assigned. Only SetChestRewardIdentifier changes it, and
	/// AddContents does not carry it over.
	/// </summary>
	private int m_chestRewardIdentifier = -1;

	public RewardContent(double soft = 0, int premium = 0, int prestige = 0, int raidKeys = 0, int poisonCurrency = 0,
						 List<CharacterReward> characters = null, List<CharacterReward> traps = null, List<CharacterReward> spells = null,
						 List<CharacterReward> pets = null)
	{
		SoftCurrency = soft;
		PremiumCurrency = premium;
		PrestigeCurrency = prestige;
		RaidKeysCurrency = raidKeys;
		PoisonCurrency = poisonCurrency;

		if (characters == null)
		{
			Characters = new List<CharacterReward>();
		}
		else
		{
			Characters = characters;
		}
		if (traps == null)
		{
			Traps = new List<CharacterReward>();
		}
		else
		{
			Traps = traps;
		}
		if (spells == null)
		{
			Spells = new List<CharacterReward>();
		}
		else
		{
			Spells = spells;
		}
		if (pets == null)
		{
			Pets = new List<CharacterReward>();
		}
		else
		{
			Pets = pets;
		}
	}

	// Used for tracking
	public int ChestRewardIdentifier
	{
		get { return m_chestRewardIdentifier; }
	}

	public bool TrackingEventSent { get; set; }

	public void SetChestRewardIdentifier(int identifier)
	{
		m_chestRewardIdentifier = identifier;
	}

	/// <summary>
	/// Adds the other reward into this one in place, so 100 soft currency plus 50 leaves 150 here.
	/// A null argument throws NullReferenceException.
	/// </summary>
	public void AddContents(RewardContent otherReward)
	{
		SoftCurrency += otherReward.SoftCurrency;
		PremiumCurrency += otherReward.PremiumCurrency;
		PrestigeCurrency += otherReward.PrestigeCurrency;
		RaidKeysCurrency += otherReward.RaidKeysCurrency;
		PoisonCurrency += otherReward.PoisonCurrency;
		AddCharacterRewards(Characters, otherReward.Characters);
		AddCharacterRewards(Traps, otherReward.Traps);
		AddCharacterRewards(Spells, otherReward.Spells);
		AddCharacterRewards(Pets, otherReward.Pets);
	}

	/// <summary>
	/// Each incoming entry is matched against the first current entry with the same ID, and
	/// unmatched ones are added as new Appended entries. Two incoming entries with the same ID
	/// therefore merge with each other, because the first one is added before the second is
	/// checked.
	/// </summary>
	private void AddCharacterRewards(List<CharacterReward> currentList, List<CharacterReward> otherList)
	{
		for (int i = 0; i < otherList.Count; i++)
		{
			var otherReward = otherList[i];

			bool appended = false;
			// If characters with same ID is already present, just add onto that, else we append
			for (int j = 0; j < currentList.Count; j++)
			{
				var currReward = currentList[j];
				if (otherReward.ID == currReward.ID)
				{
					if (otherReward.Type == CharacterReward.RewardType.Set &&
					    currReward.Type == CharacterReward.RewardType.Set)
					{
						// Both are absolute "set" rewards for the same ID, so the higher one wins:
						// more levels, or equal levels with more duplicates. If the incoming entry
						// wins, its values are copied into the entry already in the list.
						if ((otherReward.Levels > currReward.Levels) ||
						    (otherReward.Levels == currReward.Levels && otherReward.Duplicates > currReward.Duplicates))
						{
							// Example: current 3 levels and 1 duplicate, incoming 3 and 2; the
							// levels tie and 2 > 1, so the result is 3 and 2. Incoming 2 and 5
							// loses to 3 levels and changes nothing.
							currReward.Levels = otherReward.Levels;
							currReward.Duplicates = otherReward.Duplicates;
						}

						// A pair of Set entries is settled here whether or not the incoming one
						// won, so it never reaches the summing below.
						appended = true;
						break;
					}

					// If two are appends, or set and append, we don't want to set next candidate level to 0, so always add
					currReward.Levels += otherReward.Levels;
					// Example: 2 levels and 1 duplicate merged with 1 level and 0 duplicates gives
					// 3 levels and 1 duplicate.
					currReward.Duplicates += otherReward.Duplicates;
					// Keeps whichever Type has the larger enum value.
					currReward.Type = otherReward.Type > currReward.Type ? otherReward.Type : currReward.Type;
					appended = true;
					break;
				}
			}

			if (!appended)
			{
				// This execution mode will pick up correct next candidate level without setting levels to 0
				currentList.Add(new CharacterReward(otherReward.ID,
				                                    RewardDefinition.RewardOrigin.Appended,
				                                    otherReward.Duplicates,
				                                    otherReward.Levels,
				                                    otherReward.Type));
			}
		}
	}
}

/// <summary>
/// Unity fills the SerializeField fields from data. After deserialization, the callback copies
/// m_purchaseCost into a separate private field, and PurchaseCost reads only that copy.
/// </summary>
[Serializable]
public class ChestDefinition : DatabaseDefinition, ISerializationCallbackReceiver
{
	[SerializeField]
	protected string m_chestId;
	[SerializeField]
	protected ChestType m_type;
	[SerializeField]
	protected string m_rewardId;
	[SerializeField]
	protected double m_purchaseCost;
	[SerializeField]
	protected ChestMode m_chestMode;
	[SerializeField]
	protected Currency m_costCurrencyType = Currency.NumCurrencies;

	private ObfuscatedDouble m_purchaseCostObfuscated = 0;

	public override string ID
	{
		get { return m_chestId; }
	}

	public ChestType Type
	{
		get { return m_type; }
	}

	public string RewardID
	{
		get { return m_rewardId; }
	}

	public double PurchaseCost
	{
		// Reads the copy set in OnAfterDeserialize. Later writes to m_purchaseCost, such as
		// FakeChestDefinition's, do not reach it, so for those definitions it keeps its initial 0.
		get { return m_purchaseCostObfuscated; }
	}

	public Currency PurchaseCurrency
	{
		get { return m_costCurrencyType; }
	}

	public ChestMode ChestMode
	{
		get { return m_chestMode; }
	}

	/// <summary>
	/// Nothing needs preparing before saving; the body is empty because the interface requires both
	/// callbacks.
	/// </summary>
	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		m_purchaseCostObfuscated = m_purchaseCost;
	}
}

/// <summary>
/// Serialized with JsonUtility; m_endTimeStamp is the stored form of the end time, and FromJson
/// rebuilds m_endTime from it. Load, LoadForReward and LoadForRewardUntracked fill the instance and
/// return it for chaining.
/// </summary>
[Serializable]
public class LimitedTimeOffer
{
	[Serializable]
	public class PurchaseState
	{
		public bool Purchased;
		/// <summary>
		/// Defaults to -1 when the constructor is given no index.
		/// </summary>
		public int LastPurchasedBundleIndex;

		public PurchaseState(bool purchased, int lastPurchasedBundleIndex = -1)
		{
			Purchased = purchased;
			LastPurchasedBundleIndex = lastPurchasedBundleIndex;
		}
	}

	[SerializeField]
	private string m_productId;
	[SerializeField]
	private string m_eventID;
	[SerializeField]
	private string m_guid;
	[SerializeField]
	private string m_productCategory;
	[SerializeField]
	private DateTime m_endTime;
	[SerializeField]
	private double m_endTimeStamp;
	[SerializeField]
	private PurchaseState m_purchasedState;
	[SerializeField]
	private bool m_consumable;
	[SerializeField]
	private int m_daysPast;

	[SerializeField]
	private string m_bundleName;
	[SerializeField]
	private int m_leaderboardIndex;
	[SerializeField]
	private PopupDisplayFrequency m_displayFrequency;
	[SerializeField]
	private LimitedTimeOfferDefinition.EventInfo m_eventData;
	[SerializeField]
	private LimitedTimeOfferDefinition.BundleData m_bundleData;
	[SerializeField]
	private LimitedTimeOfferDefinition.FomoData m_fomoData;
	[SerializeField]
	private LimitedTimeOfferFactory.LeaderboardReward m_leaderboardData;
	[SerializeField]
	private bool m_isTracked;    // not tracked - doesn't use shop tracking logic, shop-specific
	
	/// <summary>
	/// Not marked SerializeField, so deserialized offers start with null here, and the TimeService
	/// property fetches and caches it on first use.
	/// </summary>
	private TimeService m_timeService;

	public DateTime StartTime
	{
		get
		{
			// An offer ending at MaxValue or MinValue is treated as having no start, so subtracting
			// the event length cannot underflow.
			if (EndTime == DateTime.MaxValue || EndTime == DateTime.MinValue)
			{
				return DateTime.MinValue;
			}

			// Example: an EventLength of 3 gives a start three days before EndTime. EventData must
			// be set for any ordinary end time.
			return EndTime.Subtract(TimeSpan.FromMinutes(EventData.EventLength * DKCTime.MINUTES_PER_DAY));
		}
	}

	public DateTime EndTime
	{
		get
		{
			return m_endTime;
		}

		set
		{
			m_endTime = value;
			// Each assignment through this setter keeps the timestamp matching the DateTime.
			m_endTimeStamp = DKCTime.ToTimestamp(m_endTime);
		}
	}

	public bool HasTournamentRewards
	{
		get { return m_leaderboardData != null; }
	}

	private TimeService TimeService
	{
		get
		{
			if (m_timeService == null)
			{
				m_timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
			}

			return m_timeService;
		}
	}

	public double SecondsRemaining
	{
		get
		{
			// Turns negative once server time passes the end.
			return (m_endTime - TimeService.ComputedCurrentServerTime).TotalSeconds;
		}
	}

	public bool HasBeenPurchased
	{
		get
		{
			// Throws NullReferenceException when no purchase state was loaded, as after
			// LoadForReward on a new instance.
			return m_purchasedState.Purchased;
		}
	}

	public string ProductId
	{
		get
		{
			return m_productId;
		}
	}

	public string EventID
	{
		get
		{
			return m_eventID;
		}
	}
    
	public string ProductCategory
	{
		get
		{
			return m_productCategory;
		}
	}

	public string GUID
	{
		get
		{
			return m_guid;
		}
	}

	public double EndTimeStamp
	{
		get
		{
			return m_endTimeStamp;
		}

		set
		{
			m_endTimeStamp = value;
		}
	}

	public PurchaseState PurchasedState
	{
		get
		{
			return m_purchasedState;
		}
		set
		{
			m_purchasedState = value;
		}
	}

	public bool Consumable
	{
		get
		{
			return m_consumable;
		}
	}

	public bool IsExpired
	{
		get
		{
		    // Strictly later, so at the exact end instant the offer is not yet expired.
		    return TimeService.ComputedCurrentServerTime > m_endTime;
		}
	}

	public int DaysPast
	{
		get { return m_daysPast; }
	}

	public string BundleName
	{
		get
		{
			return m_bundleName;
		}
	}

	public int LeaderboardIndex
	{
		get
		{
			return m_leaderboardIndex;
		}
	}

	public PopupDisplayFrequency DisplayFrequency
	{
		get
		{
			return m_displayFrequency;
		}
	}

	public LimitedTimeOfferDefinition.EventInfo EventData
	{
		get
		{
			return m_eventData;
		}
	}
	public LimitedTimeOfferDefinition.BundleData BundleData
	{
		get
		{
			return m_bundleData;
		}
	}
	public LimitedTimeOfferDefinition.FomoData FomoData
	{
		get
		{
			return m_fomoData;
		}
	}
	public LimitedTimeOfferFactory.LeaderboardReward LeaderboardData
	{
		get
		{
			return m_leaderboardData;
		}
	}

	public bool IsTracked
	{
		get { return m_isTracked; }
	}

	public bool IsFirstTimeOffer
	{
		get { return ProductId == "StarterPack"; }
	}

	public bool IsPetOffer
	{
		get { return ProductId == "PetPigOffer"; }
	}

	/// <summary>
	/// Sets every field and marks the offer tracked.
	/// </summary>
	public LimitedTimeOffer Load(string productId, string productCategory, string eventID, string guid, DateTime endTime, bool consumable, int daysPast, string bundleName, int leaderboardIndex,
						PurchaseState purchasedState, PopupDisplayFrequency displayFrequency, LimitedTimeOfferDefinition.EventInfo eventData,
						LimitedTimeOfferDefinition.BundleData bundleData, LimitedTimeOfferDefinition.FomoData fomoData, LimitedTimeOfferFactory.LeaderboardReward leaderboardData)
	{
		m_productId = productId;
		m_productCategory = productCategory;
		m_eventID = eventID;
		m_guid = guid;
		m_endTime = endTime;
		// The timestamp is kept in step with endTime so it survives the JSON round trip.
		m_endTimeStamp = DKCTime.ToTimestamp(endTime);
		m_purchasedState = purchasedState;
		m_consumable = consumable;
		m_bundleName = bundleName;
		m_leaderboardIndex = leaderboardIndex;
		m_displayFrequency = displayFrequency;
		m_daysPast = daysPast;
		m_eventData = eventData;
		m_bundleData = bundleData;
		m_fomoData = fomoData;
		m_leaderboardData = leaderboardData;
		m_isTracked = true;
		return this;
	}

    /// <summary>
    /// Sets only the event fields and the end time; all other fields keep their earlier values.
    /// </summary>
    public LimitedTimeOffer LoadForReward(string eventID, LimitedTimeOfferDefinition.EventInfo eventData, DateTime endTime)
	{
		m_eventID = eventID;
        m_eventData = eventData;
        m_endTime = endTime;
		m_isTracked = true;
		return this;
	}

	/// <summary>
	/// Leaves the end time as it was and marks the offer untracked.
	/// </summary>
	public LimitedTimeOffer LoadForRewardUntracked(string eventID, LimitedTimeOfferDefinition.EventInfo eventData)
	{
		m_eventID = eventID;
		m_eventData = eventData;
		m_isTracked = false;
		return this;
	}

	/// <summary>
	/// Going through the EndTime setter also resets the timestamp. With MinValue, IsExpired becomes
	/// true and StartTime returns MinValue.
	/// </summary>
	public void DisableOffer()
	{
		EndTime = DateTime.MinValue;
	}

	public void DebugSetEndTime(DateTime time)
	{
		m_endTime = time;
	}

	/// <summary>
	/// JsonUtility does not write DateTime fields, so the end time is rebuilt from the stored
	/// timestamp, and the setter then rewrites the timestamp from that result. A null parse result
	/// is returned as is.
	/// </summary>
	public static LimitedTimeOffer FromJson(string json)
	{
		var offer = JsonUtility.FromJson<LimitedTimeOffer>(json);
		if (offer != null)
		{
			offer.EndTime = DKCTime.ToDateTime(offer.m_endTimeStamp);
		}
		return offer;
	}

	public int GetTrackingFunnelVersionOverride()
	{
		// Date drops the time of day, so only the calendar day counts.
		var startDate = StartTime.Date;

		return GetTrackingFunnelVersionOverride(startDate);
	}

	public static int GetTrackingFunnelVersionOverride(DateTime eventDate)
	{
		// Six digits, two each for year, month and day. Parsing drops a leading zero of the year,
		// and the result is 0 only if parsing fails.
		var startDateString = eventDate.ToString("yyMMdd");
		int result;
		int.TryParse(startDateString, out result);

		return result;
	}

	public string GetCTAEventImpressionName()
	{
		return GetCTAEventImpressionName(EventID, BundleName);
	}

	public static string GetCTAEventImpressionName(string eventId, string bundleName)
	{
		// Example: "E1" and "B2" give "E1_B2"; a null part becomes empty.
		return string.Format("{0}_{1}", eventId, bundleName);
	}
}

/// <summary>
/// CreateChestContents is overridden to do nothing, so the contents given to the constructor or to
/// AddContent stay in place.
/// </summary>
public class FakeChest : Chest
{
	public FakeChest(RewardContent contents, ChestType type, string id, ChestMode mode) : base(new FakeChestDefinition(id, type, mode))
	{
		// The content keeps whatever identifier it already had; only AddContent assigns a new one.
		// m_context is left at its default here.
		m_contents.Add(new ChestReward() { Content = contents, Context = EconomyTracking.Context.Debug });
	}

	public FakeChest(RewardContent contents, EconomyTracking.Context context, ChestType type, string id, ChestMode mode) : base(new FakeChestDefinition(id, type, mode))
	{
		m_context = context;
		m_contents.Add(new ChestReward() { Content = contents, Context = context });
	}

	public FakeChest(ChestType type, string id, ChestMode mode) : base(new FakeChestDefinition(id, type, mode))
	{
	}

	/// <summary>
	/// Draws from the same shared counter that CreateChestContents uses.
	/// </summary>
	public void AddContent(RewardContent content, EconomyTracking.Context context)
	{
		content.SetChestRewardIdentifier(s_nextChestRewardID++);
		m_contents.Add(new ChestReward() { Content = content, Context = context });
	}

	public override void CreateChestContents(EconomyTracking.Context context, LimitedTimeOffer offer = null)
	{
		//do nothing
	}
}

public class FakeChestDefinition : ChestDefinition
{
	/// <summary>
	/// Reward ID "none" and cost 0. No deserialization runs here, so PurchaseCost still returns the
	/// separate copy at its initial value.
	/// </summary>
	public FakeChestDefinition(string id, ChestType type, ChestMode mode)
	{
		m_chestId = id;
		m_type = type;
		m_rewardId = "none";
		m_purchaseCost = 0;
		m_chestMode = mode;
	}
}
