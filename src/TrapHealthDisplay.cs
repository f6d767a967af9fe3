/*
 * Shows a trap's charges as a health bar, polling in Update once SetTrap has supplied a trap.
 * Owned traps go through UpdateHealth. There, zero max charges count as unlimited and show a full
 * green bar with the infinity sign. Otherwise a partial charge shows a red bar and a full charge a
 * green one, along with the recharge fill and, while the trap is below max and not busy, a revive
 * panel with time and price. Unowned traps use UpdatePreviewHealth, which shows a full bar and
 * only the max charges. When caching is requested, the max read at SetTrap time caps the values
 * instead of the live max.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI component for showing the health bar and related information on the Character/Info popup
/// </summary>
public class TrapHealthDisplay : MonoBehaviour
{
	[SerializeField] private Text          m_health;
	[SerializeField] private Image         m_greenHealthBar;
	[SerializeField] private Image         m_redHealthBar;
	[SerializeField] private GameObject    m_reviveContainer;
	[SerializeField] private GameObject    m_infinitySign;
	[SerializeField] private Text          m_reviveTimeText;
	[SerializeField] private DKCButton     m_reviveCostButton;
	[SerializeField] private GameObject    m_redCogIcon;
	[SerializeField] private Animator      m_animator;
	[SerializeField] private Image         m_chargesIcon;

	/// <summary>
	/// Starts at -1 so the first SetRechargeCooldown call always counts as a change and applies.
	/// </summary>
	private float          m_rechargeCooldown = -1f;
	private Trap m_trap                    = null;

	/// <summary>
	/// Live values stored before any cached cap; SetRechargeCooldown compares them to decide on the
	/// refill animation.
	/// </summary>
	private int  m_currentCharges;
	private int  m_maxCharges;
	
	private bool m_cachingMaxHP;
	private int  m_cachedMaxHealth;

	public void SetTrap( Trap trap, bool cacheMaxHealth = false)
	{
		m_trap            = trap;
		m_cachingMaxHP = cacheMaxHealth;
		if( m_cachingMaxHP)
			m_cachedMaxHealth = m_trap.MaxCharges;

		UpdateHealth();
	}

	public void Update()
	{
		if( m_trap == null)
			return;
		
		if( m_trap.IsOwned)
			UpdateHealth();
		else
			UpdatePreviewHealth();
	}

	/// <summary>
	/// For the preview mode - doesn't have the right details to show recharge info
	/// </summary>
	private void UpdatePreviewHealth()
	{
		var charges    = m_trap.Charges;
		var maxCharges = m_trap.MaxCharges;

		m_greenHealthBar.gameObject.SetActive( true);
		m_redHealthBar.gameObject.SetActive( false);
		m_greenHealthBar.fillAmount = 1f;

		if( m_infinitySign != null)
			m_infinitySign.gameObject.SetActive( maxCharges == 0);

		if( m_health != null)
		{
			m_health.gameObject.SetActive( maxCharges != 0);
			m_health.text = maxCharges.CurrencyToString( 0);
		}

		if (m_redCogIcon != null)
		{
			m_redCogIcon.SetActive(false);
		}

		if (m_chargesIcon != null)
		{
			m_chargesIcon.fillAmount = 0;
		}

		m_reviveContainer.SetActive( false);
	}

	/// <summary>
	/// For the owned/actual character, update the health bar and info
	/// </summary>
	private void UpdateHealth()
	{
		var charges    = m_trap.Charges;
		var maxCharges = m_trap.MaxCharges;

		m_currentCharges = charges;
		m_maxCharges     = maxCharges;

		if( maxCharges == 0)
		{
			if( m_health != null)
				m_health.gameObject.Hide();

			m_greenHealthBar.gameObject.SetActive( true);
			m_redHealthBar.gameObject.SetActive( false);
			m_greenHealthBar.fillAmount = 1f;

			if( m_infinitySign != null)
				m_infinitySign.Show();

			if (m_redCogIcon != null)
			{
				m_redCogIcon.SetActive(false);
			}

			if( m_chargesIcon != null)
			{
				m_chargesIcon.fillAmount = 0;
			}
		}
		else
		{
			if( m_infinitySign != null)
				m_infinitySign.Hide();

			if( m_cachingMaxHP)
			{
				// For example, a cached max of 5 and live charges of 7 display as 5 of 5.
				charges    = Mathf.Min( charges, m_cachedMaxHealth);
				maxCharges = m_cachedMaxHealth;
			}

			if( m_health != null)
			{
				m_health.gameObject.Show();
				m_health.text = charges.CurrencyToString( 0);
			}

			// For example, 3 of 4 charges give 0.75 and a red bar at 75%, while 4 of 4 give 1 and
			// a full green bar.
			float fraction = (float)charges / (float)maxCharges;
			if( fraction < 1f)
			{
				m_greenHealthBar.gameObject.SetActive( false);
				m_redHealthBar.gameObject.SetActive( true);
				m_redHealthBar.fillAmount = fraction;
			}
			else
			{
				m_greenHealthBar.gameObject.SetActive( true);
				m_redHealthBar.gameObject.SetActive( false);
				m_greenHealthBar.fillAmount = fraction;
			}	
			
			if (m_redCogIcon != null)
			{
				m_redCogIcon.SetActive(charges == 0);
			}

			if (m_chargesIcon != null)
			{
				SetRechargeCooldown(m_trap.CalculateRechargeAmount());
			}
		}

		if( m_reviveContainer != null)
		{
			// Compares the capped values when caching is on, so the panel hides once the cached
			// max is reached.
			if( charges < maxCharges && !m_trap.IsBusy())
			{
				if( ! m_reviveContainer.activeSelf)
				{
					m_reviveContainer.SetActive( true);
				}
				int seconds = m_trap.CalculateRemainingSecondsToFullyRecharge();
				m_reviveTimeText.text = TimeFormatter.TimeToString(seconds, 0);

				var price = m_trap.CalculateTotalRechargePrice();
				m_reviveCostButton.SetSpecifiedText( price.ToString());
			}
			else if( m_reviveContainer.activeSelf)
			{
				m_reviveContainer.SetActive( false);
			}
		}
		
	}
	
	public void SetRechargeCooldown(float value)
	{
		if( m_rechargeCooldown != value)
		{
			m_rechargeCooldown = value;
			m_chargesIcon.fillAmount = m_rechargeCooldown;

			// Fires only when the value changes to 1 or more while charges are below max, so
			// repeating the same value does not retrigger the animation.
			if ( value >= 1.0f && m_currentCharges != m_maxCharges)
			{
				m_animator.SetTrigger("Refill");
			}
		}
	}

	// Used by the UI button
	public void _PurchaseRevive()
	{
		// Does nothing until SetTrap has supplied a trap.
		if( m_trap != null)
		{
			var manager = ManagerCollection.Get<TrapManager>();
			manager.RechargeTrap( m_trap, "info popup");
		}
	}
}
