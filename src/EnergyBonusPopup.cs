/*
 * Popup showing the bonus key count from EnergyManager, plus a badge when any subscription is
 * active. Both the collect button and the back button credit those keys to the attack star wallet,
 * tagged with the current leaderboard event ID. They then mark the bonus collected and close the
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBonusPopup : Popup
{
    [SerializeField]
    private Text m_quantityText = null;

    [SerializeField]
    private GameObject m_badge = null;

    protected override void Awake()
    {
        base.Awake();

        UIExtensions.SetText(m_quantityText, "+" + ManagerCollection.Get<EnergyManager>().KeysBonus.ToString());

        SubscriptionManager subManager = ManagerCollection.Get<SubscriptionManager>();
        m_badge.SetActive(subManager.AnyAreActive);

    }

    public void _CollectButtonPressed()
    {
        CollectBonusKeys();
    }

    private void CollectBonusKeys()
    {
        EnergyManager energyManager = ManagerCollection.Get<EnergyManager>();
        LeaderboardEventManager leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();

        int keyBonusCount = energyManager.KeysBonus;
        ManagerCollection.Get<StarManager>().AttackStarWallet.Add(keyBonusCount, EconomyTracking.Context.Energy_Bonus, leaderboardEventManager.CurrentEventID.ToString());
        energyManager.MarkBonusAsCollected();
        Close();
    }

    /// <summary>
    /// Returning true reports the back press as handled, and the keys are granted first, so backing
    /// out never skips the reward.
    /// </summary>
    public override bool BackPressed()
    {
        CollectBonusKeys();
        return true;
    }
}
