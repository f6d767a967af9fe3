/*
 * Drives the store popup by filling gem packs, limited-time offer sections, monthly cards and the
 * subscription from the PurchaseManager catalogue whenever the popup gains focus, and by refilling
 * parts of them after a purchase. ShowCoroutine opens the popup, records the analytics context
 * that OnPurchaseSucceeded later reports as a conversion, and waits for the popup to close. On
 * enable it subscribes to ad and purchase events, activates either the subscription or the monthly
 * investment, and reorders those sections, and OnDisable removes each subscription. One frame
 * after Start it eases the scroll view toward the section queued in the PurchaseManager, then
 * resets that queue to the top.
 */
using DateTime = System.DateTime;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Store;
using MelriLor.Advertising;

public class StorePopup : Popup
{
    /// <summary>
    /// The full-price featured slot is used only once the discount ladder has gone past pack 5.
    /// Below that, the sale slot shows the pack for the current discount level.
    /// </summary>
    [SerializeField] private IAPGemStoreItemPopulator m_mainGemPackOffer = null;
    [SerializeField] private IAPGemStoreItemPopulator m_mainGemPackOfferSale = null;
    /// <summary>
    /// Holds the non-featured packs in order. PopulateGemPacks fills slots 0 to 3, so this list
    /// needs at least four entries.
    /// </summary>
    [SerializeField] private List<IAPGemStoreItemPopulator> m_gemPackPopulators = null;

    [SerializeField] private SproingyScrollRect m_scrollRect = null;
    /// <summary>
    /// Duration of the eased scroll in Update, where scroll progress is the elapsed time divided by
    /// this value.
    /// </summary>
    [SerializeField] private float m_scrollDurationSeconds;

#pragma warning disable 0649
    [SerializeField] private RectTransform m_gemsSection;
#pragma warning restore 0649

#pragma warning disable 0649
    [SerializeField] private RectTransform m_goldSection;
#pragma warning restore 0649

    [Header("Dynamic LTO Sections Setup")]
    [SerializeField] private RectTransform m_topSection = null;
    [SerializeField] private RectTransform m_ltoDealSectionsContainer = null;
    /// <summary>
    /// These are the anchors for inserting LTO sections. The new-user anchor is used while lifetime
    /// TotalSeconds is below m_introDays days, and the other anchor after that, with sections
    /// placed right after the chosen anchor.
    /// </summary>
    [SerializeField] private RectTransform m_ltoDealSectionsComeAfterForNewUsers = null;
    [SerializeField] private RectTransform m_ltoDealSectionsComeAfter = null;
    [SerializeField] private OfferVisualCollection m_ltoVisualsCollection = null;
    [SerializeField] private int m_introDays;
    /// <summary>
    /// Entry i is the section showing today's offer i, or null when none was built. The list
    /// persists across refreshes so that matching sections are reused instead of rebuilt.
    /// </summary>
    private List<IAPChestStoreItemPopulator> m_ltoDealPopulators = new List<IAPChestStoreItemPopulator>();


    [SerializeField]
    [Header("Monthly Card And Subs")]
    private MonthlyCardPopulator m_monthlyCard = null;
    [SerializeField] private MonthlyCardPopulator m_monthlyInvestment = null;
    [SerializeField] private SubscriptionPopulator m_subscription = null;

    [SerializeField] private RectTransform m_sectionBelowPrimary = null;
    [SerializeField] private RectTransform m_sectionBelowSecondary = null;

    private PurchaseManager m_manager;
    /// <summary>
    /// A negative value means no scroll animation is running. Update only moves the scroll view
    /// while this is zero or above.
    /// </summary>
    private float m_targetVerticalScrollPos = -1f;
    /// <summary>
    /// Base height for the top section, taken before any LTO sections add their heights.
    /// </summary>
    private float m_topSectionDefaultHeight = 0f;
    /// <summary>
    /// 60 × 60 × 24 = 86,400 seconds, used to turn m_introDays into seconds.
    /// </summary>
    private const double DAY_IN_SECONDS = 60 * 60 * 24;

    /// <summary>
    /// Analytics context set by ShowCoroutine. After a non-LTO purchase the impression name and
    /// subcategory are cleared, so later purchases do not report against them.
    /// </summary>
    private string m_impressionName = null;
    private CTAAnalyticGenerator.CTACategory m_ctaCategory;
    private string m_subcategory = null;

    private float m_scrollTimeElapsed = 0f;
    private float m_startVerticalScrollPos;

    #region Offerwall Overill
    [SerializeField]
    GameObject offerwallOverlay;
    #endregion

    /// <summary>
    /// Waits for the store popup to load and then stores the analytics context on it. An impression
    /// event is sent only when both the impression name and the subcategory are given, and if no
    /// StorePopup is current after loading, the coroutine ends without recording anything.
    /// </summary>
    public static IEnumerator ShowCoroutine(string impressionName = null, CTAAnalyticGenerator.CTACategory category = CTAAnalyticGenerator.CTACategory.IAP, string subcategory = null)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return sceneManager.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.Store));

        StorePopup popup = sceneManager.GetCurrentPopup<StorePopup>();
        if (popup != null)
        {
            popup.m_impressionName = impressionName;
            popup.m_ctaCategory = category;
            popup.m_subcategory = subcategory;

            if(impressionName != null && subcategory != null)
            {
                CTAAnalyticGenerator.GenerateCTAAnalyticEvent(impressionName, CTAAnalyticGenerator.CountType.Impression, category, subcategory);
            }

            yield return popup.WaitForClose();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        m_manager = ManagerCollection.Get<PurchaseManager>();
        // Captured here, before any LTO sizing changes the top section.
        m_topSectionDefaultHeight = m_topSection.sizeDelta.y;
    }

    public void Start()
    {
        m_manager.FixIncompletedTransactions();
        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.AccessedScreenWithButton);
        CTAAnalyticGenerator.SendSubscriptionEvent(CTAAnalyticGenerator.CTACategory.Store, CTAAnalyticGenerator.SubscriptionSubCategory.ROW, CTAAnalyticGenerator.CountType.Impression);

        StartCoroutine(DelayQueuedScroll());
    }

    public void Update()
    {
        // Elapsed time keeps counting while idle. ScrollToQueuedPosition resets it to zero when a
        // scroll starts.
        m_scrollTimeElapsed += Time.deltaTime;
        if (m_targetVerticalScrollPos >= 0f)
        {
            // Example: with a 0.5 second duration, 0.25 seconds in gives progress 0.5. SmoothStep
            // clamps progress to the range 0 to 1, so a late frame lands exactly on the target.
            float scrollProgress = m_scrollTimeElapsed / m_scrollDurationSeconds;
            float verticalPos = Mathf.SmoothStep(m_startVerticalScrollPos, m_targetVerticalScrollPos, scrollProgress);
            m_scrollRect.verticalNormalizedPosition = verticalPos;

            if (scrollProgress >= 1f)
            {
                // Ending the animation stops further writes to the scroll position, so the scroll
                // view is left where the animation stopped.
                m_targetVerticalScrollPos = -1f;
                // Reset to default so we scroll to top next time
                m_manager.SetQueueScoreState(PurchaseManager.StorePosition.Top);
            }
        }
    }

    public IEnumerator DelayQueuedScroll()
    {
        // Skipping one frame means the start and target positions are measured on the next frame
        // rather than inside Start.
        yield return null;
        ScrollToQueuedPosition();
    }

    public override void OnPopupFocused()
    {
        // Runs on every focus. The LTO step reuses sections that still match and destroys the
        // rest, so repeated focus does not duplicate them.
        PopulateGemPacks();
        PopulateLimitedTimeOfferStoreItem();
        PopulateMonthlyCards();
        PopulateSubscription();
    }

    void OnEnable()
    {
        // Every handler added here is removed in OnDisable, so a disabled popup receives no ad or
        // purchase callbacks.
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnRewardedVideoAvaliabilityChange;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnRewardedVideoShowError;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoRewarded;
        IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoClosed;

        IronSourceEvents.onOfferwallAdCreditedEvent += OnOfferwallAdCredited;
        IronSourceEvents.onOfferwallAvailableEvent += OnOfferwallAvailabilityChanged;
        IronSourceEvents.onOfferwallClosedEvent += OnOfferwallClosed;
        IronSourceEvents.onOfferwallOpenedEvent += OnOfferwallOpened;
        IronSourceEvents.onOfferwallShowFailedEvent += OnOfferwallShowFailed;

        PurchaseManager.PurchaseAwarded += OnPurchaseSucceeded;

        ManagerCollection.Get<ChestCapManager>().ResetChestCounterIfNewDay();
        // Activation must come before the move, because MoveMonthlyAndSubscription picks between
        // the subscription and the investment by activeInHierarchy.
        ActivateSubscriptionOrMonthlyInvestment();
        MoveMonthlyAndSubscription();
        Advertising.LoadOfferCredits();
    }

    private void OnDisable()
    {
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= OnRewardedVideoAvaliabilityChange;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= OnRewardedVideoShowError;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRewardedVideoRewarded;
        IronSourceEvents.onRewardedVideoAdClosedEvent -= OnRewardedVideoClosed;

        IronSourceEvents.onOfferwallAdCreditedEvent -= OnOfferwallAdCredited;
        IronSourceEvents.onOfferwallAvailableEvent -= OnOfferwallAvailabilityChanged;
        IronSourceEvents.onOfferwallClosedEvent -= OnOfferwallClosed;
        IronSourceEvents.onOfferwallOpenedEvent -= OnOfferwallOpened;
        IronSourceEvents.onOfferwallShowFailedEvent -= OnOfferwallShowFailed;

        PurchaseManager.PurchaseAwarded -= OnPurchaseSucceeded;
    }

    private void SnapToQueuedPosition()
    {
        // Jumps to the queued section without animation, and SnapToPosition then resets the queue
        // to Top.
        SnapToPosition(m_manager.QueuedStoreState);
    }

    private void ScrollToQueuedPosition()
    {
        // Starts the animation that Update runs: elapsed time restarts and the current position
        // becomes the starting point.
        m_scrollTimeElapsed = 0f;
        m_startVerticalScrollPos = m_scrollRect.verticalNormalizedPosition;
        m_targetVerticalScrollPos = CalculateNormalizedPosition(m_manager.QueuedStoreState);
    }

    public void SnapToPosition(PurchaseManager.StorePosition position)
    {        
        m_scrollRect.verticalNormalizedPosition = CalculateNormalizedPosition(position);
        // Resetting the queue to Top means the next opening starts at the top unless another
        // section is queued first.
        m_manager.SetQueueScoreState(PurchaseManager.StorePosition.Top);
    }

    private float CalculateNormalizedPosition(PurchaseManager.StorePosition position)
    {
        // Converts a section's position into the ScrollRect's normalized value, where 1 is the
        // top. Example: with content 2000 high, a viewport of 800 and a section at local y of
        // -600, the result is 1 - 600 / 1200 = 0.5, clamped to 0 to 1. Top, and any position
        // without a matching section, returns 1.
        float viewportSize = (m_scrollRect.transform as RectTransform).rect.height;
        float contentSize = m_scrollRect.content.rect.height;

        RectTransform targetSection = null;

        if (position == PurchaseManager.StorePosition.Gems)
        {
            targetSection = m_gemsSection;
        }
        else if (position == PurchaseManager.StorePosition.Gold)
        {
            targetSection = m_goldSection;
        }
        else if (position == PurchaseManager.StorePosition.Investment)
        {            
            // Targets whichever of the subscription or the monthly investment is active, matching
            // the choice made in OnEnable.
            if (m_subscription.gameObject.activeInHierarchy)
                targetSection = m_subscription.transform as RectTransform;
            else
                targetSection = m_monthlyInvestment.transform as RectTransform;
        }
        else if (position == PurchaseManager.StorePosition.MonthlyCard)
        {
            targetSection = m_monthlyCard.transform as RectTransform;
        }

        if (targetSection != null)
        {
            float contentPos = -targetSection.localPosition.y;
            float normalizedPos = 1f - (contentPos / (contentSize - viewportSize));
            normalizedPos = Mathf.Clamp01(normalizedPos);
            return normalizedPos;
        }

        return 1f;
    }

    private void ActivateSubscriptionOrMonthlyInvestment()
    {
        var restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
        // Exactly one of the two objects is active, decided by the subscription restriction flag.
        m_subscription.gameObject.SetActive(restrictionsManager.Restrictions.EnableSubscriptionIAPs);
        m_monthlyInvestment.gameObject.SetActive(!restrictionsManager.Restrictions.EnableSubscriptionIAPs);
    }

    private void MoveMonthlyAndSubscription()
    {
        // Each target index is one past its anchor, and both are read before either element moves.
        int belowPrimaryIdx = m_sectionBelowPrimary.GetSiblingIndex() + 1;
        int belowSecondaryIdx = m_sectionBelowSecondary.GetSiblingIndex() + 1;

        var monthly = m_monthlyCard.transform as RectTransform;
        RectTransform subscription;
        if (m_subscription.gameObject.activeInHierarchy)
            subscription = m_subscription.transform as RectTransform;
        else
            subscription = m_monthlyInvestment.transform as RectTransform;

        var investmentManager = ManagerCollection.Get<InvestorManager>();
        bool isInvestor = investmentManager.IsInvestor;

        // Investors get the monthly card below the primary anchor and the subscription or
        // investment below the secondary anchor. Everyone else gets the reverse order.
        if (isInvestor)
        {
            subscription.SetSiblingIndex(belowSecondaryIdx);
            monthly.SetSiblingIndex(belowPrimaryIdx);
        }
        else
        {
            monthly.SetSiblingIndex(belowSecondaryIdx);
            subscription.SetSiblingIndex(belowPrimaryIdx);
        }
    }

    private void PopulateMonthlyCards()
    {
        // Searches the MonthlyCard category for the product matching each populator's expected
        // identifier. A product that is not found hides its populator.
        string productCategory = "MonthlyCard";
        
        StoreProduct monthlyCardSE = null;
        StoreProduct monthlyCardAuthenticGolfer = null;

        for (int i = 0; i < m_manager.Catalogue.Products.Count; ++i)
        {
            StoreProduct product = m_manager.Catalogue.Products[i];

            // check for product category first for performance
            if (product.Category == productCategory)
            {
                if (product.Identifier == m_monthlyCard.ExpectedProductIdentifier)
                {
                    monthlyCardSE = product;
                }
                else if (product.Identifier == m_monthlyInvestment.ExpectedProductIdentifier)
                {
                    monthlyCardAuthenticGolfer = product;
                }
            }
        }

        m_monthlyCard.SetVisible(monthlyCardSE != null);
        if (monthlyCardSE != null)
        {
            m_monthlyCard.Populate(monthlyCardSE);
        }

        var restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
        // The monthly investment is filled only when subscriptions are off. Otherwise the
        // subscription replaces it, and OnEnable has already deactivated the investment's object.
        if (!restrictionsManager.Restrictions.EnableSubscriptionIAPs)
        {
            m_monthlyInvestment.SetVisible(monthlyCardAuthenticGolfer != null);
            if (monthlyCardAuthenticGolfer != null)
            {
                m_monthlyInvestment.Populate(monthlyCardAuthenticGolfer);
            }
        }
    }

    private void PopulateSubscription()
    {
        // When subscriptions are disabled this object is inactive, so there is nothing to fill.
        if (!m_subscription.gameObject.activeInHierarchy)
            return;

        string name = "InvestmentScheme";
        StoreProduct nextLtoOffer = null;
        m_manager.Catalogue.TryGetProduct(name, out nextLtoOffer);
        if (nextLtoOffer != null && m_subscription != null)
        {
            m_subscription.Populate(this, nextLtoOffer, m_ctaCategory);
        }
    }

    private void PopulateLimitedTimeOfferStoreItem()
    {
        // Rebuilds the limited-time offer sections inside the top section and resizes it. When the
        // restriction disables store LTOs, it returns early and leaves any existing sections as
        // they are.
        var restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
        if (!restrictionsManager.Restrictions.EnableLimitedTimeEventInStore)
        {
            return;
        }

        var ltoManager = ManagerCollection.Get<LimitedTimeOfferManager>();

        List<LimitedTimeOffer> todaysOffers = ltoManager.GetTodaysOffers();
        if (todaysOffers.Count == 0)
        {
            // No LTOs to present, so reset the top height to avoid a stupid amount of space
            Vector2 defaultSize = m_topSection.sizeDelta;
            defaultSize.y = m_topSectionDefaultHeight;
            m_topSection.sizeDelta = defaultSize;
            return;
        }

        // Starts at the default height, and each shown section adds its own height. Example: a
        // default of 300 plus two sections 250 high gives 800.
        float height = m_topSectionDefaultHeight;

        var lifetimeStats = ManagerCollection.Get<LifetimeStats>();
        // New-user test: with m_introDays set to 3, the cutoff is 259,200 lifetime seconds.
        bool isI2 = (lifetimeStats.TotalSeconds < DAY_IN_SECONDS * m_introDays);
        RectTransform sectionsComeAfter = isI2 ? m_ltoDealSectionsComeAfterForNewUsers : m_ltoDealSectionsComeAfter;

        // Sections go right after the chosen anchor, or at the start of the container when no
        // anchor is set.
        int insertAfterIndex = (sectionsComeAfter == null) ? 0 : sectionsComeAfter.GetSiblingIndex() + 1;

        for (int ltoIndex = 0; ltoIndex < todaysOffers.Count; ++ltoIndex)
        {
            LimitedTimeOffer ltoData = todaysOffers[ltoIndex];
            // A skipped offer keeps its index, so any populator already stored at that index is
            // left untouched.
            if (ltoData == null || ltoData.BundleData == null || ltoData.IsExpired)
            {
                continue;
            }

            string productName = ltoData.ProductId;

            StoreProduct nextLtoOffer = null;
            m_manager.Catalogue.TryGetProduct(productName, out nextLtoOffer);

            if (nextLtoOffer != null)
            {
                // Reuse the existing populator when it still shows this offer
                IAPChestStoreItemPopulator factoredStore = null;
                // Compares the stored Offer with today's offer at the same index. A populator left
                // from a different offer is destroyed, and Unity applies Destroy at the end of the
                // frame.
                if (m_ltoDealPopulators.Count > ltoIndex && m_ltoDealPopulators[ltoIndex] != null)
                {
                    if (m_ltoDealPopulators[ltoIndex].Offer == ltoData)
                    {
                        // Existing populator is still valid, and will get repopulated below
                        factoredStore = m_ltoDealPopulators[ltoIndex];
                    }
                    else
                    {
                        // Destroy existing populator, as it does not reflect the data required
                        Destroy(m_ltoDealPopulators[ltoIndex].gameObject);
                        m_ltoDealPopulators[ltoIndex] = null;
                    }
                }

                if (factoredStore == null)
                {
                    // No existing populator, so create one from the offer's section prefab
                    string sectionId = null;
                    // The bundle's section id takes priority over the event's. With neither id, or
                    // with no matching visual or template, no section is built and null is stored
                    // for this index.
                    if (!string.IsNullOrEmpty(ltoData.BundleData.StoreSectionID))
                    {
                        sectionId = ltoData.BundleData.StoreSectionID;
                    }
                    else if (!string.IsNullOrEmpty(ltoData.EventData.StoreSectionID))
                    {
                        sectionId = ltoData.EventData.StoreSectionID;
                    }

                    OfferVisualDefinition visuals = null;
                    if (sectionId != null)
                    {
                        visuals = m_ltoVisualsCollection.GetDefinitionByStringId(sectionId);
                    }

                    GameObject prefab = null;
                    if (visuals != null)
                    {
                        prefab = visuals.Template;
                    }

                    if (prefab != null)
                    {
                        GameObject item = Instantiate(prefab, m_ltoDealSectionsContainer);
                        factoredStore = item.GetComponent<IAPChestStoreItemPopulator>();
                        // A prefab without the populator component is discarded, its name is
                        // logged, and the offer is skipped.
                        if (factoredStore == null)
                        {
                            Destroy(item);
                            DKCLog.Error("Store section prefab contains no IAPChestStoreItemPopulator: " + prefab.name);
                            continue;
                        }

                        // Offsetting by the offer's index keeps sections in today's order after
                        // the anchor. Example: an anchor at sibling 3 gives an insert index of 4,
                        // so offer 2 lands at sibling 6.
                        item.transform.SetSiblingIndex(insertAfterIndex + ltoIndex);
                    }
                }

                // Pads the list with nulls so that ltoIndex becomes a valid slot. Example: with
                // two entries and ltoIndex 4, two nulls raise the count to 4, and the Add below
                // then fills index 4.
                while (m_ltoDealPopulators.Count < ltoIndex)
                {
                    m_ltoDealPopulators.Add(null);
                }

                if (m_ltoDealPopulators.Count > ltoIndex)
                {
                    m_ltoDealPopulators[ltoIndex] = factoredStore;
                }
                else
                {
                    m_ltoDealPopulators.Add(factoredStore);
                }

                if (factoredStore != null)
                {
                    factoredStore.Show();
                    // Reused sections are populated again as well, so they get the current product
                    // and offer data.
                    factoredStore.Populate(nextLtoOffer, m_manager, ltoData);

                    height += factoredStore.GetComponent<RectTransform>().sizeDelta.y;
                }
            }
        }

        // Destroy any excess populators
        for (int i = m_ltoDealPopulators.Count - 1; i >= todaysOffers.Count; --i)
        {
            // The loop walks down from the end so RemoveAt does not shift entries still to be
            // checked. Anything at or past today's offer count is destroyed and removed.
            if (m_ltoDealPopulators[i] != null)
            {
                Destroy(m_ltoDealPopulators[i].gameObject);
            }
            m_ltoDealPopulators.RemoveAt(i);
        }

        // Resize the top section to accomodate the new LTO deal sections
        Vector2 size = m_topSection.sizeDelta;
        size.y = height;
        m_topSection.sizeDelta = size;
    }

    private void PopulateGemPacks()
    {
        // The featured pack level is one past the discount ladder index. Example: an index of 1
        // gives level 2, so pack 2 goes in the sale slot and the list shows packs 1, 3, 4 and 5.
        // Past level 5, the sale slot hides and pack 5 shows at full price in the main slot.
        int gemPackDiscountLevel = m_manager.DiscoutLadderIndex + 1;
        if (gemPackDiscountLevel <= 5)
        {
            PopulateGemPack(m_mainGemPackOfferSale, gemPackDiscountLevel, true);
        }
        else
        {
            gemPackDiscountLevel = 5;
            m_mainGemPackOfferSale.Hide();
            PopulateGemPack(m_mainGemPackOffer, 5, false);
        }

        int offset = 0;
        // Fills list slots in order with every pack except the featured one, and offset advances
        // only for packs that are placed.
        for (int i = 1; i <= 5; ++i)
        {
            if (i == gemPackDiscountLevel)
            {
                continue;
            }

            PopulateGemStoreSlot(offset, i, false);
            ++offset;
        }
    }

    private bool PopulateGemStoreSlot(int storeIndex, int packIndex, bool discounted)
    {
        return PopulateGemPack(m_gemPackPopulators[storeIndex], packIndex, discounted);
    }

    /// <summary>
    /// Builds catalogue names from the pack number, such as GemPack3 and GemPack3Discount. A
    /// discounted slot is filled when either product exists and a full-price slot needs its own
    /// product; otherwise the slot is hidden and false is returned.
    /// </summary>
    private bool PopulateGemPack(IAPGemStoreItemPopulator gemPack, int packIndex, bool discounted)
    {
        if (!discounted)
        {
            string name = $"GemPack{packIndex}";
            StoreProduct product = null;
            m_manager.Catalogue.TryGetProduct(name, out product);

            if (product != null)
            {
                gemPack.Populate(this, product);
                return true;
            }
        }
        else
        {
            string name = $"GemPack{packIndex}";
            StoreProduct product = null;
            m_manager.Catalogue.TryGetProduct(name, out product);

            string discountName = $"GemPack{packIndex}Discount";
            StoreProduct discountedProduct = null;
            m_manager.Catalogue.TryGetProduct(discountName, out discountedProduct);
            if (product != null || discountedProduct != null)
            {
                gemPack.Populate(this, product, discountedProduct);
                return true;
            }
        }

        gemPack.Hide();
        return false;
    }

    public void PurchaseItem(IAPGemStoreItemPopulator storeItem)
    {
        string successStringId = null;
        string origin = "store";
        // Buys the product and reward held by the pressed item, with no success string and the
        // origin "store".
        m_manager.PurchaseProductWithReward(storeItem.Product, storeItem.Reward, successStringId, origin);

        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.PressesButton);
    }

    private void OnPurchaseSucceeded(StoreProduct product, Chest chest, RewardDefinition reward)
    {
        // LTO purchases only refresh the LTO sections, and the analytics context is not cleared on
        // this path.
        if(product.Category == "LimitedTimeOfferEvent" || product.Category == "LimitedOffer")
        {
            PopulateLimitedTimeOfferStoreItem();
        }
        else
        {
            //possible that a user could click on an offer in IAP store and buy a different IAP.
            //if this happens then we need to still send the conversion event
            if(product.Subscription && m_impressionName == "Subscription")
            {
                //send sub conversion events
                CTAAnalyticGenerator.SendSubscriptionEvent(CTAAnalyticGenerator.CTACategory.Store, CTAAnalyticGenerator.SubscriptionSubCategory.ROW, CTAAnalyticGenerator.CountType.Conversion);

                // A second conversion goes to the category the popup was opened with, unless that
                // category was already Store.
                if(m_ctaCategory != CTAAnalyticGenerator.CTACategory.Store)
                {
                    CTAAnalyticGenerator.SendSubscriptionEvent(m_ctaCategory, CTAAnalyticGenerator.SubscriptionSubCategory.ROW, CTAAnalyticGenerator.CountType.Conversion);
                }
            }
            else if (m_impressionName != null && m_subcategory != null)
            {
                //send normal analytics
                CTAAnalyticGenerator.GenerateCTAAnalyticEvent(m_impressionName, CTAAnalyticGenerator.CountType.Conversion, m_ctaCategory, m_subcategory);
            }

            // Clearing these stops later purchases in this popup from reporting a conversion for
            // the same impression.
            m_impressionName = null;
            m_subcategory = null;

            // Gem packs read the discount ladder index again, so the featured pack is recalculated
            // after the purchase.
            PopulateGemPacks();
            PopulateMonthlyCards();
        }

        Singleton<Tracking>.Instance.SendPurchaseSuccessEvent(false);
    }

    #region IronSource Offerwall
    public void ShowOfferwall()
    {
        ToggleOverlay(true);

        // Waits two seconds with the overlay shown before opening the offerwall. Invoke finds the
        // method by its name, so renaming DelayedOfferwall would stop the call.
        Invoke("DelayedOfferwall", 2f);
    }

    void DelayedOfferwall()
    {
        Advertising.ShowOfferwall("DefaultOfferWall");
    }

    public void ToggleOverlay(bool isOpen)
    {
        offerwallOverlay.SetActive(isOpen);
    }

    void OnRewardedVideoAvaliabilityChange(bool isAvailable)
    {
    }

    /// <summary>
    /// Failure, reward, credit and close events all hide the overlay, while the availability and
    /// opened handlers leave it as it is.
    /// </summary>
    void OnRewardedVideoShowError(IronSourceError error)
    {
        ToggleOverlay(false);
    }

    void OnRewardedVideoRewarded(IronSourcePlacement placementDetails)
    {
        ToggleOverlay(false);
    }

    void OnRewardedVideoClosed()
    {
        ToggleOverlay(false);
    }

    void OnOfferwallAdCredited(Dictionary<string, object> creditDict)
    {
        ToggleOverlay(false);
    }

    void OnOfferwallAvailabilityChanged(bool isAvailable)
    {
    }

    void OnOfferwallClosed()
    {
        ToggleOverlay(false);
    }

    void OnOfferwallOpened()
    {
    }

    void OnOfferwallShowFailed(IronSourceError error)
    {
        ToggleOverlay(false);
    }
    #endregion
}
