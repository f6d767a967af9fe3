using System;
using System.Collections;

using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;

/// <summary>
/// One store subscription: its receipt, the term it is paid up to, and the three spell effects it
/// runs while active. Timestamps are whole seconds since the Unix epoch.
/// </summary>
public class Subscription
{
    /// <summary>
    /// Length of one paid term.
    /// </summary>
    private const int TERM_MONTHS = 1;

    private SubscriptionDefinition m_definition;
    /// <summary>
    /// Always three slots, filled in the constructor, so Stop, UpdateTime and AddTime can call into
    /// every slot without null checks.
    /// </summary>
    private ISpell[] m_spell = new ISpell[3];

    private Subscription()
    {
        m_spell[0] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
        m_spell[1] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
        m_spell[2] = SpellFactory.CreateFromDefinitionID(null, string.Empty);
    }

    public string ProductID { get; private set; }

    /// <summary>
    /// The store's receipt for the purchase; empty for a subscription that was not bought through
    /// a store, which is never rechecked.
    /// </summary>
    public string Receipt { get; private set; }

    public DateTime StartTime { get; private set; }

    public DateTime ExpiryTime { get; private set; }

    public long StartTimeStamp
    {
        get { return ToTimeStamp(StartTime); }
    }

    /// <summary>
    /// The time up to which the subscription's effects have been run. AddTime never runs them for
    /// longer than has passed since this time.
    /// </summary>
    public long ProcessedTimeStamp { get; set; }

    /// <summary>
    /// Set when a renewal check failed but the subscription keeps running until the session
    /// ends; the next AddTime clears it.
    /// </summary>
    public bool LastForSession { get; set; }

    /// <summary>
    /// A term started at startTime and renewed every month: it is paid up to the first month
    /// boundary after now. Example: started 10 Jan, now 25 Feb, expires 10 Mar.
    /// </summary>
    public static Subscription ConstructFromPurchase(string productID, string receipt, DateTime startTime)
    {
        DateTime now = CurrentTime();
        DateTime expiry = startTime.AddMonths(TERM_MONTHS);
        while (expiry <= now)
        {
            expiry = expiry.AddMonths(TERM_MONTHS);
        }

        Subscription subscription = new Subscription
        {
            ProductID = productID,
            Receipt = receipt ?? string.Empty,
            StartTime = startTime,
            ExpiryTime = expiry,
        };
        subscription.ProcessedTimeStamp = subscription.StartTimeStamp;
        return subscription;
    }

    /// <summary>
    /// Rebuilds the subscription saved under this product id; with nothing saved it has an empty
    /// receipt and has already expired.
    /// </summary>
    public static Subscription ConstructFromProfile(string productID)
    {
        Subscription subscription = new Subscription
        {
            ProductID = productID,
        };

        DictionaryValue dict;
        KeyValueStorage.TryGetKeyValue(ProfileKey(productID), out dict);
        subscription.Receipt = dict.SafeGet("receipt", string.Empty);
        subscription.StartTime = dict.SafeGet("startTime", DKCTime.UnixEpoch);
        subscription.ExpiryTime = dict.SafeGet("expiryTime", DKCTime.UnixEpoch);
        subscription.ProcessedTimeStamp = dict.SafeGet<long>("processedTimeStamp", subscription.StartTimeStamp);
        return subscription;
    }

    public bool IsActive()
    {
        return LastForSession || CurrentTime() < ExpiryTime;
    }

    /// <summary>
    /// Asks the store for the purchases it still holds; a renewed subscription comes back through
    /// the purchase flow and replaces this one in the SubscriptionManager. The routine waits for
    /// the store to be ready and ends when the store has answered.
    /// </summary>
    public IEnumerator AttemptToReverify()
    {
        StoreManager storeManager = Singleton<StoreManager>.Instance;
        while (!storeManager.StoreReady)
        {
            yield return null;
        }

        if (!storeManager.RestoringPurchases)
        {
            storeManager.RestorePurchases();
        }

        while (storeManager.RestoringPurchases)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Looks the definition up once, through the product's "sub_id" property; a missing product or
    /// property falls back to the id "UNDEFINED".
    /// </summary>
    private void CacheDefinition(SubscriptionDatabase database)
    {
        if (m_definition == null)
        {
            StoreProduct storeProduct;
            ManagerCollection.Get<PurchaseManager>().Catalogue.TryGetProduct(ProductID, out storeProduct);

            string subscriptionId = null;
            if (storeProduct != null)
            {
                storeProduct.Properties.TryGetValue("sub_id", out subscriptionId);
            }

            if (subscriptionId == null)
            {
                subscriptionId = "UNDEFINED";
            }
            m_definition = database.GetDefinitionByStringId(subscriptionId, true);
        }
    }

    public void Cast(SubscriptionDatabase database, ISpellCaster caster)
    {
        // Stops whatever is running first, so recasting never leaves earlier effects alive.
        Stop();

        CacheDefinition(database);
        if (m_definition != null)
        {
            m_spell[0] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId1);
            m_spell[1] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId2);
            m_spell[2] = SpellFactory.CreateFromDefinitionID(caster, m_definition.SpellId3);
        }
        else
        {
            m_spell[0] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
            m_spell[1] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
            m_spell[2] = SpellFactory.CreateFromDefinitionID(caster, string.Empty);
            DKCLog.Error(string.Format("Subscription: No spell definition found for product '{0}'", ProductID));
        }

        DKCLog.Debug(string.Format("Subscription: Casting {0}", ProductID));
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].OnTimer();
        }
    }

    public void Stop()
    {
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].StopAllEffects();
        }
    }

    public void UpdateTime(double deltaTime)
    {
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].UpdateTime(deltaTime);
        }
        for (int i = 0; i < m_spell.Length; ++i)
        {
            m_spell[i].OnTimer();
        }
        ProcessedTimeStamp = ToTimeStamp(CurrentTime());
    }

    /// <summary>
    /// Runs the effects for time spent away, but never for longer than has passed since
    /// ProcessedTimeStamp, so time already processed (for example by the subscription this one
    /// replaced) is not run twice.
    /// </summary>
    public void AddTime(double deltaTime)
    {
        long now = ToTimeStamp(CurrentTime());
        double time = Math.Min(deltaTime, Math.Max(0L, now - ProcessedTimeStamp));
        foreach (ISpell spell in m_spell)
        {
            spell.AddTime(time);
        }
        foreach (ISpell spell in m_spell)
        {
            spell.OnTimer();
        }
        ProcessedTimeStamp = now;
    }

    // == PROFILE CONTROL ==
    public void SaveProfile()
    {
        DictionaryValue dict = KeyValueStorage.GrabDictionary(ProfileKey(ProductID));
        dict.BulkClear();
        dict.BulkSet("receipt", Receipt);
        dict.BulkSet("startTime", StartTime);
        dict.BulkSet("expiryTime", ExpiryTime);
        dict.BulkSet("processedTimeStamp", ProcessedTimeStamp);
        dict.FinishBulk();
    }

    public static void ClearProfile(string productID)
    {
        DictionaryValue dict;
        if (KeyValueStorage.TryGetKeyValue(ProfileKey(productID), out dict))
        {
            dict.Clear();
        }
    }

    private static string ProfileKey(string productID)
    {
        return "subs:sub:" + productID;
    }
    // == END OF PROFILE CONTROL ==

    /// <summary>
    /// Server time when it can be trusted, device UTC time otherwise.
    /// </summary>
    private static DateTime CurrentTime()
    {
        return DKCTime.ShouldTrustServerTime() ? DKCTime.GetCurrentServerTime() : DKCTime.UtcNow;
    }

    private static long ToTimeStamp(DateTime time)
    {
        return (long)(time - DKCTime.UnixEpoch).TotalSeconds;
    }
}
