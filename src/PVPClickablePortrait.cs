/*
 * Base for a PvP portrait that wraps a picker slot and runs a send cooldown. The subclass's
 * SetItem sets the cooldown total, and EnterCooldown starts the countdown from it. UpdateTimer is
 * fed elapsed time to count down and to refresh the timer text and fill. OnTriggered marks the
 * portrait used, hides its slot and turns off the call-to-action.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class PVPClickablePortrait<T> : MonoBehaviour
{
    [SerializeField]
    protected Animator m_animator = null;
    [SerializeField]
    protected Text m_timeText = null;
    [SerializeField]
    protected Image m_cooldownFill = null;

    protected float m_sendCooldownRemainingSeconds = 0;
    protected float m_cooldownTotalSeconds = 0;

    protected T m_character = default(T);
    protected bool m_triggered = false;

    public abstract ARaidingPickerSlot<T> SlotComponent { get; }
    public float SendCooldownRemainingSeconds { get { return m_sendCooldownRemainingSeconds; } }
    public T Item { get { return m_character; } }
    public bool HasBeenTriggered { get { return m_triggered; } }

    /// <summary>
    /// Ticks only while time remains. Once the cooldown reaches zero, later calls just hide the
    /// fill.
    /// </summary>
    public void UpdateTimer(float deltaTime)
    {
        if (m_sendCooldownRemainingSeconds > 0)
        {
            // Clamped so the value never goes negative: 0.4 remaining minus a 0.5 step gives 0.
            m_sendCooldownRemainingSeconds = Mathf.Max(0, m_sendCooldownRemainingSeconds - deltaTime);
            if (m_timeText != null)
            {
                // Rounded up, so 2.1 seconds left shows as 3.
                m_timeText.SetText(TimeFormatter.TimeToString(Mathf.CeilToInt(m_sendCooldownRemainingSeconds), 0));
            }
            if (m_cooldownFill != null)
            {
                m_cooldownFill.SetVisible(true);
                // Fraction of the cooldown left: 15 of 30 seconds gives a fill of 0.5.
                m_cooldownFill.fillAmount = Mathf.Clamp01(m_sendCooldownRemainingSeconds / m_cooldownTotalSeconds);
            }

            if (m_sendCooldownRemainingSeconds <= 0)
            {
                // The call-to-action comes back at the end of a cooldown only if the portrait was
                // not triggered.
                m_animator.SetBool("CTA", !m_triggered);
            }
        }
        else if (m_cooldownFill != null)
        {
            m_cooldownFill.SetVisible(false);
        }
    }
    public void EnterCooldown()
    {
        // A triggered portrait never re-enters cooldown.
        if (!m_triggered)
        {
            m_sendCooldownRemainingSeconds = m_cooldownTotalSeconds;
            m_animator.SetBool("CTA", false);
            m_cooldownFill.SetVisible(true);
        }
    }
    public abstract void SetItem(T item);
    public virtual void OnTriggered()
    {
        m_triggered = true;
        m_animator.SetTrigger("Touch");
        m_animator.SetBool("CTA", false);
        this.SlotComponent.gameObject.SetActive(false);
    }
    public abstract void OnClicked();
}
