/*
 * Base for tutorial overlays that need a target's screen area in the local units of their own
 * bounds rect. GetTargetRect looks the target up by id, takes its world corners, turns them into 0
 * to 1 viewport fractions and scales those by the size of m_bounds, so subclasses can write the
 * result straight into anchored positions and sizes.
 */
using System;
using UnityEngine;


public abstract class ATutorialView : MonoBehaviour
{
	/// <summary>
	/// Buffers reused by every GetTargetRect call on this instance, sized for the four corners that
	/// GetWorldCorners fills.
	/// </summary>
	private Vector3[] worldCornerCache = new Vector3[4];
	private Vector2[] screenpointCache = new Vector2[4];

	protected void GetTargetRect(string targetId, out Vector2 position, out Vector2 size)
	{
		TutorialVisualTarget visualTarget = TutorialTargets.GetTarget(targetId);
		
		if (visualTarget == null)
		{
			DKCLog.Error("Could not find " + targetId);
			Fabric.Crashlytics.Crashlytics.RecordCustomException(
				"NullReferenceException",
				"No tutorial visual target was found: " + targetId,
				new System.Diagnostics.StackTrace());

			position = Vector2.zero;
			// When the target or its canvas is missing, callers still get values: the origin and a
			// 1000 by 1000 area.
			size = Vector2.one * 1000;
			return;
		}
		
		RectTransform targetRect = visualTarget.transform as RectTransform;

		targetRect.GetWorldCorners(worldCornerCache);
		
		Vector2 fingerCanvasSize = m_bounds.rect.size;
		Canvas targetCanvas = targetRect.GetComponentInParent<Canvas>();

		if (targetCanvas == null)
		{
			Fabric.Crashlytics.Crashlytics.RecordCustomException(
				"NullReferenceException",
				"No canvas found on target: " + targetId,
				new System.Diagnostics.StackTrace());

			position = Vector2.zero;
			size = Vector2.one * 1000;
			return;
		}
		
		// A null worldCamera, as on a screen-space overlay canvas, means the world corners are
		// already in screen pixels, so they are divided by the screen size instead.
		Camera targetCamera = targetCanvas.worldCamera;
		
		for (int i = 0; i < 4; i++)
		{
			Vector2 screenPoint = targetCamera != null
				? (Vector2)targetCamera.WorldToViewportPoint(worldCornerCache[i])
				: new Vector2(worldCornerCache[i].x / Screen.width, worldCornerCache[i].y / Screen.height);
			screenpointCache[i] = screenPoint;
		}

		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 is the
		// lower-left origin and index 2 the opposite corner. Fractions (0.25, 0.5) and (0.75, 0.6)
		// in 800 by 600 bounds give position (200, 300) and size (400, 60).
		position = screenpointCache[0];
		position.x *= fingerCanvasSize.x;
		position.y *= fingerCanvasSize.y;
		
		size = screenpointCache[2] - screenpointCache[0];
		size.x *= fingerCanvasSize.x;
		size.y *= fingerCanvasSize.y;
	}
	
	#pragma warning disable 0649
	[SerializeField] private RectTransform m_bounds;
	#pragma warning restore 0649
}
