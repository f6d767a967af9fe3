using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central hub for the Limited Time Offer(LTO) package.
/// </summary>
public class LimitedTimeOfferManager : MonoBehaviour, IProfileDelegate, IInitialised, IDataLoadable
{
    /// <summary>
    /// Basic data about a purcahse of a LTO. Stored and tied to an inbox message.
    /// </summary>
    [System.Serializable]
    public class PurchaseInfo
    {
        /// <summary>
        /// Bundle index recorded by the last purchase; MarkOfferWithProductIdAsPurchased clamps it
        /// to zero or more before storing it.
        /// </summary>
        public int LastPurchasedBundleIndex;
        public string EventID;
        public string ProductID;
        /// <summary>
        /// GUID of the inbox message this purchase belongs to; RefreshCachedMessages drops the
        /// record once no limited time offer message has this GUID.
        /// </summary>
        public string GUID;
    }

    /// <summary>
    /// Debug-only override for one event, kept in m_debugOverrides and keyed by EventID, so there
    /// is at most one per event.
    /// </summary>
    [System.Serializable]
    public class LTOOverride
    {
        public string EventID;
        public int LastPurchasedBundleIndex;
        public int PastDays;
        public string GUID;
    }

    /// <summary>
    /// Kept as it stands because the value is a key used outside this class; renaming it would
    /// break matching with existing data.
    /// </summary>
    public const string CATEGORY_LTO = "LimitedTimeOfferEvent"; //Historic name
    public const string CATEGORY_OFFER = "LimitedOffer";
    public const string PROPERTIES_DISPLAY_FREQUENCY = "display_frequency";

    public const string FTO_PRODUCT_ID = "StarterPack";
    public const string FTO_EVENT_ID = "FirstTimeOffer";
    public const string LOYALTYPACK_EVENT_ID = "LoyaltyPack";
    public const string PET_PRODUCT_ID = "PetPigOffer";
    public const string PET_EVENT_ID = "PetEvent";

    [SerializeField]
    private LimitedTimeOfferFactory m_ltoFactory = null;

    [SerializeField]
    private LTOPopupControlller m_popupController = null;

    /// <summary>
    /// Delegate called when all of the purchased offers in the inbox need refreshing.
    /// </summary>
    public System.Action OnOffersUpdated = () => { };

    /// <summary>
    /// LimitedTimeOfferDatabase containing all the definitions of every possible.
    /// type of limited time offer that could occur. Each limited time offer
    /// in this is given a string identifier. This can be used with GetDefinitionByStringId
    /// to find out when this offer occurs, and how long for.
    /// </summary>
    private LimitedTimeOfferDatabase m_ltoDatabase;

    // manager references
    private InboxManager m_inboxManager;
    private StoreManager m_storeManager;
    private RestrictionsManager m_restrictionsManager;
    private GameAreaManager m_gameAreaManager;
    private SceneTransitionManager m_transitionManager;

    // Data storage
    /// <summary>
    /// Maps each product ID to a string event ID. This contains all of the
    /// purchased limited time offers in the inbox, for quick access.
    /// </summary>
    private Dictionary<string, string> m_productIDToEventID = new Dictionary<string, string>();

    /// <summary>
    /// Maps each event ID to the respected product ID. This is the reverse of
    /// m_productIdIDToEventId. Same basic data but accessed different.
    /// </summary>
    private Dictionary<string, string> m_eventIDToProductID = new Dictionary<string, string>();

    /// <summary>
    /// Mapped from eventID to an inbox message. Contains all purchased LTOs.
    /// </summary>
    private Dictionary<string, IInboxMessage> m_eventToInboxMessage = new Dictionary<string, IInboxMessage>();

    /// <summary>
    /// List containing all the purchase infos.
    /// </summary>
    private List<PurchaseInfo> m_eventPurchasedInfos = new List<PurchaseInfo>();

    /// <summary>
    /// List of all possible override after a purchase for the LTO. This is used when
    /// you want to override the amount of days into an offer you are. That will cause
    /// you to have to refresh to see the correct offer. Overrides will allow you to skip
    /// a few days to see the correct deal.
    /// </summary>
    private List<LTOOverride> m_debugOverrides = new List<LTOOverride>();

    /// <summary>
    /// Stays false until the store catalogue first reports an update, so offers are never refreshed
    /// against a catalogue that has not loaded.
    /// </summary>
    private bool m_catalogueLoaded = false;

    /// <summary>
    /// Used to ensure that this manager doesn't initialize before the RestrictionsManager. Set to
    /// true when this object tries to display popups before the restrictions are loaded, which,
    /// displays popups instead in the LoadData.
    /// </summary>
    private bool m_queuePopupsDefered;

    /// <inheritdoc/>
	public bool OfferPopupQueued { get { return m_popupController.OfferPopupQueued;  } }

    /// <inheritdoc/>
	public LimitedTimeOfferDatabase Database { get { return m_ltoDatabase; } }

    /// <inheritdoc/>
	public Dictionary<string, string> ProductIDToEventID { get { return m_productIDToEventID; } }

    /// <inheritdoc/>
	public Dictionary<string, string> EventIDToProductID { get { return m_eventIDToProductID; } }

    /// <inheritdoc/>
	public Dictionary<string, IInboxMessage> EventIDToInboxMessages { get { return m_eventToInboxMessage; } }

    /// <inheritdoc/>
	public List<PurchaseInfo> EventPurchasedInfos { get { return m_eventPurchasedInfos; } }

    /// <inheritdoc/>
	public void Initialise()
    {
        // The factory is initialised first so that it can use this manager before any of the event
        // handlers below fire.
        m_ltoFactory.Initialize(this);
        m_storeManager = Singleton<StoreManager>.Instance;

        // The catalogue and inbox handlers both lead to RefreshCachedMessages, so the caches are
        // rebuilt whichever of the two changes.
        StoreManager.StoreUpdated += CatalogueUpdated;

        // listen to inbox manager for decommission of expired first time offer
        m_inboxManager = ManagerCollection.Get<InboxManager>();
        m_inboxManager.OnMessagesChanged += RefreshCachedMessages;

        // listen when the town scene is loaded
        m_transitionManager = ManagerCollection.Get<SceneTransitionManager>();
        m_transitionManager.OnSectionExited += SectionExited;

        m_restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
        m_gameAreaManager = ManagerCollection.Get<GameAreaManager>();
    }

    /// <inheritdoc/>
	public void SectionExited(PopupType popup)
    {
        // Popups are only started when nothing else is open, the store area is available, and no
        // tutorial, raid or defense setup is in progress.
        if (m_transitionManager.CurrentPopupOrSectionType == PopupType.None && ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IAPStore).IsAvailable
            && !ManagerCollection.Get<TutorialManager>().IsTutorialActive() && !ManagerCollection.Get<RaidManager>().IsInRaid()
            && ManagerCollection.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnAuditDefense)
        {
            StartCoroutine(DisplayLimitedTimeOfferPopupsCoroutine());
        }
    }

    /// <inheritdoc/>
	public void CatalogueUpdated()
    {
        // Set before the refresh so that this call and every later inbox change also refresh the
        // offers.
        m_catalogueLoaded = true;
        RefreshCachedMessages();
    }

    /// <inheritdoc/>
	public PurchaseInfo GetEventPurchasedInfo(string eventID)
    {
        for (int i = 0; i < m_eventPurchasedInfos.Count; i++)
        {
            if (m_eventPurchasedInfos[i].EventID == eventID)
            {
                return m_eventPurchasedInfos[i];
            }
        }
        return null;
    }

    /// <inheritdoc/>
    public void RefreshCachedMessages()
    {
        // The three maps are rebuilt from scratch on each call, so an offer whose message has left
        // the inbox disappears from all of them together.
        m_productIDToEventID.Clear();
        m_eventIDToProductID.Clear();
        m_eventToInboxMessage.Clear();

        List<IInboxMessage> ltoMessages = m_inboxManager.GetMessages(InboxMessageType.LimitedTimeOffer);
        for (int i = 0; i < ltoMessages.Count; i++)
        {
            // ID contains the event as it's ID.
            string id = ltoMessages[i].GetOrNull(InboxManager.Fields.EventID) as string;

            string productId = ltoMessages[i].GetOrNull(InboxManager.Fields.ProductID) as string;

            // A product or event ID that appears twice keeps only the last message in the loop,
            // and a message with no ProductID or EventID field makes the key null.
            m_productIDToEventID[productId] = id;
            m_eventIDToProductID[id] = productId;
            m_eventToInboxMessage[id] = ltoMessages[i];
        }

        // Remove all the event purchased infos that do not have an associated inbox message.
        for (int i = 0; i < m_eventPurchasedInfos.Count; i++)
        {
            string associatedGuid = m_eventPurchasedInfos[i].GUID;

            bool contains = false;

            // Purchases are matched to messages by GUID, not by event ID, so a new message for the
            // same event does not inherit an older purchase.
            for (int j = 0; j < ltoMessages.Count; j++)
            {
                if (ltoMessages[j].GUID == associatedGuid)
                {
                    contains = true;
                    break;
                }
            }
            // remove if not found
            if (contains == false)
            {
                // The index is decremented after the removal so that the element shifted into slot
                // i is still checked.
                m_eventPurchasedInfos.RemoveAt(i--);
            }
        }

        // Until the catalogue has loaded, only the caches are rebuilt; offer refresh and listener
        // notification wait for CatalogueUpdated.
        if (m_catalogueLoaded)
        {
            // tell offers if they have been purchased etc
            RefreshCurrentOffers();
            OnOffersUpdated.Invoke();
        }
    }

    /// <summary>
    /// Checks for the next offer in the list of offers available.
    /// </summary>
    public void RefreshCurrentOffers()
    {
        // Check defered popups.
        if (m_restrictionsManager != null && m_restrictionsManager.Restrictions == null)
        {
            // Restrictions have not loaded yet, so the refresh is deferred and LoadData runs it
            // again later. The pet check below is skipped in this case as well.
            m_queuePopupsDefered = true;
            return;
        }

        if (m_restrictionsManager.Restrictions.EnableLimitedTimeEventPopups)
        {
            // Origin is set to popup for automatic daily offers so that they can be told apart
            // from offers the player opened.
            m_popupController.QueueToDisplayOfferPopups(GetTodaysOffers(), LimitedTimeOfferPopup.Origin.popup); 
        }

        // Special case for pets. We have to mark this offer purchased when someone buys a pet.
        if (ManagerCollection.Get<PetManager>().IsPetOwned() && DoesLocalOfferAlreadyExist(PET_PRODUCT_ID))
        {
            // The pet event ID is passed as the bundle name, which GetBundleDataIndex resolves. A
            // result below zero is clamped to 0 there.
            MarkOfferWithProductIdAsPurchased(PET_PRODUCT_ID, PET_EVENT_ID);
        }


    }

    /// <inheritdoc/>
	public void ShowOfferPopupForProductID(string productId, LimitedTimeOfferPopup.Origin origin)
    {
        LimitedTimeOffer offer = GetOfferByProductID(productId);
        if (offer == null)
        {
            DKCLog.Error("No offer found for product ID, can't show popup: " + productId);
            return;
        }

        if (offer.BundleData == null)
        {
            DKCLog.Error("No BundleData for offer with product ID, can't show popup: " + productId);
            return;
        }
            
        // A tap on the offer's icon shows its popup at once, however often it has shown before.
        m_popupController.QueueToDisplayOfferPopup(offer, origin, origin == LimitedTimeOfferPopup.Origin.icon);
    }

    /// <summary>
    /// Coroutine that waits for the popup controller to display the queued offer popups.
    /// Then, we will do <see cref="RefreshCurrentOffers"></see>,
    /// to ensure that all offers are updated.
    /// </summary>
    /// <returns></returns>
    public IEnumerator DisplayLimitedTimeOfferPopupsCoroutine(LimitedTimeOfferPopup.Origin originOverride = LimitedTimeOfferPopup.Origin.none)
    {
        // The refresh runs only after the queued popups have finished, so the next offer is chosen
        // after any purchase made in them.
        yield return m_popupController.DisplayCoroutine(originOverride);
        RefreshCurrentOffers();
    }

    /// <inheritdoc/>
	public LimitedTimeOffer GetOfferByProductID(string productId)
    {
        return m_ltoFactory.GetOfferByProductID(productId);
    }

    /// <inheritdoc/>
	public LimitedTimeOffer GetOfferByEventID(string eventID, int daysPast = -1)
    {
        return m_ltoFactory.GetOfferByEventID(eventID, daysPast);
    }

    /// <inheritdoc/>
	public List<LimitedTimeOffer> GetOffersByEventID(ICollection<string> eventIDs)
    {
        return m_ltoFactory.GetOffersByEventID(eventIDs);
    }

    public bool ShouldShowIcon(LimitedTimeOffer offer)
    {
        // The first-time offer icon ignores whether the store area is unlocked; every other offer
        // needs the IAP store area to be available.
        return m_restrictionsManager.Restrictions.EnableLimitedTimeEventIcons && (offer.ProductId == FTO_PRODUCT_ID || m_gameAreaManager.GetArea(GameAreas.IAPStore).IsAvailable);
    }
    /// <summary>
    /// Convenience function, that can be used in cutscenes to show the first time offer.
    /// </summary>
    public void ActivateFirstTimeOffer()
    {
        // If the event already exists we have no need to generate in for the player.
        if (!DoesLocalOfferAlreadyExist(FTO_PRODUCT_ID))
        {
            StoreProduct product = null;

            if (m_storeManager.Catalogue.TryGetProduct(FTO_PRODUCT_ID, out product))
            {
                LimitedTimeOfferDefinition definition = m_ltoDatabase.GetDefinitionByStringId(FTO_EVENT_ID, true);

                if (definition == null)
                    return;

                TimeService timeManager = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
                // EventLength is in days. For example, 3 days becomes 3 × MINUTES_PER_DAY minutes,
                // added to the server time rather than the device clock.
                DateTime expireTime = timeManager.ComputedCurrentServerTime +
                    TimeSpan.FromMinutes(definition.EventData.EventLength * DKCTime.MINUTES_PER_DAY);

                // The message is client-only. Adding it is expected to fire OnMessagesChanged,
                // which fills the product map that ShowOfferPopupForProductID relies on.
                m_inboxManager.AddClientOnlyMessage(InboxManagerHelpers.FakeLimitedTimeOfferMessage(expireTime, FTO_EVENT_ID, FTO_PRODUCT_ID));

                ShowOfferPopupForProductID(FTO_PRODUCT_ID, LimitedTimeOfferPopup.Origin.NUFpopup);
            }
        }
    }

    /// <summary>
    /// Check if the first time offer is expired. Will return true if no first time offer is currently in the inbox.
    /// </summary>
    /// <returns></returns>
    public bool IsFirstTimeOfferExpired()
    {
        return !DoesLocalOfferAlreadyExist(FTO_PRODUCT_ID);
    }

    public void ActivatePetOffer()
    {
        // If the event already exists we have no need to generate in for the player.
        if (!DoesLocalOfferAlreadyExist(PET_PRODUCT_ID))
        {
            StoreProduct product = null;

            if (m_storeManager.Catalogue.TryGetProduct(PET_PRODUCT_ID, out product))
            {
                LimitedTimeOfferDefinition definition = m_ltoDatabase.GetDefinitionByStringId(PET_EVENT_ID, true);

                if (definition == null)
                    return;

                TimeService timeManager = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
                // The pet offer never expires on its own. It ends when it is marked purchased, for
                // example after the player owns a pet.
                DateTime expireTime = DateTime.MaxValue;

                m_inboxManager.AddClientOnlyMessage(InboxManagerHelpers.FakeLimitedTimeOfferMessage(expireTime, PET_EVENT_ID, PET_PRODUCT_ID));

                ShowOfferPopupForProductID(PET_PRODUCT_ID, LimitedTimeOfferPopup.Origin.NUFpopup);
            }
        }
    }

    /// <summary>
    /// Shows the popup to display the most recent offer.
    /// </summary>
    public void ShowMostRecentOffer(LimitedTimeOfferPopup.Origin origin)
    {
        m_popupController.QueueToDisplayOfferPopup(m_ltoFactory.GetMostRecentOffer(), origin);
    }

    /// <summary>
    /// Check for a local product with the id.
    /// </summary>
    /// <param name="productId"></param>
    /// <returns></returns>
    private bool DoesLocalOfferAlreadyExist(string productId)
    {
        return m_productIDToEventID.ContainsKey(productId);
    }

    /// <summary>
    /// Marks the LTO with product id as completed.
    /// </summary>
    /// <param name="productId"></param>
    /// <param name="bundleName"></param>
    public void MarkOfferWithProductIdAsPurchased(string productId, string bundleName)
    {
        // A negative index from the factory, such as a bundle that was not found, is stored as 0.
        int index = Mathf.Max(0, m_ltoFactory.GetBundleDataIndex(productId, bundleName));
        string eventId = null;

        if (m_productIDToEventID.TryGetValue(productId, out eventId) == false)
        {
            DKCLog.Warning("ProductID not found for offers {0}. This is fine if this is not meant to be associated with an event.", productId);
            return;
        }

        PurchaseInfo info = GetEventPurchasedInfo(eventId);

        // info doesnt exists, create one.
        if (info == null)
        {
            info = new PurchaseInfo();
            info.EventID = eventId;
            info.ProductID = productId;
            // The message for eventId is present here, because the product map and the message map
            // are filled from the same loop.
            IInboxMessage inboxMessage = EventIDToInboxMessages[eventId];
            info.GUID = inboxMessage.GUID;
            m_eventPurchasedInfos.Add(info);
        }

        info.LastPurchasedBundleIndex = index;

        //If the event is set to only repeat once, remove its client-only inbox message now that we don't need it any more.
        LimitedTimeOfferDefinition ltoDefinition = Database.GetDefinitionByStringId(info.EventID, true);
        if (ltoDefinition != null)
        {
            // Only Once offers remove their message, and only client-only messages; server
            // messages stay and keep the purchase info alive.
            if (ltoDefinition.Bundles.RepeatType == LimitedTimeOfferDefinition.BundleRepeatType.Once)
            {
                IInboxMessage toRemove = null;
                if (m_eventToInboxMessage.TryGetValue(eventId, out toRemove) && toRemove is ClientOnlyInboxMessage)
                {
                    m_inboxManager.RemoveMessage(toRemove);
                }
            }
        }
    }

    /// <inheritdoc/>
    public LimitedTimeOfferFactory.EventBundleData GetEventBundleData(StoreProduct product)
    {
        return m_ltoFactory.GetEventBundleData(product, -1);
    }

    /// <inheritdoc/>
    public int GetBaseBundleTier(StoreProduct product)
    {
        return m_ltoFactory.GetBaseBundleTier(product);
    }

    /// <inheritdoc/>
    public string Id { get { return GetType().Name; } }

    /// <inheritdoc/>
    public void SaveProfile()
    {
        // The whole list is rewritten on each save, so removed purchase infos disappear from
        // storage as well.
        ListValue purchaseInfosList = KeyValueStorage.GrabList("dojo:lto_pp");
        purchaseInfosList.BulkClear();
        foreach (var purchaseInfo in m_eventPurchasedInfos)
        {
            string infoString = JsonUtility.ToJson(purchaseInfo);
            purchaseInfosList.Add(infoString);
        }
        purchaseInfosList.FinishBulk();
    }

    /// <inheritdoc/>
    public void LoadProfile()
    {
        ListValue purchaseInfosList;
        if (KeyValueStorage.TryGetKeyValue("dojo:lto_pp", out purchaseInfosList))
        {
            // The list is only cleared when the key exists; with no stored list, the purchase
            // infos in memory are kept.
            m_eventPurchasedInfos.Clear();

            for (int i = 0; i < purchaseInfosList.Count; i++)
            {
                string infoString = (string)purchaseInfosList[i];
                PurchaseInfo info = JsonUtility.FromJson<PurchaseInfo>(infoString);
                // Entries that do not deserialize into a PurchaseInfo are skipped, not added as
                // null.
                if(info != null)
                {
                    m_eventPurchasedInfos.Add(info);
                }
            }            
        }
    }

    /// <inheritdoc/>
    public List<LimitedTimeOffer> GetTodaysOffers()
    {
        return m_ltoFactory.GetTodaysOffers();
    }

    /// <inheritdoc/>
    public List<LimitedTimeOffer> GetOffersForLeaderboard(TopEmployeeEvent lbEvent)
    {
        return m_ltoFactory.GetOffersForLeaderboard(lbEvent);
    }

    /// <inheritdoc/>
    public void PostLoadProfile()
    {
        // The caches are rebuilt after loading so that purchase infos whose inbox message has gone
        // are pruned.
        RefreshCachedMessages();
        m_popupController.PostLoadProfile();
    }

    /// <inheritdoc/>
    public void Shutdown()
    {
        m_transitionManager.OnSectionExited -= SectionExited;
        StoreManager.StoreUpdated -= CatalogueUpdated;
        m_inboxManager.OnMessagesChanged -= RefreshCachedMessages;
    }

    /// <inheritdoc/>
    public void LoadData(IDataLoader loader)
    {
        loader.Load<LimitedTimeOfferDatabase>("Data/LimitedTimeOfferDatabase", ref m_ltoDatabase);
        // A runtime copy is taken so that adding the non-event definitions does not change the
        // loaded database asset.
        m_ltoDatabase = Instantiate<LimitedTimeOfferDatabase>(m_ltoDatabase);

        var nonEventDB = default(LimitedTimeOfferDatabase);
        loader.Load<LimitedTimeOfferDatabase>("Data/LimitedTimeNonEventOfferDatabase", ref nonEventDB);
        m_ltoDatabase.AddAllDefinitions(nonEventDB);

        // This finishes a refresh that RefreshCurrentOffers postponed because restrictions were
        // missing when it was called.
        if (m_queuePopupsDefered)
        {
            RefreshCurrentOffers();
            m_queuePopupsDefered = false;
        }
    }

    public LimitedTimeOffer GetMostRecentOffer()
    {
        return m_ltoFactory.GetMostRecentOffer();
    }

    /// <summary>
    /// Retrieves the leaderboard reward info from an event and index.
    /// </summary>
    /// <param name="eventID"> The ID associated with the LTO</param>
    /// <param name="leaderboardIndex">The leaderboard reward index</param>
    /// <returns></returns>
    public LimitedTimeOfferFactory.LeaderboardReward GetLeaderboardReward(string eventID, int leaderboardIndex)
    {
        return m_ltoFactory.GetLeaderboardReward(eventID, leaderboardIndex);
    }

    public List<LimitedTimeOfferFactory.LeaderboardReward> GetCurrentLeaderboardRewards()
    {
        return m_ltoFactory.GetCurrentLeaderboardRewards();
    }

    /// <summary>
    /// Gets the FOMO rewards overrides for the all current LTOs.
    /// </summary>
    /// <returns></returns>
    public LimitedTimeOfferFactory.FomoRewardOverrides GetFomoRewardOverrides()
    {
        return m_ltoFactory.GetFomoRewardOverrides(GetTodaysOffers());
    }

    /// <summary>
    /// Gets the FOMO rewards overrides for the event.
    /// </summary>
    /// <param name="eventID"></param>
    /// <returns></returns>
    public LimitedTimeOfferFactory.FomoRewardOverrides GetFomoRewardOverride(string eventID)
    {
        // If no offer matches the event, the list passed on holds a single null.
        LimitedTimeOffer offer = GetOfferByEventID(eventID);

        List<LimitedTimeOffer> offers = new List<LimitedTimeOffer>();
        offers.Add(offer);

        return m_ltoFactory.GetFomoRewardOverrides(offers);
    }

    public LimitedTimeOfferDefinition.BundleData GetBundleData(string productID, string bundleName, string eventID = null)
    {
        return m_ltoFactory.GetBundleData(productID, bundleName, eventID);
    }

    /// <inheritdoc/>
    public string GetChestID(LimitedTimeOffer offer, StoreProduct product = null)
    {
        if (product == null)
        {
            if (!m_storeManager.Catalogue.TryGetProduct(offer.ProductId, out product))
            {
                return null;
            }
        }

        var eventBundleData = GetEventBundleData(product);
        if (eventBundleData != null)
        {
            return eventBundleData.BundleData.ChestID;
        }

        return null;
    }

    #region Debug Calls
    /// <summary>
    /// Gets the index of the LTO for debug.
    /// </summary>
    /// <param name="eventID"></param>
    /// <returns></returns>
    public int DEBUG_GetOfferLeaderboardIndex(string eventID)
    {
        IInboxMessage inboxMessage = null;

        if (!EventIDToInboxMessages.TryGetValue(eventID, out inboxMessage))
        {
            return -1;
        }

        return m_ltoFactory.GetLeaderboardIndex(m_ltoDatabase.GetDefinitionByStringId(eventID, true), inboxMessage);
    }

    /// <summary>
    /// Forces the offer to be visible, without actually refreshing the LTO data. No actual purchases will be made through this call.
    /// </summary>
    /// <param name="eventID"></param>
    public void DEBUG_ShowOffer(string eventID, int lastPurchaseBundleIndex, int daysPast, LimitedTimeOfferPopup.Origin origin)
    {
        LimitedTimeOffer offer = m_ltoFactory.DEBUG_GetOffer(eventID, lastPurchaseBundleIndex, daysPast);
        m_popupController.QueueToDisplayOfferPopup(offer, origin);
    }

    public void DEBUG_SetFTOTimeLeft(double timeLeft)
    {
        var inboxMessages = m_inboxManager.GetMessages(InboxMessageType.LimitedTimeOffer);
        for(int i = 0; i < inboxMessages.Count; ++i)
        {
            // Only the first-time offer messages get the new expiry, counted from now; the profile
            // save is queued for each match.
            if (inboxMessages[i].GetOrNull(InboxManager.Fields.EventID) == FTO_EVENT_ID)
            {
                inboxMessages[i].SetExpiryDate(DKCTime.UtcNow.AddSeconds(timeLeft));
                Profile.Instance.QueueSave(this);
            }
        }
    }

    /// <summary>
    /// Debug function, allows you to override whatever event info you want for one of the LTOs that are currently available
    /// </summary>
    /// <param name="eventID"></param>
    /// <param name="daysPast"></param>
    /// <param name="lastPurchaseIndex"></param>
    public void DEBUG_SetOverrides(string eventID, int daysPast, int lastPurchaseIndex)
    {
        // Find the an offer with the eventID. With no overrides involved
        int index = -1;
        LTOOverride ltoOverride = null;

        // Create new overrides, or grabs one.
        for (int i = 0; i < m_debugOverrides.Count; i++)
        {
            if (m_debugOverrides[i].EventID == eventID)
            {
                ltoOverride = m_debugOverrides[i];
                index = i;
                break;
            }
        }

        // Add new override.
        if (ltoOverride == null)
        {
            ltoOverride = new LTOOverride();
            ltoOverride.EventID = eventID;

            m_debugOverrides.Add(ltoOverride);

            index = m_debugOverrides.Count - 1;
        }

        // -1 values mean using the default value.
        if (daysPast < 0 && lastPurchaseIndex < 0)
        {
            m_debugOverrides.RemoveAt(index);
            return;
        }

        ltoOverride.LastPurchasedBundleIndex = lastPurchaseIndex;
        ltoOverride.PastDays = daysPast;

        Profile.Instance.QueueSave(this);
    }

    public void DEBUG_SetResetPurchaseIndex()
    {
        if (m_eventPurchasedInfos == null)
            return;
        for (int i = 0; i < m_eventPurchasedInfos.Count; ++i)
        {
            m_eventPurchasedInfos[i].LastPurchasedBundleIndex = 0;
        }
        Profile.Instance.QueueSave(this);
    }


    public void DEBUG_ForceShopOffers()
    {
        m_popupController.QueueToDisplayOfferPopups(GetTodaysOffers(), LimitedTimeOfferPopup.Origin.popup, true);
    }
    #endregion Debug Calls
}

public class MiscValuesManager : MonoBehaviour, IDataLoadable
{
    private TimerValues m_timerValues;

    public TimerValues TimerValues
    {
        get { return m_timerValues; }
    }

    /// <inheritdoc/>
    public void LoadData(IDataLoader loader)
    {
        loader.Load<TimerValues>("Data/TimerValuesDatabase", ref m_timerValues);
    }
}
