/*
 * Implements IPurchaseInformation with constant answers: empty localised price and currency code,
 * discontinued reported as true, and a price parsed from a fixed string.
 */
using MelriLor.Store;

public class FakeImplementationPurchase : MelriLor.Store.IPurchaseInformation
{
    public decimal GetPrice()
    {
        return decimal.Parse("1.000.000");
    }

    public string GetLocalisedPrice()
    {
        return string.Empty;
    }

    public string GetCurrencyCode()
    {
        return string.Empty;
    }

    public bool GetDiscountinued()
    {
        return true;
    }
}
