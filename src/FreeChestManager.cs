/*
 * Runs a repeating timer that produces a free chest, chosen by weighted random from
 * FreeChestDatabase, and lets the player open it. LoadData sums the chest weightings and reads the
 * timer length, and LoadProfile restores the pending chest id and last collect time from key-value
 * storage under PROFILE_KEY. Update generates a chest once the timer has run out and none is
 * pending, badging the free chest area; OpenChest hands the chest to ChestRewardManager and
 * restarts the timer. Methods that pick, force or clear the pending chest queue a profile save.
 */
using UnityEngine;
using System;

/// <summary>
/// Handles a timer which the player can receive a free chest at the end of, and opening
/// that chest.
/// </summary>
public class FreeChestManager : MonoBehaviour, IProfileDelegate, IDataLoadable
{
    private const string PROFILE_KEY = "dojo:fcm";

    private FreeChestDatabase m_freeChestDatabase;
    private float m_totalWeighting = 0;
    /// <summary>
    /// Keeps DateTime.MinValue until LoadProfile sets it, and Update refuses to generate a chest
    /// while it still holds that value.
    /// </summary>
    private DateTime m_lastChestCollectedTime = DateTime.MinValue;
    /// <summary>
    /// An empty id means no chest is waiting; any other value is the id of the chest ready to open.
    /// </summary>
    private string m_nextChestId = string.Empty;

    /// <summary>
    /// Timer length in seconds; the 120 default applies only until LoadData replaces it with
    /// TimerValues.FreeChestSeconds.
    /// </summary>
    private int m_timerSeconds = 120;

    public double SecondsRemaining
    {
        get
        {
            // Timer minus time since the last collect, clamped at zero: with a 120 second timer
            // and a collect 50 seconds ago this gives 70, and 200 seconds ago gives 0, not -80.
            return Mathf.Clamp((float)(m_timerSeconds - (DKCTime.UtcNow - m_lastChestCollectedTime).TotalSeconds), 0, float.MaxValue);
        }
    }

    //=============================================================================================
    public void LoadData(IDataLoader loader)
    {
        // Reset first so that calling LoadData again does not add to the previous total.
        m_totalWeighting = 0;
        loader.Load("Data/FreeChestDatabase", ref m_freeChestDatabase);

        for (int i = 0; i < m_freeChestDatabase.Count; ++i)
        {
            // The sum is the upper bound of the random roll in GenerateFreeChest.
            m_totalWeighting += m_freeChestDatabase[i].Weighting;
        }

        TimerValues timerValues = loader.Load<TimerValues>("Data/TimerValuesDatabase");
        m_timerSeconds = timerValues.FreeChestSeconds;
        // Only the seconds value is needed, so the loaded TimerValues object is destroyed once it
        // has been read.
        UnityEngine.Object.Destroy(timerValues);
    }

    //=============================================================================================
    public string Id { get { return GetType().Name; } }

    //=============================================================================================
    public void SaveProfile()
    {
        MelriLor.Core.Storage.DictionaryValue dictionary = MelriLor.Core.Storage.KeyValueStorage.GrabDictionary(PROFILE_KEY);
        // Clearing before setting leaves the stored dictionary holding exactly these two entries.
        dictionary.BulkClear();
        dictionary.BulkSet("NextChestId", m_nextChestId);
        dictionary.BulkSet("LastCollectedTimestamp", m_lastChestCollectedTime);
        dictionary.FinishBulk();
    }

    //=============================================================================================
    public void LoadProfile()
    {
        MelriLor.Core.Storage.DictionaryValue dictionary;
        if (MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue<MelriLor.Core.Storage.DictionaryValue>(PROFILE_KEY, out dictionary))
        {
            m_nextChestId = dictionary.Get<string>("NextChestId", string.Empty);
            // A stored dictionary missing the timestamp starts the timer from now.
            m_lastChestCollectedTime = dictionary.Get<DateTime>("LastCollectedTimestamp", DKCTime.UtcNow);
        }
        else
        {
            m_nextChestId = string.Empty;
            // With no stored profile the timer starts now, so a new player waits one full timer
            // before the first chest.
            m_lastChestCollectedTime = DKCTime.UtcNow;
        }
    }

    //=============================================================================================
    public void PostLoadProfile()
    {
        // Puts the badge back for a chest left unopened when the profile was saved.
        if (!string.IsNullOrEmpty(m_nextChestId))
        {
            ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.FreeChest, BadgeTypes.Exclaimation, -1);
        }
    }

    //=============================================================================================
    public void SetChestAvailable()
    {
        // A collect time one whole timer ago makes SecondsRemaining zero, and Update generates a
        // chest; MinValue stays the mark of a profile not yet loaded, which Update ignores.
        m_lastChestCollectedTime = DKCTime.UtcNow.AddSeconds(-m_timerSeconds);
        Profile.Instance.QueueSave(this);
    }

    //=============================================================================================
    void Update()
    {
        //Ready, with no chest. Generate a chest!
        if (string.IsNullOrEmpty(m_nextChestId) && m_lastChestCollectedTime > DateTime.MinValue &&
            DKCTime.UtcNow >= m_lastChestCollectedTime.AddSeconds(m_timerSeconds))
        {
            // Reached only when no chest is pending, the profile has been loaded and the full
            // timer has elapsed.
            OnTimerFinished();
        }
    }

    //=============================================================================================
    void OnTimerFinished()
    {
        // Checks again so that a chest already pending is never replaced.
        if (string.IsNullOrEmpty(m_nextChestId))
        {
            m_nextChestId = GenerateFreeChest();
            // Saving straight away keeps the chosen chest from being rolled again after a restart.
            Profile.Instance.QueueSave(this);
            ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.FreeChest, BadgeTypes.Exclaimation, -1);
        }
    }

    //=============================================================================================
    public void ForceNextFreeChest(string chestId)
    {
        // Rejects an id that is not in FreeChestDatabase, leaving the pending chest and profile
        // unchanged.
        if(m_freeChestDatabase.GetDefinitionByStringId(chestId, true) == null)
        {
            DKCLog.Error("Attempting to force the next free chest to an invalid chest!");
            return;
        }

        m_nextChestId = chestId;
        Profile.Instance.QueueSave(this);
    }

    //=============================================================================================
    public void OpenChest()
    {
        // Without a pending chest nothing is granted and the timer is not restarted.
        if (string.IsNullOrEmpty(m_nextChestId))
        {
            DKCLog.Error("Attempted to open a chest when one isn't ready!");
            return;
        }

        Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(m_nextChestId);

        // The chest is credited with the Free_Chest economy context.
        ManagerCollection.Get<ChestRewardManager>().ObtainChest(chest, EconomyTracking.Context.Free_Chest, null);

        // BadgeTypes.None with a count of 0 removes the badge that OnTimerFinished or
        // PostLoadProfile set.
        ManagerCollection.Get<GameAreaManager>().BadgeArea(GameAreas.FreeChest, BadgeTypes.None, 0);

        // Restarting the timer also clears m_nextChestId, so the same chest cannot be opened
        // twice.
        StartNextTimer();
    }

    //=============================================================================================
    public void OpenChestInfo()
    {
        Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(m_nextChestId);

        if (string.IsNullOrEmpty(m_nextChestId))
        {
            return;
        }

        // OpenChest is handed to the popup as a callback, so the chest can be opened from the info
        // view.
        ChestInfoPopup.ShowPopup(this, chest, ChestInfoDisplayType.InfoOnly, OpenChest, null);
    }

    //=============================================================================================
    void StartNextTimer()
    {
        // The timer counts from the moment of opening, not from when the chest became available.
        m_lastChestCollectedTime = DKCTime.UtcNow;
        m_nextChestId = string.Empty;
        Profile.Instance.QueueSave(this);
    }

    //=============================================================================================
    private string GenerateFreeChest()
    {
        // Fallback result when the loop ends without reaching zero.
        FreeChestDefinition chestDefinition = m_freeChestDatabase[0];

        // Unity's float Random.Range can return both ends of the range, so the roll lies between 0
        // and m_totalWeighting inclusive.
        float chestSelector = UnityEngine.Random.Range(0, m_totalWeighting);

        for (int i = 0; i < m_freeChestDatabase.Count; ++i)
        {
            // Entries with zero or negative weighting are passed over, so only the index 0
            // fallback can return one of them.
            if (m_freeChestDatabase[i].Weighting > 0)
            {
                chestSelector -= m_freeChestDatabase[i].Weighting;
                // Weightings 3, 0 and 7 give a total of 10; a roll of 4.2 drops to 1.2 after the
                // first entry, skips the second, and reaches -5.8 at the third, which is then
                // chosen.
                if (chestSelector <= 0)
                {
                    chestDefinition = m_freeChestDatabase[i];
                    break;
                }
            }
        }

        return chestDefinition.ID;
    }

    //=============================================================================================
    public void DebugSetShorterTime()
    {
        // Backdates the collect time by the timer minus 120 seconds, so SecondsRemaining becomes
        // 120 whatever the timer length; with a 600 second timer the collect is placed 480 seconds
        // ago.
        m_lastChestCollectedTime = DKCTime.UtcNow - new TimeSpan((m_timerSeconds - 120) * TimeSpan.TicksPerSecond);
    }
}
