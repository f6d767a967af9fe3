/*
 * Keeps the list of store subscriptions, casts the effects of active ones from the subscription
 * database, and drops those whose receipts fail to renew. AddSubscription replaces any record with
 * the same product id, keeps processing progress when the start time is unchanged, and reports
 * whether it continued, renewed or created a subscription. An expired subscription triggers a
 * receipt re-verification coroutine. A changed receipt or expiry counts as a renewal; otherwise
 * the subscription is either kept for the session or stopped, cleared and removed.
 * SubscriptionChanged reports each product id with its active state, and casting waits until both
 * the profile and the database are loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using Clicker.Core;
public class SubscriptionManager : MonoBehaviour, IUpdatable, IProfileDelegate, IDataLoadable, IInitialised
{

    public enum AddSubscriptionResult
    {
        ContinueExistingSub,
        RenewExistingSub,
        NewSub
    };
    public System.Action<string, bool> SubscriptionChanged;

    private NonCharacterCaster m_caster;
    private SubscriptionDatabase m_database;

    private List<Subscription> m_subscriptions = new List<Subscription>();
    /// <summary>
    /// Product ids with a re-verification coroutine under way; CheckExpiryDate skips these ids so
    /// that two coroutines do not run for the same product.
    /// </summary>
    private HashSet<string> m_reverifyingID = new HashSet<string>();
    private bool m_profileLoaded;
    private bool m_dataLoaded;
    /// <summary>
    /// Recomputed by RefreshActiveSubs. UpdateTime and AddTime do nothing while it is false,
    /// including their expiry checks.
    /// </summary>
    private bool m_anyActive;
    private PurchaseManager m_purchaseManager;
    public bool AnyAreActive { get { return m_anyActive; } }
    public SubscriptionDatabase Database { get { return m_database; } }

    public void Initialise()
    {
        Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.Subscription, 0, 0, string.Empty, -1);
    }

    public void Shutdown()
    {
    }

    public Subscription GetSubscription(string ID)
    {
        for (int i = 0, count = m_subscriptions.Count; i < count; ++i)
        {
            if (m_subscriptions[i].ProductID == ID)
            {
                return m_subscriptions[i];
            }
        }
        return null;
    }

    public bool IsActive(string ID)
    {
        Subscription sub = GetSubscription(ID);
        return sub != null && sub.IsActive();
    }

    public void RefreshActiveSubs()
    {
        // Cleared first, so it stays false until both loads have completed and at least one
        // subscription is active.
        m_anyActive = false;
        if (m_profileLoaded && m_dataLoaded)
        {
            if (m_caster == null)
            {
                m_caster = new NonCharacterCaster();
            }

            for (int i = 0, count = m_subscriptions.Count; i < count; ++i)
            {
                Subscription subscription = m_subscriptions[i];
                if (subscription.IsActive())
                {
                    DKCLog.Debug(string.Format("SubscriptionManager: Subscription {0} is active", subscription.ProductID));
                    subscription.Cast(m_database, m_caster);
                    m_anyActive = true;
                }
                else
                {
                    DKCLog.Debug(string.Format("SubscriptionManager: Subscription {0} is inactive", subscription.ProductID));
                    subscription.Stop();
                }
            }
            DEBUG_AddTestSub();
        }
    }

    private void DEBUG_AddTestSub()
    {
    }

    public AddSubscriptionResult AddSubscription(Subscription newSub)
    {
        AddSubscriptionResult returnResult = AddSubscriptionResult.ContinueExistingSub;

        DKCLog.Debug(string.Format("SubscriptionManager: Subscription Data Received {0} - start date {1}, end date {2}", newSub.ProductID, newSub.StartTime.ToString(), newSub.ExpiryTime.ToString()));

        bool newSubscription = false;

        // The loop below finds the same record and removes it, so the new record takes its place
        // at the end of the list.
        Subscription oldSub = GetSubscription(newSub.ProductID);
        // Remove from list
        for (int i = 0, count = m_subscriptions.Count; i < count; ++i)
        {
            if (m_subscriptions[i].ProductID == newSub.ProductID)
            {
                oldSub = m_subscriptions[i];
                m_subscriptions.RemoveAt(i);
                break;
            }
        }

        // Check and determine how much time has already been processed
        if (oldSub != null)
        {
            // Over write date information with new stuff
            if (Mathf.Approximately(newSub.StartTimeStamp, oldSub.StartTimeStamp))
            {
                // Start timestamps are compared with a float tolerance. A matching start keeps the
                // old processing progress, while a different start counts as a renewal and begins
                // with the new record's own progress.
                newSub.ProcessedTimeStamp = oldSub.ProcessedTimeStamp;  // use the date we have already processed to
                DKCLog.Debug(string.Format("SubscriptionManager: Existing sub updated {0}", newSub.ProductID));
                returnResult = AddSubscriptionResult.ContinueExistingSub;
            }
            else
            {
                DKCLog.Debug(string.Format("SubscriptionManager: Sub renewed {0}", newSub.ProductID));
                returnResult = AddSubscriptionResult.RenewExistingSub;
            }

            // The old record is stopped before RefreshActiveSubs casts the new one.
            oldSub.Stop();
        }
        else
        {
            DKCLog.Debug(string.Format("SubscriptionManager: New or re-activated {0}", newSub.ProductID));
            returnResult = AddSubscriptionResult.NewSub;
            newSubscription = true;
        }

        // A brand-new subscription or a changed start time sends a subscription funnel event.
        if (oldSub == null || (newSub.StartTime != oldSub.StartTime))
        {
            Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.Subscription, -1, 0, string.Empty, -1);
        }

        // Add New sub
        m_subscriptions.Add(newSub);

        SingletonInstance<Profile>.Instance.QueueSave(this);

        // PlayerPrefs persists across sessions, so subscription_offer is sent at most once per
        // install: on a new subscription added while it is the only entry in the list.
        int m_lastSessionSub = PlayerPrefs.GetInt("suboff", 0);
        if (m_subscriptions.Count == 1 && newSubscription && m_lastSessionSub == 0)
        {
            PlayerPrefs.SetInt("suboff", 1);
            AnalyticEvent evt = global::MelriLor.Analytics.Analytics.Event("subscription_offer");
            global::MelriLor.Analytics.Analytics.Send(evt);
        }
        // Recasting every subscription here starts the new one's effects before listeners are
        // notified.
        RefreshActiveSubs();

        if (SubscriptionChanged != null)
        {
            SubscriptionChanged.Invoke(newSub.ProductID, true);
        }

        return returnResult;
    }

    public void RefreshSubscriptionData(string subscriptionID)
    {
        DKCLog.Debug("SubscriptionManager: RefreshSubscriptionData");
        Subscription sub = GetOrLoadSubscription(subscriptionID);
        if (sub == null)
        {
            return;
        }

        CheckExpiryDate(sub);
    }

    /// <summary>
    /// An id repeated in the stored list maps to a single in-memory record.
    /// </summary>
    private Subscription GetOrLoadSubscription(string subscriptionID)
    {
        Subscription sub = GetSubscription(subscriptionID);
        if (sub == null)
        {
            DKCLog.Debug("SubscriptionManager: Subscription Data Added via profile" + subscriptionID);
            sub = Subscription.ConstructFromProfile(subscriptionID);
            m_subscriptions.Add(sub);
        }
        return sub;
    }

    public void CheckExpiryDate(string subscriptionID)
    {
        Subscription sub = GetSubscription(subscriptionID);
        CheckExpiryDate(sub);
    }

    public void CheckExpiryDate(Subscription subscription, bool renewOnly = false)
    {
        // Without a receipt there is nothing to re-verify, so the subscription is left as it is.
        if (subscription == null || subscription.Receipt == string.Empty)
        {
            return;
        }

        DateTime current = DKCTime.GetCurrentServerTime();

        if (!DKCTime.ShouldTrustServerTime())
        {
            return; // no fun time until we get a server time
        }

        // Check if current timestamp is past the expiration date
        if (subscription.ExpiryTime < current && !m_reverifyingID.Contains(subscription.ProductID))
        {
            // Reached when, for example, expiry is 10:00 and server time is 10:05, and no
            // re-verification is already running for this product id.
            DKCLog.Debug("SubscriptionManager: Subscription has expired " + subscription.ProductID);
            // Trigger receipt verification and check expiration date again
            StartCoroutine(ReVerifyReceipt(subscription, renewOnly));

        }
    }

    private IEnumerator ReVerifyReceipt(Subscription oldSub, bool renewOnly = false)
    {
        // These values are captured before waiting, so afterwards they can be compared with
        // whichever record then holds this product id.
        string oldReceipt = oldSub.Receipt;
        string subscriptionID = oldSub.ProductID;
        m_reverifyingID.Add(subscriptionID);

        IEnumerator subUpdate = oldSub.AttemptToReverify();
        if (subUpdate == null)
        {
            yield break;
        }

        while (subUpdate.MoveNext())
        {
            yield return subUpdate.Current;
        }

        m_reverifyingID.Remove(subscriptionID);

        Subscription newSub = GetSubscription(subscriptionID);
        if (newSub != null)
        {
            // A different receipt or expiry on the current record counts as a re-subscription: the
            // old object is stopped and the list is recast.
            if (!newSub.Receipt.Equals(oldReceipt) || !newSub.ExpiryTime.Equals(oldSub.ExpiryTime))
            {
                DKCLog.Debug("SubscriptionManager: ReVerifyReceipt receipts dont match. Player has re-subbed.");
                // Got a new receipt, Player has re-subbed :)
                oldSub.Stop();
                RefreshActiveSubs();
                yield break;
            }
        }
        // uh oh, we still have the old receipt or not in the store - re-up failed
        if (renewOnly)
        {
            // With renewOnly, which UpdateTime passes, a failed renewal only flags the
            // subscription for the rest of the session. Removal happens when AddTime checks it
            // without renewOnly.
            oldSub.LastForSession = true;
            yield break;
        }

        oldSub.Stop();
        RefreshActiveSubs();

        DKCLog.Debug("SubscriptionManager: ReVerifyReceipt failed");
        // Stored data is cleared and the record is removed; the id list itself is rewritten on the
        // next save.
        Subscription.ClearProfile(subscriptionID);
        m_subscriptions.Remove(oldSub);

        Tracking.TrackSubscriptionCancellationpAnalytics();

        if (SubscriptionChanged != null)
        {
            SubscriptionChanged.Invoke(subscriptionID, false);
        }
    }

    public void UpdateTime(double deltaTime)
    {
        if (m_anyActive)
        {
            for (int i = 0, count = m_subscriptions.Count; i < count; ++i)
            {
                Subscription sub = m_subscriptions[i];
                if (sub.IsActive())
                {
                    sub.UpdateTime(deltaTime);
                }
                else
                {
                    // Inactive subscriptions are checked with renewOnly here, so a failure only
                    // marks them LastForSession.
                    CheckExpiryDate(sub, true);
                }
            }
        }
    }

    public void AddTime(double deltaTime)
    {
        if (m_anyActive)
        {
            for (int i = 0, count = m_subscriptions.Count; i < count; ++i)
            {

                Subscription sub = m_subscriptions[i];
                // Clears the session flag on each subscription before its check, so an AddTime
                // pass can remove a subscription that UpdateTime only flagged.
                sub.LastForSession = false;
                if (sub.IsActive())
                {
                    sub.AddTime(deltaTime);
                }
                else
                {
                    CheckExpiryDate(sub);
                }
            }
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

        ListValue ids = KeyValueStorage.GrabList("subs:ids");
        ids.BulkClear();
        for (int i = 0, count = m_subscriptions.Count; i < count; ++i)
        {
            ids.Add(m_subscriptions[i].ProductID);
        }
        ids.FinishBulk();

        for (int i = 0, count = m_subscriptions.Count; i < count; ++i)
        {
            m_subscriptions[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {
        ListValue ids;
        if (KeyValueStorage.TryGetKeyValue<ListValue>("subs:ids", out ids))
        {
            for (int i = 0, count = ids.Count; i < count; ++i)
            {
                GetOrLoadSubscription(ids[i]);
            }
        }
    }

    public void PostLoadProfile()
    {
        // Marks the profile as loaded and casts, then reports each subscription's state and checks
        // its expiry, which may start a re-verification.
        m_profileLoaded = true;
        RefreshActiveSubs();
        for (int i = 0, count = m_subscriptions.Count; i < count; i++)
        {
            Subscription subscription = m_subscriptions[i];
            SubscriptionChanged.Invoke(subscription.ProductID, subscription.IsActive());
            CheckExpiryDate(subscription);
        }
    }

    #endregion

    #region IDataLoadable implementation

    public void LoadData(IDataLoader loader)
    {
        loader.Load<SubscriptionDatabase>("Data/SubscriptionDatabase", ref m_database);
        // Refreshes here as well, so casting happens whichever of LoadData and PostLoadProfile
        // finishes second.
        if (m_database != null)
        {
            m_dataLoaded = true;
            RefreshActiveSubs();
        }
    }

    #endregion
}
