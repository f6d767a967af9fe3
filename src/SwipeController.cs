using UnityEngine;

/// <summary>
/// Turns a horizontal drag of the first touch into ShiftLeft or ShiftRight, at most once per touch.
/// </summary>
public class SwipeController : SingletonInstance<SwipeController>
{
	[SerializeField] private float m_screenThreshold = 0.2f; //Portion of screen for a complete swipe?
	[SerializeField] private float m_timeThreshold = 3.0f; //Time to complete swife?

	public System.Action ShiftLeft;
	public System.Action ShiftRight;

	private Vector2 m_initialTouchPos;
	private float m_initialTime;

	// Due to calculations being performed every time an Awake occurs, I reduced
	// the number of calculations and stored the values as globals.
	private float m_swipePixels;

	// Because the time may be negative, this is to prevent a swipe from happening.
	// Whether to do a swipe or not.
	private bool m_doSwipe;

	// Disable swipe for a duration.
	private float m_remainingDisabledTime = -1f;

    public static bool GlobalSwipeEnabled = true;

	/// <summary>
	///Initialisation
	/// </summary>
	void Awake() 
	{
		// At least 32 pixels so a small screen still needs a real drag; e.g. a 1080-wide screen at
		// 0.2 needs 216.
		m_swipePixels = Mathf.Max(32, Screen.width * m_screenThreshold);
		m_doSwipe = false;
	}

	/// <summary>
	/// Keeps the longer of the current and requested disable time, so a short request never cuts a
	/// longer one.
	/// </summary>
	public void DisableSwipeForSeconds(float seconds)
	{
		m_remainingDisabledTime = Mathf.Max(m_remainingDisabledTime, seconds);
	}

	/// <summary>
	///Update is called once per frame
	/// </summary>
	void Update() 
	{
		// Does nothing until both callbacks are set, since PerformSwipe calls them without null
		// checks.
		if (ShiftLeft == null || ShiftRight == null)
			return;

		if(m_remainingDisabledTime > 0f)
			m_remainingDisabledTime -= Time.deltaTime;

		if (!GlobalSwipeEnabled || m_remainingDisabledTime > 0f)
			return;

		if(Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			if(touch.phase == TouchPhase.Began) 
			{
				m_initialTouchPos = touch.position;
				m_initialTime = Time.realtimeSinceStartup;
				m_doSwipe = true; 
			}

			if(m_doSwipe && touch.phase == TouchPhase.Moved) 
			{
				PerformSwipe(touch.position);
			}
		 }
	}

	/// <summary>
	/// Determines if shift left or shift right was performed
	/// or swipe not completed as yet.
	/// </summary>
	/// <param name="pos">Position</param>
	private void PerformSwipe(Vector2 pos) 
	{
		// A drag held longer than m_timeThreshold restarts from the current point instead of
		// firing.
		if (Time.realtimeSinceStartup - m_initialTime > m_timeThreshold)
		{
			m_initialTouchPos = pos;
			m_initialTime = Time.realtimeSinceStartup;
			return;
		}

		Vector2 swipe = pos - m_initialTouchPos;
		float xComponent = Mathf.Abs(swipe.x);

		if(xComponent > m_swipePixels) 
		{
			// A drag steeper than 0.75 vertical per horizontal counts as a scroll, not a swipe,
			// and restarts measuring.
			if(Mathf.Abs(swipe.y) > 0.75f * xComponent) 
			{
				m_initialTouchPos = pos;
				m_initialTime = Time.realtimeSinceStartup;
				return;
			}

			m_doSwipe = false;

			// Dragging right shifts left.
			if(swipe.x > 0) 
			{
				ShiftLeft();
			}
	        else 
			{
				ShiftRight();
			}
		}
	}
}
