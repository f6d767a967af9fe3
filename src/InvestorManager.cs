using System;

using MelriLor.Store;

using UnityEngine;

/// <summary>
/// Tells whether the player is an investor: someone with an active subscription, or, where
/// subscriptions are not sold, an active monthly investment card (any monthly card other than the
/// gem card). Only what is active now counts, not days banked for later.
/// </summary>
public class InvestorManager : MonoBehaviour, IInitialised
{
    /// <summary>
    /// Raised with the new status whenever it changes.
    /// </summary>
    public event Action<bool> StatusChanged;

    /// <summary>
    /// Subscriptions and cards load with the profile, after Initialise, so the status starts false
    /// and the change is raised once they report in.
    /// </summary>
    private bool m_lastStatus;

    public bool IsInvestor
    {
        get
        {
            if (ManagerCollection.Get<SubscriptionManager>().AnyAreActive)
            {
                return true;
            }

            // Monthly cards share the gem card's id as their category.
            MonthlyCardManager cardManager = ManagerCollection.Get<MonthlyCardManager>();
            foreach (StoreProduct product in ManagerCollection.Get<PurchaseManager>().Catalogue.Products)
            {
                if (product != null && product.Category == MonthlyGemCardManager.MonthlyCardID && product.Identifier != MonthlyGemCardManager.MonthlyCardID)
                {
                    MonthlyCard card = cardManager.GetMonthlyCard(product.Identifier);
                    if (card != null && card.DailyRewardsRemaining > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public void Initialise()
    {
        ManagerCollection.Get<SubscriptionManager>().SubscriptionChanged += HandleStatusSourceChanged;
        ManagerCollection.Get<MonthlyCardManager>().CardChanged += HandleStatusSourceChanged;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<SubscriptionManager>().SubscriptionChanged -= HandleStatusSourceChanged;
        ManagerCollection.Get<MonthlyCardManager>().CardChanged -= HandleStatusSourceChanged;
    }

    private void HandleStatusSourceChanged(string productId, bool active)
    {
        bool status = IsInvestor;
        if (status != m_lastStatus)
        {
            m_lastStatus = status;
            if (StatusChanged != null)
            {
                StatusChanged(status);
            }
        }
    }
}
