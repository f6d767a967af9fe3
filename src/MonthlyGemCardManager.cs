/*
 * Holds the upsell state for the card whose product id is "MonthlyCard". It listens to
 * MonthlyCardManager.CardChanged to track that card and to arm or disarm the days-left and expiry
 * upsells. It shows a days-left popup when only a few days remain and days have just been
 * collected. The two ready flags are saved; the collected flag is not, so it starts false after a
 * load. PostLoadProfile picks up a card that MonthlyCardManager has already restored, so it has to
 * run after that manager loads.
 */
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;

public class MonthlyGemCardManager : MonoBehaviour, IInitialised, IProfileDelegate
{

    public const string MonthlyCardID = "MonthlyCard";

    bool m_daysLeftUpsellReady;
    bool m_expireUpsellReady;
    bool m_daysHaveBeenCollected;
    MonthlyCard m_card;

    public bool DaysLeftUpsellReady
    {
        get
        {
            return m_daysLeftUpsellReady;
        }

        set
        {
            m_daysLeftUpsellReady = value;
        }
    }

    public bool ExpireUpsellReady
    {
        get
        {
            return m_expireUpsellReady;
        }

        set
        {
            m_expireUpsellReady = value;
        }
    }

    public bool DaysHaveBeenCollected
    {
        get
        {
            return m_daysHaveBeenCollected;
        }

        set
        {
            m_daysHaveBeenCollected = value;
        }
    }

    /// <summary>
    /// Zero when no card is held, so CanShowExpireUpsell treats a missing card as expired.
    /// </summary>
    public int DailyRewardsRemaining
    {
        get
        {
            return m_card != null ? m_card.DailyRewardsRemaining : 0;
        }
    }

    #region IInitialised implementation

    public void Initialise()
    {
        ManagerCollection.Get<MonthlyCardManager>().CardChanged += HandleCardChanged;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<MonthlyCardManager>().CardChanged -= HandleCardChanged;
    }

    #endregion

    public void HandleCardChanged(string ID, bool active)
    {
        if (ID == MonthlyCardID)
        {
            // Acquiring or extending the card re-arms both upsells. Expiry clears the days-left
            // flag but leaves the expiry flag unchanged, so CanShowExpireUpsell can become true
            // once the card is gone.
            m_card = active ? ManagerCollection.Get<MonthlyCardManager>().GetMonthlyCard(MonthlyCardID) : null;
            if (active)
            {
                m_daysLeftUpsellReady = true;
                m_daysHaveBeenCollected = false;
                m_expireUpsellReady = true;
            }
            else
            {
				m_daysLeftUpsellReady = false;
                m_daysHaveBeenCollected = false;
            }
            Tracking.TrackUserGroupAnalytics();
        }
    }

    public void ShowDaysLeftUpsell()
    {
        // Shows for 1 to UPSELL_DAYS (7) days remaining inclusive, and only after a collection.
        // The collected flag is cleared whatever the outcome, so each popup needs a fresh
        // collection.
        if (m_daysLeftUpsellReady && m_daysHaveBeenCollected && 0 < DailyRewardsRemaining && DailyRewardsRemaining <= MonthlyCardManager.UPSELL_DAYS)
        {
            m_daysLeftUpsellReady = false;
            StartCoroutine(
                MonthlyCardUpsellPopup.ShowCoroutine(
                    this,
                    m_card.DailyRewardsRemaining
                    )
                );
        }
        m_daysHaveBeenCollected = false;
    }

    public static bool PricingAvailable()
    {
        var manager = ManagerCollection.Get<PurchaseManager>();
        string cat = MonthlyGemCardManager.MonthlyCardID;
        // True as soon as any product in the "MonthlyCard" category has pricing information.
        for (int i = 0, count = manager.Catalogue.Products.Count; i < count; ++i)
        {

            MelriLor.Store.StoreProduct prod = manager.Catalogue.Products[i];
            if (
                prod.Category == cat
                && prod.PurchaseInformation != null
                && prod.PurchaseInformation.Pricing != null
                )
            {
                return true;
            }
        }
        return false;
    }

    public bool CanShowExpireUpsell()
    {
        return m_expireUpsellReady && (DailyRewardsRemaining == 0);
    }

    public bool CanShowDaysLeftUpsell()
    {
        // The upper bound is strict, so this accepts 1 to 6 days remaining.
        return m_daysLeftUpsellReady && 0 < DailyRewardsRemaining && DailyRewardsRemaining < MonthlyCardManager.UPSELL_DAYS;
    }

    #region IProfileDelegate implementation

    public string Id
    {
        get
        {
            return GetType().Name;
        }
    }

    public void SaveProfile()
    {
        KeyValueStorage.SetValue("MonthlyGemCardManager.DaysLeftUpsellIsReady", m_daysLeftUpsellReady);
        KeyValueStorage.SetValue("MonthlyGemCardManager.ExpireUpsellIsReady", m_expireUpsellReady);


    }

    public void LoadProfile()
    {
        // Missing keys default to false, so a fresh profile offers no upsell until a card arrives.
        m_daysLeftUpsellReady = (bool)KeyValueStorage.GetValue("MonthlyGemCardManager.DaysLeftUpsellIsReady", false);
        m_expireUpsellReady = (bool)KeyValueStorage.GetValue("MonthlyGemCardManager.ExpireUpsellIsReady", false);

    }

    public void PostLoadProfile()
    {
        m_card = ManagerCollection.Get<MonthlyCardManager>().GetMonthlyCard(MonthlyCardID);
    }
    #endregion
}
