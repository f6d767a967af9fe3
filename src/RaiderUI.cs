/*
 * Keeps a health bar on screen above a raid character. Initialise clones a health template under
 * this object once, SetTarget swaps the followed raider and resets the bar, and TrackTarget places
 * the UI over the raider. TrackTarget also moves the UI under the room UI container whenever the
 * raider's floor changes.
 */
using UnityEngine;

public class RaiderUI : MonoBehaviour
{
    private RaidCharacter m_raider;
    private RaiderHealthUI m_health;

    private bool m_isInitialised = false;
    private IFloor m_currentFloor = null;

    [SerializeField] private float m_healthVertOffset = 70;

    public RaiderHealthUI Health
    {
        get
        {
            return m_health;
        }
    }
    public RaidCharacter Target
    {
        get
        {
            return m_raider;
        }
    }

    public void Initialise(RaiderHealthUI healthTemplate)
    {
        // Repeat calls do nothing, so only one health bar is ever cloned.
        if (m_isInitialised)
        {
            return;
        }

        // Must run before SetTarget, because ResetElements uses this bar.
        m_health = Instantiate(healthTemplate, transform);

        m_isInitialised = true;
    }

    /// <summary>
    /// Sets a new target for UI to follow.
    /// </summary>
    public void SetTarget(RaidCharacter raider)
    {
        m_raider = raider;
        // Clearing the cached floor makes the next TrackTarget reparent to the new raider's floor.
        m_currentFloor = null;
        ResetElements();
        TrackTarget();
    }

    /// <summary>
    /// Resets the position and values of UI elements.
    /// </summary>
    private void ResetElements()
    {
        m_health.Reset();
    }

    /// <summary>
    /// Updates the position of UI elements.
    /// </summary>
    public void TrackTarget()
    {
        // With no target, the UI stays where it was last placed.
        if (m_raider == null)
        {
            return;
        }
        
        var roomIndex = m_raider.Character.RoomIndex;
        var floor = EnvironmentManager.GetFloor(roomIndex);
        
        if (floor != m_currentFloor)
        {
            // With a null floor the parent is kept, but the cache becomes null, so a later real
            // floor still triggers a reparent.
            if (floor != null)
            {
                transform.SetParent(floor.RoomUIContainer);
            }
            
            m_currentFloor = floor;           
        }
        
        transform.position = m_raider.transform.position;
        // A raider at y 200 with the default offset of 70 puts the UI at y 270.
        transform.position = new Vector3(transform.position.x, transform.position.y + m_healthVertOffset, transform.position.z); 
    }
}
