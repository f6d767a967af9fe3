/*
 * Drives the limited-time store panel. Each offer from FomoStoreManager is mapped by index onto a
 * preassigned item slot, together with any reward override that matches the offer's rarity. It
 * also toggles the new badge and ticks the countdown. Purchases trigger a redraw for the
 * component's whole lifetime, while new offers trigger one only while it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FomoStorePopulator : MonoBehaviour
{
	[SerializeField] private GameObject m_newBadge;	
	[SerializeField] private Text m_timerText;

	private FomoStoreManager m_fomoManager = null;
	[SerializeField] private List<FomoItemPopulator> m_items = new List<FomoItemPopulator>();
	private double m_secondsRemaining = 0;

	public Animator m_animator;

	private void Awake()
	{
		m_fomoManager = ManagerCollection.Get<FomoStoreManager>();
		m_animator = GetComponent<Animator>();

		m_fomoManager.ItemPurchased += Refresh;
		Refresh();
	}

	private void OnDestroy()
	{
		m_fomoManager.ItemPurchased -= Refresh;
	}

	private void OnEnable()
	{
		m_fomoManager.NewOffersGenerated += Refresh;
	}

	private void OnDisable()
	{
		m_fomoManager.NewOffersGenerated -= Refresh;
	}

	public void Refresh()
	{
		List<FomoOffer> offers = m_fomoManager.Offers;
		// A mismatch is only logged, and the loop still indexes m_items by offer position.
		if (offers.Count != m_items.Count)
		{
			DKCLog.Error("FomoStorePopulator::Awake offer count does not match expected count.");
		}

		for (int i = 0; i < offers.Count; ++i)
		{
			LimitedTimeOfferFactory.FomoRewardOverride offerOverride = FindFomoOfferOverride(offers[i]);
			FomoItemPopulator itemPopulator = m_items[i];
			itemPopulator.Initialise(m_fomoManager, offers[i], offerOverride);
		}

		// The FomoRefresh trigger fires on every redraw while the offers are unseen, not only on
		// the first.
		if (!m_fomoManager.HasSeenNewOffers)
		{
			m_newBadge.Show();
			m_animator.SetTrigger("FomoRefresh");
		}
		else
		{
			m_newBadge.Hide();
		}
		UpdateTimer();
	}

	/// <summary>
	/// Returns the first override whose collectable has the offer's rarity. It returns null when
	/// there are no overrides, no match, or no offer collectable.
	/// </summary>
	private LimitedTimeOfferFactory.FomoRewardOverride FindFomoOfferOverride(FomoOffer offer)
	{
		LimitedTimeOfferFactory.FomoRewardOverrides fomoOverrides = m_fomoManager.GetFomoRewardOverrides();
		if (fomoOverrides == null)
		{
			return null;
		}

		for (int i = 0; i < fomoOverrides.Overrides.Length; ++i)
		{			
			if (fomoOverrides.Overrides[i].Collectable != null  && offer.Collectable != null &&
				fomoOverrides.Overrides[i].Collectable.Rarity == offer.Collectable.Rarity)
			{
				return fomoOverrides.Overrides[i];
			}
		}
		return null;
	}

	private void Update()
	{
		UpdateTimer();
	}

	private void UpdateTimer()
	{
		// Text is rewritten only when the manager's time changes, so the per-frame Update call
		// costs little otherwise.
		if (m_secondsRemaining != m_fomoManager.TimeRemaining)
		{
			m_secondsRemaining = m_fomoManager.TimeRemaining;
			m_timerText.SetText(m_secondsRemaining.TimeToString(0));
		}
	}
}
