/*
 * Passes when the wallet for the chosen currency holds at least the threshold; goldAmount applies
 * to whichever currency is given.
 */
using UnityEngine;

public class CurrencyCondition : TutorialCondition
{
    Currency m_currency;

    double m_valueThreshold = -1;

    public CurrencyCondition(double goldAmount, Currency currency)
    {
        m_valueThreshold = goldAmount;
        m_currency = currency;
    }

    public override bool IsConditionMet()
    {
        double gold = SingletonInstance<Profile>.Instance.GetWallet(m_currency).Value;

        return gold >= m_valueThreshold;
    }
}
