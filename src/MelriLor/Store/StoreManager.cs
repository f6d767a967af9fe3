using MelriLor.Core;
using MelriLor.Store.IAP;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.Store
{
    public class StoreManager : Singleton<StoreManager>
    {
        public ProductCatalogue Catalogue;

        private IAPManager m_iapManager;
        private Coroutine m_saleUpdater;
        private bool m_waitingOnCatalogue;
        private bool m_restoringPurchases;
        public string AndroidStoreKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        private Dictionary<string, SaleInformation> m_activeSales = new Dictionary<string, SaleInformation>();

        public List<string> PromotedProductOrder { get; private set; }
        public List<PromotedProductVisibility> PromotedProductVisibilityList { get; private set; }

        /// <summary>
        /// Find the visibility of a specific Promoted Product from the cached copies.
        /// </summary>
        /// <param name="productId">Unique product identifier.</param>
        public PromotedProductVisibility GetPromotedProductVisibility(string productId)
        {
            for (int i = 0; i < PromotedProductVisibilityList.Count; i++)
            {
                if (PromotedProductVisibilityList[i].ProductId == productId)
                {
                    return PromotedProductVisibilityList[i];
                }
            }
            return new PromotedProductVisibility(productId, PromotedProductVisibility.PRODUCT_UNKNOWN_VISIBILITY);
        }

        public static StoreType Store
        {
            get
            {
                #if UNITY_IOS
                return StoreType.AppStore;
                #else
                return StoreType.GooglePlay;
                #endif
            }
        }

        public bool StoreReady
        {
            get
            {
                return m_iapManager.StoreReady;
            }
        }

        public bool RestoringPurchases
        {
            get
            {
                return m_restoringPurchases || m_iapManager.RestoringPurchases;
            }
        }

        public void Start()
        {
            PromotedProductOrder = new List<string>();
            PromotedProductVisibilityList = new List<PromotedProductVisibility>();

            #if UNITY_IPHONE
            m_iapManager = new IAPManager_IOSNative(Catalogue);
            #else
            m_iapManager = new IAPManager_AndroidNative(Catalogue, AndroidStoreKey);
            #endif

            m_waitingOnCatalogue = true;
            Catalogue = (ProductCatalogue)Instantiate(Catalogue);
            m_iapManager.Catalogue = Catalogue;
            Catalogue.CatalogueUpdated += OnCatalogueUpdated;
            Catalogue.CatalogueUpdateFailed += OnCatalogueUpdateFailed;
            Catalogue.Start();

            m_iapManager.ProductInformationRequestSucceeded += OnProductInfoReceived;
            m_iapManager.ProductInformationRequestFailed += OnProductInfoRequestFailed;
            m_iapManager.PurchaseSucceeded += OnPurchaseSucceeded;
            m_iapManager.PurchaseFinished += OnPurchaseFinished;

            m_iapManager.PurchaseFailed += OnPurchaseFailed;
            m_iapManager.RestorePurchasesFailed += OnRestorePurchasesFailed;
            m_iapManager.RestorePurchasesFinished += OnRestorePurchasesFinished;
            m_iapManager.Init();
        }

        public Boolean PurchaseProduct(StoreProduct product, Purchasing purchasing)
        {
            if (product == null)
            {
                return false;
            }

            if (!product.Enabled)
            {
                return false;
            }

            if (product.PurchaseInformation != null)
            {
                return m_iapManager.PurchaseProduct(product, purchasing);
            }

            // Free giveway, skip validation
            OnPurchaseSucceeded(new Transaction.Builder().SetProduct(product).Build());
            return true;
        }

        public void RestorePurchases()
        {
            m_restoringPurchases = true;
            m_iapManager.RestorePurchases();
        }

        public void FinishTransaction(Transaction transaction)
        {
            Log.Debug("StoreManager: Transaction Finished - " + transaction.Product);
            m_iapManager.FinishTransaction(transaction);
        }

        private void OnProductInfoReceived()
        {
            if (StoreUpdated != null)
            {
                StoreUpdated();
            }
        }

        private void OnProductInfoRequestFailed(string error)
        {
            Log.Error("StoreManager: OnProductInfoRequestFailed() error: " + error);
        }

        private void OnPurchaseSucceeded(Transaction transaction)
        {
            Log.Debug("StoreManager: Purchase Succeeded - " + transaction.Product);
            transaction.Product.OnPurchased(transaction);

            if (PurchaseSucceeded != null)
            {
                PurchaseSucceeded(transaction);

            }
        }

        public void OnPurchaseFinished(Transaction transaction)
        {
            Log.Debug("StoreManager: Purchase Finished - " + transaction.Product);

            if (PurchaseFinished != null)
            {
                PurchaseFinished(transaction);
            }
        }

        private void OnPurchaseFailed(string error)
        {
            Log.Debug("StoreManager: Purchase failed - " + error);

            if (PurchaseFailed != null)
            {
                PurchaseFailed(error);
            }
        }

        public void OnRestorePurchasesFailed(string error)
        {
            Log.Debug("StoreManager: Restore Purchase failed - " + error);
            m_restoringPurchases = false;

            if (RestorePurchasesFailed != null)
            {

                RestorePurchasesFailed(error);

            }
        }

        private void OnRestorePurchasesFinished()
        {
            Log.Debug("StoreManager: Restore purchases finished");
            m_restoringPurchases = false;

            if (RestorePurchasesFinished != null)
            {
                RestorePurchasesFinished();
            }
        }

        public void UpdateCatalogue(bool forceUpdate)
        {
            DKCLog.Log("RemoteConfigLoading | UpdateCatalogue");
            Catalogue.UpdateCatalogue(forceUpdate);
        }

        private void OnCatalogueUpdateFailed()
        {
            if (m_waitingOnCatalogue)
            {
                OnCatalogueUpdated();
            }
        }

        private void OnCatalogueUpdated()
        {
            List<SaleInformation> sales = new List<SaleInformation>(m_activeSales.Values);
            foreach (SaleInformation sale in sales)
            {
                EnableSale(sale);
            }

            StartCoroutine(RequestInfoForProducts());
            m_waitingOnCatalogue = false;
        }

        protected IEnumerator RequestInfoForProducts()
        {
            WaitForFixedUpdate wait = new WaitForFixedUpdate();
            while (!m_iapManager.StoreReady)
            {
                yield return wait;
            }

            m_iapManager.RequestInfoForProducts();
        }

        private IEnumerator UpdateSales()
        {
            while (m_activeSales.Count > 0)
            {
                List<SaleInformation> expired = new List<SaleInformation>();
                DateTime now = DateTime.UtcNow;
                foreach (KeyValuePair<string, SaleInformation> entry in m_activeSales)
                {
                    if (now > entry.Value.Expires)
                    {
                        expired.Add(entry.Value);
                    }
                }

                foreach (SaleInformation sale in expired)
                {
                    DisableSale(sale);
                }

                yield return new WaitForSeconds(60f);
            }
        }

        public void DisableSale(SaleInformation sale)
        {
            foreach (string productId in sale.ProductsIdentifiers)
            {
                StoreProduct product = Catalogue[productId];
                if (product == null)
                {
                    continue;
                }

                if (product.Sale == sale)
                {
                    product.Sale = null;
                }

                if (ProductSaleUpdated != null)
                {
                    ProductSaleUpdated(product, false);
                }
            }

            m_activeSales.Remove(sale.Name);
            if (m_activeSales.Count == 0)
            {
                if (m_saleUpdater != null)
                {
                    StopCoroutine(m_saleUpdater);
                    m_saleUpdater = null;
                }
            }
            else
            {
                List<SaleInformation> remaining = new List<SaleInformation>(m_activeSales.Values);
                foreach (SaleInformation remainingSale in remaining)
                {
                    EnableSale(remainingSale);
                }
            }
        }

        public void EnableSale(SaleInformation sale)
        {
            Log.Debug("StoreManager: Enabling Sale - {0}", sale.Name);
            foreach (string productId in sale.ProductsIdentifiers)
            {
                StoreProduct product = Catalogue[productId];
                if (product == null)
                {
                    continue;
                }

                if (product.Sale == null || product.Sale.Priority < sale.Priority)
                {
                    product.Sale = sale;

                    if (ProductSaleUpdated != null)
                    {
                        ProductSaleUpdated(product, true);
                    }
                }
            }

            m_activeSales[sale.Name] = sale;
            if (m_saleUpdater == null)
            {
                m_saleUpdater = StartCoroutine(UpdateSales());
            }
        }
        /// <summary>
        /// Fetches the Promoted Product Visibility.
        /// </summary>
        /// <param name="productId">Product identifier</param>
        public void FetchProductVisibility(string productId)
        {
            m_iapManager.FetchPromotedProductVisibility(productId);
        }

        public void FetchPromotedProductsOrder()
        {
            PromotedProductOrder.Clear();
            m_iapManager.FetchPromotedProductOrder();
        }

        /// <summary>
        /// Update the Promoted Product Visibility.
        /// </summary>
        public void UpdatePromotedProductVisibility(PromotedProductVisibility visib)
        {
            m_iapManager.UpdatePromotedProductVisibility(visib);
        }

        /// <summary>
        /// Updates the App Store ordering of the products.
        /// </summary>
        /// <param name="productIds">A list of product identifiers.</param>
        public void UpdatePromotedProductsOrder(List<string> productIds)
        {
            PromotedProductOrder.Clear();
            m_iapManager.UpdatePromotedProductOrder(productIds);
        }

        private void OnUpdatePromotedProductVisibilitySuccess(PromotedProductVisibility visib)
        {
            if (UpdatePromotedProductVisibilitySuccess != null)
            {
                UpdatePromotedProductVisibilitySuccess(visib);
            }
        }

        private void OnUpdatePromotedProductVisibilityFail()
        {
            if (UpdatePromotedProductVisibilityFail != null)
            {
                UpdatePromotedProductVisibilityFail();
            }
        }

        private void OnFetchPromotedProductVisibilitySuccess(PromotedProductVisibility visib)
        {
            if (FetchPromotedProductVisibilitySuccess != null)
            {
                FetchPromotedProductVisibilitySuccess(visib);
            }
        }

        private void OnFetchPromotedProductVisibilityFail()
        {
            if (FetchPromotedProductVisibilityFail != null)
            {
                FetchPromotedProductVisibilityFail();
            }
        }

        private void OnUpdatePromotedProductOrderSuccess(IList<string> order)
        {
            PromotedProductOrder = new List<string>(order);
            if (UpdatePromotedProductsOrderSuccess != null)
            {
                UpdatePromotedProductsOrderSuccess();
            }
        }

        private void OnUpdatePromotedProductOrderFail()
        {
            if (UpdatePromotedProductsOrderFail != null)
            {
                UpdatePromotedProductsOrderFail();
            }
        }

        private void OnFetchPromotedProductOrderSuccess(IList<string> order)
        {
            PromotedProductOrder = new List<string>(order);
            if (FetchPromotedProductsOrderSuccess != null)
            {
                FetchPromotedProductsOrderSuccess();
            }
        }

        private void OnFetchPromotedProductOrderFail()
        {
            if (FetchPromotedProductsOrderFail != null)
            {
                FetchPromotedProductsOrderFail();
            }
        }

        private void OnAppStorePaymentInfoReceieved(string productId, int state)
        {
            if (AppStorePaymentInfoReceieved != null)
            {
                AppStorePaymentInfoReceieved(productId, state);
            }
        }

        /// <summary>
        /// Whether the library currently supports App Store based Promotion functionality.
        /// </summary>
        public bool SupportsAppStorePromotion()
        {
            return m_iapManager.SupportsAppStorePromotion();
        }

        /// <summary>
        /// Whether a saved App Store payment is waiting.
        /// </summary>
        public bool CanContinueAppStorePurchase()
        {
            return m_iapManager.CanContinueAppStorePurchase();
        }

        /// <summary>
        /// Triggers the saved App Store payment.
        /// </summary>
        public void ContinueAppStorePurchase()
        {
            m_iapManager.ContinueAppStorePurchase();
        }

        public static event Action StoreUpdated;
        public static event Action<Transaction> PurchaseSucceeded;
        public static event Action<Transaction> PurchaseFinished;

        public static event Action<string> PurchaseFailed;
        public static event Action<StoreProduct, bool> ProductSaleUpdated;
        public static event Action<string> RestorePurchasesFailed;
        public static event Action RestorePurchasesFinished;

        public static event Action<PromotedProductVisibility> UpdatePromotedProductVisibilitySuccess;
        public static event Action UpdatePromotedProductVisibilityFail;

        public static event Action<PromotedProductVisibility> FetchPromotedProductVisibilitySuccess;
        public static event Action FetchPromotedProductVisibilityFail;

        public static event Action UpdatePromotedProductsOrderSuccess;
        public static event Action UpdatePromotedProductsOrderFail;

        public static event Action FetchPromotedProductsOrderSuccess;
        public static event Action FetchPromotedProductsOrderFail;

        public static event Action<string, int> AppStorePaymentInfoReceieved;
    }
}
