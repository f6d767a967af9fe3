/*
 * Tracks how many chests were bought on the current UTC day against a cap taken from the
 * restrictions data, and saves the count together with the day and month it belongs to. Purchases
 * call IncrementCounter, and ResetChestCounterIfNewDay sets the count back to zero once the stored
 * day or month differs from today. The cap is not saved. PostLoadProfile reads it again after
 * LoadProfile, so the cap properties only mean something after that step has run.
 */
using System;
using MelriLor.Core.Storage;
using UnityEngine;

public class ChestCapManager : MonoBehaviour, IProfileDelegate
{
    const string PROFILE_KEY = "ChestCap";

    private int m_chestsPurchased;
    private int m_chestCap;
    private int m_currentDay;
    private int m_currentMonth;

    public bool IsCapEnabled
    {
        get { return m_chestCap > 0; }
    }

    public bool IsCapped
    {
        // When the cap is 0 this is true even though IsCapEnabled is false, because the count
        // never goes below 0.
        get { return m_chestsPurchased >= m_chestCap;}
    }

    public int ChestsPurchased
    {
        get { return m_chestsPurchased; }
    }

    public int ChestsRemaining
    {
        get { return Mathf.Max(0, m_chestCap - m_chestsPurchased); }
    }

    public int ChestCap
    {
        get { return m_chestCap; }
    }
    
    public void IncrementCounter()
    {
        m_chestsPurchased++;
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public void ResetChestCounterIfNewDay()
    {
        DateTime today = DKCTime.UtcNow;
        // The fields start at 0 and Day is never 0, so the first call on a fresh instance always
        // resets. Example: stored 5 March and today 6 March compare day 5 with day 6, so the
        // counter is reset.
        bool isNewDay = m_currentDay != today.Day || m_currentMonth != today.Month;
        if (isNewDay)
        {
            ResetChestCounter(today);
        }
    }

    private void ResetChestCounter(DateTime time)
    {
        m_chestsPurchased = 0;
        m_currentDay = time.Day;
        m_currentMonth = time.Month;
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    #region IProfileDelegate
    private string m_id;
    public string Id
    {
        get
        {
            if (string.IsNullOrEmpty(m_id))
            {
                m_id = GetType().ToString();
            }
            return m_id;
        }
    }

    public void SaveProfile()
    {
        var dict = KeyValueStorage.GrabDictionary(PROFILE_KEY);
        dict.BulkClear();
        dict.BulkSet("count", m_chestsPurchased);
        dict.BulkSet("day", m_currentDay);
        dict.BulkSet("month", m_currentMonth);
        dict.FinishBulk();
    }

    public void LoadProfile()
    {
        m_chestsPurchased = 0;
        DictionaryValue d;
        if (KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out d))
        {
            d.TryGetValue("count", out m_chestsPurchased);
            d.TryGetValue("day", out m_currentDay);
            d.TryGetValue("month", out m_currentMonth);
        }
    }

    public void PostLoadProfile()
    {
        var restrictions = ManagerCollection.Get<RestrictionsManager>();
        m_chestCap = restrictions.Restrictions.GachaLimit;
    }
    #endregion
}
