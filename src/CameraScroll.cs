using UnityEngine;

/// <summary>
/// Moves the main camera up and down with the environment's scroll rect: a vertical normalized
/// position of 1 (the top) puts the camera at MaxYOffset, 0 at MinYOffset.
/// </summary>
public class CameraScroll : SingletonInstance<CameraScroll>
{
    [SerializeField]
    private Camera m_mainCamera;

    [SerializeField]
    private float m_minYOffset;

    [SerializeField]
    private float m_maxYOffset;

    private SproingyScrollRect m_scrollRect;

    public Camera MainCamera { get { return m_mainCamera; } }

    private void Awake()
    {
        m_scrollRect = GetComponentInChildren<SproingyScrollRect>();
        if (m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }
    }

    private void OnDestroy()
    {
        if (m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
        }
    }

    public float MinYOffset()
    {
        return m_minYOffset;
    }

    public float MaxYOffset()
    {
        return m_maxYOffset;
    }

    public void OnScrollValueChanged(Vector2 value)
    {
        Vector3 position = m_mainCamera.transform.localPosition;
        position.y = Mathf.Lerp(m_minYOffset, m_maxYOffset, value.y);
        m_mainCamera.transform.localPosition = position;
    }

    /// <summary>
    /// Lets the player pan again; the camera keeps following the scroll rect either way.
    /// </summary>
    public void EnableScrolling()
    {
        if (m_scrollRect != null)
        {
            m_scrollRect.CanScroll = true;
        }
    }

    public void DisableScrolling()
    {
        if (m_scrollRect != null)
        {
            m_scrollRect.CanScroll = false;
        }
    }
}
