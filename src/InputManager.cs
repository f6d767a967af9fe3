using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Simple class to allow disabling and enabling of inputs
/// </summary>
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Can the player click currently
    /// </summary>
    public bool IsEnabled { get { return m_isEnabled; } }
	
    private EventSystem m_eventSystem;
    /// <summary>
    /// Each bit is one reason for blocking input, and input is enabled only when no bits are set.
    /// For example, with flags 1|4 set, enabling 1 leaves input disabled.
    /// </summary>
    private uint m_disabledFlags;
    private bool m_isEnabled = true;

    /// <summary>
    /// Sets whether the EventSystem should be active or not
    /// </summary>
    /// <param name="enabled">Should inputs be enabled</param>
    private void SetEnabled(bool enabled)
    {
        // The EventSystem is looked up lazily on first use, because EventSystem.current may not
        // exist earlier.
        if (m_eventSystem == null)
        {
            FindEventSystem();
        }

        // The EventSystem is only touched when the state changes. ForceEnabled leaves
        // m_disabledFlags unchanged, so the next Enable or Disable call works out the state from
        // the flags again.
        if (m_isEnabled != enabled)
        {
            m_isEnabled = enabled;
            m_eventSystem.enabled = m_isEnabled;
        }
    }

    /// <summary>
    /// Enables the input system, but overrides it if there are currently disabled flags.
    /// </summary>
    public void ForceEnabled()
    {
        SetEnabled(true);
    }

    /// <summary>
    /// Reenables a portion of the input system if no longer disabled.
    /// </summary>
    /// <param name="flag">The part of the input system to reenable</param>
    public void EnableSystem(InputBlockFlags flag)
    {
        m_disabledFlags &= ~((uint)flag);
        SetEnabled(m_disabledFlags == 0);
    }

    /// <summary>
    /// Disables a portion of the input system
    /// </summary>
    /// <param name="flag">The part of the input system to disable</param>
    public void DisableSystem(InputBlockFlags flag)
    {
        m_disabledFlags |= ((uint)flag);
        SetEnabled(m_disabledFlags == 0);
    }

    /// <summary>
    /// Finds and set events up initially
    /// </summary>
    private void FindEventSystem()
    {
        m_eventSystem = EventSystem.current;
        // The cached state is applied straight away, so any block set before the lookup takes
        // effect as soon as the EventSystem is found.
        m_eventSystem.enabled = m_isEnabled;
    }
}
