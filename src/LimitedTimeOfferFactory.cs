/*
 * Builds LimitedTimeOffer objects for the events the offer manager knows, joining each event's
 * inbox message, store product and definition. GetOffer finds the product and message.
 * CreateLimitedTimeOffer then rejects expired, undefined, version-excluded or future offers, and
 * derives the day index, purchase state, bundle tier, popup frequency, fomo data and leaderboard
 * reward. RefreshTodaysMessagesCache rebuilds the shared m_cachedMessages list from every
 * product/event pair and sends tracking events; GetTodaysOffers and GetMostRecentOffer run it
 * before reading. Initialize must be called first, because every other path reads the managers and
 * the time service it stores.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MelriLor.Core;
using MelriLor.PCubed.Services;
using MelriLor.Store;

public class LimitedTimeOfferFactory : MonoBehaviour, IProfileDelegate
{
    private LimitedTimeOfferManager m_ltoManager;
    private StoreManager m_storeManager;
    private LeaderboardEventManager m_leaderboardEventManager;
    private PurchaseManager m_purchaseManager;
    private TimeService m_timeService;
    /// <summary>
    /// This list is cleared and refilled in place on every refresh, and GetTodaysOffers hands out
    /// this same instance. A caller holding it will see it change on the next refresh.
    /// </summary>
    private List<LimitedTimeOffer> m_cachedMessages = new List<LimitedTimeOffer>();

    /// <summary>
    /// This is compared against TotalMinutes, so it is a thirty-minute threshold.
    /// </summary>
    public const double LEADERBOARD_MIN_OVERLAP = 30.0;
    public const double REFRESH_SECONDS = 5.0;
    private DateTime m_lastRefresh = DateTime.MinValue;
    public double SecondsSinceLastRefresh { get { return (m_timeService.ComputedCurrentServerTime - m_lastRefresh).TotalSeconds; } }

    /// <summary>
    /// StoreManager comes from a singleton, the leaderboard and purchase managers from
    /// ManagerCollection, and the time service from the online service manager.
    /// SecondsSinceLastRefresh and offer creation both read the time service.
    /// </summary>
    public void Initialize(LimitedTimeOfferManager manager)
    {
        m_ltoManager = manager;
        m_storeManager = Singleton<StoreManager>.Instance;
        m_leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
        m_purchaseManager = ManagerCollection.Get<PurchaseManager>();
        OnlineServiceManager onlineManager = ManagerCollection.Get<OnlineServiceManager>();
        m_timeService = onlineManager.GetPCubedService<TimeService>();
    }

    public List<LimitedTimeOffer> GetTodaysOffers()
    {
        // Refreshing first means the returned list reflects current messages, products and
        // purchase info.
        RefreshTodaysMessagesCache();
        return m_cachedMessages;
    }

    public List<LimitedTimeOffer> GetOffersForLeaderboard(TopEmployeeEvent lbEvent)
    {
        // The current leaderboard end is moved back 3 or 4 days. For a leaderboard ending on a
        // Thursday this gives the Monday before, at the same time.
        DateTime eventEnd = SubtractTime(lbEvent.EndTimestamp.ToDateTime(), IsWeekdayEvent(lbEvent));

        // The cache is copied so that the removals below do not change the shared list.
        List<LimitedTimeOffer> offers = new List<LimitedTimeOffer>(GetTodaysOffers());
        for(int i = 0; i < offers.Count; i++) {
            LimitedTimeOffer offer = offers[i];

            // An offer is kept only if it ends at least thirty minutes after the shifted end. An
            // offer ending twenty minutes after that Monday is removed.
            if((offer.EndTime - eventEnd).TotalMinutes < LEADERBOARD_MIN_OVERLAP) {
                // The post-decrement keeps i on the element that shifts into the removed slot, so
                // it is checked next.
                offers.RemoveAt(i--);
            }
        }

        return offers;
    }

    public class LeaderboardReward
    {
        public string RewardID;
        public LimitedTimeOfferDefinition.LimitedTimeOfferType RewardType;
        public List<LimitedTimeOfferDefinition.RewardTierData> RewardTierData;
    }

    /// <summary>
    /// Every optional argument of -1 or null means "work it out here". GetOffer passes only
    /// daysPast; DEBUG_GetOffer also forces the purchased index.
    /// </summary>
    private LimitedTimeOffer CreateLimitedTimeOffer(IInboxMessage message, StoreProduct storeProduct, string productID, string eventID, int lastPurchasedBundleIndex = -1, int leaderboardIndex = -1, int leaderboardTier = -1, int bundleTier = -1, int daysPast = -1, LimitedTimeOfferDefinition def = null)
    {
        if(message.HasExpired()) {
            return null;
        }

        // A definition supplied by the caller skips the database lookup.
        if((def == null) && (m_ltoManager.Database != null)) {
            def = m_ltoManager.Database.GetDefinitionByStringId(eventID);
        }

        if(def == null) {
            return null;
        }

        if(!MeetsVersionRequirements(def)) {
            return null;
        }

        if(daysPast < 0) {
            daysPast = GetDaysPast(message, def);
        }

        // If no index was given, the stored purchase info is used. If there is none, the index
        // stays -1, which GetPurchasedState reads as not purchased.
        if(lastPurchasedBundleIndex == -1) {
            LimitedTimeOfferManager.PurchaseInfo purchaseInfo = m_ltoManager.GetEventPurchasedInfo(def.EventID);
            if(purchaseInfo != null) {
                lastPurchasedBundleIndex = purchaseInfo.LastPurchasedBundleIndex;
            }
        }

        if(leaderboardIndex < 0) {
            leaderboardIndex = GetLeaderboardIndex(def, message);
        }

        // bundleTier is -1 here unless supplied, so GetEventBundleData picks the tier from the
        // repeat type and stored purchase info, not from the forced index. The result can be null,
        // for example for a Once event that was already bought. The offer is then built with a
        // null bundle name and null bundle data.
        EventBundleData bundleData = GetEventBundleData(storeProduct, bundleTier, def);
        LimitedTimeOffer offer = new LimitedTimeOffer().Load(productID, storeProduct.Category, eventID, message.GUID, message.ExpiryDate, storeProduct.Consumable, daysPast, bundleData == null ? null : bundleData.BundleName, leaderboardIndex, GetPurchasedState(lastPurchasedBundleIndex), GetDisplayFrequency(def, daysPast), def.EventData, bundleData == null ? null : bundleData.BundleData, GetFomoData(daysPast, def), GetLeaderboardReward(eventID, leaderboardIndex));

        // An offer whose start is more than one minute ahead of server time is dropped, so only
        // offers already running, allowing a one-minute margin, are returned.
        if(offer.StartTime > m_timeService.ComputedCurrentServerTime.AddMinutes(1.0)) {
            return null;
        }

        return offer;
    }

    /// <summary>
    /// Check whether valid player current and server version.
    /// </summary>
    /// <param name="def"></param>
    /// <returns></returns>
    public bool MeetsVersionRequirements(LimitedTimeOfferDefinition def)
    {
        Versions minVersion = def.EventData.VersionMin;
        Versions maxVersion = def.EventData.VersionMax;

        // Versions.ALL means no bound. CompareApplicationVersion < 0 rejects builds older than
        // the minimum, and > 0 rejects builds newer than the maximum.
        if(minVersion != Versions.ALL) {

            int minCompare = SingletonBehaviour<MelriLor.Core.Application>.Instance.CompareApplicationVersion(minVersion.ToDescriptionString());
            if(minCompare < 0) {
                return false;
            }
        }

        if(maxVersion != Versions.ALL) {

            int maxCompare = SingletonBehaviour<MelriLor.Core.Application>.Instance.CompareApplicationVersion(maxVersion.ToDescriptionString());
            if(maxCompare > 0) {
                return false;
            }
        }

        // Ensure the collectable ID is valid; otherwise we risk causing null refs
        string rewardId = def.EventData.RewardID;

        // An empty reward id skips the collectable check, so reward-less events pass on versions
        // alone.
        if(!string.IsNullOrEmpty(rewardId)) {

            ICollectable collectable = ICollectableUtils.GetCollectable(def.EventData.RewardType, rewardId);

            if(collectable == null) {
                DKCLog.Error("Event {0} invalid as it's missing Collectable {1} in database", def.EventID, rewardId);
                return false;
            }
        }

        return true;
    }

    private LimitedTimeOffer.PurchaseState GetPurchasedState(int lastPurchasedBundleIndex)
    {
        // Any index of 0 or more counts as purchased.
        return new LimitedTimeOffer.PurchaseState(lastPurchasedBundleIndex >= 0, lastPurchasedBundleIndex);
    }

    public LimitedTimeOffer GetOfferByProductID(string productId)
    {
        string eventId = null;

        // A product that is not mapped to an event gives null, not an error.
        if(!m_ltoManager.ProductIDToEventID.TryGetValue(productId, out eventId)) {
            return null;
        }

        return GetOffer(eventId, productId);
    }

    public LimitedTimeOffer GetOfferByEventID(string eventID, int daysPast = -1)
    {
        string productId = null;

        if(!m_ltoManager.EventIDToProductID.TryGetValue(eventID, out productId)) {
            return null;
        }

        return GetOffer(eventID, productId, daysPast);
    }

    public List<LimitedTimeOffer> GetOffersByEventID(ICollection<string> eventIDs)
    {
        List<LimitedTimeOffer> offers = new List<LimitedTimeOffer>();

        foreach(string eventId in eventIDs) {

            string productId = null;
            if(!m_ltoManager.EventIDToProductID.TryGetValue(eventId, out productId)) {
                DKCLog.Error("Could not get Offer from ID {0}", eventId);
                continue;
            }
           
            // GetOffer can return null, and that null is added as is, so the list may contain null
            // entries.
            offers.Add(GetOffer(eventId, productId));
        }

        return offers;
    }
    
    public LimitedTimeOffer GetOffer(string eventID, string productID, int daysPast = -1)
    {
        StoreProduct storeProduct = null;
        // The product must be in the store catalogue and must be non-null.
        if(!m_storeManager.Catalogue.TryGetProduct(productID, out storeProduct) ||  storeProduct == null) {
            return null;
        }

        IInboxMessage message = null;
        // An event with no inbox message produces no offer.
        if(!m_ltoManager.EventIDToInboxMessages.TryGetValue(eventID, out message) || message == null) {
            return null;
        }

        return CreateLimitedTimeOffer(message, storeProduct, productID, eventID, daysPast: daysPast);
    }

    public LimitedTimeOffer GetMostRecentOffer()
    {
        RefreshTodaysMessagesCache();
        LimitedTimeOffer mostRecentOffer = null;

        for(int i = 0; i < m_cachedMessages.Count; i++) {
            // The strict comparison keeps the first offer found when start times tie. An empty
            // cache returns null.
            if(mostRecentOffer == null || m_cachedMessages[i].StartTime > mostRecentOffer.StartTime) {
                mostRecentOffer = m_cachedMessages[i];
            }
        }

        return mostRecentOffer;
    }

    /// <summary>
    /// Always call RefreshTodaysMessagesCache before using the Cached messages list
    /// This is to properly validate the LTE's end time before you use them.
    /// </summary>
    private void RefreshTodaysMessagesCache()
    {
        // Every product/event pair is rebuilt on each call. Offers that fail validation are left
        // out, but offers whose IsExpired is true are still cached.
        m_cachedMessages.Clear();

        foreach(KeyValuePair<string, string> entry in m_ltoManager.ProductIDToEventID) {

            string eventID = entry.Value;
            string productID = entry.Key;

            LimitedTimeOffer limitedTimeOffer = GetOffer(eventID, productID);
            if(limitedTimeOffer != null) {

                m_cachedMessages.Add(limitedTimeOffer);

                // Tracking is sent on every refresh, for each non-expired offer with a reward id.
                // Each call to GetTodaysOffers or GetMostRecentOffer therefore sends both funnel
                // events again.
                if(!limitedTimeOffer.IsExpired) {
                    
                    if(!string.IsNullOrEmpty(limitedTimeOffer.EventData.RewardID)) {
                        int trackingVersion = limitedTimeOffer.GetTrackingFunnelVersionOverride();
                        Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEAcquire, 0, 0, limitedTimeOffer.EventData.RewardID, trackingVersion);
                        Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEFOMO, 0, 0, limitedTimeOffer.EventData.RewardID, trackingVersion);
                    }                    
                }
            }
        }
    }

    /// <summary>
    /// Get LeaderboardData by Index
    /// leaderboardIndex allows to manuallly dictacte which Leaderboard is used which allows
    /// Customizing rewards
    /// </summary>
    /// <param name="eventID"></param>
    /// <param name="leaderboardIndex"></param>
    /// <returns></returns>
    public LeaderboardReward GetLeaderboardReward(string eventID, int leaderboardIndex)
    {
        LimitedTimeOfferDefinition definition = m_ltoManager.Database.GetDefinitionByStringId(eventID);
        if(definition == null) {
            return null;
        }

        // A negative index means the index is derived from the event's inbox message and the
        // current leaderboard. Without a message, or without an overlapping leaderboard, the
        // result is null.
        if(leaderboardIndex < 0) {
            IInboxMessage message = null;
            if(!m_ltoManager.EventIDToInboxMessages.TryGetValue(eventID, out message)) {
                return null;
            }

            leaderboardIndex = GetLeaderboardIndex(definition, message);
            if(leaderboardIndex < 0) {
                return null;
            }
        }

        // A derived index is already limited to the list size. An index passed in by the caller
        // must be within definition.Leaderboards.
        LimitedTimeOfferDefinition.LeaderboardData data = definition.Leaderboards[leaderboardIndex];

        // A leaderboard slot that is not in use gives no reward.
        if(data.IsUsed) {
            LeaderboardReward reward = new LeaderboardReward();
            reward.RewardID = definition.EventData.RewardID;
            reward.RewardType = definition.EventData.RewardType;
            reward.RewardTierData = new List<LimitedTimeOfferDefinition.RewardTierData>();
            PopulateLeaderboardRewardTiers(reward.RewardTierData, data);

            return reward;
        }

        return null;
    }

    /// <summary>
    /// Get Reward Tiers that are not null
    /// </summary>
    /// <param name="list"></param>
    /// <param name="leaderboard"></param>
    private void PopulateLeaderboardRewardTiers(List<LimitedTimeOfferDefinition.RewardTierData> list, LimitedTimeOfferDefinition.LeaderboardData leaderboard) 
    {
        // The list is cleared first, so it is replaced, not appended to. Only tiers with an event
        // card are copied.
        list.Clear();
        for(int i = 0; i < leaderboard.RewardTiers.Count; i++) {
            if(leaderboard.RewardTiers[i].HasEventCard) {
                list.Add(leaderboard.RewardTiers[i]);
            }
        }
    }

    public List<LeaderboardReward> GetCurrentLeaderboardRewards()
    {
        List<LeaderboardReward> rewards = new List<LeaderboardReward>();

        // Every event with a product mapping is tried. Events with no message, no definition or no
        // overlapping leaderboard return null and are skipped.
        foreach(KeyValuePair<string, string> entry in m_ltoManager.EventIDToProductID) {

            string eventID = entry.Key;
            LeaderboardReward reward = GetLeaderboardReward(eventID, -1);
            if(reward != null) {
                rewards.Add(reward);
            }
        }

        return rewards;
    }

    /// <summary>
    /// Get PopupDisplayFrequency based on how long an LTE has been running
    /// </summary>
    /// <param name="definition"></param>
    /// <param name="day"></param>
    /// <returns></returns>
    private PopupDisplayFrequency GetDisplayFrequency(LimitedTimeOfferDefinition definition, int day)
    {
        // Indexing is by day. Days past the end reuse the last entry: with three frequencies, day
        // 5 returns index 2. A negative day, or an empty list, gives Never.
        if(day < 0 || definition.PopupDisplayFrequencies.Count == 0) {
            return PopupDisplayFrequency.Never;
        }

        if(day >= definition.PopupDisplayFrequencies.Count) {
            return definition.PopupDisplayFrequencies[definition.PopupDisplayFrequencies.Count - 1]; // Return last
        }

        return definition.PopupDisplayFrequencies[day];
    }
    
    /// <summary>
    /// Get FomoData based on how long an LTE has been running
    /// </summary>
    /// <param name="index"></param>
    /// <param name="definition"></param>
    /// <returns></returns>
    private LimitedTimeOfferDefinition.FomoData GetFomoData(int index, LimitedTimeOfferDefinition definition)
    {
        // This uses the same clamping as GetDisplayFrequency, but returns null instead of a
        // default value when there is no usable entry.
        if(index < 0 || definition.FomoDailyOverrides.Count == 0) {
            return null;
        }

        if(index >= definition.FomoDailyOverrides.Count) {
            return definition.FomoDailyOverrides[definition.FomoDailyOverrides.Count - 1]; // Return last
        }

        return definition.FomoDailyOverrides[index];
    }

    /// <summary>
    /// Get BundleData for the BundleIndex
    /// </summary>
    /// <param name="definition"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    private LimitedTimeOfferDefinition.BundleData GetBundleData(int index, LimitedTimeOfferDefinition definition)
    {
        // An index past the end returns the last bundle. A negative index, or no bundles, gives
        // null.
        if(index < 0 || definition.Bundles.Bundles.Count == 0) {
            return null;
        }

        if(index >= definition.Bundles.Bundles.Count) {
            return definition.Bundles.Bundles[definition.Bundles.Bundles.Count - 1]; // Return last
        }

        return definition.Bundles.Bundles[index];
    }
    
    private int GetBundleTier(StoreProduct product, LimitedTimeOfferDefinition def)
    {
        int lastPurchasedIndex = -1;

        // The tier is based on this event's stored last purchase. Without a purchase record the
        // index is -1.
        LimitedTimeOfferManager.PurchaseInfo purchaseInfo = m_ltoManager.GetEventPurchasedInfo(def.EventID);
        if(purchaseInfo != null) {
            lastPurchasedIndex = purchaseInfo.LastPurchasedBundleIndex;
        }

        return GetBundleTier(product, def, lastPurchasedIndex);
    }

    private int GetBundleTier(StoreProduct product, LimitedTimeOfferDefinition def, int lastPurchasedIndex)
    {
        // The four repeat types are handled below. Any other value returns -1, which
        // GetEventBundleData turns into a null result.
        switch(def.Bundles.RepeatType) {
            case LimitedTimeOfferDefinition.BundleRepeatType.Repeat:
                return GetBundleFromAverageSpendings(product, def);
            case LimitedTimeOfferDefinition.BundleRepeatType.Ladder:
                return GetBundleLadderTier(product, def, lastPurchasedIndex);
            case LimitedTimeOfferDefinition.BundleRepeatType.Once:
                return GetBundleOnceTier(product, def);
            case LimitedTimeOfferDefinition.BundleRepeatType.LadderReset:
                // LadderReset always steps forward from the last purchase. With -1 it starts at
                // index 0, so a first-time buyer gets the first used bundle, not a spending-based
                // one.
                return GetNextBundleTier(product, def, lastPurchasedIndex);
        }

        return -1;
    }

    private int GetBundleOnceTier(StoreProduct product, LimitedTimeOfferDefinition def)
    {
        LimitedTimeOfferManager.PurchaseInfo purchaseInfo = m_ltoManager.GetEventPurchasedInfo(def.EventID);
        if(purchaseInfo != null) {
            // The -1 makes GetEventBundleData return null, so an event that was bought once loses
            // its bundle data.
            return -1; // Shouldn't be able to display the offer at all
        }
    
        return GetBundleFromAverageSpendings(product, def);
    }

    private int GetBundleLadderTier(StoreProduct product, LimitedTimeOfferDefinition def, int lastPurchasedBundleIndex)
    {
        // The first purchase is chosen by average spending. After that the offer climbs to the
        // next used bundle.
        if(lastPurchasedBundleIndex < 0) {
            return GetBundleFromAverageSpendings(product, def);
        }

        return GetNextBundleTier(product, def, lastPurchasedBundleIndex);
    }

    private int GetNextBundleTier(StoreProduct product, LimitedTimeOfferDefinition def, int lastPurchasedBundleIndex)
    {
        int maxCount = def.Bundles.Bundles.Count;
        int index = lastPurchasedBundleIndex + 1;

        // Bundles that are not in use are skipped. If the used flags are [true, false, true] and
        // the last purchase was 0, index 1 is skipped and 2 is returned.
        while((index < maxCount) && !def.Bundles.Bundles[index].IsUsed) {
            index++;
        }

        // When nothing used follows, the last purchased index is offered again. With the flags
        // above and a last purchase of 2, the result is 2.
        return (index < maxCount) ? index : lastPurchasedBundleIndex; // Last purchase was last bundle
    }

    private int GetBundleFromAverageSpendings(StoreProduct product, LimitedTimeOfferDefinition def)
    {
        double averageSpendings = SingletonInstance<LifetimeStats>.Instance.LifetimePurchaseStats.AverageSpendings;
        List<Purchasing> productPurchasing = product.ProductPurchasing;

        double bundlePrice = 0;
        int bundleIndex = -1;

        // This walks the bundles that are used and have a positive price. While the candidate is
        // below average spending it moves up to any pricier bundle; once it is at or above average
        // it moves down to any cheaper bundle still above average. With an average of 10 and
        // prices 5, 8, 20, 12, 50, the candidate goes 5, 8, 20, 12 (the final 50 is never
        // considered), and index 3 is returned. def.Bundles.Bundles is indexed in parallel with
        // productPurchasing.
        for(int i = 0; i < (productPurchasing.Count - 1); i++) { // Count - 1 to account for last bundle being "unreachable"
            if(!def.Bundles.Bundles[i].IsUsed) {
                continue;
            }

            Purchasing purchasing = productPurchasing[i];
            double price = PurchaseStats.GetPrice(product, purchasing);
            if(price <= 0) {
                continue;
            }

            if(bundleIndex == -1) {
                bundleIndex = i;
                bundlePrice = price;
            }
            else if(bundlePrice < averageSpendings) {
                if(price > bundlePrice) {
                    bundleIndex = i;
                    bundlePrice = price;
                }
            }
            else if((bundlePrice >= averageSpendings) && (price > averageSpendings) && (price < bundlePrice)) {
                bundleIndex = i;
                bundlePrice = price;
            }
        }

        // If no bundle qualifies, including when the product has one or no purchasing entries, the
        // result is 0.
        return bundleIndex == -1 ? 0 : bundleIndex; // No valid bundle index. Shouldn't ever happen. Default to 0
    }

    /// <summary>
    /// Get the index of a Bundle of an Offer by the productID and bundle name
    /// This is just a wrapper to hide the IAP List indexing from others
    /// If they really want to manually access the bundle data they can use this index
    /// to get it
    /// It is very important to handle the index with respect to following the Application
    /// logic that triggers a LTE popup and not force open a Popup.
    /// </summary>
    /// <param name="productID"></param>
    /// <param name="bundleName"></param>
    /// <returns></returns>
    public int GetBundleDataIndex(string productID, string bundleName)
    {
        // Only the event mapping and the definition's existence are checked. The index returned is
        // the position of the first purchasing entry whose name matches exactly.
        string eventID = null;

        if(!m_ltoManager.ProductIDToEventID.TryGetValue(productID, out eventID)) {
            return -1;
        }

        LimitedTimeOfferDefinition definition = m_ltoManager.Database.GetDefinitionByStringId(eventID);
        if(definition == null) {
            return -1;
        }

        StoreProduct storeProduct = null;
        if(!m_storeManager.Catalogue.TryGetProduct(productID, out storeProduct)) {
            return -1;
        }

        for(int i = 0; i < storeProduct.ProductPurchasing.Count; i++) {
            if(storeProduct.ProductPurchasing[i].Name == bundleName) {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// if eventID is not set we will automatically find it but that is a bit slower
    /// </summary>
    /// <param name="productID"></param>
    /// <param name="bundleName"></param>
    /// <param name="eventID"></param>
    /// <returns></returns>
    public LimitedTimeOfferDefinition.BundleData GetBundleData(string productID, string bundleName, string eventID = null)
    {
        // If an event id is supplied, the product-to-event lookup is skipped.
        if((eventID == null) && !m_ltoManager.ProductIDToEventID.TryGetValue(productID, out eventID)) {
            return null;
        }

        LimitedTimeOfferDefinition definition = m_ltoManager.Database.GetDefinitionByStringId(eventID);
        if(definition == null) {
            return null;
        }

        StoreProduct storeProduct = null;
        if(!m_storeManager.Catalogue.TryGetProduct(productID, out storeProduct)) {
            return null;
        }

        for(int i = 0; i < storeProduct.ProductPurchasing.Count; i++) {
            if(storeProduct.ProductPurchasing[i].Name == bundleName) {
                // The matching purchasing index is passed to the clamped index lookup, so a
                // position past the definition's bundle list returns its last bundle.
                return GetBundleData(i, definition);
            }
        }

        return null;
    }

    public int GetLeaderboardIndex(LimitedTimeOfferDefinition definition, IInboxMessage message)
    {
        // This counts how many leaderboard periods, from the current one backward, end more than
        // thirty minutes after the offer started, minus one. The result is 0 when the offer began
        // in the current period.
        if(definition.Leaderboards.Count == 0) {
            return -1;
        }

        TopEmployeeEvent leaderboardEvent = m_leaderboardEventManager.CurrentEvent;
        if(leaderboardEvent == null) {
            return -1;
        }

        // The offer start is found by going back EventLength days from the message expiry.
        DateTime eventStart = message.ExpiryDate.Subtract(TimeSpan.FromMinutes(definition.EventData.EventLength * DKCTime.MINUTES_PER_DAY));
        int index = -1;

        bool isWeekdayEvent = IsWeekdayEvent(leaderboardEvent);
        DateTime eventEnd = leaderboardEvent.EndTimestamp.ToDateTime();
        TimeSpan overlap = eventEnd - eventStart;
        
        // Each step moves the end back 3 days after a weekday event and 4 days after a weekend
        // one, alternating between the two. Example: the current period ends Thursday and the
        // offer started the Saturday before. Thursday gives index 0 and steps back to Monday;
        // Monday is after Saturday, so it gives index 1 and steps back to the previous Thursday.
        // That Thursday is before the start, so the loop stops and returns 1.
        while(overlap.TotalMinutes > LEADERBOARD_MIN_OVERLAP) {
            index++;
            eventEnd = SubtractTime(eventEnd, isWeekdayEvent);
            isWeekdayEvent = !isWeekdayEvent;
            overlap = eventEnd - eventStart;
        }

        // The index is limited to the last configured leaderboard. It is -1 only when even the
        // current period ends thirty minutes or less after the offer start.
        if(index >= definition.Leaderboards.Count) {
            index = definition.Leaderboards.Count - 1;
        }

        return index;
    }

    /// <summary>
    /// Is the leaderboard event runs on weed days or weekends
    /// </summary>
    /// <param name="lbEvent"></param>
    /// <returns></returns>
    private bool IsWeekdayEvent(TopEmployeeEvent lbEvent)
    {
        DateTime endTime = lbEvent.EndTimestamp.ToDateTime();
        // DayOfWeek runs from Sunday = 0 to Saturday = 6, so only an end falling Monday through
        // Thursday counts as a weekday event. Friday, Saturday and Sunday ends do not.
        return (endTime.DayOfWeek >= DayOfWeek.Monday) && (endTime.DayOfWeek < DayOfWeek.Friday);
    }

    private DateTime SubtractTime(DateTime time, bool isWeekDayEvent)
    {
        // A weekday event is treated as spanning 3 days, and the other kind 4, so one pair adds up
        // to a week.
        if(isWeekDayEvent) {
            return time.Subtract(TimeSpan.FromMinutes(DKCTime.MINUTES_PER_DAY * 3.0)); // 3 days
        }

        return time.Subtract(TimeSpan.FromMinutes(DKCTime.MINUTES_PER_DAY * 4.0)); // 4 days
    }

    public int GetBaseBundleTier(StoreProduct product)
    {
        string eventID = null;

        if(!m_ltoManager.ProductIDToEventID.TryGetValue(product.Identifier, out eventID)) {
            return -1;
        }

        LimitedTimeOfferDefinition def = m_ltoManager.Database.GetDefinitionByStringId(eventID);

        // Passing -1 ignores purchase history for the Ladder and LadderReset types, but the Once
        // type still reads stored purchase info.
        return GetBundleTier(product, def, -1);
    }

    public class EventBundleData
    {
        public string BundleName;
        public LimitedTimeOfferDefinition.BundleData BundleData;
        public Purchasing PurchaseData;
    }

    /// <summary>
    /// The product identifier is resolved to an event only when no definition is supplied.
    /// </summary>
    public EventBundleData GetEventBundleData(StoreProduct product, int bundleTier = -1, LimitedTimeOfferDefinition def = null)
    {   
        if(def == null) {
            string eventID = null;
            if(!m_ltoManager.ProductIDToEventID.TryGetValue(product.Identifier, out eventID)) {
                return null;
            }

            def = m_ltoManager.Database.GetDefinitionByStringId(eventID);
        }

        EventBundleData data = new EventBundleData();
        if(bundleTier < 0) {
            bundleTier = GetBundleTier(product, def);
        }

        if(bundleTier < 0) {
            return null;
        }

        // A tier past the product's purchasing list is limited to its last entry. The same index
        // is then used on def.Bundles.Bundles, so that list must be at least as long.
        if(bundleTier >= product.ProductPurchasing.Count) {
            bundleTier = product.ProductPurchasing.Count - 1;
        }

        Purchasing purchaseData = product.ProductPurchasing[bundleTier];
        data.BundleData = def.Bundles.Bundles[bundleTier];
        data.BundleName = purchaseData.Name;
        data.PurchaseData = purchaseData;

        return data;
    }

    /// <summary>
    /// Support for Fomo popup to override reward display to show a Mythical when
    /// Common are given out in the LTE.
    /// This is required probably until all secret pets are accounted for.
    /// Note that the values here are pretty custom to the Fomo popup dont have
    /// a re-use case for this at the moment.
    /// Note the Overrides array is always 4 entries to save the need for a List
    /// and having to grow it for sorting
    /// </summary>
    public class FomoRewardOverrides
    {
        public FomoRewardOverride[] Overrides;
        public LimitedTimeOffer Offer;

        /// <summary>
        /// All four entries are created up front, so Common, Rare and Epic are never null. Index 0
        /// has no named accessor and is left empty by GetFomoRewardOverrides.
        /// </summary>
        public FomoRewardOverrides()
        {
            Overrides = new FomoRewardOverride[4];

            for(int i = 0; i < 4; i++) {
                Overrides[i] = new FomoRewardOverride();
            }
        }

        public FomoRewardOverride Common { get { return Overrides[1]; } }
        public FomoRewardOverride Rare { get { return Overrides[2]; } }
        public FomoRewardOverride Epic { get { return Overrides[3]; } }
    }

    public class FomoRewardOverride
    {
        public LimitedTimeOfferDefinition.LimitedTimeOfferType CollectableType;
        public ICollectable Collectable;
        public string CollectableId;
        public LimitedTimeOffer Offer;
    }

    /// <summary>
    /// Computed Overrides for a Fomo Popup
    /// </summary>
    /// <param name="offers"></param>
    /// <returns></returns>
    public FomoRewardOverrides GetFomoRewardOverrides(List<LimitedTimeOffer> offers)
    {
        // Only the first offer in the list is considered.
        if(offers == null || offers.Count == 0) {
            return null;
        }

        LimitedTimeOffer offer = offers[0];
        // Without fomo data, or with the Normal type, there are no overrides.
        if(offer.FomoData == null || offer.FomoData.OverrideType == LimitedTimeOfferDefinition.FomoOverrideType.Normal) {
            return null;
        }

        FomoRewardOverrides fomoOverrides = new FomoRewardOverrides();
        fomoOverrides.Offer = offer;
        fomoOverrides.Common.Offer = offer;
        fomoOverrides.Rare.Offer = offer;
        fomoOverrides.Epic.Offer = offer;

        // AutoOverride fills only the slot that matches the event reward's rarity. The other slots
        // hold just the offer.
        if(offer.FomoData.OverrideType == LimitedTimeOfferDefinition.FomoOverrideType.AutoOverride) {
            ICollectable collectable = ICollectableUtils.GetCollectable(offer.EventData.RewardType, offer.EventData.RewardID);
            if(collectable == null) {
                return null;
            }

            switch(collectable.Rarity) {
                case Rarity.Common: {
                    fomoOverrides.Common.Collectable = collectable;
                    fomoOverrides.Common.CollectableId = collectable.Id;
                    fomoOverrides.Common.CollectableType = offer.EventData.RewardType;
                    } break;

                case Rarity.Rare: {
                    fomoOverrides.Rare.Collectable = collectable;
                    fomoOverrides.Rare.CollectableId = collectable.Id;
                    fomoOverrides.Rare.CollectableType = offer.EventData.RewardType;
                    } break;

                case Rarity.Epic: {
                    fomoOverrides.Epic.Collectable = collectable;
                    fomoOverrides.Epic.CollectableId = collectable.Id;
                    fomoOverrides.Epic.CollectableType = offer.EventData.RewardType;
                    } break;

                // A rarity other than Common, Rare or Epic discards all overrides.
                default: {
                    DKCLog.Error("ICollectable missing Rarity. ID: {0}", collectable.Id);
                    return null;
                }
            }
        }
        else if(offer.FomoData.OverrideType == LimitedTimeOfferDefinition.FomoOverrideType.ManualOverride) {
            fomoOverrides.Common.CollectableId = offer.FomoData.CommonCardID;
            fomoOverrides.Common.CollectableType = offer.FomoData.CommonCardType;
            fomoOverrides.Common.Collectable = ICollectableUtils.GetCollectable(fomoOverrides.Common.CollectableType, fomoOverrides.Common.CollectableId);

            fomoOverrides.Rare.CollectableId = offer.FomoData.RareCardID;
            fomoOverrides.Rare.CollectableType = offer.FomoData.RareCardType;
            fomoOverrides.Rare.Collectable = ICollectableUtils.GetCollectable(fomoOverrides.Rare.CollectableType, fomoOverrides.Rare.CollectableId);

            fomoOverrides.Epic.CollectableId = offer.FomoData.EpicCardID;
            fomoOverrides.Epic.CollectableType = offer.FomoData.EpicCardType;
            fomoOverrides.Epic.Collectable = ICollectableUtils.GetCollectable(fomoOverrides.Epic.CollectableType, fomoOverrides.Epic.CollectableId);
        }

        // An override type not handled above returns an object with only the offer references
        // filled in.
        return fomoOverrides;
    }

    /// <summary>
    /// Used to figure out what is the LTE Offer Index
    /// </summary>
    /// <param name="message"></param>
    /// <param name="def"></param>
    /// <returns></returns>
    private int GetDaysPast(IInboxMessage message, LimitedTimeOfferDefinition def)
    {
        DateTime now = m_timeService.ComputedCurrentServerTime;
        
        // Day index = EventLength - ceil(days left). With a 7-day event and 6.2 days left this is
        // 7 - 7 = 0; with 5.5 days left it is 7 - 6 = 1.
        TimeSpan span = message.ExpiryDate - now;

        // If more than EventLength days remain, the result is negative. That gives the Never popup
        // frequency and no fomo data.
        return def.EventData.EventLength - Mathf.CeilToInt((float) span.TotalDays);
    }

    public string Id
    {
        // The profile id is the runtime type name, so a subclass would report its own name.
        get {  return GetType().Name; }
    }

    public void SaveProfile()
    {

    }

    public void LoadProfile()
    {

    }

    public void PostLoadProfile()
    {

    }

    // DEBUG STUFF

    public LimitedTimeOffer DEBUG_GetOffer(string eventID, int lastPurchasedBundleIndex, int daysPast)
    {
        // Unlike GetOffer, this reads the mapping with the dictionary indexer, which throws for an
        // event id that is not mapped.
        string productID = m_ltoManager.EventIDToProductID[eventID];
        if(productID == null) {
            return null;
        }

        IInboxMessage message = null;
        if(!m_ltoManager.EventIDToInboxMessages.TryGetValue(eventID, out message)) {
            return null;
        }

        StoreProduct storeProduct = null;
        if(!m_storeManager.Catalogue.TryGetProduct(productID, out storeProduct)) {
            return null;
        }

        // Only the purchase state and day index are forced. The bundle tier and leaderboard index
        // are still derived, and the bundle tier uses stored purchase info.
        return CreateLimitedTimeOffer(message, storeProduct, productID, eventID, lastPurchasedBundleIndex, daysPast: daysPast);
    }
}
