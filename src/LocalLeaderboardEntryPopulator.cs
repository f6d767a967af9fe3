/*
 * The local player's leaderboard row. After the base fill it refreshes the name from its own name
 * component and swaps the faction logo for the locally known faction. It shows the crown when any
 * subscription is active instead of using the entry.
 */
using UnityEngine;

public class LocalLeaderboardEntryPopulator : LeaderboardEntryPopulator
{
	private PVPPlayerNamePopulator m_namePopulator = null;

	public void Awake()
	{
		m_namePopulator = GetComponent<PVPPlayerNamePopulator>();
	}

	public override void Populate(LeaderboardEntry entry)
	{
		base.Populate(entry);

		if (m_namePopulator != null)
		{
			m_namePopulator.RefreshName();
		}

		// Override faction with local user faction if local
		if (m_faction != null)
		{
			m_faction.sprite = m_factionLogos[(int)ManagerCollection.Get<FactionsManager>().GetFaction()];
			m_faction.gameObject.SetActive(m_faction.sprite != null);
		}

        if(m_raidCrown != null)
        {
            SubscriptionManager subscriptionManager = ManagerCollection.Get<SubscriptionManager>();
            m_raidCrown.SetVisible(subscriptionManager.AnyAreActive);
        }
    }
}
