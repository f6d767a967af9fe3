using UnityEngine;

public class TrapUI : MonoBehaviour
{
    /// <summary>
    /// Health component, so the trap health UI element can be positioned.
    /// </summary>
    public TrapHealthUI Health
    {
        get
        {
            return m_health;
        }
    }

    /// <summary>
    /// The trap this UI is covering.
    /// </summary>
    public RaidTrap Target
    {
        get
        {
            return m_trap;
        }
    }

    /// <summary>
    /// Runs once; later calls keep the first health element and its press handler.
    /// </summary>
    public void Initialise(TrapHealthUI healthTemplate)
    {
        if (m_isInitialised)
        {
            return;
        }

        m_health = Instantiate<TrapHealthUI>(healthTemplate, transform);
        m_health.OnPressed += OnHealthPressed;

        m_isInitialised = true;
    }

    /// <summary>
    /// Called when the trap health UI element is pressed by the user, will turn onf the trap switch and charge windows.
    /// </summary>
    private void OnHealthPressed()
    {
        m_roomUI.PurchasedState.DefenderUI.ToggleTrapChargeUI();
    }

    /// <summary>
    /// Changes the trap being tracked.
    /// </summary>
    public void SetTarget(RaidTrap trap)
    {
        m_trap = trap;
        // Cleared so the next TrackTarget reparents onto the new trap's floor even if the
        // reference looks unchanged.
        m_currentFloor = null;

        ResetElements();
        TrackTarget();
    }

    /// <summary>
    /// Requires Initialise first, since m_health is only created there.
    /// </summary>
    private void ResetElements()
    {
        m_health.Reset();
    }

    /// <summary>
    /// Moves the UI element to track the target.
    /// </summary>
    public void TrackTarget()
    {
        if (m_trap == null)
        {
            return;
        }

        int roomIndex = m_trap.Character.RoomIndex;

        IFloor currentFloor = EnvironmentManager.GetFloor(roomIndex);

        // Reparent only when the floor changes; a null floor keeps the old parent but is still
        // recorded.
        if (currentFloor != m_currentFloor)
        {
            if (currentFloor != null)
            {
                transform.SetParent(currentFloor.RoomUIContainer);
            }
            m_currentFloor = currentFloor;
        }

        m_roomUI = EnvironmentManager.Rooms.GetRoom(roomIndex);
        // Takes the world position first, then flattens the local Z under the current parent.
        transform.position = m_trap.transform.position;

        // Standardise the Z value to avoid UI elements being layered in a weird manner.
        transform.localPosition += new Vector3(0, 0, -transform.localPosition.z);
    }

    #region Members

    private RaidTrap m_trap;

    private TrapHealthUI m_health;

    private bool m_isInitialised;

    private IFloor m_currentFloor;

    private RoomUI m_roomUI;

    #endregion
}
