/*
 * Fakes a store that always reports ready, answers product information requests with immediate
 * success, and completes every purchase synchronously through OnPurchaseSucceeded. A restore
 * replays each non-consumable product in the catalogue as a successful purchase and then signals
 * that restoring has finished.
 */
namespace MelriLor.Store.IAP
{
    public class IAPManager_Stub : IAPManager
    {
        public IAPManager_Stub(ProductCatalogue products) : base(products) { }

        public override bool StoreReady
        {
            get { return true; }
        }

        public override void RequestInfoForProducts()
        {
            OnProductInformationRequestSucceeded();
        }

        public override bool PurchaseProduct(StoreProduct product, Purchasing purchasing)
        {
            // The bundle name comes from the Purchasing argument when one is given, otherwise from
            // the product's own purchase information.
            string bundle = (purchasing == null) ? product.PurchaseInformation.Name : purchasing.Name;
            var purchaseItem = new Transaction.Builder().
                SetProduct(product).
                SetBundleName(bundle).
                Build();
            OnPurchaseSucceeded(purchaseItem);
            return true;
        }

        public override void RestorePurchases()
        {
            // duplicate the purchases logic so we can separate out restores
            foreach (StoreProduct product in Catalogue.Products)
            {
                if (!product.Consumable)
                {
                    var restoreItem = new Transaction.Builder().SetProduct(product).Build();
                    OnPurchaseSucceeded(restoreItem);
                }
            }
            OnRestorePurchasesFinished();
        }
    }
}
