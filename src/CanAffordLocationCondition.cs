/*
 * Passes when the soft-currency wallet holds at least the base price of the generator group at the
 * given location index.
 */
using UnityEngine;

using Clicker.Core;

public class CanAffordLocationCondition : TutorialCondition
{
    int m_locationIndex = -1;

    public CanAffordLocationCondition(int location)
    {
        m_locationIndex = location;
    }

    public override bool IsConditionMet()
    {
        // Reads the definition's BasePrice, unlike CanAffordRoomCondition, which reads a single
        // generator's CurrentPrice.
        double price = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(m_locationIndex).Definition.BasePrice;
        double gold = SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Value;

        return gold >= price;
    }
}
