/*
 * Tracks the raid key allowance and the daily experience-gain allowance, and saves both to
 * key-value storage. Each refill tier in the cost data sets the key cap, the refill price and the
 * bonus keys. Buying a refill clears earned keys and moves to the next tier. A reset timestamp
 * sent by the server clears keys and returns to the first tier once server time passes it.
 * Experience gains count against a limit that resets each day at the hour and minute from the
 * level restriction data; Initialise and LoadData must run before LoadProfile, which reads the
 * time service and that restriction data.
 */
using UnityEngine;
using System.Collections.Generic;

using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Core.Storage;
using MelriLor.Core;

using System.Collections;

public class EnergyManager : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable
{
    public System.Action EnergyTimerExpired;
    public System.Action KeysChanged;

    /// <summary>
    /// Index into m_costs for the current refill tier; a timer reset sets it to zero and each
    /// bought refill raises it by one.
    /// </summary>
    int m_purchaseIndex;
    int m_keysEarned;
    /// <summary>
    /// Server time, in the units of ComputedCurrentServerTimeRaw, at which keys reset; zero or less
    /// means no timer is running.
    /// </summary>
    double m_resetTimestamp;
    bool m_hasCollectedBonus;

    List<EnergyCostDefinition> m_costs;
    /// <summary>
    /// Cached extrapolated tier, used once m_purchaseIndex runs past the loaded cost data;
    /// ResetEnergy clears it.
    /// </summary>
    EnergyCostDefinition m_currentCost;

    TimeService m_timeService;

    int m_cooldownSeconds;
    int m_keysViewed;
    int m_timesGainedExp;
    int m_resetTimeExpHour;
    int m_resetTimeExpMinute;
    /// <summary>
    /// Server-time ticks of the next daily experience reset; zero means it has not been computed
    /// yet.
    /// </summary>
    double m_nextExpResetTime;
    int m_timesFinishedPVP;

    PlayerLevelRestrictionValues m_playerLevelRestrictions;

    public double ResetTimeStamp { get { return m_resetTimestamp; } }

    public bool HasCollectedBonus { get { return m_hasCollectedBonus; } }

    public int KeysBonus { get { return DetermineCurrentBonusKeys(); } }

    public int KeysEarned { get { return m_keysEarned; } }
    /// <summary>
    /// Reaches zero once earned keys hit the tier's cap, which is what HasEarnedMaxKeys tests.
    /// </summary>
    public int KeysRemaining { get { return GetCurrentEnergyCostValues().MaxKeys - m_keysEarned; } }
    public int RefillCost { get { return GetCurrentEnergyCostValues().RefillCost; } }

    public bool IsTimerActive { get { return TimeRemaining > 0; } }

    public bool HasEarnedMaxKeys { get { return KeysRemaining == 0; } }

    public int CooldownSeconds { get { return m_cooldownSeconds; } }

    public int KeysViewed { get { return m_keysViewed; } set { m_keysViewed = value; } }

    public bool CanGainExp
    {
        get
        {
            MelriLor.Core.Log.Debug("CanGainExp? Times finished PVP {0}", m_timesFinishedPVP);
            // Both conditions must hold: PVP finishes must strictly exceed the required count, and
            // today's gains must be under the limit. For example, with a required count of 3 the
            // fourth finish is the first one that allows a gain.
            return m_timesFinishedPVP > m_playerLevelRestrictions.PVPBattlesBeforeExpGain && m_timesGainedExp < m_playerLevelRestrictions.ExpGainLimit;
        }
    }

    public double TimeRemaining
    {
        get
        {
            long currentTime = m_timeService.ComputedCurrentServerTimeRaw;
            double delta = (m_resetTimestamp - currentTime);
            // Never below zero; for example, a reset at 1000 with server time 1200 gives 0 rather
            // than -200.
            return Mathf.Clamp((float)delta, 0, float.MaxValue);
        }
    }

    public void Initialise() {
        m_timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
    }

    public void Shutdown() { }

    public string Id { get { return this.GetType().Name; } }

    public void SaveProfile()
    {
        var dictionary = KeyValueStorage.GrabDictionary("EnergyManager");
        // Clearing first means the dictionary holds only the keys written here; the key names must
        // match those LoadProfile reads.
        dictionary.BulkClear();
        dictionary.BulkSet("PurchaseIndex", m_purchaseIndex);
        dictionary.BulkSet("KeysEarned", m_keysEarned);
        dictionary.BulkSet("ViewViewed", m_keysViewed);
        dictionary.BulkSet("Timestamp", m_resetTimestamp);
        dictionary.BulkSet("CollectedBonus", m_hasCollectedBonus);
        dictionary.BulkSet("TimesGainedExp", m_timesGainedExp);
        dictionary.BulkSet("NextExpResetTime", m_nextExpResetTime);
        dictionary.BulkSet("TimesFinishedPVP", m_timesFinishedPVP);
        dictionary.FinishBulk();
    }

    public void LoadProfile()
    {
        // Missing values fall back to the SafeGet defaults, so a new profile loads with zero keys
        // and no timers.
        KeyValueStorage.TryGetKeyValue("EnergyManager", out DictionaryValue dict);
        m_purchaseIndex = dict.SafeGet("PurchaseIndex", 0);
        m_keysEarned = dict.SafeGet("KeysEarned", 0);
        m_keysViewed = dict.SafeGet("ViewViewed", 0);
        m_resetTimestamp = dict.SafeGet("Timestamp", 0d);
        m_hasCollectedBonus = dict.SafeGet("CollectedBonus", false);
        m_timesGainedExp = dict.SafeGet("TimesGainedExp", 0);
        m_nextExpResetTime = dict.SafeGet("NextExpResetTime", 0d);
        m_timesFinishedPVP = dict.SafeGet("TimesFinishedPVP", 0);
        // A stored timestamp of zero or less gets a full reset without queuing a save, leaving the
        // player at the first tier with no keys.
        if (m_resetTimestamp <= 0)
        {
            FullResetEnergy(false);
        }

        MelriLor.Core.Log.Debug("next exp reset time: {0}, {1} | computed time: {2}, {3}, {4}",
                                       m_nextExpResetTime, new System.DateTime((long)m_nextExpResetTime), m_timeService.ComputedCurrentServerTime.Ticks, m_timeService.ComputedCurrentServerTime, new System.DateTime(m_timeService.ComputedCurrentServerTimeRaw));

        // With no saved exp reset time, the next one is computed and saved; this needs
        // m_playerLevelRestrictions from LoadData.
        if (m_nextExpResetTime <= 0)
        {
            MelriLor.Core.Log.Debug("EnergyManager::LoadProfile: resetting next exp reset time {0}", m_nextExpResetTime);
            CalculateNextExpResetTime(true);
        }

        MelriLor.Core.Log.Debug("times gained exp: {0} | next exp reset time: {1}", m_timesGainedExp, new System.DateTime((long)m_nextExpResetTime));
    }

    public void PostLoadProfile()
    {
    }

    public void LoadData(IDataLoader loader)
    {
        var db = loader.Load<EnergyCostDatabase>("Data/EnergyCostDatabase");
        // Copies the database entries in order, so a list position is a refill tier index.
        m_costs = new List<EnergyCostDefinition>(db.Count);
        for (int i = 0; i < db.Count; ++i)
        {
            m_costs.Add( db[i] );
        }

        var timerValues = loader.Load<TimerValues>("Data/TimerValuesDatabase");
        m_cooldownSeconds = timerValues.EnergyRefillSeconds;
        
        // Filled by ref; CanGainExp and CalculateNextExpResetTime read it.
        loader.Load("Data/PlayerLevelRestrictionDatabase", ref m_playerLevelRestrictions);
    }

    void Update()
    {
        long currentTime = m_timeService.ComputedCurrentServerTimeRaw;
        // Runs each frame, and a zero timestamp means there is nothing to check. Because
        // ResetEnergy sets the timestamp to zero, the expiry handling fires once per timestamp.
        if (m_resetTimestamp > 0)
        {
            bool canRefreshEnergy = (currentTime - (long)m_resetTimestamp) >= 0;
            if (canRefreshEnergy)
            {
                ResetEnergy();
                // Runs after ResetEnergy, so a timer expiry returns to the first price tier,
                // unlike a bought refill.
                m_purchaseIndex = 0;

                if (EnergyTimerExpired != null)
                {
                    EnergyTimerExpired();
                }
            }
        }

        if (m_nextExpResetTime > 0)
        {
            // Compares DateTime ticks, the same units CalculateNextExpResetTime stores, rather
            // than the raw time used for energy.
            if ((m_timeService.ComputedCurrentServerTime.Ticks - (long)m_nextExpResetTime) >= 0)
            {
                ResetExpGain();
                // Moves the next reset to the following configured reset time, so this branch
                // fires once per day.
                CalculateNextExpResetTime();
            }
        }
    }

    public int DetermineCurrentBonusKeys()
    {
        int baseBonusKeys = GetCurrentEnergyCostValues().BonusKeys;
        float multiplier = ManagerCollection.Get<CharacterEffectManager>().GlobalBonusRaidKeyMultiplier();
        float bonusKeys = (baseBonusKeys * multiplier);
        // Floors the scaled bonus; for example, 3 base keys with a 1.5 multiplier gives 4.5 and
        // returns 4.
        return Mathf.FloorToInt(bonusKeys);
    }

    public EnergyCostDefinition GetCurrentEnergyCostValues()
    {
        // Tiers present in the data are used directly; any index past the end is extrapolated.
        if (m_purchaseIndex < m_costs.Count)
        {
            return m_costs[m_purchaseIndex];
        }
        else
        {
            return GetCurrentEnergyCostValueAboveAvailableData();
        }
    }

    private EnergyCostDefinition GetCurrentEnergyCostValueAboveAvailableData()
    {
        // Reuses the cached tier while its RefillCount matches the current index.
        if (m_currentCost != null && m_currentCost.RefillCount == m_purchaseIndex)
        {
            return m_currentCost;
        }

        // Needs at least two cost entries; the step between the last two is the growth per tier.
        var butLast = m_costs[m_costs.Count - 2];
        var lastOne = m_costs[m_costs.Count - 1];

        // Zero-based count of tiers past the data, plus one, so the first index past the end gives
        // 1.
        int indexOffset = m_purchaseIndex - m_costs.Count + 1;

        // Example: take 5 entries whose last two have refill costs 20 and 30, max keys 10 and 12,
        // and bonus keys 2 and 3. Index 5 gives offset 1, a refill cost of (10+30)*1 = 40, max
        // keys 14 and bonus keys 4. Index 6 gives offset 2 and a refill cost of 80, while keys
        // stay at 14 and 4.
        int refillCost = ((lastOne.RefillCost - butLast.RefillCost) + lastOne.RefillCost) * indexOffset;
        int maxKeys = ((lastOne.MaxKeys - butLast.MaxKeys) + lastOne.MaxKeys);
        int bonusKeys = (lastOne.BonusKeys - butLast.BonusKeys) + lastOne.BonusKeys;

        m_currentCost = new EnergyCostDefinition(m_purchaseIndex, refillCost, maxKeys, bonusKeys);

        return m_currentCost;
    }

    public bool CanEarnMoreKeys()
    {
        EnergyCostDefinition currentCost = GetCurrentEnergyCostValues();
        // Strictly below the tier cap.
        return m_keysEarned < currentCost.MaxKeys;
    }

    public bool CanAffordEnergyReset(Wallet wallet)
    {
        EnergyCostDefinition currentCost = GetCurrentEnergyCostValues();
        double refillCost = currentCost.RefillCost;
        return wallet.CanAfford(refillCost);
    }

    public void PurchaseEnergyReset(Wallet wallet)
    {
        EnergyCostDefinition currentCost = GetCurrentEnergyCostValues();
        double refillCost = currentCost.RefillCost;

        // The spend, the key reset and the tier advance all happen only when the wallet can afford
        // the refill; otherwise nothing changes.
        if (wallet.CanAfford(refillCost))
        {
            wallet.Spend(refillCost, EconomyTracking.Context.Energy_Reset, null);
            // ResetEnergy clears the cached tier before the index rises, so the next lookup is
            // built for the new tier.
            ResetEnergy();
            m_purchaseIndex++;
            Profile.Instance.QueueSave(this);
        }
    }

    public void GainExp(bool andSave = true)
    {
        // Counts against ExpGainLimit until the next daily reset; nothing here checks CanGainExp.
        m_timesGainedExp++;
        if (andSave)
        {
            Profile.Instance.QueueSave(this);
        }
    }

    public void FinishPVP(bool andSave = true)
    {
        m_timesFinishedPVP++;
        if (andSave)
        {
            Profile.Instance.QueueSave(this);
        }
    }

    public void FullResetEnergy(bool andSave = true)
    {
        // Returns to the first tier as well as clearing keys, the bonus flag and the timer.
        m_purchaseIndex = 0;
        ResetEnergy(andSave);
    }

    /// <summary>
    /// Leaves m_purchaseIndex as it is; callers set the tier.
    /// </summary>
    public void ResetEnergy(bool andSave = true)
    {
        m_currentCost = null;
        m_keysEarned = 0;
        m_resetTimestamp = 0;
        m_hasCollectedBonus = false;

        if (andSave)
        {
            Profile.Instance.QueueSave(this);
        }
    }

    public void ResetExpGain(bool andSave = true)
    {
        m_timesGainedExp = 0;

        if (andSave)
        {
            Profile.Instance.QueueSave(this);
        }
    }

    public void AddKeys(int keys)
    {
        int previousVal = m_keysEarned;
        EnergyCostDefinition currentCost = GetCurrentEnergyCostValues();
        // Negative amounts take keys away. For example, with a cap of 10, 8 earned plus 5 becomes
        // 10, and 3 minus 5 becomes 0.
        m_keysEarned = Mathf.Clamp(previousVal + keys, 0, currentCost.MaxKeys);
        // KeysChanged fires only on a real change, but the save is queued either way.
        if (previousVal != m_keysEarned)
        {
            if (KeysChanged != null)
            {
                KeysChanged();
            }
        }
        Profile.Instance.QueueSave(this);
    }

    public void MarkBonusAsCollected()
    {
        // Queues a save only on the first collection since the last reset.
        if (!m_hasCollectedBonus)
        {
            m_hasCollectedBonus = true;
            Profile.Instance.QueueSave(this);
        }
    }

    public void ParseEnergyRequest(AppServer.Request request)
    {
        // -1 marks a response with no energy data or timestamp, which leaves state untouched.
        double timestamp = -1d;
        if (request.ResponseData.ContainsKey("energy"))
        {
            var energyData = request.ResponseData["energy"] as IDictionary<string, object>;
            Helpers.TryGetTypedValue(energyData, "ts", -1d, out timestamp);
        }

        if (timestamp != -1)
        {
            var previousTimestamp = m_resetTimestamp;

            m_resetTimestamp = timestamp;
            // A non-positive server timestamp means a full reset to the first tier with no keys.
            if (m_resetTimestamp <= 0)
            {
                FullResetEnergy(false);
            }

            // A save is queued only when the timestamp changed.
            if (previousTimestamp != m_resetTimestamp)
            {
                Profile.Instance.QueueSave(this);
            }
        }
    }

    public void CalculateNextExpResetTime(bool andSave = true)
    {
        System.DateTime currentDateTime = m_timeService.ComputedCurrentServerTime;
        // Today's date at the configured reset hour and minute, in server time.
        System.DateTime resetTimeExp = new System.DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, 
                                                           m_playerLevelRestrictions.ResetTime.Hour, m_playerLevelRestrictions.ResetTime.Minute, 0);

        // If that moment is now or already past, the reset moves to tomorrow. For example, with a
        // 04:30 reset, server time 14:00 gives tomorrow at 04:30, while 03:00 gives today at
        // 04:30.
        if (resetTimeExp.Ticks <= currentDateTime.Ticks)
        {
            resetTimeExp = resetTimeExp.AddDays(1);
        }

        m_nextExpResetTime = resetTimeExp.Ticks;

        MelriLor.Core.Log.Debug("Exp reset: serverTime {0}, finalTime {1}", currentDateTime, resetTimeExp);
        if (andSave)
        {
            Profile.Instance.QueueSave(this);
        }
    }
}
