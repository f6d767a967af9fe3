/*
 * Shows one limited time offer in a popup scene and fills its store item from the purchase
 * catalogue. It closes itself when the offer is invalid or bought. A static ShowCoroutine loads
 * the popup, sets the offer, origin and optionally a visuals prefab, runs Populate and waits for
 * the close. Purchases go through the chest store item populator, and a static purchase event
 * closes the popup when the matching product succeeds.
 */
using MelriLor.Core;
using UnityEngine;
using System.Collections;
using MelriLor.Core;

public class LimitedTimeOfferPopup : Popup
{
    /// <summary>
    /// Where the offer was opened from. The value none suppresses the CTA analytics events here and
    /// means no origin override in the controller.
    /// </summary>
    public enum Origin
    {
        none,
        store,
        NUFpopup,
        popup,
        icon
    }

    [SerializeField] private IAPChestStoreItemPopulator m_chestStoreItem;
    [SerializeField] private Transform m_visualsInstanceParent;

    private PurchaseManager m_store;
    private LimitedTimeOffer m_offer;
    private MelriLor.Store.StoreProduct m_product;
    private Origin m_purchaseOrigin;
    private GameObject m_visualPrefab;
    private GameObject m_visualsInstance;

    public LimitedTimeOffer Offer
    {
        get { return m_offer; }
    }
    public Origin PurchaseOrigin
    {
        get { return m_purchaseOrigin; }
    }

    /// <summary>
    /// Overload without visuals: the serialized m_chestStoreItem is used as it is.
    /// </summary>
    public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, PopupType popupType, Origin origin, LimitedTimeOffer offer)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        yield return coroutineRunner.StartCoroutine(sceneManager.LoadPopupAysnc(popupType));

        LimitedTimeOfferPopup popup = sceneManager.GetCurrentPopup<LimitedTimeOfferPopup> ();
        if (popup != null)
        {
            popup.m_offer = offer;
            popup.m_purchaseOrigin = origin;

            popup.Populate();

            yield return popup.WaitForClose();
        }
    }
    public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, PopupType popupType, GameObject visualPrefab, Origin origin, LimitedTimeOffer offer, System.Action<string> callback)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        
        yield return coroutineRunner.StartCoroutine(sceneManager.LoadPopupAysnc(popupType));
        
        LimitedTimeOfferPopup popup = sceneManager.GetCurrentPopup<LimitedTimeOfferPopup> ();
        if (popup != null)
        {
            popup.m_offer = offer;
            popup.m_purchaseOrigin = origin;
            popup.m_visualPrefab = visualPrefab;

            popup.Populate();
            // Runs after Populate and before the wait for close, so the caller learns of the
            // display as soon as the content is filled.
            callback?.Invoke(offer.ProductId);
            
            yield return popup.WaitForClose();
        }
    }

    protected void Start()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }

    protected void Populate()
    {
        DKCLog.Debug("Populating " + m_offer);

        m_store = ManagerCollection.Get<PurchaseManager>();
        if (!m_store)
        {
            DKCLog.Error("Could not find store manager");
            Close();
            return;
        }
        // A missing bundle leaves nothing to sell, just as an expired offer does, and either case
        // closes the popup.
        if (m_offer == null || Offer.BundleData == null || m_offer.IsExpired)
        {
            DKCLog.Error("Offer expired or is not valid");
            Close();
            return;
        }

        if (!m_store.TryGetProduct(m_offer.ProductId, out m_product))
        {
            DKCLog.Error("Could not find product in catalogue");
            Close();
            return;
        }

        // Visuals are spawned before the populator check because SpawnVisuals replaces
        // m_chestStoreItem with the one on the spawned prefab.
        if (m_visualPrefab != null)
        {
            SpawnVisuals(m_visualPrefab);
        }
        
        if (m_chestStoreItem == null)
        {
            DKCLog.Error("No store item populator defined");
            Close();
            return;
        }
        
        bool success = m_chestStoreItem.Populate(m_product, m_store, m_offer);
        if(!success)
        {
            Close();
            DKCLog.Error("Failed to populate store item");
            return;
        }

        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.AccessedScreenWithButton);
        
        if(m_offer.IsFirstTimeOffer)
        {
        }
        else
        {
            // Impressions are only sent for offers that are not first-time offers and have an
            // origin other than none. The funnel event below is sent for every offer that is not a
            // first-time offer.
            if(m_purchaseOrigin != Origin.none)
            {
                CTAAnalyticGenerator.SendLimitedTimeOfferEvent(m_purchaseOrigin.ToString(), m_offer.GetCTAEventImpressionName(), "Buy Pressed", CTAAnalyticGenerator.CountType.Impression);
            }
           
            Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEAcquire, 1, 0, m_offer.EventData.RewardID, m_offer.GetTrackingFunnelVersionOverride());
        }
    }
    
    private void SpawnVisuals(GameObject prefab)
    {
        // Spawning twice destroys the earlier instance, so only one set of visuals stays under the
        // parent.
        if (m_visualsInstance != null)
        {
            DKCLog.Warning("Spawning visuals for limited time offer popup again.");
            Destroy(m_visualsInstance);
        }

        // Without a configured parent, the visuals go under the popup's own transform.
        m_visualsInstance = Instantiate(prefab, m_visualsInstanceParent == null ? transform : m_visualsInstanceParent);

        LimitedTimeOfferPopupVisuals visuals = m_visualsInstance.GetComponent<LimitedTimeOfferPopupVisuals>();
        visuals.Popup = this;
        m_chestStoreItem = visuals.ChestStoreItemPopulator;
        m_popAnimator = m_visualsInstance.GetComponent<Animator>();
        
        // Awake runs again after m_popAnimator points at the new instance's Animator, so its setup
        // sees that animator.
        Awake();
    }

    protected void Update()
    {
        // Once the offer expires, calling Populate again hits its validity check and closes the
        // popup.
        if (m_offer != null && m_offer.IsExpired)
        {
            Populate();
        }
    }

    private void OnEnable()
    {
        // The static event keeps a reference to this handler until OnDisable removes it.
        PurchaseManager.PurchaseSucceeded += OnPurchaseSucceeded;
        ManagerCollection.Get<PurchaseManager>().FixIncompletedTransactions();
    }

    private void OnDisable()
    {
        PurchaseManager.PurchaseSucceeded -= OnPurchaseSucceeded;
    }
	
    public void _Purchase()
    {
        m_chestStoreItem.Purchase(m_purchaseOrigin);
        
        Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.Monetization, Tracking.Button.PressesButton);
        
        if(m_offer.IsFirstTimeOffer)
        {
            Singleton<Tracking>.Instance.SendButtonActionEvent(FunnelData.FunnelType.FirstTimeOffer, Tracking.Button.PressesButton);
        }
        else if(m_purchaseOrigin != Origin.none)
        {
            CTAAnalyticGenerator.SendLimitedTimeOfferEvent(m_purchaseOrigin.ToString(), m_offer.GetCTAEventImpressionName(), "Buy Pressed", CTAAnalyticGenerator.CountType.Conversion);
        }
    }

    private void OnPurchaseSucceeded(MelriLor.Store.StoreProduct product, Chest chest, RewardDefinition reward)
    {
        // Purchases of other products, which are raised on the same static event, are ignored.
        if(m_product == product)
        {
            Singleton<Tracking>.Instance.SendPurchaseSuccessEvent(m_offer.IsFirstTimeOffer);
            CloseNow();
        }
    }
    
    public override void Close()
    {
        // The populator is null when neither the inspector nor a spawned prefab set it.
        if(m_chestStoreItem != null)
        {
            m_chestStoreItem.OnClose();
        }

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
        
        base.Close();
    }
}
