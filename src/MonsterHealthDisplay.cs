using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Character counterpart of TrapHealthDisplay: the health bar and, while a defender is down, the
/// time and premium cost to revive it.
/// </summary>
public class MonsterHealthDisplay : MonoBehaviour
{
	[SerializeField] private Text          m_health;
	[SerializeField] private Image         m_greenHealthBar;
	[SerializeField] private Image         m_redHealthBar;
	[SerializeField] private GameObject    m_reviveContainer;
	[SerializeField] private Text          m_reviveTimeText;
	[SerializeField] private Text          m_reviveCostText;

	private Character m_character;

	private bool m_cachingMaxHP;
	private int  m_cachedMaxHealth;

	/// <summary>
	/// With cacheMaxHealth, MaxHealth is read once here and used as the bar's maximum from then
	/// on, so a stat animation can count the shown health up to a new maximum.
	/// </summary>
	public void SetDefender(Character character, bool cacheMaxHealth = false)
	{
		m_character    = character;
		m_cachingMaxHP = cacheMaxHealth;
		if (m_cachingMaxHP)
			m_cachedMaxHealth = m_character.MaxHealth;

		UpdateHealth();
	}

	public void Update()
	{
		if (m_character == null)
			return;

		UpdateHealth();
	}

	private void UpdateHealth()
	{
		int health    = m_character.Health;
		int maxHealth = m_character.MaxHealth;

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
			// Only defenders are revived; any other character keeps the container hidden.
			Defender defender = m_character as Defender;
			if (defender != null && !defender.IsAlive())
			{
				if (!m_reviveContainer.activeSelf)
				{
					m_reviveContainer.SetActive(true);
				}

				m_reviveTimeText.text = TimeFormatter.TimeToString(defender.DetermineTimeToRevive(), 0);
				int cost = Mathf.RoundToInt((float)defender.DetermineCostToReviveNow());
				m_reviveCostText.text = cost.ToString();
			}
			else if (m_reviveContainer.activeSelf)
			{
				m_reviveContainer.SetActive(false);
			}
		}
	}
}
