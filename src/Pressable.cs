/*
 * Turns pointer events into press-down and press-up events that carry the screen position. While a
 * press is held, leaving the object fires up and re-entering fires down again, so listeners see
 * the press pause while the pointer is outside.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class Pressable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	[System.Serializable]
	public class PressEvent : UnityEvent<Vector3>
    { }
	
	public PressEvent OnPressDown;
	public PressEvent OnPressUp;

	/// <summary>
	/// Set on pointer down and cleared only on pointer up; enter and exit read it but never change
	/// it.
	/// </summary>
	bool m_isPressed;

	//-----------------------------------------------------------------------------
	//------------------- Input Event Handlers and Functions ---------------------
	//-----------------------------------------------------------------------------

	public void OnPointerDown(PointerEventData eventData)
	{
		m_isPressed = true;
		OnPressDown.Invoke(eventData.position);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_isPressed = false;
		OnPressUp.Invoke(eventData.position);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if( m_isPressed)
		{
			OnPressDown.Invoke(eventData.position);
		}
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		if( m_isPressed)
		{
			OnPressUp.Invoke(eventData.position);
		}
	}
}
