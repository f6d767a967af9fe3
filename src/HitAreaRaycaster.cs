/*
 * Replaces GraphicRaycaster's graphic search with a search over HitArea objects held in
 * HitAreaRegistry. The public Raycast first drops points that fall outside the viewport or the
 * canvas rect. It then, if the options ask for it, finds the nearest 3D or 2D blocking collider to
 * set a cutoff depth. The static Raycast gathers hit areas under the point and sorts them front to
 * back. If any override hit areas are registered, it uses only those. The instance method then
 * drops graphics that face away, lie behind the camera or lie at or beyond the blocker, and
 * appends the rest as RaycastResults in sorted order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HitAreaRaycaster : GraphicRaycaster
{
	private Canvas m_myCanvas;
	private RectTransform m_myRect;

	/// <summary>
	/// Reused between calls and cleared before each fill.
	/// </summary>
	private List<HitArea> m_RaycastResults = new List<HitArea>();
	/// <summary>
	/// Looks up the Canvas on this GameObject on first use and caches it. If there is none, the
	/// lookup is repeated on each access.
	/// </summary>
	private Canvas canvas
	{
		get
		{
			if (m_myCanvas != null)
				return m_myCanvas;

			m_myCanvas = GetComponent<Canvas>();
			return m_myCanvas;
		}
	}
	
	public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
	{
		if (canvas == null)
			return;

		if (m_myRect == null)
		{
			m_myRect = GetComponent<RectTransform>();
		}

		Vector2 eventPosition;
		// With no camera the position is divided by the window size, so (960, 540) on a 1920x1080
		// screen becomes (0.5, 0.5).
		if( eventCamera == null)
		{
			// Graphics pointers don't pass me a camera, so mouse-space must be normalised wrp
			// the window.
			eventPosition = new Vector2( eventData.position.x / Screen.width, eventData.position.y / Screen.height);
		}
		else
		{
			// If you have an active camera, we'll treat the point as being in viewport space.
			eventPosition = eventCamera.ScreenToViewportPoint(eventData.position);	
		}

		// Discard event if it's off screen
		if (eventPosition.x < 0 || eventPosition.x > 1 || eventPosition.y < 0 || eventPosition.y > 1)
			return;

		// The viewport test above only rejects off-screen points; this test also rejects on-screen
		// points outside this canvas's rect.
		if (!RectTransformUtility.RectangleContainsScreenPoint(m_myRect, eventData.position, eventCamera))
			return;
	
		// MaxValue means nothing is blocking, so every graphic passes the distance cutoff below.
		var hitDepth = float.MaxValue;

		var ray = new Ray();
		if (eventCamera != null)
		{
			ray = eventCamera.ScreenPointToRay(eventData.position);
		}

		if (canvas.renderMode != RenderMode.ScreenSpaceOverlay && blockingObjects != BlockingObjects.None)
		{
			// Fallback ray length when there is no camera; otherwise the full depth between the
			// clip planes is used.
			float distanceToClipPlane = 100.0f;
			if (eventCamera != null)
				distanceToClipPlane = (eventCamera.farClipPlane - eventCamera.nearClipPlane);

			if (blockingObjects == BlockingObjects.ThreeD || blockingObjects == BlockingObjects.All)
			{
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, distanceToClipPlane, m_BlockingMask))
				{
					hitDepth = hit.distance;
				}
			}

			if (blockingObjects == BlockingObjects.TwoD || blockingObjects == BlockingObjects.All)
			{
				RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, distanceToClipPlane, m_BlockingMask);

				if (hit.collider != null)
				{
					// fraction is the share of the cast length travelled, so a fraction of 0.25
					// with a length of 100 gives a depth of 25.
					hitDepth = hit.fraction * distanceToClipPlane;
				}
			}
		}

		m_RaycastResults.Clear();
		Raycast(canvas, eventCamera, eventData, m_RaycastResults);

		for (int index = 0; index < m_RaycastResults.Count; index++)
		{
			var go = m_RaycastResults[index].gameObject;
			bool appendGraphic = true;

			// A positive dot product means the graphic faces the same way as the view. A graphic
			// turned 180 degrees about Y gives -1 and is dropped.
			if (ignoreReversedGraphics)
			{
				if (eventCamera == null)
				{
					// If we dont have a camera we know that we should always be facing forward
					var dir = go.transform.rotation * Vector3.forward;
					appendGraphic = Vector3.Dot(Vector3.forward, dir) > 0;
				}
				else
				{
					// If we have a camera compare the direction against the cameras forward.
					var cameraFoward = eventCamera.transform.rotation* Vector3.forward;
					var dir = go.transform.rotation* Vector3.forward;
					appendGraphic = Vector3.Dot(cameraFoward, dir) > 0;
				}
			}

			if (appendGraphic)
			{
				float distance = 0;

				// Overlay canvases and camera-less events have no depth, so all such hits sit at
				// distance 0 and only a blocker at depth 0 could cut them.
				if (eventCamera == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
				{
					distance = 0;
				}
				else
				{
					Transform trans = go.transform;
					Vector3 transForward = trans.forward;
					// http://geomalgorithms.com/a06-_intersect-2.html
					distance = (Vector3.Dot(transForward, trans.position - ray.origin) / Vector3.Dot(transForward, ray.direction));

					// Check to see if the go is behind the camera.
					if (distance < 0)
						continue;
				}

				// A graphic at exactly the blocker's depth counts as blocked.
				if (distance >= hitDepth)
					continue;
				
				var castResult = new RaycastResult
				{
					gameObject    = go,
					module        = this,
					distance      = distance,
					screenPosition = eventData.position,
					index         = resultAppendList.Count,
					depth         = m_RaycastResults[index].realDepth,
					sortingLayer  = m_RaycastResults[index].sortingLayerID,
					sortingOrder  = m_RaycastResults[index].sortingOrder
				};
				resultAppendList.Add(castResult);
			}
		}
	}

	/// <summary>
	/// Shared static scratch list, emptied at the end of every call.
	/// </summary>
	static readonly List<HitArea> s_SortedGraphics = new List<HitArea>();
	private static void Raycast(Canvas canvas, Camera eventCamera, PointerEventData eventData, List<HitArea> results)
	{
		Vector2 eventPosition = eventData.position;

		var hitAreasList = HitAreaRegistry.Instance.HitAreas;
		// A non-empty override list replaces the normal list entirely, which confines input to
		// those areas while they are registered.
		if ( HitAreaRegistry.Instance.OverrideHitAreas.Count > 0)
		{
			hitAreasList = HitAreaRegistry.Instance.OverrideHitAreas;
		}
		
		for (int i = 0; i < hitAreasList.Count; i++)
		{
			// Only allow raycasting of hit areas specific to the camera
			var graphic = hitAreasList[i];
			// A hit area with no camera of its own accepts events from any camera.
			if (graphic.eventCamera != eventCamera && graphic.eventCamera != null)
				continue;
			
			// Areas with a realDepth of -1 are skipped, as are areas not marked as raycast targets
			// or whose own Raycast test fails.
			if (graphic.raycastTarget && graphic.realDepth != -1 && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventPosition, eventCamera)
				&& graphic.Raycast(eventPosition, eventCamera))
			{
				s_SortedGraphics.Add(graphic);
			}
		}

		// Sorts in descending realDepth, so the top-most area comes first and gets the lowest
		// result index.
		s_SortedGraphics.Sort((g1, g2) => g2.realDepth.CompareTo(g1.realDepth));

		for (int i = 0; i < s_SortedGraphics.Count; i++)
			results.Add(s_SortedGraphics[i]);

		s_SortedGraphics.Clear();
	}
}
