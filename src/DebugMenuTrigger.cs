using System;
using UnityEngine;

public class DebugMenuTrigger : MonoBehaviour
{
    /// <summary>
    /// The number of touching fingers is compared against this, although the Update shown is empty.
    /// </summary>
    private const int Threshold = 4;

    [SerializeField]
    private System.Collections.Generic.List<GameObject> m_containers;

    public event Action<bool> OnDebugMenuEnabled;

    private int m_numFingers;

    private bool m_enabled;

    /// <summary>
    /// Forces the object active so Start runs and the containers get hidden.
    /// </summary>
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
    }

    public void RefreshAll()
    {
    }

    /// <summary>
    /// Counts touches that are still down. Fingers that ended or were cancelled this frame are
    /// skipped.
    /// </summary>
    private int GetNumFingers()
    {
        int iFingerCount = 0;
        for (int i = 0; i < Input.touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);
            if ( ( touch.phase != TouchPhase.Ended ) && ( touch.phase != TouchPhase.Canceled ) )
            {
                ++iFingerCount;   
            }
        }
        return iFingerCount;
    }

    /// <summary>
    /// Flips visibility on every container together, so they always share one state.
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
