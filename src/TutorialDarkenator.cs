/*
 * Opens one or two padded holes in a darkening overlay over tutorial targets, using the base class
 * to size each hole.
 */
using System;
using UnityEngine;


public class TutorialDarkenator : ATutorialView
{
	public void Show(string targetId, string targetId2 = null)
	{
		gameObject.SetActive(true);

		Vector2 position;
		Vector2 size;
		
		GetTargetRect(targetId, out position, out size);
		
		// Padding grows the hole on every side: with padding 50, position (200, 300) and size
		// (400, 60) become (150, 250) and (500, 160).
		position.x -= m_borderPadding;
		position.y -= m_borderPadding;
		size.x += m_borderPadding * 2;
		size.y += m_borderPadding * 2;
		
		m_darkenatorHole.anchoredPosition = position;
		m_darkenatorHole.sizeDelta = size;

		// The second hole is hidden whenever no second id is given, so a hole from an earlier call
		// doesn't linger.
		if (!String.IsNullOrEmpty(targetId2))
		{
			m_darkenatorHole2.Show();
			GetTargetRect(targetId2, out position, out size);
		
			position.x -= m_borderPadding;
			position.y -= m_borderPadding;
			size.x += m_borderPadding * 2;
			size.y += m_borderPadding * 2;
		
			m_darkenatorHole2.anchoredPosition = position;
			m_darkenatorHole2.sizeDelta = size;
		}
		else
		{
			m_darkenatorHole2.Hide();
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	#pragma warning disable 0649
	[SerializeField] private RectTransform m_darkenatorHole;
	[SerializeField] private RectTransform m_darkenatorHole2;
	[SerializeField] private float m_borderPadding = 50;
	#pragma warning restore 0649
}
