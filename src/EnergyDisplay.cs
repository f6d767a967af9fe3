/*
 * Shows the PvP keys count and the energy refill timer from EnergyManager. Refresh runs every
 * frame and on the manager's timer-expired and keys-changed events. When KeysRemaining changes,
 * Refresh restarts a one-second count-up from the last viewed value to the new one; Update
 * advances it and ShowKeysValue draws it. When the count-up ends, the title switches between the
 * keys-to-find and all-keys-found texts, and the manager's KeysViewed is set to the shown value.
 */
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;


public class EnergyDisplay : MonoBehaviour
{
	private const float LERP_SECONDS = 1.0f;
	[SerializeField] private SmartText m_timerText;
	[SerializeField] private GameObject m_timerContainer;
	[SerializeField] private Text m_keysTitleText;
	[SerializeField] private Text m_keysQuantityText;
	private readonly string m_keysToFindKey = "PVP_KEYS_TO_FIND";
	private readonly string m_allKeysFoundKey = "PVP_KEYS_ALL_FOUND";
	
	private EnergyManager m_energyManager;
	/// <summary>
	/// The -1 sentinel makes the first Refresh write both the keys and the timer for any
	/// non-negative manager value.
	/// </summary>
	private double m_secondsRemaining = -1.0;
	private int m_keysRemaining = -1;
	private int m_prevKeysRemaining = 0;
	
	/// <summary>
	/// Seconds since the last keys change; once it reaches LERP_SECONDS the count-up is done.
	/// </summary>
	private float m_progressTimeSeconds;
	
	[SerializeField] private GameObject ctaBtn;
	[SerializeField] private GameObject nonCtaBtn;
	
	#region Unity
	private void Awake()
	{
		m_energyManager = ManagerCollection.Get<EnergyManager>();
		Refresh();
	}
	
	private void OnEnable()
	{
        m_energyManager.EnergyTimerExpired += OnEnergyTimerExpired;
		m_energyManager.KeysChanged += OnKeysChanged;
	}

	private void OnDisable()
	{
        m_energyManager.EnergyTimerExpired -= OnEnergyTimerExpired;
		m_energyManager.KeysChanged -= OnKeysChanged;
	}

	private void Update()
	{
		Refresh();
		
		if(m_progressTimeSeconds < LERP_SECONDS)
		{
		    m_progressTimeSeconds += Time.deltaTime;
		    ShowKeysValue();
		}
	}
	
	private void OnEnergyTimerExpired()
	{
		Refresh();
	}
	
	private void OnKeysChanged()
	{
		Refresh();
	}
	#endregion
	
	#region Private Methods
	private void Refresh()
	{
		// The title is updated only after the count-up ends, so it never changes mid-animation.
		if(m_progressTimeSeconds >= LERP_SECONDS)
		{
			if(m_energyManager.CanEarnMoreKeys())
			{
				m_keysTitleText.SetLocalisedText(m_keysToFindKey);
			}
			else
			{
				m_keysTitleText.SetLocalisedText(m_allKeysFoundKey);
			}
		}
		
		if(m_keysRemaining != m_energyManager.KeysRemaining)
		{
			// The count-up starts from KeysViewed, the last value fully shown. For example, viewed
			// 2 and now 5 displays 2, 3, 4, 5 over one second.
			m_prevKeysRemaining = m_energyManager.KeysViewed;
		    m_keysRemaining = m_energyManager.KeysRemaining;
			m_progressTimeSeconds = 0.0f;
		    ShowKeysValue();
		}
		
		if(m_secondsRemaining != m_energyManager.TimeRemaining)
		{
			m_secondsRemaining = m_energyManager.TimeRemaining;
			m_timerText.SetLocalisedTextParams(m_energyManager.TimeRemaining.TimeToString(0));
		}

		// The timer shows only while at least one key has been earned and time remains.
		m_timerContainer.SetActive(m_energyManager.KeysEarned > 0 && m_secondsRemaining > 0);
	}

	private void ShowKeysValue()
	{
		// For example, prev 2, remaining 5, and 0.5 s in gives a lerp of 3.5, shown floored as 3.
		// The call-to-action button appears whenever that floored value is above 0.
		float progressPercentage = Mathf.Clamp01(m_progressTimeSeconds / LERP_SECONDS);
		float keys = Mathf.Lerp(m_prevKeysRemaining, m_keysRemaining, progressPercentage);
		m_keysQuantityText.SetText(Mathf.FloorToInt(keys).ToString());

		bool hasKeys = Mathf.FloorToInt(keys) > 0;
		if (ctaBtn != null) ctaBtn.SetActive(hasKeys);
		if(nonCtaBtn != null)nonCtaBtn.SetActive(!hasKeys);
		
		// KeysViewed is stored only at the end, so a new display created before the count-up
		// finishes starts again from the old value.
		if(m_progressTimeSeconds >= LERP_SECONDS)
		{
			m_energyManager.KeysViewed = m_keysRemaining;
		}
	}
	#endregion
}
