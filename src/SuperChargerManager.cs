/*
 * Manages a timed currency-generation multiplier won by a wheel spin. RollNewMultiplierBonus picks
 * a pending value, and ActivateMultiplerBonus makes it the active bonus and starts or keeps the
 * timer. SetMultiplier then replaces the timed multiplier registered with the currency generator,
 * scaled by a global wheel factor from the character effects. Update clears the bonus once that
 * registered multiplier reports it is done. Gem cost and free spins are refreshed before each
 * roll, and the timer, bonus, forced value, next free spin time and the non-maximum roll streak
 * are saved to and reloaded from key-value profile storage.
 */
using System;
using DKC;
using MelriLor.Core.Storage;
using UnityEngine;

using Clicker.Core;

public class SuperChargerManager : MonoBehaviour, IProfileDelegate, IInitialised
{
    private const int DEFAULT_MULTIPLIER = 1;

    public Action OnMultiplierChanged = () => { };
    public Action OnMultiplierRolled = () => { };
    public Action OnSpinComplete = () => { };
    public Action OnFreeSpinsChanged = () => { };
    
    [SerializeField] private int m_minimumBonus = 2;
    [SerializeField] private int m_maximumBonus = 4;
    /// <summary>
    /// Number of consecutive rolls below the maximum that must be exceeded before a roll is forced
    /// to the maximum.
    /// </summary>
    [SerializeField] private int m_forceMaximumRollThreshold = 5;

    public int MinimumBonus { get { return m_minimumBonus; } }
    public int MaximumBonus { get { return m_maximumBonus; } }

    /// <summary>
    /// Raw bonus times the global wheel factor, truncated to an int. A raw 3 with a factor of 1.5
    /// gives 4.5, reported as 4.
    /// </summary>
    public int MultiplierBonus { get { return (int) m_spellModifiedMultiplierBonus; } }
    public int RawMultiplierBonus { get { return m_multiplierBonus; } }
    public int RolledMultiplierBonus { get { return m_rolledMultiplerBonus; } }

    /// <summary>
    /// DEFAULT_MULTIPLIER is 1, so any bonus above it counts as active.
    /// </summary>
    public bool IsMultiplierBonusActive { get { return m_multiplierBonus > 1; } }

    public double MultiplierTimeRemaining
    {
        get { 
            // Seconds left in the active window. With 600 active seconds started 200 seconds ago
            // this gives 400; past the end, the clamp returns 0 instead of a negative value.
            double duration = (double) m_activeTimeSeconds - (DKCTime.UtcNow - m_startTimestamp).TotalSeconds;

            return Mathf.Clamp((float) duration, 0f, float.MaxValue);
        }
    }

    private int m_activeTimeSeconds;
    private DateTime m_startTimestamp = DateTime.MinValue;

    private CurrencyGeneratorMultiplier m_currentMultipler;

    private double m_spellModifiedMultiplierBonus = 1;
    private int m_multiplierBonus = DEFAULT_MULTIPLIER;
    private int m_rolledMultiplerBonus = DEFAULT_MULTIPLIER;

    /// <summary>
    /// A value above zero replaces the next roll once and is then set back to -1. It is saved, so
    /// it survives a restart.
    /// </summary>
    private int m_forcedMultiplier = -1;

    private int m_freeSpins = 0;
    private DateTime m_nextFreeSpinTime;

    /// <summary>
    /// Current streak of rolls below the maximum, used by the forced-maximum rule and saved with
    /// the profile.
    /// </summary>
    private int m_nonMaximumRollCount;

    private int m_gemCost;

    #region Init

    public void Initialise()
    {
        ManagerCollection.Get<InvestorManager>().StatusChanged += HandleInvestorStatusChanged;
    }

    public void Shutdown() {
        ManagerCollection.Get<InvestorManager>().StatusChanged -= HandleInvestorStatusChanged;
    }

    #endregion

    #region Multiplier Handling

    void Update()
    {
        if (!App.HasInitialized)
        {
            return;
        }
        
        // Waits until App has initialised, then checks IsDone every frame against the current
        // timestamp.
        if (m_currentMultipler != null && m_currentMultipler.IsDone(DKCTime.UtcNowTimestamp))
        {
            ResetMultiplier();
        }
    }

    private void ResetMultiplier()
    {
        if (m_currentMultipler != null)
        {
            m_currentMultipler = null;
            // Drops finished wheel multipliers from the generator, then sets all three bonus
            // fields back to 1, queues a save and highlights the wheel area again.
            ManagerCollection.Get<CurrencyGeneratorManager>().ClearFinishedMultipliers(MultiplierTypes.Wheel);

            m_multiplierBonus = DEFAULT_MULTIPLIER;
            m_spellModifiedMultiplierBonus = DEFAULT_MULTIPLIER;
            m_rolledMultiplerBonus = DEFAULT_MULTIPLIER;

            OnMultiplierChanged();

            Profile.Instance.QueueSave(this);

            ManagerCollection.Get<GameAreaManager>().CTAArea(GameAreas.IVIWheel, true);

            OnMultiplierChanged.Invoke();
        }
    }

    public void ForceNextMultiplierValue(int value)
    {
        m_forcedMultiplier = value;
        // Saves at once, so the forced value is kept even if the app closes before the next roll.
        SaveProfile();
    }

    public void RollNewMultiplierBonus()
    {
        RefreshGemCost();
        
        // A forced value takes priority over the streak rule and leaves the streak unchanged.
        if (m_forcedMultiplier > 0)
        {
            m_rolledMultiplerBonus = m_forcedMultiplier;
            m_forcedMultiplier = -1;
        }
        else if (m_nonMaximumRollCount > m_forceMaximumRollThreshold)
        {
            // With the default threshold of 5, six non-maximum rolls in a row bring the count to
            // 6. The seventh roll is then forced to the maximum and the streak resets.
            m_rolledMultiplerBonus = m_maximumBonus;
            m_nonMaximumRollCount = 0;
        }
        else
        {
            // Unity's integer Random.Range excludes its upper bound, hence the +1. The defaults of
            // 2 and 4 give 2, 3 or 4.
            m_rolledMultiplerBonus = UnityEngine.Random.Range(m_minimumBonus, m_maximumBonus + 1);
            
            if (m_rolledMultiplerBonus != m_maximumBonus)
            {
                m_nonMaximumRollCount++;
            }
            else
            {
                m_nonMaximumRollCount = 0;
            }
        }

        OnMultiplierRolled();
    }

    public void ActivateMultiplerBonus()
    {
        // Uses up a held free spin, if there is one, before the roll is applied.
        if (m_freeSpins > 0)
        {
            m_freeSpins--;
            OnFreeSpinsChanged.Invoke();
        }
        
        // The rolled value becomes the active bonus and the pending roll goes back to 1.
        m_multiplierBonus = m_rolledMultiplerBonus;
        m_rolledMultiplerBonus = DEFAULT_MULTIPLIER;

        TimerValues timerValues = ManagerCollection.Get<MiscValuesManager>().TimerValues;
        // The timer restarts only when less than one wheel period remains. With a 300-second
        // period, 100 seconds left restarts at a full 300, while 500 left keeps the current window
        // and its end time.
        if (MultiplierTimeRemaining < timerValues.IVIWheelSeconds)
        {
            m_startTimestamp = DKCTime.UtcNow;
            m_activeTimeSeconds = timerValues.IVIWheelSeconds;
        }

        if (m_multiplierBonus >= MaximumBonus)
        {
            ManagerCollection.Get<MissionManager>().Tracker.SuperChargerMaxGained();
        }

        SetMultiplier();

        Profile.Instance.QueueSave(this);

        if (OnSpinComplete != null)
        {
            OnSpinComplete();
        }
    }


    public bool CanExtend()
    {
        TimerValues timerValues = ManagerCollection.Get<MiscValuesManager>().TimerValues;
        // True when one more period fits under the maximum. For example, 1300 left plus 300 is
        // 1600, which is within a maximum of 1800.
        return MultiplierTimeRemaining + timerValues.IVIWheelSeconds <= timerValues.IVIWheelMaximumSeconds;
    }

    public bool NearMaxExtend()
    {
        TimerValues timerValues = ManagerCollection.Get<MiscValuesManager>().TimerValues;
        // True when a second further period would pass the maximum: 1300 + 300 + 300 = 1900, which
        // exceeds 1800.
        return MultiplierTimeRemaining + timerValues.IVIWheelSeconds + timerValues.IVIWheelSeconds >
               timerValues.IVIWheelMaximumSeconds;
    }
        
    
    public void ExtendDuration()
    {
        TimerValues timerValues = ManagerCollection.Get<MiscValuesManager>().TimerValues;

        // Uses the same limit as CanExtend. The start timestamp stays put, so adding to the active
        // seconds pushes the end time out by one period.
        if (MultiplierTimeRemaining + (double) timerValues.IVIWheelSeconds > timerValues.IVIWheelMaximumSeconds)
        {
            return;
        }

        m_activeTimeSeconds += timerValues.IVIWheelSeconds;

        SetMultiplier();

        Profile.Instance.QueueSave(this);
    }


    private void SetMultiplier()
    {
        // Removes any previous timed multiplier first, so this manager keeps only one wheel
        // multiplier registered at a time.
        if (m_currentMultipler != null)
        {
            ManagerCollection.Get<CurrencyGeneratorManager>().RemoveMultipler(m_currentMultipler);
            m_currentMultipler = null;
        }

        if (m_multiplierBonus > 1)
        {
            double inv = ManagerCollection.Get<CharacterEffectManager>().GlobalWheelMultiplier();
            // The spell-modified bonus is recomputed from the raw bonus on every call, including
            // the calls made on investor status changes and after profile load.
            m_spellModifiedMultiplierBonus = m_multiplierBonus * inv;
           
            // Registered with the stored start time and duration, so after a reload the
            // generator's timer matches the saved window instead of starting over.
            m_currentMultipler = ManagerCollection.Get<CurrencyGeneratorManager>().ValueMultipliers
                .AddTimed (MultiplierTypes.Wheel, MultiplierAppState.Any,  m_spellModifiedMultiplierBonus, 
                    m_startTimestamp, m_activeTimeSeconds);

            WheelSpunCondition.s_wheelSpun = true;

            ManagerCollection.Get<GameAreaManager>().CTAArea(GameAreas.IVIWheel, false);
        
        } else {
            ManagerCollection.Get<GameAreaManager>().CTAArea(GameAreas.IVIWheel, true);
        }

        OnMultiplierChanged();
    }

    public void RefreshGemCost()
    {
        TimerValues timerValues = ManagerCollection.Get<MiscValuesManager>().TimerValues;
        // This base cost from the timer values applies unless a free spin is granted below.
        m_gemCost = timerValues.IviWheelGemCost;

        RestrictionsDefinition restrictions = ManagerCollection.Get<RestrictionsManager>().Restrictions;

        if (restrictions.ReplaceIVIWithPremiumCurrency)
        {
            DateTime serverTime = DKCTime.UtcNow;

            // Server time replaces local time only when it is trusted. A next free spin time more
            // than one full timer ahead is pulled back to exactly one timer from now.
            if (DKCTime.ShouldTrustServerTime())
            {
                serverTime = DKCTime.GetCurrentServerTime();

                if ((m_nextFreeSpinTime - serverTime).TotalMinutes >
                    timerValues.IviWheelFreeSpinTimerMins) // In case next free spin is set incorrectly
                    m_nextFreeSpinTime = serverTime.AddMinutes(timerValues.IviWheelFreeSpinTimerMins);
            }

            // A free spin is granted only when none is held and the scheduled time has passed. The
            // cost becomes 0 and the next free spin is scheduled one timer later.
            if (m_freeSpins <= 0 && serverTime >= m_nextFreeSpinTime)
            {
                m_gemCost = 0;
                m_nextFreeSpinTime = serverTime.AddMinutes(timerValues.IviWheelFreeSpinTimerMins);
                AwardFreeSpin();
            }
        }
    }

    public int GetGemCost()
    {
        return m_gemCost;
    }
    #endregion

    #region Profile

    #region Delegate implementation

    public string Id
    {
        get
        {
            return GetType().Name;
        }
    }

    #endregion


    const string KV_ROOT = "SuperCharger";
    const string KEY_START = "StartTimestamp";
    const string KEY_ACTIVE = "ActiveTimeSeconds";
    const string KEY_MULTIPLIER = "Multiplier";
    const string KEY_FORCED_IVI = "NextMultiplier";
    const string KV_NEXT_FREE_SPIN = "NextFreeSpinTime";
    const string KEY_NON_MAX_ROLL_COUNT = "NonMaximumRollCount";

    public void SaveProfile()
    {
        DictionaryValue superCharger = KeyValueStorage.GrabDictionary(KV_ROOT);

        // The stored dictionary is cleared before the values are written, so keys that are no
        // longer set do not linger.
        superCharger.BulkClear();

        // pass time stamp and active time to persist across sessions.
        superCharger.BulkSet(KEY_START, m_startTimestamp);
        superCharger.BulkSet(KEY_ACTIVE, m_activeTimeSeconds);
        superCharger.BulkSet(KEY_MULTIPLIER, m_multiplierBonus);
        superCharger.BulkSet(KEY_FORCED_IVI, m_forcedMultiplier);
        superCharger.BulkSet(KV_NEXT_FREE_SPIN, m_nextFreeSpinTime);
        superCharger.BulkSet(KEY_NON_MAX_ROLL_COUNT, m_nonMaximumRollCount);

        superCharger.FinishBulk();
    }

    public void LoadProfile()
    {
        DictionaryValue superCharger;

        if (KeyValueStorage.TryGetKeyValue(KV_ROOT, out superCharger))
        {
            // if we have load these two value then
            // we can easily tie in when the timer should of executed previously
            m_startTimestamp = superCharger.Get<DateTime>(KEY_START);
            m_activeTimeSeconds = superCharger.Get<int>(KEY_ACTIVE);
            m_multiplierBonus = superCharger.Get<int>(KEY_MULTIPLIER);
            // A missing forced value falls back to -1, meaning no forced roll. A missing next free
            // spin time falls back to now, so a free spin can be granted on the next refresh.
            m_forcedMultiplier = superCharger.Get<int>(KEY_FORCED_IVI, -1);

            m_nextFreeSpinTime = superCharger.Get<DateTime>(KV_NEXT_FREE_SPIN, DKCTime.UtcNow);
            m_nonMaximumRollCount = superCharger.Get<int>(KEY_NON_MAX_ROLL_COUNT);
        }
    }

    public void PostLoadProfile()
    {
        //if we have anything different on the Load then the default, then trigger multiplier again.
        SetMultiplier();
        // Rechecks free spins after load, since a saved next free spin time may already have
        // passed.
        RefreshGemCost();
    }
    #endregion

    private void HandleInvestorStatusChanged(bool active)
    {
        // Re-registers the bonus so the spell-modified value and the timed multiplier are rebuilt
        // with the current global factor.
        SetMultiplier();
    }

    public void AwardFreeSpin()
    {
        m_freeSpins++;
        OnFreeSpinsChanged.Invoke();
    }

    public bool HasFreeSpin()
    {
        return m_freeSpins > 0;
    }

    #region Debug

    public void DebugResetWheel()
    {
        // Unlike ResetMultiplier, this does not queue a save or change the wheel highlight, and it
        // leaves the stored timer values as they are.
        if (m_currentMultipler != null)
        {
            ManagerCollection.Get<CurrencyGeneratorManager>().RemoveMultipler(m_currentMultipler);
            m_currentMultipler = null;
        }

        m_multiplierBonus = DEFAULT_MULTIPLIER;
        m_spellModifiedMultiplierBonus = DEFAULT_MULTIPLIER;
        m_rolledMultiplerBonus = DEFAULT_MULTIPLIER;

        OnMultiplierChanged();
    }

    public void DebugSetShorterWheelTimer(int seconds)
    {
        // Acts only when a multiplier is registered: it restarts the window now with the given
        // length and registers the multiplier again.
        if (m_currentMultipler != null)
        {
            ManagerCollection.Get<CurrencyGeneratorManager>().RemoveMultipler(m_currentMultipler);
            m_currentMultipler = null;

            m_startTimestamp = DKCTime.UtcNow;
            m_activeTimeSeconds = seconds;

            SetMultiplier();
        }
    }

    #endregion
}
