using UnityEngine;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Store;
using MelriLor.Analytics;
using Clicker.Core;
using Definitions;
/// <summary>
/// Tracks purchased monthly cards by ProductID. It grants due daily chests and drops a card once
/// its daily rewards reach zero.
/// </summary>
public class MonthlyCardManager : MonoBehaviour, IUpdatable, IProfileDelegate, IDataLoadable, IInitialised
{

    /// <summary>
    /// 30 days per card purchase; UPSELL_DAYS is the remaining-days threshold for the renewal
    /// prompt.
    /// </summary>
    public static readonly int DAYS_IN_MONTH = 30;
    public static readonly int UPSELL_DAYS = 7;

    public System.Action<string, bool> CardChanged;
    private bool m_profileLoaded;
    private bool m_dataLoaded;
    private SubscriptionDatabase m_subDatabase;
    private NonCharacterCaster m_caster;
    List<MonthlyCard> m_monthlyCards = new List<MonthlyCard>();
    private double m_checkDelayRemaining;
    #region IInitialised implementation

    public void Initialise()
    {
        PurchaseManager.PurchaseSucceeded += AcquireMonthlyCard;
    }

    public void Shutdown()
    {
        PurchaseManager.PurchaseSucceeded -= AcquireMonthlyCard;
    }

    #endregion

    public MonthlyCard GetMonthlyCard(string ID)
    {
        for (int i = 0, count = m_monthlyCards.Count; i < count; ++i)
        {
            if (m_monthlyCards[i].ProductID == ID)
            {
                return m_monthlyCards[i];
            }
        }
        return null;
    }

    public MonthlyCard GetOrLoadMonthlyCard(string ID)
    {
        MonthlyCard card = GetMonthlyCard(ID);
        if (card == null)
        {
            DKCLog.Debug("MonthlyCardManager: Monthly Card data added via profile" + ID);
            card = MonthlyCard.ConstructFromProfile(ID);
            m_monthlyCards.Add(card);
        }
        return card;
    }

    public void RefreshActiveCardSpells()
    {
        if (m_profileLoaded && m_dataLoaded)
        {
            if (m_caster == null)
            {
                m_caster = new NonCharacterCaster();
            }

            for (int i = 0, count = m_monthlyCards.Count; i < count; ++i)
            {
                MonthlyCard card = m_monthlyCards[i];
                if (card.DailyRewardsRemaining > 0)
                {
                    DKCLog.Debug(string.Format("MonthlyCardManager: {0} is active", card.ProductID));
                    card.Cast(m_subDatabase, m_caster);
                }
                else
                {
                    DKCLog.Debug(string.Format("MonthlyCardManager: {0} is inactive", card.ProductID));
                    card.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Counts down a delay and only processes cards when it runs out. The delay resets to 600 s (10
    /// min), and UpdateCheckDelay shortens it to 0.1 s past the soonest next reward. Example: a
    /// reward due in 120 s sets the delay to 120.1.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        if (m_profileLoaded && m_dataLoaded)
        {
            m_checkDelayRemaining -= deltaTime;
            // check every 10 mins otherwise
            if (m_checkDelayRemaining<=0)
            {
                m_checkDelayRemaining = 60 * 10;
                // Passes only the latest frame delta. AddTime stamps current server time itself
                // and does not use this value.
                AddTime(deltaTime);// actually grant any rewards when required
            }
        }
    }

    public void AddTime(double deltaTime)
    {
        if (m_profileLoaded && m_dataLoaded)
        {
            // Iterates backwards because CheckExpiry can remove the current card from
            // m_monthlyCards.
            for (int i = m_monthlyCards.Count - 1; i >= 0; --i)
            {
                MonthlyCard card = m_monthlyCards[i];
                m_monthlyCards[i].ProcessedTime = DKCTime.GetCurrentServerTime();
                card.RewardAllDailyChestsDue(m_subDatabase);
                UpdateCheckDelay(card);
                CheckExpiry(card);
            }
        }
    }

    private void UpdateCheckDelay(MonthlyCard card)
    {
        double timeTilReward = (card.NextRewardTime - card.ProcessedTime).TotalSeconds;
        // update check delay to use this for next time
        if (timeTilReward < m_checkDelayRemaining)
        {
            m_checkDelayRemaining = timeTilReward + 0.1;
        }
    }

    /// <summary>
    /// Skips removal when server time is untrusted, so an expired card stays until time can be
    /// trusted.
    /// </summary>
    public void CheckExpiry(MonthlyCard card)
    {
        if (card == null)
        {
            return;
        }

        if (!DKCTime.ShouldTrustServerTime())
        {
            return; // no delivering free rewards to suspect peeps
        }
        // Check if current timestamp is past the expiration date
        if (card.DailyRewardsRemaining <= 0)
        {
            DKCLog.Debug("MonthlyCardManager: {0} expired, removing!", card.ProductID);
            card.Stop();
            MonthlyCard.ClearProfile(card.ProductID);
            m_monthlyCards.Remove(card);


            if (CardChanged != null)
            {
                CardChanged.Invoke(card.ProductID, false);
            }
        }
    }

    /// <summary>
    /// Only purchases in the exact "MonthlyCard" category, case-sensitive, add or extend a card.
    /// </summary>
    private void AcquireMonthlyCard(StoreProduct product, Chest arg2, RewardDefinition arg3)
    {

        if (product.Category == "MonthlyCard")
        {
            AddMonthly(product.Identifier);
        }
    }

    /// <summary>
    /// A repeat purchase extends the existing card by a month instead of adding a second entry with
    /// the same id.
    /// </summary>
    public void AddMonthly(string productID)
    {
        MonthlyCard card = GetMonthlyCard(productID);
        if (card != null)
        {
            card.ExtendByMonth();
            DKCLog.Debug("MonthlyCardManager: Extended {0}, next reward at {1}. {2} days remaining", card.ProductID,card.NextRewardTime, card.DailyRewardsRemaining);
        }
        else
        {
            card = MonthlyCard.ConstructFromID(productID);
            m_monthlyCards.Add(card);
            DKCLog.Debug("MonthlyCardManager: Added {0}, next reward at {1}. {2} days remaining. Current time is {3}", card.ProductID, card.NextRewardTime, card.DailyRewardsRemaining, card.ProcessedTime);
        }
        RefreshActiveCardSpells();
        UpdateCheckDelay(card);
        if (CardChanged != null)
        {
            CardChanged.Invoke(productID, true);
        }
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

        ListValue ids = KeyValueStorage.GrabList("monthlyCards:ids");
        ids.BulkClear();
        for (int i = 0, count = m_monthlyCards.Count; i < count; ++i)
        {
            ids.Add(m_monthlyCards[i].ProductID);
        }
        ids.FinishBulk();

        for (int i = 0, count = m_monthlyCards.Count; i < count; ++i)
        {
            m_monthlyCards[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {
        ListValue ids;
        if (KeyValueStorage.TryGetKeyValue<ListValue>("monthlyCards:ids", out ids))
        {
            for (int i = 0, count = ids.Count; i < count; ++i)
            {
                GetOrLoadMonthlyCard(ids[i]);
            }
        }
    }

    public void PostLoadProfile()
    {
        m_profileLoaded = true;
        RefreshActiveCardSpells();
    }

    #endregion

    #region IDataLoadable implementation

    public void LoadData(IDataLoader loader)
    {
        loader.Load<SubscriptionDatabase>("Data/SubscriptionDatabase", ref m_subDatabase);
        if (m_subDatabase != null)
        {
            m_dataLoaded = true;
        }
    }

    #endregion
}
