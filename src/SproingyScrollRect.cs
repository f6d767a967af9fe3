using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A ScrollRect whose dragging can be switched off without disabling the component, and which
/// reports whether the player is dragging it. A drag moves the normalized position by the pointer
/// movement over the scrollable length, kept within 0..1.
/// </summary>
public class SproingyScrollRect : ScrollRect, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    private bool m_canScroll = true;

    private bool m_dragging;
    private Vector2 m_dragStartPointer;
    private Vector2 m_dragStartPosition;

    /// <summary>
    /// Turning scrolling off also ends a drag in progress; code may still set the position.
    /// </summary>
    public bool CanScroll
    {
        get { return m_canScroll; }
        set
        {
            m_canScroll = value;
            if (!m_canScroll)
            {
                m_dragging = false;
            }
        }
    }

    public bool Dragging { get { return m_dragging; } }

    protected override void OnDisable()
    {
        m_dragging = false;
        base.OnDisable();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!m_canScroll || !IsActive() || content == null)
        {
            return;
        }

        m_dragging = true;
        m_dragStartPointer = eventData.position;
        m_dragStartPosition = normalizedPosition;
    }

    /// <summary>
    /// Moving the pointer up pulls the content up, towards its bottom (position 0).
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!m_dragging)
        {
            return;
        }

        RectTransform view = viewport != null ? viewport : (RectTransform)transform;
        Vector2 scrollable = content.rect.size - view.rect.size;
        Vector2 pointerDelta = eventData.position - m_dragStartPointer;
        Vector2 position = m_dragStartPosition;

        if (horizontal && scrollable.x > 0)
        {
            position.x = Mathf.Clamp01(m_dragStartPosition.x - pointerDelta.x / scrollable.x);
        }

        if (vertical && scrollable.y > 0)
        {
            position.y = Mathf.Clamp01(m_dragStartPosition.y - pointerDelta.y / scrollable.y);
        }

        normalizedPosition = position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        m_dragging = false;
    }
}
