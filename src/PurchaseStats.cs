using System;
using System.Collections.Generic;
using System.Linq;
using MelriLor;
using MelriLor.Store;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// Keeps per-product purchase records. Each record is one product, purchase option and price, with
/// one timestamp per purchase, and is used to derive the average spend.
/// </summary>
public class PurchaseStats : IInitialised, IProfileDelegate
{
    #region ProfileKeys

    /// <summary>
    /// This is what the Lifetime Stats use for determining their Dictionary of purchased product ID and count
    /// </summary>
    public const string PROFILE_KEY_OLD = "LifetimeStats.PurchaseStats";
    
    /// <summary>
    /// This is where all the purchase stats are stored as a List (with PurchaseInfo)
    /// </summary>
    public const string PROFILE_KEY = "LifetimeStats.ps";

    #endregion ProfileKeys

    private StoreManager m_storeManager;
    private PurchaseManager m_purchaseManager;

    private List<PurchaseInfo> m_purchaseStats = new List<PurchaseInfo>();
    private double m_averageSpendings;
    public double AverageSpendings => m_averageSpendings;
    public List<PurchaseInfo> Purchases => m_purchaseStats;

    public class PurchaseInfo
    {
        public string Identifier;                               //  Product Identifier
        public string PurchasingName;                           //  The corresponding purchase option (like "Premium", but also is sometimes "GemPack1")
        public double PurchaseCost;                             //  Determining how much it costed having this every time it's purchased is useful to track an average spending
        public List<double> PurchasedTimeStamps;

        /// <summary>
        /// Each purchase adds exactly one timestamp, so the count is derived from the list rather
        /// than stored.
        /// </summary>
        public int PurchaseCount => PurchasedTimeStamps.Count;
    }

    // Stats & Analytics Implementation

    public void Initialise()
    {
        this.m_storeManager = Singleton<StoreManager>.Instance;
        this.m_purchaseManager = ManagerCollection.Get<PurchaseManager>();
        // Static event: Shutdown has to unsubscribe, or the handler stays attached and keeps this
        // instance alive.
        PurchaseManager.TransactionCompleted += this.OnPurchaseMade;
    }

    public void Shutdown()
    {
        PurchaseManager.TransactionCompleted -= this.OnPurchaseMade;
    }

    public void RefreshAverageSpendings()
    {
        double average = 0.0;
        // With no records the average is 0, not NaN.
        if (m_purchaseStats.Count == 0)
        {
            m_averageSpendings = average;
            return;
        }
        
        int totalPurchases = 0;
        int purchaseStatsCount = m_purchaseStats.Count;
        for(int i = 0; i < purchaseStatsCount; ++i)
        {
            PurchaseInfo equalProductAndDefinition = m_purchaseStats[i] as PurchaseInfo;
            // Average weighted by count: 2 buys at 4.99 and 1 at 9.99 give (9.98 + 9.99) / 3 =
            // 6.66.
            average += (equalProductAndDefinition.PurchaseCost * equalProductAndDefinition.PurchaseCount);
            totalPurchases += equalProductAndDefinition.PurchaseCount;
        }
        
        // Max(1, ...) avoids dividing by zero when records exist but every one has no timestamps.
        m_averageSpendings = average / Mathf.Max(1, totalPurchases);
    }

    #region IProfileDelegate

    public string Id => GetType().Name;

    public void SaveProfile()
    {
        ListValue list = KeyValueStorage.GrabList(PROFILE_KEY);
        // The stored list is fully replaced on each save, one JSON string per record.
        list.BulkClear();
        
        foreach (PurchaseInfo purchaseInfo in m_purchaseStats)
        {
            list.BulkAdd(JsonUtility.ToJson(purchaseInfo));
        }
        
        list.FinishBulk();
    }

    public void LoadProfile()
    {
        //  NEW STATS
        m_purchaseStats.Clear();
        if (KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out ListValue statsList))
        {
            for (int i = 0; i < statsList.Count; i++)
            {
                // JsonUtility fills only serialisable public fields. A record saved without
                // timestamps loads with a null or empty list, and PurchaseCount then depends on
                // which.
                m_purchaseStats.Add(JsonUtility.FromJson<PurchaseInfo>((string)statsList[i]));
            }
        }

        //  OLD STATS
        if (KeyValueStorage.TryGetKeyValue(PROFILE_KEY_OLD, out DictionaryValue dictionary))
        {
            foreach (var kvp in dictionary)
            {
                var key = kvp.Key;
                // The old format stored a product name with a count. The count is read but never
                // used: each entry adds just one timestamp.
                var value = (int) kvp.Value;
                
                //  Attempt to find the product with the corresponding name in order to create a better stat about this (with the new, default button stat data)
                for(int i = 0, catalogueProductCount = m_storeManager.Catalogue.Products.Count; i < catalogueProductCount; i++)
                {
                    var product = m_storeManager.Catalogue.Products[i];
                    if (product.name == key)
                    {
                        //  Found the product, add it to the list with a potentially lower than actual cost (as Def buttons might have no cost).
                        bool foundCorrectTransaction = false;
                        for(int j = 0, performPurchaseStatsCount = m_purchaseStats.Count; j < performPurchaseStatsCount; j++)
                        {
                            if (Compare(m_purchaseStats[j], product, product.DefaultPurchaseInformation))
                            {
                                //  we use UnixEpoch instead of "UNKNOWN" string to not have to include the two string lists in the string deduplication.
                                m_purchaseStats[j].PurchasedTimeStamps.Add(DKCTime.ToTimestamp(DKCTime.UnixEpoch));
                                foundCorrectTransaction = true;
                                break;
                            } 
                        }
                        
                        if (!foundCorrectTransaction)
                        {
                            // A new migrated record gets the current time, not the epoch, and its
                            // price comes from the product's default purchase option.
                            PurchaseInfo info = CreatePurchaseInfo(product, product.DefaultPurchaseInformation, useDatabaseValues: true);
                            m_purchaseStats.Add(info);
                        }
                        break;
                    }
                }
            }
        }

        RefreshAverageSpendings();
    }

    public void PostLoadProfile()
    {
    }

    #endregion IProfileDelegate

    #region Event
    private void OnPurchaseMade(StoreProduct product, Purchasing purchasing)
    {
        bool added = false;
        foreach (PurchaseInfo info in m_purchaseStats)
        {
            // No break here: a purchase adds a timestamp to every matching record, so duplicate
            // records would each count it.
            if (Compare(info, product, purchasing))
            {
                info.PurchasedTimeStamps.Add(DKCTime.UtcNowTimestamp);
                added = true;
            }
        }
                
        if (!added)
        {
            //  We need a new PurchaseStats Info to store this.
            PurchaseInfo newPurchase = CreatePurchaseInfo(product, purchasing);
            m_purchaseStats.Add(newPurchase);
            added = true;
        }

        if (added)
        {
            Profile.Instance.QueueSave(this);
        }
        
        RefreshAverageSpendings();
    }

    #endregion Event

    #region Helpers
    private PurchaseInfo CreatePurchaseInfo(StoreProduct product, Purchasing purchasing, bool useDatabaseValues = false)
    {
        PurchaseInfo info = new PurchaseInfo();
        
        info.Identifier = product.Identifier;
        info.PurchasingName = purchasing.Name;
        info.PurchasedTimeStamps = new List<double> {DKCTime.UtcNowTimestamp};
        // The price is looked up once when the record is created. A later price change produces a
        // separate record, because Compare also matches on price.
        info.PurchaseCost = GetPrice(product, purchasing);
        
        return info;
    }

    public static double GetPrice(StoreProduct product, Purchasing purchasing)
    {
        // A null purchasing falls back to the product's default option. When no pricing can be
        // found, this logs an error and returns 0.
        purchasing = purchasing ?? product.DefaultPurchaseInformation;
        var validPurchasingPricing = purchasing != null && purchasing.Pricing != null;
        if (validPurchasingPricing)
        {
            try
            {
                // Parsed with the invariant culture, so the price has to use '.' as its decimal
                // separator; any other format is logged and gives 0.
                var price = double.Parse(purchasing.Pricing.GetPrice().ToString(), System.Globalization.CultureInfo.InvariantCulture);
                return price;
            }
            catch (FormatException e)
            {
                DKCLog.Error("Could not format this price properly: {0}\nError: {1}", purchasing.Pricing.GetPrice().ToString(), e.Message);
            }
        }
        
        var purchasingName = purchasing != null ? purchasing.Name : "null";
        DKCLog.Error("Could not find IAPStoreDefinition for StoreProduct {0}.{1}", product.Identifier, purchasingName);
        return 0;
    }

    private bool Compare(PurchaseInfo info, StoreProduct product, Purchasing purchasing)
    {
        double price = GetPrice(product, purchasing);
        
        // Prices are compared for exact double equality. This throws if purchasing is null, even
        // though GetPrice handles null.
        return (info.Identifier == product.Identifier && info.PurchasingName == purchasing.Name && price == info.PurchaseCost);
    }

    #endregion Helpers

}
