using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Defender counterpart of TrapHealthDisplay: the health bar and, while the defender is down,
/// the time and premium cost to revive it.
/// </summary>
public class MonsterHealthDisplay : MonoBehaviour
{
	[SerializeField] private Text          m_health;
	[SerializeField] private Image         m_greenHealthBar;
	[SerializeField] private Image         m_redHealthBar;
	[SerializeField] private GameObject    m_reviveContainer;
	[SerializeField] private Text          m_reviveTimeText;
	[SerializeField] private Text          m_reviveCostText;

	private Defender m_defender;

	private bool m_cachingMaxHP;
	private int  m_cachedMaxHealth;

	/// <summary>
	/// With cacheMaxHealth, MaxHealth is read once here and used as the bar's maximum from then
	/// on, so a stat animation can count the shown health up to a new maximum.
	/// </summary>
	public void SetDefender(Defender defender, bool cacheMaxHealth = false)
	{
		m_defender     = defender;
		m_cachingMaxHP = cacheMaxHealth;
		if (m_cachingMaxHP)
			m_cachedMaxHealth = m_defender.MaxHealth;

		UpdateHealth();
	}

	public void Update()
	{
		if (m_defender == null)
			return;

		UpdateHealth();
	}

	private void UpdateHealth()
	{
		int health    = m_defender.Health;
		int maxHealth = m_defender.MaxHealth;

		if (m_cachingMaxHP)
		{
			health    = Mathf.Min(health, m_cachedMaxHealth);
			maxHealth = m_cachedMaxHealth;
		}

		if (m_health != null)
		{
			m_health.text = health.CurrencyToString(0);
		}

		// Only a defender at full health shows green; for example 30 of 120 fills the red bar to a
		// quarter.
		float fraction = (float)health / (float)maxHealth;
		if (fraction < 1f)
		{
			m_greenHealthBar.gameObject.SetActive(false);
			m_redHealthBar.gameObject.SetActive(true);
			m_redHealthBar.fillAmount = fraction;
		}
		else
		{
			m_greenHealthBar.gameObject.SetActive(true);
			m_redHealthBar.gameObject.SetActive(false);
			m_greenHealthBar.fillAmount = fraction;
		}

		if (m_reviveContainer != null)
		{
			if (!m_defender.IsAlive())
			{
				if (!m_reviveContainer.activeSelf)
				{
					m_reviveContainer.SetActive(true);
				}

				m_reviveTimeText.text = TimeFormatter.TimeToString(m_defender.DetermineTimeToRevive(), 0);
				int cost = Mathf.RoundToInt((float)m_defender.DetermineCostToReviveNow());
				m_reviveCostText.text = cost.ToString();
			}
			else if (m_reviveContainer.activeSelf)
			{
				m_reviveContainer.SetActive(false);
			}
		}
	}
}
