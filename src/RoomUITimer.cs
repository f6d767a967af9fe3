/*
 * Shows a currency generator's payout and cycle countdown, and switches to a per-second rate once
 * a cycle is shorter than half a second. Refresh redraws the payout text and the mode toggles,
 * then records the interval. Update calls Refresh again whenever the generator's interval moves
 * away from that recorded value, then advances the countdown text and fill bar each frame in
 * normal mode. A missing reference is reported as a custom exception and stops the refresh.
 */
using Clicker.Core;

using UnityEngine;
using UnityEngine.UI;

using System;

public class RoomUITimer : MonoBehaviour
{
#region Fields
    [SerializeField]
    private Text       m_goldOutput;

    [SerializeField]
    private Text       m_timer;

    [SerializeField]
    private Image      m_timerSlider;

    [SerializeField]
    private GameObject m_timerSuperSpeed;

    /// <summary>
    /// Intervals below this many seconds show output per second with a full bar.
    /// </summary>
    private const double SUPER_SPEED_THRESHOLD = 0.5;
    
    private CurrencyGenerator m_generator;

    /// <summary>
    /// Starts false, so the first Refresh toggles the mode objects only when the generator is
    /// already in super speed.
    /// </summary>
    private bool m_wasSuperSpeed;

    /// <summary>
    /// -1 never matches a real interval, which forces Update to call Refresh once after Initialise.
    /// </summary>
    private double m_lastKnownInterval = -1f;
    /// <summary>
    /// -1 forces the countdown text to be written on the next Update.
    /// </summary>
    private int m_lastSeconds = -1;
#endregion

#region Methods
    public void Initialise(CurrencyGenerator generator)
    {
        m_generator = generator;
        m_lastKnownInterval = -1f;
    }

    public void EnableUI(bool enable)
    {
        gameObject.SetActive(enable);
    }

    public void Refresh()
    {
        if (!IsValid())
        {
            return;
        }

        if (m_wasSuperSpeed != IsSuperSpeed)
        {
            m_timerSuperSpeed.SetActive(IsSuperSpeed);
            m_timer.gameObject.SetActive(!IsSuperSpeed);
            m_wasSuperSpeed = IsSuperSpeed;
        }

        // Super speed
        if (IsSuperSpeed)
        {
            m_timerSlider.fillAmount = 1f;

            // In super speed the text shows a rate; in normal mode it shows the payout per cycle.
            double outputPerSecond = m_generator.CalculateMultipliedOutputPerSecond(MultiplierTypes.AllOnline);
            string output = outputPerSecond.CurrencyToString(0);
            m_goldOutput.text = output + "/s";
        }
        // Normal
        else
        {
            // Always refresh the output
            double output = m_generator.CalculateMultipliedOutput(MultiplierTypes.AllOnline);
            m_goldOutput.text = output.CurrencyToString(0);
        }

        m_lastKnownInterval = m_generator.CurrentInterval;
        // The interval was just recorded, so this direct Update skips Refresh and only redraws the
        // countdown and bar.
        Update();
    }

    /// <summary>
    /// Reports the first missing reference found and returns false. The message includes the most
    /// recent spell effect id.
    /// </summary>
    private bool IsValid()
    {
        if (m_generator == null)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("RoomUITimerRefreshException", "m_generator was null. Caused by removing spell: " + OngoingEffect.MostRecentSpellEffectId, new System.Diagnostics.StackTrace(true));
            return false;
        }

        if (m_timerSuperSpeed == null)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("RoomUITimerRefreshException", "m_timerSuperSpeed was null. Caused by removing spell: " + OngoingEffect.MostRecentSpellEffectId, new System.Diagnostics.StackTrace(true));
            return false;
        }
        if (m_timer == null)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("RoomUITimerRefreshException", "m_timer was null. Caused by removing spell: " + OngoingEffect.MostRecentSpellEffectId, new System.Diagnostics.StackTrace(true));
            return false;
        }
        if (m_timerSlider == null)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("RoomUITimerRefreshException", "m_timerSlider was null. Caused by removing spell: " + OngoingEffect.MostRecentSpellEffectId, new System.Diagnostics.StackTrace(true));
            return false;
        }
        if (m_goldOutput == null)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("RoomUITimerRefreshException", "m_goldOutput was null. Caused by removing spell: " + OngoingEffect.MostRecentSpellEffectId, new System.Diagnostics.StackTrace(true));
            return false;
        }

        return true;
    }
        
    private void OnEnable()
    {
        if (m_generator != null)
        {
            // Enabling resets the cached second so the countdown text is rebuilt. Before
            // Initialise, nothing runs.
            m_lastSeconds = -1;
            Refresh();
        }
    }
#endregion

#region Accessors
    public bool IsSuperSpeed
    {
        get
        {
            // Returns false and reports only when the generator is missing and a spell id has been
            // recorded.
            if (m_generator == null && !string.IsNullOrEmpty(OngoingEffect.MostRecentSpellEffectId))
            {
                Fabric.Crashlytics.Crashlytics.RecordCustomException("MissingGenerator", "Caused by removing spell: " + OngoingEffect.MostRecentSpellEffectId, new System.Diagnostics.StackTrace());
                return false;
            }

            return m_generator.CurrentInterval < SUPER_SPEED_THRESHOLD;
        }
    }
#endregion

#region Unity Messages
    private void Update()
    {
        if (m_generator == null)
        {
            return;
        }

        // Compared approximately, so small floating differences in the interval do not trigger a
        // Refresh every frame.
        if (!MathsUtils.Approximately(m_lastKnownInterval, m_generator.CurrentInterval))
        {
            Refresh();
        }

        // Fill amount Update
        if (!IsSuperSpeed)
        {
            // Fill amount
            double remainingInterval = m_generator.CurrentInterval - m_generator.AccumulatedTime;
            // Rounds the remaining time up to the displayed second. For example, 3.2 seconds left
            // shows 4, and 0.4 shows 1.
            int numSeconds = (int)Math.Floor(remainingInterval) + 1;

            // The text is rebuilt only when the whole second changes, not on every frame.
            if (numSeconds != m_lastSeconds)
            {
                m_timer.text = numSeconds.TimeToString();
                m_lastSeconds = numSeconds;
            }
            
            m_timerSlider.fillAmount = (float)m_generator.ElapsedIntervalPercentage;
        }
    }
#endregion
}
