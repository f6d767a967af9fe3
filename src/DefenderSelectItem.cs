/*
 * Drives one tile in the defender picker grid for a single defender. Initialize stores the owning
 * DefenderSelection and the defender, fills the owned-view widgets, tags the object for the
 * tutorial, and subscribes to the defender's new-status event and the purchase event. OnEnable and
 * OnDisable subscribe and unsubscribe again as the tile is shown or hidden. Clicks go back to the
 * screen through Select.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DefenderSelectItem : MonoBehaviour
{
	[Serializable]
	protected struct Purchased
	{
		public Text m_name;

		public Text m_description;

		public GameObject m_container;

		public UberButton m_select;

		public MonsterFrameDisplay m_frameDisplay;

		public CollectableFramePopulator m_monsterRarity;

		public MonsterStatus m_statusDisplay;

		public MonsterHealthDisplay m_healthDisplay;
	}

	[Serializable]
	protected struct Available
	{
		public GameObject m_container;

		public Text m_name;
	}

	[Serializable]
	protected struct Locked
	{
		public GameObject m_container;

		public Text m_name;
	}

	[SerializeField]
	protected Purchased m_owned;

	[SerializeField]
	protected Available m_available;

	[SerializeField]
	protected Locked m_locked;

	[SerializeField]
	protected GameObject m_newBadge;

	private DefenderSelection m_defenderScreen;

	protected Defender m_defender;

	/// <summary>
	/// Guards against subscribing twice, since both Initialize and OnEnable call RegisterEvents.
	/// </summary>
	private bool m_hasRegisteredEvents;

	public void Initialize(DefenderSelection screen, Defender defender)
	{
		m_defenderScreen = screen;
		m_defender = defender;
		Populate();
		// The target id is the fixed prefix plus the definition ID, so a definition ID of 12 gives
		// defender_picker_12.
		gameObject.RequireComponent<TutorialVisualTarget>().SetTargetId("defender_picker_" + defender.Definition.ID);
		RegisterEvents();
		NewStatusChanged();
	}

	private void OnEnable()
	{
		RegisterEvents();
		NewStatusChanged();
	}

	private void OnDisable()
	{
		UnRegisterEvents();
	}

	private void RegisterEvents()
	{
		// Does nothing until a defender has been set, so an OnEnable that runs before Initialize
		// subscribes nothing and Initialize subscribes later.
		if (m_defender != null && !m_hasRegisteredEvents)
		{
			m_defender.NewStatusChanged += NewStatusChanged;
			ManagerCollection.Get<CharacterManager>().OnDefenderPurchased += RefreshForLevelUp;
			m_hasRegisteredEvents = true;
		}
	}

	private void UnRegisterEvents()
	{
		if (m_defender != null && m_hasRegisteredEvents)
		{
			m_defender.NewStatusChanged -= NewStatusChanged;
			ManagerCollection.Get<CharacterManager>().OnDefenderPurchased -= RefreshForLevelUp;
			m_hasRegisteredEvents = false;
		}
	}

	private void NewStatusChanged()
	{
		if (m_newBadge != null && m_defender != null)
		{
			m_newBadge.SetActive(m_defender.IsNew);
		}
	}

	public void Populate()
	{
		// Only the screen reference is checked here; a tile without one is hidden and a warning is
		// logged.
		if (m_defenderScreen != null)
		{
			gameObject.Show();
			if (m_defender != null)
			{
				m_owned.m_container.SetActive(value: true);
				m_owned.m_frameDisplay.SetDefender(m_defender);
				m_owned.m_monsterRarity.Populate(m_defender);
				m_owned.m_statusDisplay.SetDefender(m_defender);
				m_owned.m_healthDisplay.SetDefender(m_defender);
			}
		}
		else
		{
			gameObject.SetActive(value: false);
			DKCLog.Warning("DefenderSelectItem is missing m_defenderScreen or m_defender.");
		}
	}

	public void RefreshForLevelUp(Defender defender, int amount)
	{
		// The event's defender and amount are ignored, and the frame is redrawn for this tile's
		// own defender at its current level, whichever defender was bought.
		if (m_owned.m_frameDisplay != null && m_defender != null)
		{
			m_owned.m_frameDisplay.SetDefender(m_defender, m_defender.Level, isLevelUp: false);
		}
	}

	public virtual void Buy()
	{
		if (m_defender != null)
		{
			m_defender.Adopt();
			Populate();
		}
	}

	public virtual void Select()
	{
		// A null defender stands for the empty slot, so selecting it unassigns the room; selecting
		// an unowned defender does nothing.
		if (m_defender != null)
		{
			if (m_defender.IsOwned)
			{
				m_defenderScreen.DefenderClicked(m_defender);
			}
		}
		else
		{
			m_defenderScreen.UnassignDefender();
		}
	}
}
