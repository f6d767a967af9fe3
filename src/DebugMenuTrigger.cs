/*
 * Opens and closes a debug menu by touch. Each frame, Update counts touches that have not ended or
 * been cancelled, and it toggles the menu on the frame that count rises from below four to four or
 * more. Toggle flips the enabled flag and sets every listed container to match. Update then asks
 * SceneTransitionManager to show the Debug popup or to close the debug menu. Start hides all
 * containers so the menu begins closed.
 */
using System;
using UnityEngine;

public class DebugMenuTrigger : MonoBehaviour
{
    /// <summary>
    /// The number of touching fingers that toggles the debug menu.
    /// </summary>
    private const int Threshold = 4;

    [SerializeField]
    private System.Collections.Generic.List<GameObject> m_containers;

    public event Action<bool> OnDebugMenuEnabled;

    /// <summary>
    /// Last frame's finger count; the threshold check compares against it so that holding the
    /// fingers down does not toggle again.
    /// </summary>
    private int m_numFingers;

    private bool m_enabled;

    private void Awake()
    {
        gameObject.SetActive(true);
    }

    private void Start()
    {
        for ( int i = 0; i < m_containers.Count; ++i )
        {
            m_containers[i].SetActive( false );
        }
        m_enabled = false;
    }

    private void Update()
    {
        // The fingers reaching the threshold toggle the overlay and the menu, once per touch.
        int numFingers = GetNumFingers();
        if (numFingers >= Threshold && m_numFingers < Threshold)
        {
            Toggle();
            SceneTransitionManager scenes = ManagerCollection.Get<SceneTransitionManager>();
            if (m_enabled)
            {
                scenes.ShowPopup(PopupType.Debug);
            }
            else
            {
                scenes.CloseDebugMenu();
            }
        }
        m_numFingers = numFingers;
    }

    public void RefreshAll()
    {
    }

    private int GetNumFingers()
    {
        int iFingerCount = 0;
        for (int i = 0; i < Input.touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);
            // Touches in the Ended or Canceled phase are still reported on that frame, so they are
            // excluded; Began, Moved and Stationary touches count.
            if ( ( touch.phase != TouchPhase.Ended ) && ( touch.phase != TouchPhase.Canceled ) )
            {
                ++iFingerCount;   
            }
        }
        return iFingerCount;
    }

    /// <summary>
    /// Calling this directly only flips the containers; showing the popup or closing the menu
    /// happens only in Update.
    /// </summary>
    public void Toggle()
    {
        m_enabled = !m_enabled;
        for ( int i = 0; i < m_containers.Count; ++i )
        {
            m_containers[i].SetActive( m_enabled );
        }
        RefreshAll();
    }

}
