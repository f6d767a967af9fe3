/*
 * Defeat variant of the raid summary: after the shared populate, it shows the currency lost on the
 * raid as a negative amount prefixed with the soft-currency icon tag.
 */
using MelriLor.UI;

using UnityEngine;

public class RaidSummaryDefeatedMenu : RaidSummaryTab
{
    [Header("Defeat")]
    [SerializeField] private SmartText m_listGoldAmount = null;

    public override void Populate(RaidSummaryScreen.Result result, Chest chest)
    {
        base.Populate(result, chest);

        double lostCurrency = result.CurrencyLost;
        string amount = "-<img=soft/>" + lostCurrency.CurrencyToString(3, false);

        m_listGoldAmount.SetText(amount);
    }
}
