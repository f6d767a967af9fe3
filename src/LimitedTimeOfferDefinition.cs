/*
 * Holds one limited time offer event as serializable data: its event settings, a bundle list,
 * popup frequencies, leaderboards with reward tiers, and daily overrides. Default builds an
 * instance whose collections all exist and are empty. Load overwrites every field of this instance
 * with copies made from another instance. Load rebuilds each nested object field by field, so the
 * copy shares no nested object and no list with its template.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LimitedTimeOfferDefinition : DatabaseDefinition
{
    public enum BundleRepeatType
    {
        Repeat,
        Ladder,
        Once,
        LadderReset,
    }

    public enum FomoOverrideType
    {
        Normal,
        AutoOverride,
        ManualOverride
    }

    /// <summary>
    /// Monster, Trap, SpellCard and Pet each take one bit (1, 2, 4, 8), so they can be combined;
    /// for example Monster | Trap is 3. All is 0, so testing any bit against it gives 0. Random is
    /// 100, which is binary 1100100, so it has the SpellCard bit (4) set.
    /// </summary>
    public enum LimitedTimeOfferType
    {
        Monster = 1 << 0,
        Trap = 1 << 1,
        SpellCard = 1 << 2,
        Pet = 1 << 3,
        All = 0,
        Random = 100
    }

    /// <summary>
    /// Load copies these fields one by one, so a field added here stays at its default in a loaded
    /// copy unless Load also copies it.
    /// </summary>
    [System.Serializable]
    public class EventInfo
    {
        public int EventLength;
        public Versions VersionMin;
        public Versions VersionMax;
        public LimitedTimeOfferType RewardType;
        public string RewardID;
        public string EventHeaderKey;
        public string PopupID;
        public string StoreSectionID;
        public string IconID;
    }

    [System.Serializable]
    public class BundleCollection
    {
        public BundleRepeatType RepeatType;
        public List<BundleData> Bundles;
    }

    [System.Serializable]
    public class BundleData
    {
        public bool IsUsed;
        public string ChestID;
        public string BundleHeaderKey;
        public string PopupID;
        public string StoreSectionID;
        public string IconID;
    }

    [System.Serializable]
    public class LeaderboardData
    {
        public bool IsUsed;
        public List<RewardTierData> RewardTiers;
    }

    [System.Serializable]
    public class RewardTierData
    {
        public int TopEmployeeTier;
        public bool HasEventCard;
        public int MinDuplicates;
        public int MaxDuplicates;
    }

    /// <summary>
    /// Backs both ID and EventID, so setting EventID changes the ID this definition reports.
    /// </summary>
    [SerializeField] private string m_eventID;
    [SerializeField] private LimitedTimeOfferDefinition.EventInfo m_eventData;
    [SerializeField] private LimitedTimeOfferDefinition.BundleCollection m_bundles;
    [SerializeField] private List<PopupDisplayFrequency> m_showFrequency;
    [SerializeField] private List<LimitedTimeOfferDefinition.LeaderboardData> m_leaderboards;
    [SerializeField] private List<LimitedTimeOfferDefinition.FomoData> m_fomoDailyOverrides;

    override public string ID
    {
        get { return m_eventID; }
    }

    public string EventID
    {
        get { return m_eventID; }
        set { m_eventID = value; }
    }

    public LimitedTimeOfferDefinition.EventInfo EventData
    {
        get { return m_eventData; }
        set { m_eventData = value; }
    }

    public LimitedTimeOfferDefinition.BundleCollection Bundles
    {
        get { return m_bundles; }
        set { m_bundles = value; }
    }

    public List<PopupDisplayFrequency> PopupDisplayFrequencies
    {
        get { return m_showFrequency; }
        set { m_showFrequency = value; }
    }

    public List<LimitedTimeOfferDefinition.LeaderboardData> Leaderboards
    {
        get { return m_leaderboards; }
        set { m_leaderboards = value; }
    }

    [System.Serializable]
    public class FomoData
    {
        public FomoOverrideType OverrideType;
        public LimitedTimeOfferType CommonCardType;
        public string CommonCardID;
        public LimitedTimeOfferType RareCardType;
        public string RareCardID;
        public LimitedTimeOfferType EpicCardType;
        public string EpicCardID;
    }

    /// <summary>
    /// This property has no setter, so the list is replaced only by Default, by Load or by
    /// serialized data.
    /// </summary>
    public List<LimitedTimeOfferDefinition.FomoData> FomoDailyOverrides
    {
        get { return m_fomoDailyOverrides; }
    }

    /// <summary>
    /// Every reference field gets a new object and every list starts empty, so the result can go
    /// straight into Load, whose loops then run zero times. EventInfo fields keep their defaults,
    /// such as EventLength 0 and null strings, and RepeatType is Repeat, the first value of its
    /// enum.
    /// </summary>
    public static LimitedTimeOfferDefinition Default()
    {
        LimitedTimeOfferDefinition def = new LimitedTimeOfferDefinition()
        {
            m_eventID = string.Empty,
            m_eventData = new EventInfo(),
            m_bundles = new BundleCollection()
            {                
                Bundles = new List<BundleData>()
            },
            m_showFrequency = new List<PopupDisplayFrequency>(),
            m_leaderboards = new List<LeaderboardData>(),
            m_fomoDailyOverrides = new List<LimitedTimeOfferDefinition.FomoData>()            
        };

        return def;
    }

	/// <summary>
	/// Each section here is replaced before the template's matching section is read, so template
	/// must be another instance; loading from itself would read the new empty objects. Template's
	/// EventData, Bundles, its bundle list, each leaderboard's RewardTiers and the three top-level
	/// lists must be non-null. Otherwise the copy throws part way through, and the sections copied
	/// before that point stay replaced.
	/// </summary>
	public void Load(LimitedTimeOfferDefinition template) {
		m_eventID = template.EventID;
		// This builds a new list over the same entries, so adding or removing entries later leaves
		// the template's list unchanged.
		m_showFrequency = new List<PopupDisplayFrequency> (template.PopupDisplayFrequencies);

		m_eventData = new LimitedTimeOfferDefinition.EventInfo ();
		m_eventData.EventLength = template.m_eventData.EventLength;
		m_eventData.RewardID = template.m_eventData.RewardID;
		m_eventData.RewardType = template.m_eventData.RewardType;
		m_eventData.VersionMax = template.m_eventData.VersionMax;
		m_eventData.VersionMin = template.m_eventData.VersionMin;
		m_eventData.IconID = template.m_eventData.IconID;
        m_eventData.PopupID = template.m_eventData.PopupID;
        m_eventData.StoreSectionID = template.m_eventData.StoreSectionID;
		m_eventData.EventHeaderKey = template.m_eventData.EventHeaderKey;


        // Each bundle is rebuilt, so editing a loaded bundle never touches the template's, and the
        // list keeps its order.
        m_bundles = new LimitedTimeOfferDefinition.BundleCollection ();
		m_bundles.RepeatType = template.Bundles.RepeatType;
		m_bundles.Bundles = new List<LimitedTimeOfferDefinition.BundleData> ();
		for (int i = 0; i < template.Bundles.Bundles.Count; ++i) {
			BundleData bundle = new LimitedTimeOfferDefinition.BundleData ();
			bundle.BundleHeaderKey = template.Bundles.Bundles [i].BundleHeaderKey;
			bundle.ChestID = template.Bundles.Bundles [i].ChestID;
			bundle.IsUsed = template.Bundles.Bundles [i].IsUsed;
			bundle.BundleHeaderKey = template.Bundles.Bundles [i].BundleHeaderKey;
            bundle.PopupID = template.Bundles.Bundles[i].PopupID;
            bundle.IconID = template.Bundles.Bundles[i].IconID;
            bundle.StoreSectionID = template.Bundles.Bundles[i].StoreSectionID;
			m_bundles.Bundles.Add (bundle);
		}

		// Tiers are copied inside each leaderboard. For example, two leaderboards of three tiers
		// each yield two new LeaderboardData and six new RewardTierData, in the template's order.
		m_leaderboards = new List<LimitedTimeOfferDefinition.LeaderboardData> ();
		for (int i = 0; i < template.m_leaderboards.Count; ++i) {
			LeaderboardData data = new LimitedTimeOfferDefinition.LeaderboardData ();
			data.IsUsed = template.m_leaderboards [i].IsUsed;
			data.RewardTiers = new List<LimitedTimeOfferDefinition.RewardTierData> ();
			for (int j = 0; j < template.m_leaderboards[i].RewardTiers.Count; ++j) {
				RewardTierData tier = new LimitedTimeOfferDefinition.RewardTierData ();
				tier.HasEventCard = template.m_leaderboards [i].RewardTiers [j].HasEventCard;
				tier.MaxDuplicates = template.m_leaderboards [i].RewardTiers [j].MaxDuplicates;
				tier.MinDuplicates = template.m_leaderboards [i].RewardTiers [j].MinDuplicates;
				tier.TopEmployeeTier = template.m_leaderboards [i].RewardTiers [j].TopEmployeeTier;
				data.RewardTiers.Add (tier);
			}
			m_leaderboards.Add (data);
		}


		// The overrides are copied in the template's order.
		m_fomoDailyOverrides = new List<LimitedTimeOfferDefinition.FomoData> ();
		for (int i = 0; i < template.m_fomoDailyOverrides.Count; ++i) {
			FomoData data = new LimitedTimeOfferDefinition.FomoData ();
			data.CommonCardID = template.m_fomoDailyOverrides [i].CommonCardID;
			data.CommonCardType = template.m_fomoDailyOverrides [i].CommonCardType;
			data.EpicCardID = template.m_fomoDailyOverrides [i].EpicCardID;
			data.EpicCardType = template.m_fomoDailyOverrides [i].EpicCardType;
			data.OverrideType = template.m_fomoDailyOverrides [i].OverrideType;
			data.RareCardID = template.m_fomoDailyOverrides [i].RareCardID;
			data.RareCardType = template.m_fomoDailyOverrides [i].RareCardType;
			m_fomoDailyOverrides.Add (data);
		}
	}
}
