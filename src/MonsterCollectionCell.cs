/*
 * Shows one defender in the collection grid. An owned defender gets its frame, rarity, status,
 * duplicates, health and new badge; a null or unowned one gets an unknown placeholder. While
 * enabled, the cell subscribes to the defender's change events and to purchase and raid events,
 * and redraws on each. m_hasRegisteredEvents keeps subscribing and unsubscribing paired.
 * Initialise swaps in a defender and tags the cell so tutorial code and the clone forwarder can
 * find it.
 */
using System;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class MonsterCollectionCell : MonoBehaviour
{
	public System.Action<ICollectable> OnCardSelected;

	void OnEnable ()
	{
		RegisterEvents ();
		Refresh ();
	}

	void OnDisable ()
	{
		UnRegisterEvents ();
	}

	private void RegisterEvents ()
	{		
		// The flag stops OnEnable and Initialise from adding the same handlers twice. With no
		// defender, nothing is subscribed.
		if (m_defender != null && !m_hasRegisteredEvents) {
			m_defender.NewStatusChanged += Refresh;
			m_defender.DuplicatesChanged += Refresh;
			m_defender.HealthChanged += Refresh;
			ManagerCollection.Get<CharacterManager> ().OnDefenderPurchased += RefreshForLevelUp;
			ManagerCollection.Get<RaidManager> ().OnRaidStarted += OnRaidStatus;
			ManagerCollection.Get<RaidManager> ().OnRaidStatusUpdated += OnRaidStatus;
			ManagerCollection.Get<RaidManager> ().OnRaidEnded += OnRaidStatus;
			m_hasRegisteredEvents = true;
		}
	}

	private void UnRegisterEvents ()
	{
		if (m_defender != null && m_hasRegisteredEvents) {
			m_defender.NewStatusChanged -= Refresh;
			m_defender.DuplicatesChanged -= Refresh;
			m_defender.HealthChanged -= Refresh;
			ManagerCollection.Get<CharacterManager> ().OnDefenderPurchased -= RefreshForLevelUp;
			ManagerCollection.Get<RaidManager> ().OnRaidStarted -= OnRaidStatus;
			ManagerCollection.Get<RaidManager> ().OnRaidStatusUpdated -= OnRaidStatus;
			ManagerCollection.Get<RaidManager> ().OnRaidEnded -= OnRaidStatus;
			m_hasRegisteredEvents = false;
		}
	}

	/// <summary>
	/// The raid argument is ignored, so any raid start, update or end redraws the whole cell.
	/// </summary>
	private void OnRaidStatus (Raid raid)
	{
		Refresh ();
	}
	
	void Refresh ()
	{
		if (m_defender != null && m_defender.IsOwned) {
			m_frameDisplay.SetDefender (m_defender);
			m_monsterRarity.Populate(m_defender);
			m_statusDisplay.SetDefender(m_defender);
			
			m_duplicateDisplay.gameObject.SetActive (true);
			m_duplicateDisplay.Initialise (m_defender);

			m_healthDisplay.gameObject.SetActive(true);
			m_healthDisplay.SetDefender(m_defender);

			m_newBadge.SetActive (m_defender.IsNew);
		} else {
			m_frameDisplay.DisplayUnknownMonster ();
			m_monsterRarity.Populate (Rarity.None, m_defender);
			m_statusDisplay.SetEmpty();
			m_duplicateDisplay.gameObject.SetActive (false);
			m_duplicateDisplay.HideMaxButton ();
			m_healthDisplay.gameObject.SetActive(false);
			m_newBadge.SetActive (false);
		}
    }

	public void Initialise (Defender defender)
	{
		// Handlers must be removed before m_defender is replaced, because UnRegisterEvents
		// detaches them from whichever defender the field holds at that moment.
		UnRegisterEvents ();
		m_defender = defender;

		if (defender != null)
		{
			// The defender's definition ID becomes the tutorial target id, so GetTargetRect can
			// locate this cell by that id.
			gameObject.RequireComponent<TutorialVisualTarget>().SetTargetId(defender.Definition.ID);
			gameObject.RequireComponent<MonsterCollectionCellClone>();
		}
		
		RegisterEvents ();
		Refresh ();
	}

	public void OnClicked ()
	{
		OnCardSelected (m_defender);
	}

	public Defender Defender {
		get { return m_defender; }
	}

	public void RefreshForLevelUp (Defender defender, int amount)
	{
		// Purchase events arrive for any defender, so only the defender shown here redraws, using
		// its current level.
		if (m_frameDisplay != null && m_defender != null &&  m_defender == defender) {
			m_frameDisplay.SetDefender (m_defender, m_defender.Level);
		}
	}
	
	#pragma warning disable 0649
	[SerializeField] private MonsterFrameDisplay m_frameDisplay;
	[SerializeField] public MonsterHealthDisplay m_healthDisplay;
	[SerializeField] private GameObject m_newBadge;
	[SerializeField] private CollectableDuplicateDisplay m_duplicateDisplay;
	[SerializeField] private MonsterStatus m_statusDisplay;
	[SerializeField] public CollectableFramePopulator m_monsterRarity;
	#pragma warning restore 0649
	
	private Defender m_defender;
	private bool m_hasRegisteredEvents = false; 
}
