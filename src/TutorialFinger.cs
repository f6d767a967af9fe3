/*
 * Places and rotates a pointing finger beside a tutorial target, using the target rectangle from
 * the base class.
 */
using UnityEngine;
using UnityEngine.UI;


public class TutorialFinger : ATutorialView
{
	public void Show(FingerDirection direction, string targetId)
	{
		gameObject.SetActive (true);
		
		Vector2 position;
		Vector2 size;
		
		GetTargetRect(targetId, out position, out size);

		Vector2 center = position + size * 0.5f;
		// Half the size times 0.6667 is about a third of it, so a target 60 high puts the finger
		// 20 above or below its center.
		Vector2 vector = size * 0.5f * 0.6667f;
		
		// A direction without a case here leaves the finger at its previous rotation and position,
		// although the object is still activated.
		switch (direction)
		{
			case FingerDirection.PointDown:
				m_fingerRotator.rotation = Quaternion.identity;
				m_fingerPositioner.anchoredPosition = center + new Vector2(0, vector.y);
				break;

			case FingerDirection.PointUp:
				m_fingerRotator.rotation = Quaternion.Euler(0, 0, 180.0f);
				m_fingerPositioner.anchoredPosition = center - new Vector2(0, vector.y);
				break;
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	#pragma warning disable 0649
	[SerializeField] private RectTransform m_fingerPositioner;
	[SerializeField] private RectTransform m_fingerRotator;
	#pragma warning restore 0649
}
