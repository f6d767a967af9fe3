using System.Collections.Generic;
using GooglePlayBilling;
using MelriLor.Core;

namespace MelriLor.Store.IAP
{
    /// <summary>
    /// Store manager for Google Play, over the billing library. Purchases are reported as
    /// AndroidTransactions whose receipt is the purchase JSON; a purchase stays owned on the store
    /// until FinishTransaction consumes it (consumables) or acknowledges it (everything else).
    /// </summary>
    public class IAPManager_AndroidNative : IAPManager
    {
        private readonly string m_publicKey;

        /// <summary>
        /// The public key is handed to the billing library, which verifies purchase signatures
        /// with it.
        /// </summary>
        public IAPManager_AndroidNative(ProductCatalogue products, string publicKey) : base(products)
        {
            m_publicKey = publicKey;
        }

        /// <summary>
        /// Connects to the store. Once connected, purchases of consumables that were paid for but
        /// never consumed (the game stopped before granting them) are reported again as succeeded.
        /// </summary>
        public override void Init()
        {
            BillingClient.StartConnection(m_publicKey, OnSetupFinished);
        }

        private void OnSetupFinished(BillingResponseCode response)
        {
            StoreReady = (response == BillingResponseCode.OK);
            if (!StoreReady)
            {
                Log.Error("IAPManager_AndroidNative: billing setup failed - {0}", response);
                return;
            }

            BillingClient.QueryPurchases((BillingResponseCode code, List<PurchaseRecord> purchases) =>
            {
                if (code != BillingResponseCode.OK)
                {
                    return;
                }

                foreach (PurchaseRecord record in purchases)
                {
                    Transaction transaction = BuildTransaction(record, null);
                    if (transaction != null && transaction.Product.Consumable)
                    {
                        OnPurchaseSucceeded(transaction);
                    }
                }
            });
        }

        /// <summary>
        /// Asks the store for the listing of every identifier in the catalogue and keeps each one
        /// found as the Pricing of the matching Purchasing entries.
        /// </summary>
        public override void RequestInfoForProducts()
        {
            BillingClient.QuerySkuDetails(GetStoreIdentifiers(), (BillingResponseCode code, List<string> details) =>
            {
                if (code != BillingResponseCode.OK)
                {
                    OnProductInformationRequestFailed(code.ToString());
                    return;
                }

                List<Purchasing> purchasings = Catalogue.StoreIdentifiers;
                foreach (string json in details)
                {
                    var dictionary = JSON.Deserialise(json) as Dictionary<string, object>;
                    if (dictionary == null)
                    {
                        continue;
                    }

                    AndroidSkuInfo skuInfo = new AndroidSkuInfo(dictionary);
                    foreach (Purchasing purchasing in purchasings)
                    {
                        if (purchasing.ProductIdentifier == skuInfo.ProductId)
                        {
                            purchasing.Pricing = skuInfo;
                        }
                    }
                }

                OnProductInformationRequestSucceeded();
            });
        }

        /// <summary>
        /// Starts the store's purchase flow for the given option, or the product's current one when
        /// none is given. Returns false when there is nothing to buy on Google Play.
        /// </summary>
        public override bool PurchaseProduct(StoreProduct product, Purchasing purchasing)
        {
            if (purchasing == null)
            {
                purchasing = product.PurchaseInformation;
            }

            if (purchasing == null || string.IsNullOrEmpty(purchasing.ProductIdentifier))
            {
                OnPurchaseFailed("No Google Play identifier for " + product.Identifier);
                return false;
            }

            BillingClient.LaunchBillingFlow(purchasing.ProductIdentifier, (BillingResponseCode code, PurchaseRecord record) =>
            {
                if (code != BillingResponseCode.OK || record == null)
                {
                    OnPurchaseFailed(code.ToString());
                    return;
                }

                Transaction transaction = BuildTransaction(record, purchasing.Name);
                if (transaction == null)
                {
                    OnPurchaseFailed("Unreadable purchase for " + purchasing.ProductIdentifier);
                    return;
                }

                OnPurchaseSucceeded(transaction);
            });

            return true;
        }

        /// <summary>
        /// Reports every purchase the store still lists as owned, then signals completion.
        /// </summary>
        public override void RestorePurchases()
        {
            m_restoringPurchases = true;
            BillingClient.QueryPurchases((BillingResponseCode code, List<PurchaseRecord> purchases) =>
            {
                if (code != BillingResponseCode.OK)
                {
                    m_restoringPurchases = false;
                    OnRestorePurchasesFailed(code.ToString());
                    return;
                }

                foreach (PurchaseRecord record in purchases)
                {
                    Transaction transaction = BuildTransaction(record, null);
                    if (transaction != null)
                    {
                        OnPurchaseSucceeded(transaction);
                    }
                }

                m_restoringPurchases = false;
                OnRestorePurchasesFinished();
            });
        }

        /// <summary>
        /// Consumes a consumable's purchase so it can be bought again, or acknowledges any other,
        /// then reports the transaction finished. A transaction with no purchase token (a free
        /// product) is finished at once.
        /// </summary>
        public override void FinishTransaction(Transaction transaction)
        {
            AndroidTransaction androidTransaction = transaction as AndroidTransaction;
            if (androidTransaction == null || string.IsNullOrEmpty(androidTransaction.PurchaseToken))
            {
                OnPurchaseFinished(transaction);
                return;
            }

            System.Action<BillingResponseCode> onDone = (BillingResponseCode code) =>
            {
                if (code != BillingResponseCode.OK)
                {
                    Log.Error("IAPManager_AndroidNative: could not finish {0} - {1}", transaction.ProductIdentifier, code);
                }
                OnPurchaseFinished(transaction);
            };

            if (transaction.Product != null && transaction.Product.Consumable)
            {
                BillingClient.ConsumePurchase(androidTransaction.PurchaseToken, onDone);
            }
            else
            {
                BillingClient.AcknowledgePurchase(androidTransaction.PurchaseToken, onDone);
            }
        }

        /// <summary>
        /// Builds the transaction for a purchase record, or returns null when the JSON cannot be
        /// read or names no product of the catalogue. Without a bundle name, the name of the
        /// option whose identifier was bought is used.
        /// </summary>
        private Transaction BuildTransaction(PurchaseRecord record, string bundleName)
        {
            var dictionary = JSON.Deserialise(record.OriginalJson) as Dictionary<string, object>;
            if (dictionary == null)
            {
                return null;
            }

            AndroidPurchase purchase = new AndroidPurchase(dictionary, record.OriginalJson, record.Signature);
            StoreProduct product = Catalogue.GetProductFromPurchaseProductIdentifier(purchase.ProductId);
            if (product == null)
            {
                Log.Error("IAPManager_AndroidNative: purchase of unknown product {0}", purchase.ProductId);
                return null;
            }

            if (bundleName == null)
            {
                bundleName = Catalogue.GetBundleNameFromPurchaseProductIdentifier(purchase.ProductId);
            }

            return new AndroidTransaction.AndroidBuilder()
                .SetSignature(purchase.Signature)
                .SetPurchaseData(purchase.Json)
                .SetPurchaseToken(purchase.PurchaseToken)
                .SetProduct(product)
                .SetBundleName(bundleName)
                .SetReceipt(purchase.Json)
                .SetTransactionId(purchase.OrderId)
                .SetProductIdentifier(purchase.ProductId)
                .Build();
        }
    }
}
