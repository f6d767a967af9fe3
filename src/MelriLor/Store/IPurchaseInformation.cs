namespace MelriLor.Store
{
    /// <summary>
    /// A store's price listing for one purchasable item, kept on Purchasing.Pricing once the store
    /// has answered.
    /// </summary>
    public interface IPurchaseInformation
    {
        decimal GetPrice();

        /// <summary>
        /// The price as the store formats it for the player, with currency symbol.
        /// </summary>
        string GetLocalisedPrice();

        string GetCurrencyCode();
    }
}
