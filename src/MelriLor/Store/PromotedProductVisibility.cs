namespace MelriLor.Store
{
    /// <summary>
    /// The App Store promotion visibility of one product, as fetched from or pushed to the store.
    /// </summary>
    public class PromotedProductVisibility
    {
        /// <summary>
        /// The store's default: no visibility was set for the product.
        /// </summary>
        public const int PRODUCT_UNKNOWN_VISIBILITY = 0;
        public const int PRODUCT_VISIBLE_VISIBILITY = 1;

        public PromotedProductVisibility(string productId, int visibility)
        {
            ProductId = productId;
            Visibility = visibility;
        }

        public string ProductId { get; private set; }

        public int Visibility { get; private set; }
    }
}
