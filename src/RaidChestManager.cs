/*
 * Tracks an ordered series of key chests that are bought one after another during a leaderboard
 * event, with a server-set cooldown between purchases. m_chestIndex points at the next chest to
 * buy, and m_resetTimestamp holds when the cooldown ends. PurchaseChestRoutine asks the server
 * whether the chest may open, then grants it, spends currency and advances the index. A change of
 * event id resets the index and the timestamp. The index, event id and timestamp are saved through
 * the profile delegate methods.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MelriLor;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;

using AppServer;
using Fabric.Crashlytics;

public class RaidChestManager : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable
{
    /// <summary>
    /// Update invokes this every frame from the moment the timestamp passes until the timestamp is
    /// changed, not just once.
    /// </summary>
    public Action RaidChestTimerExpired;

    private ChestManager m_chestManager;
    private LeaderboardEventManager m_eventManager;
    private TimeService m_timeService;

    private List<PVPKeyChestDefinition> m_chests;

    private int m_chestIndex;
    private double m_resetTimestamp;
    private const double NO_TIMER = -1d;
    /// <summary>
    /// Starts at -1, so the first check against any real event id differs and resets the state.
    /// </summary>
    private int m_eventId = -1;

    /// <summary>
    /// Builds a new Chest from the current definition on every read.
    /// </summary>
    public Chest CurrentChest { get { return m_chestManager.MakeChest(GetCurrentChestDefinition().KeyChestId); } }
    /// <summary>
    /// A timestamp of 0, as set by ResetAll, counts as available; only a negative timestamp counts
    /// as unavailable.
    /// </summary>
    public bool ChestAvailable { get { return m_resetTimestamp >= 0d; } }
    public int EventID { get { return m_eventId; } }
    public bool IsTimerActive { get { return TimeRemaining > 0; } }
    public bool HasPurchasedAllChests { get { return m_chestIndex >= m_chests.Count; } }

    public double TimeRemaining
    {
        get
        {
            long now = m_timeService.ComputedCurrentServerTimeRaw;
            double timeBetween = m_resetTimestamp - now;
            return MathsUtils.Clamp(timeBetween, 0, double.MaxValue);
        }
    }

    #region IInitialised
    public void Initialise()
    {
        m_chestManager = ManagerCollection.Get<ChestManager>();
        m_eventManager = ManagerCollection.Get<LeaderboardEventManager>();
        m_timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();

        // The handler is removed again in Shutdown.
        m_eventManager.CurrentEventChanged += CheckForEventChange;
    }

    public void Shutdown()
    {
        m_eventManager.CurrentEventChanged -= CheckForEventChange;
    }
    #endregion

    #region IProfileDelegate
    public string Id { get { return GetType().Name; } }

    /// <summary>
    /// BulkClear runs first, so the stored dictionary holds only these three keys.
    /// </summary>
    public void SaveProfile()
    {
        DictionaryValue profileCheckpoint = KeyValueStorage.GrabDictionary("RaidChestManager");
        profileCheckpoint.BulkClear();

        profileCheckpoint.BulkSet("ChestIndex", m_chestIndex);
        profileCheckpoint.BulkSet("EventId", m_eventId);
        profileCheckpoint.BulkSet("Timestamp", m_resetTimestamp);

        profileCheckpoint.FinishBulk();
    }

    /// <summary>
    /// A missing dictionary or key leaves the current field value unchanged.
    /// </summary>
    public void LoadProfile()
    {
        DictionaryValue profileCheckpoint;
        if (KeyValueStorage.TryGetKeyValue("RaidChestManager", out profileCheckpoint))
        {
            int chestIndex = 0;
            if (profileCheckpoint.TryGetValue("ChestIndex", out chestIndex))
            {
                m_chestIndex = chestIndex;
            }

            int eventId = 0;
            if (profileCheckpoint.TryGetValue("EventId", out eventId))
            {
                m_eventId = eventId;
            }

            double timestamp = 0;
            if (profileCheckpoint.TryGetValue("Timestamp", out timestamp))
            {
                m_resetTimestamp = timestamp;
            }

        }
    }

    public void PostLoadProfile()
    {}
    #endregion

    #region IDataLoadable
    public void LoadData(IDataLoader loader)
    {
        PVPKeyChestDatabase chestDb = loader.Load<PVPKeyChestDatabase>("Data/PVPKeyChestDatabase");
        m_chests = new List<PVPKeyChestDefinition>(chestDb.Count);

        for (int i = 0; i < chestDb.Count; ++i)
        {
            m_chests.Add(chestDb[i]);
        }
    }
    #endregion

    /// <summary>
    /// Only a positive timestamp is checked, so the reset value of 0 never fires the expiry.
    /// </summary>
    private void Update()
    {
        if(m_resetTimestamp > 0)
        {
            long currentTime = m_timeService.ComputedCurrentServerTimeRaw;
            bool hasFinnished = currentTime - (long)m_resetTimestamp >= 0;

            if (hasFinnished && RaidChestTimerExpired != null)
            {
                RaidChestTimerExpired();
            }
        }
    }

    #region CURRENT/NEXT CHEST ACCESSORS
    /// <summary>
    /// Once every chest is bought, the last definition is returned. At least one definition must be
    /// loaded.
    /// </summary>
    public PVPKeyChestDefinition GetCurrentChestDefinition()
    {
        if (m_chestIndex < m_chests.Count)
        {
            return m_chests[m_chestIndex];
        }
        else
        {
            return m_chests[m_chests.Count - 1];
        }
    }

    public PVPKeyChestDefinition GetNextChestDefinition()
    {
        int nextChestIndex = m_chestIndex + 1;
        if (nextChestIndex < m_chests.Count)
        {
            return m_chests[nextChestIndex];
        }
        else
        {
            return m_chests[m_chests.Count - 1];
        }
    }
    #endregion
    #region CHEST METHODS
    public bool CanAffordPurchase()
    {
        Chest chest = CurrentChest;
        double cost = chest.Definition.PurchaseCost;
        Wallet wallet = Profile.Instance.GetWallet(chest.Definition.PurchaseCurrency);

        return wallet.CanAfford(cost);
    }

    public System.Collections.IEnumerator PurchaseChestRoutine(Chest chest)
    {
        EventService events = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>();

        // Sends the cooldown of the following chest, so the returned unlock time covers the wait
        // before the next purchase.
        var asyncOp = events.OpenChest(EventID, GetNextChestDefinition().KeyChestCooldownSeconds);

        yield return StartCoroutine(asyncOp.RetryableWait(true));
        if(asyncOp.IsSuccessful)
        {
            // Both branches take the server's unlock timestamp, so the local cooldown follows the
            // server.
            if (asyncOp.Data.AllowedToOpen)
            {
                _PurchaseChest(chest);
                m_resetTimestamp = asyncOp.Data.UnlockTimestamp;
            }
            else
            {
                m_resetTimestamp = asyncOp.Data.UnlockTimestamp;
                DKCLog.Error("RaidChestManager::PurchaseChestRoutine | Tried to open chest but server said it was still on cooldown");
                Crashlytics.RecordCustomException("ChestOnCooldownException", "Tried to open chest but server said it was still on cooldown", 
                    new System.Diagnostics.StackTrace());
            }
        }
    }

    /// <summary>
    /// Affordability is checked again here. The chest is granted before the spend, and the index is
    /// then advanced and saved.
    /// </summary>
    private void _PurchaseChest(Chest chest)
    {
        double cost = chest.Definition.PurchaseCost;
        Wallet wallet = Profile.Instance.GetWallet(chest.Definition.PurchaseCurrency);

        if(wallet.CanAfford(cost))
        {
            ManagerCollection.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.PvP_Key_Chest);
            wallet.Spend(cost, EconomyTracking.Context.PvP_Key_Chest, m_eventId.ToString());
            IncrementChest();
        }
    }
    #endregion

    /// <summary>
    /// A changed id resets progress, and the new id is saved with it.
    /// </summary>
    public void CheckForEventChange()
    {
        if(m_eventId != m_eventManager.CurrentEventID)
        {
            ResetAll();
            m_eventId = m_eventManager.CurrentEventID;
            Profile.Instance.QueueSave(this);
        }
    }

    private void ResetAll()
    {
        m_chestIndex = 0;
        m_resetTimestamp = 0;
    }

    private void IncrementChest()
    {
        ++m_chestIndex;
        Profile.Instance.QueueSave(this);
    }

    /// <summary>
    /// Neither setter queues a save.
    /// </summary>
    public void SetTimestamp(double timestamp)
    {
        m_resetTimestamp = timestamp;
    }

    public void SetChestIndex(int index)
    {
        m_chestIndex = index;
    }
}
