/*
 * Builds, saves and sells a rotating set of three collectable offers that are paid for in raid-key
 * currency. A server store response carries a seed and an end timestamp. When that seed differs
 * from the stored one, GenerateNewOffers seeds a System.Random with it and fills one offer per
 * rarity slot (Common, Rare, Epic) from the cycle definition for the current day of week. For each
 * type and rarity it records the ids already offered and the id offered most recently; the most
 * recent one is skipped on the first search for a later pick. Initialise must run before
 * LoadProfile, because loading writes into the offers and lookups that Initialise creates.
 * PostLoadProfile then turns the saved ids back into collectables.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using AppServer;

using MelriLor;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;

/// <summary>
/// The static price and stock helpers below find this instance through ManagerCollection, so it
/// must be registered there before they are called.
/// </summary>
public class FomoStoreManager : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable
{
    /// <summary>
    /// Raised only after a successful purchase, once the profile save has been queued.
    /// </summary>
    public event Action ItemPurchased;
    /// <summary>
    /// Raised by MarkNewOffersAsSeen and by DebugResetNewBadge, so listeners should read
    /// HasSeenNewOffers rather than assume which way it changed.
    /// </summary>
    public event Action NewBadgeCleared;
    /// <summary>
    /// Raised at the end of every generation that gets past the data checks, including one in which
    /// no slot found a collectable.
    /// </summary>
    public event Action NewOffersGenerated;

    /// <summary>
    /// One candidate for a rarity slot, built for each offer type that has a configured value;
    /// GetOfferMetaDataForSlot returns one of these candidates at random.
    /// </summary>
    public class FomoOfferMetaData
    {
        public string           Id;
        /// <summary>
        /// True when the configured value parses as a boolean such as "true", which skips the
        /// direct id lookup and goes straight to a random pick.
        /// </summary>
        public bool             IsBoolean;
        public FomoOfferType    Type;
        public float            Weight;
        public Rarity           Rarity;
        public ICollectable     Collectable;
    }

    /// <summary>
    /// Seed of the offer set now shown. It is -1 while generation is running and after a generation
    /// that found nothing, so the next response with a real seed differs and regenerates.
    /// </summary>
    private long                                                                            m_seed;
    /// <summary>
    /// End of the current offer set, in the same raw server-time units as
    /// TimeService.ComputedCurrentServerTimeRaw, which TimeRemaining subtracts from it.
    /// </summary>
    private long                                                                            m_resetTimestamp;
    private List<FomoOffer>                                                                 m_offers;
    /// <summary>
    /// Reset to false after each generation and set to true by MarkNewOffersAsSeen; it drives the
    /// new badge.
    /// </summary>
    private bool                                                                            m_hasSeenNewOffers;
    /// <summary>
    /// Ids already offered for each type and rarity. Each list is appended to after generation and
    /// emptied once it holds as many ids as there are available collectables of that type and
    /// rarity.
    /// </summary>
    private Dictionary<FomoOfferType, Dictionary<Rarity, List<string>>>                     m_seenOffersByTypeAndRarityLookup;
    /// <summary>
    /// Most recent offered id for each type and rarity. The first search in
    /// FindCollectableForOfferMetaData excludes it; the later, looser searches do not.
    /// </summary>
    private Dictionary<FomoOfferType, Dictionary<Rarity, string>>                           m_lastSeenOffersByTypeAndRarityLookup;

    private TrapManager                                                                     m_trapManager;
    private SpellCardManager                                                                m_spellCardManager;
    private CharacterManager                                                                m_characterManager;
    private TimeService                                                                     m_timeService;
    private FomoCycleDatabase                                                               m_fomoCycleDatabase;
    private FomoValues                                                                      m_fomoValues;

    /// <summary>
    /// Recreated from the seed on every generation, so the picks depend on the seed and on the
    /// order in which draws are made.
    /// </summary>
    private System.Random                                                                   m_random;
    /// <summary>
    /// When set, it replaces the server day of week in choosing the cycle definition; it is saved
    /// under DebugDay.
    /// </summary>
    private DayOfWeek?                                                                      m_debugDayOfWeek;
    /// <summary>
    /// Must equal the three rarity slots built in GenerateNewOffers, because that loop uses the
    /// same index for m_offers and for the list of slot picks.
    /// </summary>
    private const int                                                                       OFFER_COUNT = 3;
    public List<FomoOffer> Offers           { get { return m_offers; } }
    public long ResetTimestamp              { get { return m_resetTimestamp; } }
    public bool IsTimerActive               { get { return TimeRemaining > 0; } }
    /// <summary>
    /// Seconds left are worked out as end minus now and clamped at zero. For example, an end of
    /// 1000 and a now of 400 give 600, and a now of 1200 gives 0.
    /// </summary>
    public double TimeRemaining
    {
        get
        {
            long now = m_timeService.ComputedCurrentServerTimeRaw;
            double timeBetween = m_resetTimestamp - now;
            return Mathf.Clamp((float)timeBetween, 0, float.MaxValue);
        }
    }
    public FomoValues FomoValues            { get { return m_fomoValues; } }
    public bool HasSeenNewOffers            { get { return m_hasSeenNewOffers; } }

    /// <summary>
    /// Creates the three reusable offer objects and fills every [type][rarity] cell of both
    /// lookups, so that later indexing never meets a missing key. Both loops cover the types from
    /// Character up to, but not including, MAX.
    /// </summary>
    public void Initialise()
    {
        m_offers = new List<FomoOffer>(OFFER_COUNT);
        for(int i = 0; i < OFFER_COUNT; ++i)
        {
            m_offers.Add(new FomoOffer());
        }

        m_seenOffersByTypeAndRarityLookup = new Dictionary<FomoOfferType, Dictionary<Rarity, List<string>>>();
        for (FomoOfferType type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            m_seenOffersByTypeAndRarityLookup[type] = new Dictionary<Rarity, List<string>>();
            for (Rarity rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                m_seenOffersByTypeAndRarityLookup[type].Add(rarity, new List<string>());
            }
        }

        m_lastSeenOffersByTypeAndRarityLookup = new Dictionary<FomoOfferType, Dictionary<Rarity, string>>();
        for (FomoOfferType type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            m_lastSeenOffersByTypeAndRarityLookup[type] = new Dictionary<Rarity, string>();
            for (Rarity rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                m_lastSeenOffersByTypeAndRarityLookup[type].Add(rarity, string.Empty);
            }
        }

        m_trapManager = ManagerCollection.Get<TrapManager>();
        m_spellCardManager = ManagerCollection.Get<SpellCardManager>();
        m_characterManager = ManagerCollection.Get<CharacterManager>();
        // Server time source, used by TimeRemaining and to choose the day of the cycle.
        m_timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
    }

    public void Shutdown()
    { }

    #region IProfileDelegate
    public string Id { get { return GetType().Name; } }

    /// <summary>
    /// Writes are batched into the "FOMO" dictionary and committed by FinishBulk. Each seen list is
    /// stored as one comma-joined string; for example, ["a","b"] is stored as "a,b".
    /// </summary>
    public void SaveProfile()
    {
        DictionaryValue profileCheckpoint = KeyValueStorage.GrabDictionary("FOMO");

        profileCheckpoint.BulkSet("Seed", m_seed);
        profileCheckpoint.BulkSet("EndTimestamp", m_resetTimestamp);

        profileCheckpoint.BulkSet("SeenOffers", m_hasSeenNewOffers);

        for (int i = 0; i < OFFER_COUNT; ++i)
        {
            profileCheckpoint.BulkSet("OfferPurchaseCount" + i, m_offers[i].PurchaseCount);
            profileCheckpoint.BulkSet("OfferType" + i, (int)m_offers[i].Type);
            // A slot with no collectable writes no OfferId key for that index, so PostLoadProfile
            // leaves it empty.
            if (m_offers[i].Collectable != null) 
            {
                profileCheckpoint.BulkSet("OfferId" + i, m_offers[i].Collectable.Id);
            }    
        }

        for (FomoOfferType type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            Dictionary<Rarity, List<string>> lookup = m_seenOffersByTypeAndRarityLookup[type];
            for (Rarity rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                StringBuilder stringBuilder = new StringBuilder();
                List<string> seenOffers = lookup[rarity];
                for (int i = 0; i < seenOffers.Count; ++i)
                {
                    stringBuilder.Append(seenOffers[i]);
                    if(i < seenOffers.Count - 1)
                    {
                        stringBuilder.Append(",");
                    }
                }
                string output = stringBuilder.ToString();
                // The key is built from enum names, such as "Seen" + Character + Rare giving
                // "SeenCharacterRare", so renaming an enum member changes which saved key is read.
                profileCheckpoint.BulkSet("Seen" + type + rarity, output);
            }
        }

        for (FomoOfferType type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            Dictionary<Rarity, string> lookup = m_lastSeenOffersByTypeAndRarityLookup[type];
            for (Rarity rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                profileCheckpoint.BulkSet("LastSeen" + type + rarity, lookup[rarity]);
            }
        }

        // The DebugDay key exists only while an override is set, which matches the ContainsKey
        // check in LoadProfile.
        if (m_debugDayOfWeek != null) {
            profileCheckpoint.BulkSet("DebugDay", (m_debugDayOfWeek != null ? (int)m_debugDayOfWeek : (int)DayOfWeek.Sunday));
        }
        else 
        {
            profileCheckpoint.Remove("DebugDay");
        }
        profileCheckpoint.FinishBulk();
    }

    /// <summary>
    /// Offers are cleared and then refilled with the saved purchase count, type and id only. Their
    /// collectable references stay empty until PostLoadProfile resolves them.
    /// </summary>
    public void LoadProfile()
    {
        DictionaryValue profileCheckpoint = KeyValueStorage.GrabDictionary("FOMO");
        m_seed = profileCheckpoint.Get("Seed", m_seed);
        m_resetTimestamp = profileCheckpoint.Get("EndTimestamp", m_seed);

        m_hasSeenNewOffers = profileCheckpoint.Get("SeenOffers", false);

        ClearOffers();
        for (int i = 0; i < OFFER_COUNT; ++i)
        {
            m_offers[i].PurchaseCount = profileCheckpoint.Get("OfferPurchaseCount" + i, 0);
            m_offers[i].Type = (FomoOfferType)profileCheckpoint.Get("OfferType" + i, 0);
            m_offers[i].Id = profileCheckpoint.Get<string>("OfferId" + i);
        }

        for(FomoOfferType type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            Dictionary<Rarity, List<string>> lookup = m_seenOffersByTypeAndRarityLookup[type];
            for(Rarity rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                string listOutput = profileCheckpoint.Get<string>("Seen" + type + rarity, string.Empty);
                string[] splits = listOutput.Split(new char[] { ',' });

                List<string> existingList = m_seenOffersByTypeAndRarityLookup[type][rarity];
                existingList.Clear();
                for (int i = 0; i < splits.Length; ++i)
                {
                    existingList.Add(splits[i]);
                }
            }
        }

        for (FomoOfferType type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            for (Rarity rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                string output = profileCheckpoint.Get<string>("LastSeen" + type + rarity, string.Empty);
                m_lastSeenOffersByTypeAndRarityLookup[type][rarity] = output;
            }
        }

        // When no DebugDay key is present, m_debugDayOfWeek keeps whatever value it already has.
        if(profileCheckpoint.ContainsKey("DebugDay")) {
            int dayOfWeek = profileCheckpoint.Get<int>("DebugDay", 0);
            m_debugDayOfWeek = (DayOfWeek)dayOfWeek;
        }
    }

    public void PostLoadProfile()
    {
        for(int i = 0; i < OFFER_COUNT; ++i)
        {
            // Collectables are looked up from the stored type and id. Slots with type None or no
            // id stay without a collectable.
            if(m_offers[i].Type != FomoOfferType.None && !string.IsNullOrEmpty(m_offers[i].Id))
            {
                m_offers[i].Collectable = GetColletableFromId(m_offers[i].Type, m_offers[i].Id);
            }
        }
    }
    #endregion

    #region IDataLoadable
    /// <summary>
    /// The cycle database must be loaded before any store response arrives, because
    /// GenerateNewOffers returns without changes while it is null. The cost and stock getters read
    /// m_fomoValues.
    /// </summary>
    public void LoadData(IDataLoader loader)
    {
        loader.Load("Data/FomoCycleDatabase", ref m_fomoCycleDatabase);
        loader.Load("Data/FomoValuesDatabase", ref m_fomoValues);
    }
    #endregion

    #region RECEIVE RESPONSES
    /// <summary>
    /// Reads ResponseData["store"]["offers"] for "seed" and "ts", and falls back to -1 for either
    /// one that is missing. Offers are rebuilt only when the seed changes. With a stored seed of
    /// 42, a response of 42 does nothing and keeps the purchase counts, while a response of 43
    /// regenerates.
    /// </summary>
    public void ProcessStoreResponse(AppServer.Request request)
    {
        long seed = 0;
        long endTimestamp = 0;

        if (request.ResponseData == null || !request.ResponseData.ContainsKey("store"))
        {
            return;
        }

        var storeObject = request.ResponseData["store"] as IDictionary<string, System.Object>;
        if (storeObject == null || !storeObject.ContainsKey("offers"))
        {
            return;
        }
        storeObject = storeObject["offers"] as IDictionary<string, System.Object>;
        Helpers.TryGetTypedValue(storeObject, "seed", -1, out seed);
        Helpers.TryGetTypedValue(storeObject, "ts", -1, out endTimestamp);

        if (m_seed != seed)
        {
            GenerateNewOffers(seed, endTimestamp);
        }
    }

    /// <summary>
    /// Chooses the day's definition, picks one offer for each rarity slot, and stores the seed and
    /// end time only when at least one slot got a collectable. It then updates the seen and
    /// last-seen lookups and raises NewOffersGenerated.
    /// </summary>
    private void GenerateNewOffers(long seed, long endTimetamp)
    {
        if(m_fomoCycleDatabase == null)
        {
            //If this happens something has gone wrong - data isnt loaded yet!
            return;
        }

        // Marked invalid first, so each early return below leaves no seed that would block a
        // retry.
        m_seed = -1;
        m_resetTimestamp = -1;

        // Casting to int keeps the low 32 bits of the seed, so the same seed gives the same
        // sequence of draws.
        m_random = new System.Random((int)seed);

        // Every offer is cleared before any pick is made; the slots are filled only after all
        // three picks below are done.
        ClearOffers();
        DayOfWeek currentDayOfWeek = m_timeService.ComputedCurrentServerTime.DayOfWeek;
        if(m_debugDayOfWeek != null) {
            currentDayOfWeek = (DayOfWeek)m_debugDayOfWeek;
        }
        FomoCycleDefinition fomoOffersForDay = m_fomoCycleDatabase.GetOffersForDayOfWeek(currentDayOfWeek);
        if(fomoOffersForDay == null) 
        {
            //If this happens something has gone really really wrong, there are no offers!
            return;
        }

        // The order Common, Rare, Epic places the picks at offer indices 0, 1 and 2.
        List<FomoOfferMetaData> offerMetaDatas = new List<FomoOfferMetaData>();
        offerMetaDatas.Add(GetOfferMetaDataForSlot(fomoOffersForDay, Rarity.Common));
        offerMetaDatas.Add(GetOfferMetaDataForSlot(fomoOffersForDay, Rarity.Rare));
        offerMetaDatas.Add(GetOfferMetaDataForSlot(fomoOffersForDay, Rarity.Epic));

        for(int i = 0; i < m_offers.Count; ++i)
        {
            FomoOffer offer = m_offers[i];
            // A slot whose pick is null or has no collectable keeps its cleared state.
            if (offerMetaDatas[i] != null && offerMetaDatas[i].Collectable != null) 
            {
                offer.Collectable = offerMetaDatas[i].Collectable;
                offer.Type = offerMetaDatas[i].Type;
                offer.Id = offerMetaDatas[i].Collectable.Id;
            }
        }

        // Becomes true as soon as any one slot has a collectable.
        bool hasAnyItems = false;
        for(int i = 0; i < m_offers.Count; ++i) 
        {
            hasAnyItems = m_offers[i].Collectable != null;
            if(hasAnyItems) 
            {
                break;
            }
        }

        if(!hasAnyItems) 
        { 
            //If this happens something has gone really really wrong, there are no offers!
            m_seed = -1;
        }
        else
        {
            m_seed = seed;
            m_resetTimestamp = endTimetamp;

            //Add to seen list for next cycle check
            for (int i = 0; i < m_offers.Count; ++i)
            {
                FomoOffer offer = m_offers[i];

                if(string.IsNullOrEmpty(offer.Id) || offer.Collectable == null) { continue; }

                // The Contains check stops the same id from being recorded twice. The lists are
                // indexed by the collectable's own rarity, which can differ from the slot rarity
                // when the configured id names a collectable directly.
                if(!m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Contains(offer.Id))
                {
                    m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Add(offer.Id);
                }

                // For example, with 4 unlocked, non-maxed collectables of this type and rarity,
                // the list is emptied when its fourth id is added.
                if(m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Count >= GetCollectableAvailabilityCountOfTypeAndRarity(offer.Type, offer.Collectable.Rarity))
                {
                    m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Clear();
                }

                m_lastSeenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity] = offer.Id;
            }
        }

        // Listeners run before m_hasSeenNewOffers is reset below, so during this event they still
        // read the previous value.
        if (NewOffersGenerated != null)
        {
            NewOffersGenerated();
        }

        m_hasSeenNewOffers = false;
    }
    #endregion

    #region ITEM RANDOMISATION
    /// <summary>
    /// Builds a candidate for each type that has a configured value, using up to three searches
    /// that get looser each time: first strict; then allowing yesterday's and this cycle's ids;
    /// then trying the other types. It returns one candidate chosen at random.
    /// </summary>
    private FomoOfferMetaData GetOfferMetaDataForSlot(FomoCycleDefinition definition, Rarity rarity)
    {
        Dictionary<FomoOfferType, string> offerIds = GetOfferIdsForRaritySlot(definition, rarity);
        List<FomoOfferMetaData> offerMetaDataForRarityGroup = new List<FomoOfferMetaData>();

        //Try to get all specified offer ids
        foreach (KeyValuePair<FomoOfferType, string> kvp in offerIds)
        {
            string currentOfferId = kvp.Value;
            // The compare ignores case, so "False" and "FALSE" also turn a type off for this slot.
            if(string.IsNullOrEmpty(currentOfferId) || string.Compare(currentOfferId, "false", true) == 0)
            {
                continue;
            }
            FomoOfferMetaData metaData = new FomoOfferMetaData();
            metaData.Id = currentOfferId;
            metaData.Type = kvp.Key;
            metaData.Weight = 1.0f;
            metaData.Rarity = rarity;

            bool boolValue = false;
            metaData.IsBoolean = bool.TryParse(currentOfferId, out boolValue);
            //Using metadata - find collectable from offer
            metaData.Collectable = FindCollectableForOfferMetaData(GetColletableManagerFromType(metaData.Type), metaData, offerMetaDataForRarityGroup, false, false);

            // This retry still excludes the candidates already built for this slot.
            if (metaData.Collectable == null)
            {
                //If we still could not find one then allow repeats from yesterday and this cycle
                metaData.Collectable = FindCollectableForOfferMetaData(GetColletableManagerFromType(metaData.Type), metaData, offerMetaDataForRarityGroup, true, true);
            }

            //If we still cant find one then lets try other none specified types
            if (metaData.Collectable == null)
            {
                // Other types are tried from MAX-1 down to just above None. Type is overwritten on
                // each try, so on total failure it ends as the last type tried.
                for (FomoOfferType type = FomoOfferType.MAX - 1; type > FomoOfferType.None; --type)
                {
                    if (metaData.Type == type)
                    {
                        continue;
                    }//We have already tried this
                    // This search allows yesterday's id but still excludes ids in the current
                    // offers.
                    metaData.Collectable = FindCollectableForOfferMetaData(GetColletableManagerFromType(type), metaData, offerMetaDataForRarityGroup, true, false);
                    metaData.Type = type; //Make sure we update the metadata to reflect new type
                    if (metaData.Collectable != null)
                    {
                        break; //Early exit
                    }
                }
            }

            // A candidate is added even if its collectable is still null; GenerateNewOffers
            // ignores such a pick.
            offerMetaDataForRarityGroup.Add(metaData);
        }

        //Pick a random offer from it
        return offerMetaDataForRarityGroup.GetRandom();
    }

    /// <summary>
    /// Maps each of the three offer types to the definition's column for the requested rarity. Any
    /// other rarity gives an empty dictionary.
    /// </summary>
    private Dictionary<FomoOfferType, string> GetOfferIdsForRaritySlot(FomoCycleDefinition definition, Rarity raritySlot)
    {
        Dictionary<FomoOfferType, string> offerIds = new Dictionary<FomoOfferType, string>();
        if (raritySlot == Rarity.Common)
        {
            offerIds.Add(FomoOfferType.Character, definition.CharacterCommonSlot);
            offerIds.Add(FomoOfferType.SpellCard, definition.SpellCardCommonSlot);
            offerIds.Add(FomoOfferType.Trap, definition.TrapCommonSlot);
        }
        else if (raritySlot == Rarity.Rare)
        {
            offerIds.Add(FomoOfferType.Character, definition.CharacterRareSlot);
            offerIds.Add(FomoOfferType.SpellCard, definition.SpellCardRareSlot);
            offerIds.Add(FomoOfferType.Trap, definition.TrapRareSlot);
        }
        else if (raritySlot == Rarity.Epic)
        {
            offerIds.Add(FomoOfferType.Character, definition.CharacterEpicSlot);
            offerIds.Add(FomoOfferType.SpellCard, definition.SpellCardEpicSlot);
            offerIds.Add(FomoOfferType.Trap, definition.TrapEpicSlot);
        }
        return offerIds;
    }

    /// <summary>
    /// When the configured id is not a boolean and resolves directly, that collectable is returned
    /// without any of the filters below. Otherwise the pick is made uniformly among collectables
    /// that pass every filter: not already a candidate, not in the current offers and not
    /// yesterday's (unless allowed), unlocked, of the requested rarity, not limited edition and not
    /// level-maxed.
    /// </summary>
    private ICollectable FindCollectableForOfferMetaData(ICollectableManager collectableManager, FomoOfferMetaData offerMeta, List<FomoOfferMetaData> alreadySelectedOffers, bool canHaveOffersFromYesterday = false, bool canHaveOffersFromSameCycle = false)
    {
        ICollectable validCollectable = null;
        if (!offerMeta.IsBoolean)
        {
            validCollectable = collectableManager.GetCollectableById(offerMeta.Id);
        }

        if (validCollectable == null)
        {
            List<ICollectable> validCollectables = new List<ICollectable>();
            for (int i = 0; i < collectableManager.Collectables.Count; ++i)
            {
                ICollectable currentCollectable = collectableManager.Collectables[i];

                //Make sure its not already part of the selection process
                if (alreadySelectedOffers != null && alreadySelectedOffers.Count > 0)
                {
                    bool alreadySeen = false;
                    for (int j = 0; j < alreadySelectedOffers.Count; ++j)
                    {
                        // This compares against the configured Id of the candidates built earlier
                        // for this slot.
                        if (currentCollectable.Id == alreadySelectedOffers[j].Id)
                        {
                            alreadySeen = true;
                            break;
                        }
                    }
                    if (alreadySeen)
                    {
                        continue;
                    }
                }

                //Make sure its not already part of the current set of offers
                if (!canHaveOffersFromSameCycle)
                {
                    bool alreadySet = false;
                    if (m_offers != null && m_offers.Count > 0) {
                        for(int j = 0; j < m_offers.Count; ++j) {
                            if(m_offers[j] != null && currentCollectable.Id == m_offers[j].Id) {
                                alreadySet = true;
                                break;
                            }
                        }
                        if(alreadySet) { continue; }
                    }
                }

                //Make sure its not one of yesterdays offers
                if (!canHaveOffersFromYesterday)
                {
                    // The last-seen id is looked up with the candidate's type and rarity.
                    string lastSeenId = m_lastSeenOffersByTypeAndRarityLookup[offerMeta.Type][offerMeta.Rarity];
                    if (currentCollectable.Id == lastSeenId)
                    {
                        continue;
                    }
                }

                if (currentCollectable.IsUnlocked && currentCollectable.Rarity == offerMeta.Rarity)
                {
                    if (!currentCollectable.IsLimitedEdition && !currentCollectable.IsLevelMaxed())
                    {
                        validCollectables.Add(currentCollectable);
                    }
                }
            }

            if (validCollectables.Count > 0)
            {
                // The upper bound of Next is exclusive. With 5 valid collectables it returns an
                // index from 0 to 4.
                int randomIndex = m_random.Next(0, validCollectables.Count);
                validCollectable = validCollectables[randomIndex];
            }
        }

        return validCollectable;
    }

    /// <summary>
    /// Counts the unlocked, non-maxed collectables of one type and rarity. GenerateNewOffers uses
    /// this as the size of the rotation before a seen list is emptied.
    /// </summary>
    private int GetCollectableAvailabilityCountOfTypeAndRarity(FomoOfferType type, Rarity rarity)
    {
        int count = 0;
        ICollectableManager collectableManager = GetColletableManagerFromType(type);
        for(int i = 0; i < collectableManager.Collectables.Count; ++i)
        {
            ICollectable currentCollectable = collectableManager.Collectables[i];

            if(currentCollectable.IsUnlocked && currentCollectable.Rarity == rarity)
            {
                if(!currentCollectable.IsLevelMaxed())
                {
                    count++;
                }
            }
        }
        return count;
    }

    private ICollectableManager GetColletableManagerFromType(FomoOfferType type)
    {
        // Any type other than these three, including None, yields null. Callers use the result
        // without a null check.
        ICollectableManager collectableManager = null;
        if (type == FomoOfferType.Character)
        {
            collectableManager = m_characterManager;
        }
        else if (type == FomoOfferType.Trap)
        {
            collectableManager = m_trapManager;
        }
        else if (type == FomoOfferType.SpellCard)
        {
            collectableManager = m_spellCardManager;
        }
        return collectableManager;
    }

    private ICollectable GetColletableFromId(FomoOfferType type, string id)
    {
        ICollectableManager collectableManager = GetColletableManagerFromType(type);
        return collectableManager.GetCollectableById(id);
    }

    /// <summary>
    /// Each slot is reset in place, so the list keeps the same three FomoOffer objects that other
    /// code may hold.
    /// </summary>
    private void ClearOffers()
    {
        for (int i = 0; i < m_offers.Count; ++i)
        {
            m_offers[i].Clear();
        }
    }
    #endregion

    #region ITEM PURCHASING
    public void OpenPurchaseConfirmation(FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride = null)
    {
        StartCoroutine(OpenPurchaseConfirmationCoroutine(offer, offerOverride));
    }

    /// <summary>
    /// Waits for the popup to finish loading before fetching it, so GetCurrentPopup has a popup to
    /// return.
    /// </summary>
    private System.Collections.IEnumerator OpenPurchaseConfirmationCoroutine(FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride = null)
    {
        SceneTransitionManager transitionManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return transitionManager.StartCoroutine(transitionManager.LoadPopupAysnc(PopupType.ConfirmCollectablePurchase));

        ConfirmCollectablePurchasePopup popup = transitionManager.GetCurrentPopup<ConfirmCollectablePurchasePopup>();
        popup.Populate(offer, offerOverride);
    }

    /// <summary>
    /// Spends raid keys, then adds a duplicate to an owned collectable or adopts an unowned one. An
    /// override, when given, supplies the collectable and the tracking data. The price always comes
    /// from the offer passed in.
    /// </summary>
    public bool PurchaseOffer(FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride = null)
    {
        bool result = false;

        string eventIDString = null;
        if (offerOverride != null && offerOverride.Offer != null && offerOverride.Offer.IsTracked) {
            // The event id string is the start time formatted as a two-digit year, month and day.
            eventIDString = offerOverride.Offer.StartTime.ToString("yyMMdd");
        }
        ICollectable collectable = null;
        if (offerOverride != null && offerOverride.Collectable != null) {
            collectable = offerOverride.Collectable;
        } else {
            collectable = offer.Collectable;
        }
        if(collectable != null) {
            EconomyTracking.AdditionalContextId = collectable.Id;
        }

        Wallet raidKeyWallet = Profile.Instance.GetWallet(Currency.RaidKeyCurrency);
        // For example, with a Rare cost of 10 and 2 earlier purchases, the price is 3 × 10 = 30.
        // When the spend fails, the not-enough-keys popup is shown and false is returned.
        if(!raidKeyWallet.Spend(GetPriceForOffer(offer), EconomyTracking.Context.FOMO, eventIDString))
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughRaidKeys);
            return result;
        }
        
        if (collectable != null)
        {
            if(collectable.IsOwned)
            {
                collectable.AddDuplicates(1);
            }
            else
            {
                collectable.Adopt();
            }

            if (offerOverride != null && offerOverride.Offer != null) {
                string eventStr = offerOverride.Offer.EventID + ";" + eventIDString;
                EconomyTracking.LTECollectableGained(collectable.Id, EconomyTracking.Context.FOMO_Purchase, eventStr);

                if (offerOverride != null) {
                    int trackingFunnelVersionOverride = LimitedTimeOffer.GetTrackingFunnelVersionOverride(offerOverride.Offer.StartTime);
                    Tracking.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEAcquire, collectable.CalculateTotalDuplicatesAcquired(), 0, collectable.Id, trackingFunnelVersionOverride);
                    Tracking.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEFOMO, collectable.CalculateTotalDuplicatesAcquired(), 0, collectable.Id, trackingFunnelVersionOverride);
                }
            }

            // Each purchase raises the next price of this offer by one more multiple of its rarity
            // cost.
            offer.PurchaseCount++;
            result = true;
        }

        // The save and ItemPurchased happen only after a collectable was granted.
        if (result)
        {
            Profile.Instance.QueueSave(this);
            if (ItemPurchased != null)
            {
                ItemPurchased();
            }
        }

        return result;
    }
    #endregion

    #region NEW BADGE
    /// <summary>
    /// Only the first call after new offers are generated changes state, queues a save and raises
    /// the event.
    /// </summary>
    public void MarkNewOffersAsSeen()
    {
        if(!m_hasSeenNewOffers)
        {
            m_hasSeenNewOffers = true;
            Profile.Instance.QueueSave(this);

            if (NewBadgeCleared != null)
            {
                NewBadgeCleared();
            }
        }
    }
    #endregion

    #region COST AND STOCK LIMITS
    /// <summary>
    /// Any rarity other than Common, Rare or Epic costs 0.
    /// </summary>
    public int GetRarityCostForRarity(Rarity rarity)
    {
        int raritMultiplier = 0;
        switch (rarity)
        {
            case Rarity.Common:
                raritMultiplier = m_fomoValues.CostCommon;
                break;
            case Rarity.Rare:
                raritMultiplier = m_fomoValues.CostRare;
                break;
            case Rarity.Epic:
                raritMultiplier = m_fomoValues.CostEpic;
                break;
        }
        return raritMultiplier;
    }

    /// <summary>
    /// Any rarity other than Common, Rare or Epic has a stock of 0.
    /// </summary>
    public int GetMaxStockForRarity(Rarity rarity)
    {
        int maxStock = 0;
        switch (rarity)
        {
            case Rarity.Common:
                maxStock = m_fomoValues.MaxCommon;
                break;
            case Rarity.Rare:
                maxStock = m_fomoValues.MaxRare;
                break;
            case Rarity.Epic:
                maxStock = m_fomoValues.MaxEpic;
                break;
        }
        return maxStock;
    }

    /// <summary>
    /// Price = (PurchaseCount + 1) × rarity cost. For example, an Epic cost of 50 gives 50 first,
    /// then 100, then 150. The offer must have a collectable, because its rarity is read.
    /// </summary>
    public static int GetPriceForOffer(FomoOffer offer)
    {
        FomoStoreManager fomoStoreManager = ManagerCollection.Get<FomoStoreManager>();
        int rarityMultiplier = fomoStoreManager.GetRarityCostForRarity(offer.Collectable.Rarity);
        int purchaseMultiplier = (offer.PurchaseCount + 1);
        int raidKeyCost = purchaseMultiplier * rarityMultiplier;
        return raidKeyCost;
    }

    /// <summary>
    /// Returns only the limit for the rarity; comparing it with PurchaseCount is left to the
    /// caller.
    /// </summary>
    public static int GetMaxStockForOffer(FomoOffer offer)
    {
        FomoStoreManager fomoStoreManager = ManagerCollection.Get<FomoStoreManager>();
        int maxStockForRarity = fomoStoreManager.GetMaxStockForRarity(offer.Collectable.Rarity);
        return maxStockForRarity;
    }
    #endregion

    #region OFFER OVERRIDES
    public LimitedTimeOfferFactory.FomoRewardOverrides GetFomoRewardOverrides() {
        LimitedTimeOfferManager ltoManager = ManagerCollection.Get<LimitedTimeOfferManager>();
        return ltoManager.GetFomoRewardOverrides();
    }
    #endregion

    #region DEBUG
    public void DebugResetOffers()
    {
        StartCoroutine(ResetFomoOffersCoroutine());
    }

    /// <summary>
    /// Asks the server for a new seed and passes the response through ProcessStoreResponse, where a
    /// changed seed triggers regeneration.
    /// </summary>
    public System.Collections.IEnumerator ResetFomoOffersCoroutine()
    {
        EventService events = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>();
        AppServer.AsyncOperation<EventService.ResetFomoSeedResult> asyncOp = events.ResetFomoSeed();

        yield return StartCoroutine(asyncOp.RetryableWait(true));
        if (asyncOp.IsSuccessful)
        {
            ManagerCollection.Get<FomoStoreManager>().ProcessStoreResponse(asyncOp.Request);
        }
    }

    /// <summary>
    /// Affects only the next generation; the queued save keeps the override across restarts.
    /// </summary>
    public void DebugSetDayOfWeek(bool useDebugDay, DayOfWeek day) {
        if(useDebugDay) {
            m_debugDayOfWeek = day;
        } else {
            m_debugDayOfWeek = null;
        }

        Profile.Instance.QueueSave(this);
    }

    /// <summary>
    /// Shows the new badge again and raises NewBadgeCleared so that badge listeners refresh.
    /// </summary>
    public void DebugResetNewBadge() {
        m_hasSeenNewOffers = false;
        if (NewBadgeCleared != null) {
            NewBadgeCleared();
        }

        Profile.Instance.QueueSave(this);
    }

    #endregion
}
