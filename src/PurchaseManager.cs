using System;
using System.Collections;
using System.Collections.Generic;

using Clicker.Core;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;

using UnityEngine;

/// <summary>
/// The game's side of real-money purchases: starts a purchase through the StoreManager, grants what
/// was bought once the store reports it paid (a chest, a reward or a subscription), then finishes
/// the transaction. Also remembers where the store screens should scroll to next.
/// </summary>
public class PurchaseManager : MonoBehaviour, IInitialised, IDataLoadable, IProfileDelegate
{
    /// <summary>
    /// Sections of the store popup it can scroll to; Top is the default.
    /// </summary>
    public enum StorePosition
    {
        Top,
        Gems,
        Gold,
        Investment,
        MonthlyCard
    }

    /// <summary>
    /// Sections of the PvP hub it can scroll to. Top is the hub's resting position, so it is the
    /// same as None: nothing queued.
    /// </summary>
    public enum PVPHubPosition
    {
        None,
        Top = None,
        Keys
    }

    /// <summary>
    /// A purchase the player started, waiting for the store's answer.
    /// </summary>
    private class PendingPurchase
    {
        public StoreProduct Product;
        public Chest Chest;
        public RewardDefinition Reward;
        public string SuccessStringId;
        public string Origin;
    }

    /// <summary>
    /// Raised when the store has reported a purchase paid, before its contents are granted.
    /// </summary>
    public static event Action<StoreProduct, Chest, RewardDefinition> PurchaseSucceeded;

    /// <summary>
    /// Raised once the contents of a paid purchase have been granted.
    /// </summary>
    public static event Action<StoreProduct, Chest, RewardDefinition> PurchaseAwarded;

    /// <summary>
    /// Raised once per granted purchase with the purchase option that was bought.
    /// </summary>
    public static event Action<StoreProduct, Purchasing> TransactionCompleted;

    private const string DISCOUNT_LADDER_KEY = "PurchaseManager.DiscountLadderIndex";
    private const string GEM_PACK_PREFIX = "GemPack";
    private const string DISCOUNT_SUFFIX = "Discount";

    private GemToGoldDatabase m_gemToGoldDatabase;
    private IAPStoreDatabase m_iapStoreDatabase;

    private PendingPurchase m_pending;
    /// <summary>
    /// Paid consumables the player did not start this session (the game stopped before granting
    /// them); granted by FixIncompletedTransactions.
    /// </summary>
    private List<Transaction> m_incompleteTransactions = new List<Transaction>();

    private int m_discountLadderIndex;
    private StorePosition m_queuedStoreState = StorePosition.Top;
    private PVPHubPosition m_queuedPvpStoreState = PVPHubPosition.None;

    public ProductCatalogue Catalogue
    {
        get { return Singleton<StoreManager>.Instance.Catalogue; }
    }

    public GemToGoldDatabase GemToGoldDatabase
    {
        get { return m_gemToGoldDatabase; }
    }

    /// <summary>
    /// How many discounted gem packs have been bought: the store offers pack index + 1 at a
    /// discount, and none once the index passes the last pack.
    /// </summary>
    public int DiscoutLadderIndex
    {
        get { return m_discountLadderIndex; }
    }

    /// <summary>
    /// True from the start of a purchase until the store answers; no other purchase starts
    /// meanwhile.
    /// </summary>
    public bool IsProcessingTransaction
    {
        get { return m_pending != null; }
    }

    public StorePosition QueuedStoreState
    {
        get { return m_queuedStoreState; }
    }

    public PVPHubPosition QueuedPvpStoreState
    {
        get { return m_queuedPvpStoreState; }
    }

    #region IInitialised

    public void Initialise()
    {
        StoreManager.PurchaseSucceeded += OnStorePurchaseSucceeded;
        StoreManager.PurchaseFailed += OnStorePurchaseFailed;
    }

    public void Shutdown()
    {
        StoreManager.PurchaseSucceeded -= OnStorePurchaseSucceeded;
        StoreManager.PurchaseFailed -= OnStorePurchaseFailed;
    }

    #endregion

    #region IDataLoadable

    public void LoadData(IDataLoader loader)
    {
        loader.Load<GemToGoldDatabase>(GemToGoldDatabase.ResourcesDataFile, ref m_gemToGoldDatabase);
        loader.Load<IAPStoreDatabase>(IAPStoreDatabase.ResourcesDataFile, ref m_iapStoreDatabase);
    }

    #endregion

    public void SetQueueScoreState(StorePosition position)
    {
        m_queuedStoreState = position;
    }

    public void SetQueuePvpScoreState(PVPHubPosition position)
    {
        m_queuedPvpStoreState = position;
    }

    public bool TryGetProduct(string identifier, out StoreProduct product)
    {
        return Catalogue.TryGetProduct(identifier, out product);
    }

    /// <summary>
    /// Buys the product's current option; what it grants is worked out from the product.
    /// </summary>
    public void PurchaseProduct(StoreProduct product)
    {
        StartPurchase(product, null, null, null, null, null, false);
    }

    /// <summary>
    /// Buys a product that grants a reward. A null reward is looked up from the product. A
    /// deferred purchase continues the one the App Store started instead of starting a new one.
    /// </summary>
    public void PurchaseProductWithReward(StoreProduct product, RewardDefinition reward, string successStringId, string origin, bool deferred = false)
    {
        StartPurchase(product, null, null, reward, successStringId, origin, deferred);
    }

    /// <summary>
    /// Buys a product that grants a chest, through the purchase option named bundleName (the
    /// product's current option when null). A null chest is looked up from the product.
    /// </summary>
    public void PurchaseProductWithChest(StoreProduct product, Chest chest, string bundleName, string origin, bool deferred = false)
    {
        StartPurchase(product, string.IsNullOrEmpty(bundleName) ? null : product.GetPurchasingByName(bundleName), chest, null, null, origin, deferred);
    }

    private void StartPurchase(StoreProduct product, Purchasing purchasing, Chest chest, RewardDefinition reward, string successStringId, string origin, bool deferred)
    {
        if (product == null || IsProcessingTransaction)
        {
            return;
        }

        m_pending = new PendingPurchase
        {
            Product = product,
            Chest = chest,
            Reward = reward,
            SuccessStringId = successStringId,
            Origin = origin,
        };

        StoreManager storeManager = Singleton<StoreManager>.Instance;
        bool started;
        if (deferred)
        {
            started = storeManager.CanContinueAppStorePurchase();
            if (started)
            {
                storeManager.ContinueAppStorePurchase();
            }
        }
        else
        {
            started = storeManager.PurchaseProduct(product, purchasing);
        }

        // The store may already have answered inside the call; only a request that never started
        // is dropped here.
        if (!started && m_pending != null && m_pending.Product == product)
        {
            m_pending = null;
        }
    }

    /// <summary>
    /// Grants every paid consumable that was left ungranted, with the contents looked up from its
    /// product.
    /// </summary>
    public void FixIncompletedTransactions()
    {
        List<Transaction> transactions = new List<Transaction>(m_incompleteTransactions);
        m_incompleteTransactions.Clear();
        for (int i = 0; i < transactions.Count; ++i)
        {
            Award(transactions[i], null, null, null, null);
        }
    }

    /// <summary>
    /// The chest a product grants: its "chest_id" property, else the chest of its row in the IAP
    /// store database. False when there is none or it cannot be built.
    /// </summary>
    public static bool LoadChestFromProduct(StoreProduct product, out Chest chest)
    {
        chest = null;
        if (product == null)
        {
            return false;
        }

        string chestId;
        if (!product.Properties.TryGetValue("chest_id", out chestId) || string.IsNullOrEmpty(chestId))
        {
            IAPStoreDefinition definition = ManagerCollection.Get<PurchaseManager>().GetStoreDefinition(product);
            chestId = (definition != null) ? definition.ChestId : null;
        }

        if (string.IsNullOrEmpty(chestId))
        {
            return false;
        }

        chest = ManagerCollection.Get<ChestManager>().MakeChest(chestId);
        return chest != null;
    }

    /// <summary>
    /// The reward a product grants, from its row in the IAP store database. False when there is
    /// none.
    /// </summary>
    public static bool LoadRewardFromProduct(StoreProduct product, out RewardDefinition reward)
    {
        reward = null;
        if (product == null)
        {
            return false;
        }

        IAPStoreDefinition definition = ManagerCollection.Get<PurchaseManager>().GetStoreDefinition(product);
        if (definition == null || string.IsNullOrEmpty(definition.RewardId))
        {
            return false;
        }

        reward = ManagerCollection.Get<RewardManager>().FindReward(definition.RewardId);
        return reward != null;
    }

    /// <summary>
    /// The database row for the product's current purchase option (its default when there is
    /// none current), or null.
    /// </summary>
    private IAPStoreDefinition GetStoreDefinition(StoreProduct product)
    {
        Purchasing purchasing = product.PurchaseInformation ?? product.DefaultPurchaseInformation;
        if (m_iapStoreDatabase == null || purchasing == null || purchasing.Name == null)
        {
            return null;
        }

        return m_iapStoreDatabase.GetDefinitionFromIdentifiers(product.Identifier, purchasing.Name);
    }

    private void OnStorePurchaseFailed(string error)
    {
        m_pending = null;
    }

    /// <summary>
    /// The player's own purchase is granted at once. Anything else the store reports is left
    /// over from earlier: an owned subscription is refreshed, a paid consumable waits for
    /// FixIncompletedTransactions, and any other owned product is only finished.
    /// </summary>
    private void OnStorePurchaseSucceeded(Transaction transaction)
    {
        StoreProduct product = transaction.Product;
        if (m_pending != null && m_pending.Product == product)
        {
            PendingPurchase pending = m_pending;
            m_pending = null;
            Award(transaction, pending.Chest, pending.Reward, pending.SuccessStringId, pending.Origin);
        }
        else if (product.Subscription)
        {
            AddSubscription(transaction);
            Singleton<StoreManager>.Instance.FinishTransaction(transaction);
        }
        else if (product.Consumable)
        {
            // The store reports an ungranted purchase again on every query until it is consumed,
            // so it is queued once.
            if (!m_incompleteTransactions.Exists(queued => queued.TransactionId == transaction.TransactionId))
            {
                m_incompleteTransactions.Add(transaction);
            }
        }
        else
        {
            Singleton<StoreManager>.Instance.FinishTransaction(transaction);
        }
    }

    /// <summary>
    /// Grants a paid purchase, then finishes it with the store. Without a chest or reward, they
    /// are looked up from the product.
    /// </summary>
    private void Award(Transaction transaction, Chest chest, RewardDefinition reward, string successStringId, string origin)
    {
        StoreProduct product = transaction.Product;
        if (chest == null && reward == null && !LoadChestFromProduct(product, out chest))
        {
            LoadRewardFromProduct(product, out reward);
        }

        DKCLog.Log("PurchaseManager: granting {0}", product.Identifier);
        EconomyTracking.LastIAPId = product.Identifier;

        if (product.Subscription)
        {
            AddSubscription(transaction);
        }

        if (product.Identifier.StartsWith(GEM_PACK_PREFIX) && product.Identifier.EndsWith(DISCOUNT_SUFFIX))
        {
            m_discountLadderIndex++;
            SingletonInstance<Profile>.Instance.QueueSave(this);
        }

        if (product.Category == "LimitedTimeOfferEvent" || product.Category == "LimitedOffer")
        {
            ManagerCollection.Get<LimitedTimeOfferManager>().MarkOfferWithProductIdAsPurchased(product.Identifier, transaction.BundleName);
        }

        if (PurchaseSucceeded != null)
        {
            PurchaseSucceeded(product, chest, reward);
        }

        if (reward != null)
        {
            ManagerCollection.Get<RewardManager>().ApplyReward(reward, MultiplierTypes.OnlineSpellOrTrophy, EconomyTracking.Context.IAP);
        }

        if (chest != null)
        {
            ManagerCollection.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.IAP);
        }

        string lteId = (chest != null && chest.Offer != null) ? chest.Offer.EventID : null;
        Tracking.TrackPurchaseAnalytics(transaction, transaction.BundleName, lteId, origin, product.Subscription ? "1" : null);

        Singleton<StoreManager>.Instance.FinishTransaction(transaction);

        if (PurchaseAwarded != null)
        {
            PurchaseAwarded(product, chest, reward);
        }

        if (TransactionCompleted != null)
        {
            Purchasing purchasing = product.GetPurchasingByName(transaction.BundleName) ?? product.PurchaseInformation;
            TransactionCompleted(product, purchasing);
        }

        if (!string.IsNullOrEmpty(successStringId))
        {
            StartCoroutine(ShowSuccessMessage(product, successStringId));
        }
    }

    /// <summary>
    /// Starts (or renews) the subscription bought in this transaction. Its term starts at the
    /// store's purchase time, or now for a purchase without a store receipt.
    /// </summary>
    private void AddSubscription(Transaction transaction)
    {
        DateTime startTime = DKCTime.UtcNow;
        AndroidTransaction androidTransaction = transaction as AndroidTransaction;
        if (androidTransaction != null)
        {
            var dictionary = JSON.Deserialise(androidTransaction.PurchaseData) as Dictionary<string, object>;
            if (dictionary != null)
            {
                AndroidPurchase purchase = new AndroidPurchase(dictionary, androidTransaction.PurchaseData, androidTransaction.Signature);
                startTime = DKCTime.UnixEpoch.AddMilliseconds(purchase.PurchaseTime);
            }
        }

        Subscription subscription = Subscription.ConstructFromPurchase(transaction.Product.Identifier, transaction.Receipt, startTime);
        ManagerCollection.Get<SubscriptionManager>().AddSubscription(subscription);
    }

    private IEnumerator ShowSuccessMessage(StoreProduct product, string messageKey)
    {
        string titleKey;
        product.Properties.TryGetValue("key", out titleKey);

        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.ErrorMessage));
        GenericErrorPopup popup = sceneManager.GetCurrentPopup<GenericErrorPopup>();
        if (popup != null)
        {
            popup.Populate(titleKey ?? string.Empty, messageKey, GenericErrorPopup.Options.Continue);
            yield return popup.WaitForClose();
        }
    }

    #region IProfileDelegate

    public string Id
    {
        get { return GetType().Name; }
    }

    public void SaveProfile()
    {
        KeyValueStorage.SetValue(DISCOUNT_LADDER_KEY, m_discountLadderIndex);
    }

    public void LoadProfile()
    {
        m_discountLadderIndex = (int)KeyValueStorage.GetValue(DISCOUNT_LADDER_KEY, 0);
    }

    public void PostLoadProfile()
    {
    }

    #endregion
}
