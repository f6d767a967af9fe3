/*
 * Passes when the soft-currency wallet holds at least the threshold, like CurrencyCondition fixed
 * to Currency.SoftCurrency.
 */
using UnityEngine;

public class GoldCondition : TutorialCondition
{
    double m_goldThreshold = -1;

    public GoldCondition(double goldAmount)
    {
        m_goldThreshold = goldAmount;
    }

    public override bool IsConditionMet()
    {
        double gold = SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Value;

        return gold >= m_goldThreshold;
    }
}
