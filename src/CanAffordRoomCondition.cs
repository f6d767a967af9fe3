/*
 * Passes when the soft-currency wallet holds at least the current price of the generator at the
 * given location and room.
 */
using UnityEngine;

public class CanAffordRoomCondition : TutorialCondition
{
    int m_locationIndex = -1;

    int m_roomIndex = -1;

    public CanAffordRoomCondition(int locationIndex, int roomIndex)
    {
        m_locationIndex = locationIndex;
        m_roomIndex = roomIndex;
    }

    public override bool IsConditionMet()
    {
        // The threshold is whatever this generator currently costs, read fresh on every check.
        double price = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().GetGenerator(m_locationIndex, m_roomIndex).CurrentPrice;
        double gold = SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Value;

        return gold >= price;
    }
}
