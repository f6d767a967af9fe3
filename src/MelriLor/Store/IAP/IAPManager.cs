using System;
using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
	/// <summary>
	/// Base store manager: every operation is a no-op, and subclasses report outcomes by calling
	/// the protected On* methods, which raise the events.
	/// </summary>
	public class IAPManager
	{
		protected bool m_restoringPurchases;

		/// <summary>
		/// The store starts not ready and not restoring; subclasses set StoreReady once they are
		/// set up.
		/// </summary>
		public IAPManager (ProductCatalogue products)
		{
			Catalogue = products;
			StoreReady = false;
			m_restoringPurchases = false;
		}

		public virtual bool StoreReady { get; protected set; }

		/// <summary>
		/// Defaults to Google Play; subclasses for other stores override this.
		/// </summary>
		public virtual StoreType Store {

			get {
				return StoreType.GooglePlay;
			}

		}

		public bool RestoringPurchases {
			get {
				return m_restoringPurchases;
			}
		}
				
		public ProductCatalogue Catalogue { get; set; }

		public virtual void Init ()
		{
			//Does nothing;
		}

		public virtual void RequestInfoForProducts ()
		{
            //Does nothing;
 
        }

        /// <summary>
        /// The base always reports success without buying anything.
        /// </summary>
        public virtual bool PurchaseProduct(StoreProduct product, Purchasing purchasing)
		{
            return true;
		}

		public virtual void RestorePurchases()
		{

		}

		public virtual void FinishTransaction(Transaction transaction)
		{

		}

		/// <summary>
		/// Flattens the catalogue into one list of Google Play identifiers, since ProductIdentifier
		/// always reads GooglePlay. Example: two products with 2 and 3 Purchasing entries give 5
		/// identifiers; duplicates are kept and null entries are included.
		/// </summary>
		protected List<string> GetStoreIdentifiers ()
		{
			List<string> identifiers = new List<string> ();

			// Throws if Catalogue or any product's ProductPurchasing list is null.
			foreach (StoreProduct item in Catalogue.Products) 
			{
				identifiers.AddRange (item.ProductPurchasing.ConvertAll <string> (x => x.ProductIdentifier));
			}

			return identifiers;
		}
        #region Events

        public event Action ProductInformationRequestSucceeded;

        public event Action<string> ProductInformationRequestFailed;

		public event Action<Transaction> PurchaseSucceeded;

		public event Action<Transaction> PurchaseFinished;

        public event Action<string> PurchaseFailed;

		public event Action RestorePurchasesFinished;

        public event Action<string> RestorePurchasesFailed;

        /// <summary>
        /// Each raiser checks for null because an event with no subscribers is null; overriding one
        /// without calling the base stops that event from reaching subscribers.
        /// </summary>
        protected virtual void OnProductInformationRequestSucceeded ()
		{
			if (ProductInformationRequestSucceeded != null) {
				ProductInformationRequestSucceeded ();
			}
		}

		protected virtual void OnProductInformationRequestFailed (string error)
		{
			if (ProductInformationRequestFailed != null) {
				ProductInformationRequestFailed (error);
			}
		}

		protected virtual void OnPurchaseSucceeded (Transaction transaction)
		{
            if (PurchaseSucceeded != null)
            {
                PurchaseSucceeded(transaction);
            }
		}

		protected virtual void OnPurchaseFinished(Transaction transaction)
		{
			if (PurchaseFinished != null) {
				PurchaseFinished (transaction);
			}
		}

        protected virtual void OnPurchaseFailed(string error)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(error);
            }
        }

        protected virtual void OnRestorePurchasesFinished()
        {
            if (RestorePurchasesFinished != null)
            {
                RestorePurchasesFinished();
            }
        }

        protected virtual void OnRestorePurchasesFailed(string error)
        {
            if (RestorePurchasesFailed != null)
            {
                RestorePurchasesFailed(error);
            }
        }

        #endregion
        #region Apple App Store

        /// <summary>
        /// Fetches the updated promoted product visibility from the App Store.
        /// </summary>
        public virtual void FetchPromotedProductVisibility (string productId)
        {

		}

        /// <summary>
        /// Updates the visibility for the given product. Changes will be applied on the next purchase.
        /// </summary>
        public virtual void UpdatePromotedProductVisibility (PromotedProductVisibility productVisibility)
        {

		}

        /// <summary>
        /// Fetches the updated promoted product order from the App Store.
        /// </summary>
        public virtual void FetchPromotedProductOrder ()
        {

		}

        /// <summary>
        /// Updates the promoted product order. The array of product IDs should have the
        /// product IDs in the desired order. The first products with PromotedProductVisibility.Show
        /// set will be used in the product storefront. Changes will be applied on the next purchase.
        /// </summary>
        public virtual void UpdatePromotedProductOrder (List<string> productIdList)
        {

		}

        /// <summary>
        /// Use after the promoted product purchase request is received to continue to purchase process and result.
        /// </summary>
        public virtual void ContinueAppStorePurchase ()
        {

		}

        /// <summary>
        /// Whether store supports continuing the app store promoted purchase or not.
        /// </summary>
        /// <returns>True if supported, false otherwise.</returns>
        public virtual bool CanContinueAppStorePurchase ()
        {
            // The base does not support promoted purchases; stores that do must override both this
            // and ContinueAppStorePurchase.
            return false;
        }

        /// <summary>
        /// Whether store suppports Apple Store's App Store Promotion or not.
        /// </summary>
        /// <returns>True if supported, false otherwise.</returns>
        public virtual bool SupportsAppStorePromotion ()
        {
            return false;
        }
        #endregion
    }
}
