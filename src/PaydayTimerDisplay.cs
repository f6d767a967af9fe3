using UnityEngine;
using UnityEngine.UI;

public class PaydayTimerDisplay : MonoBehaviour
{
	[SerializeField] private Text m_timerText;

	private LeaderboardEventManager m_leaderboardManager;
	private int m_displayedEventTimerSeconds = -1;
	
	private void Awake()
	{
		m_leaderboardManager = ManagerCollection.Get<LeaderboardEventManager>();
	}

	void Update()
	{
		RefreshPaydayTimer();
	}

	/// <summary>
	/// Negative times are clamped so the display shows zero and does not count below it. Starting
	/// at -1 forces the first frame to paint.
	/// </summary>
	private void RefreshPaydayTimer()
	{
		int remainingSeconds = m_leaderboardManager.RemainingSecondsInCurrentEvent;
		// If PvP backend connection is slow, clamp the time at zero until data arrives
		remainingSeconds = Mathf.Max(0, remainingSeconds);

		// Avoid repainting the same string
		if (remainingSeconds == m_displayedEventTimerSeconds)
		{
			return;
		}

		m_displayedEventTimerSeconds = remainingSeconds;
		if (m_displayedEventTimerSeconds > 0)
		{
			m_timerText.text = TimeFormatter.TimeToString((double)m_displayedEventTimerSeconds, 0);
		}
		else
		{
			m_timerText.text = TimeFormatter.TimeToString(0d, 0);
		}
	}
}
