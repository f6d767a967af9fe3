using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class TrapHealthUI : MonoBehaviour
{
    /// <summary>
    /// Wether the UI element is disabled from activation or can be toggled to activate/deactive.
    /// </summary>
    public enum State
    {
        Normal,
        Disabled,
        Hidden
    }

    /// <summary>
    /// Fired when the health UI is pressed.
    /// </summary>
    public event Action OnPressed = () => { };

    /// <summary>
    /// Sets the current states of the charges, will bounce the UI if they
    /// change.
    /// </summary>
    /// <param name="current">The current number of charges.</param>
    /// <param name="max">The maximum charges possible with the trap.</param>
    public void SetCharges(int current, int max)
    {
        // The max is stored every call, but visuals refresh only when the current count changes.
        m_maxCharges = max;

        // Check for number change.
        if (m_currentCharges != current)
        {
            m_currentCharges = current;

            // Only bounce when switched on, since the element can be hidden/disabled.
            if (m_state == State.Normal)
            {
                m_animator.SetTrigger("Bounce");
            }

            RefreshVisuals();
        }
    }

    /// <summary>
    /// Sets the cooldown value of the charge refreshing.
    /// </summary>
    /// <param name="value">The remaining cooldown, empty when 0, full when 1.</param>
    public void SetRechargeCooldown(float value)
    {
        // Exact float compare; repeated identical values skip the refresh and any Refill trigger.
        if (m_rechargeCooldown != value)
        {
            m_rechargeCooldown = value;

            // Bounce when reach full to go with the charge refresh sound.
            if (value >= 1 && m_currentCharges != m_maxCharges)
            {
                m_animator.SetTrigger("Refill");
            }

            RefreshVisuals();
        }
    }

    /// <summary>
    /// Toggles between the disabled and normal display states. 
    /// </summary>
    /// <param name="state"></param>
    public void SetState(State state)
    {
        m_state = state;
        RefreshVisuals();
    }

    /// <summary>
    /// Resets all the values on the UI element.
    /// </summary>
    public void Reset()
    {
        SetCharges(1, 1);
        SetRechargeCooldown(1);
    }

    /// <summary>
    /// Resresh the visible state of the elements.
    /// </summary>
    public void RefreshVisuals()
    {
        if (m_state == State.Hidden)
        {
            m_container.Hide();
            m_disabledContainer.Hide();
        }
        else if (m_state == State.Normal)
        {
            m_container.Show();
            m_disabledContainer.Hide();

            if (m_healthBar != null)
            {
                // Hide the healtbar bar if full charges.
                if (m_currentCharges == m_maxCharges)
                {
                    m_healthBar.fillAmount = 0;
                }
                else
                {
                    m_healthBar.fillAmount = m_rechargeCooldown;
                }
            }
        }
        else if (m_state == State.Disabled)
        {
            m_container.Hide();
            m_disabledContainer.Show();
        }

        // Both texts are updated in every state, so switching state later shows the current count.
        m_valueText.text = m_currentCharges.ToString();
        m_disabledValueText.text = m_currentCharges.ToString();
    }

    /// <summary>
    /// From the UI element.
    /// </summary>
    public void _HealthUITapped()
    {
        OnPressed();
    }

    #region Members

    [SerializeField]
    private GameObject m_container;

    [SerializeField]
    private Image m_healthBar;

    [SerializeField]
    private Text m_valueText;

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private GameObject m_disabledContainer;

    [SerializeField]
    private Text m_disabledValueText;

    [SerializeField]
    private Animator m_disabledAnimator;

    private int m_currentCharges = -1;

    private int m_maxCharges = -1;

    /// <summary>
    /// -1 differs from any real cooldown, so the first SetRechargeCooldown always refreshes.
    /// </summary>
    private float m_rechargeCooldown = -1;

    private State m_state;

    #endregion
}
