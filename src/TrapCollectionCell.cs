/*
 * Displays one trap in a collection grid and keeps it current while enabled. It subscribes to the
 * trap's new-status, duplicate and charge events and to the manager's purchase event, with a flag
 * that prevents subscribing twice. Initialise unsubscribes from the previous trap before switching
 * to the new one and resubscribing. Refresh shows the frame, rarity, status, duplicates, health
 * and new badge for an owned trap. Otherwise it shows an unknown placeholder with an empty status.
 */
using System;
using UnityEngine;

public class TrapCollectionCell : MonoBehaviour 
{
    /// <summary>
    /// OnClicked invokes this directly, so it must be set before the cell can be clicked.
    /// </summary>
    public Action<ICollectable> OnCardSelected;

    [SerializeField]
    private TrapFrameDisplay m_frameDisplay;
    [SerializeField]
    public TrapHealthDisplay m_healthDisplay;
    [SerializeField]
    private GameObject m_newBadge;
    [SerializeField]
    private CollectableDuplicateDisplay m_duplicateDisplay;
    [SerializeField]
    private TrapStatus m_statusDisplay;
    [SerializeField]
    public CollectableFramePopulator m_rarity;

    private Trap m_trap;
    /// <summary>
    /// Ensures each handler is added once and removed only if it was added.
    /// </summary>
    private bool m_hasRegisteredEvents;

    public Trap Trap
    {
        get
        {
            return m_trap;
        }
    }

    /// <summary>
    /// If the cell is enabled before Initialise, m_trap is null, so registration is skipped and
    /// Refresh shows the placeholder.
    /// </summary>
    private void OnEnable()
    {
        RegisterEvents();
        Refresh();
    }

    private void OnDisable()
    {
        UnRegisterEvents();
    }

    private void RegisterEvents()
    {
        if (m_trap != null && !m_hasRegisteredEvents)
        {
            m_trap.NewStatusChanged += Refresh;
            m_trap.DuplicatesChanged += Refresh;
            // Unlike the spell card cell, a trap also refreshes when its charges change, which
            // keeps the health display current.
            m_trap.ChargesChanged += Refresh;
            ManagerCollection.Get<TrapManager>().OnTrapPurchased += RefreshForLevelUp;
            m_hasRegisteredEvents = true;
        }
    }

    private void UnRegisterEvents()
    {
        // Unsubscribes from the trap held now, so Initialise must call this before replacing
        // m_trap.
        if (m_trap != null && m_hasRegisteredEvents)
        {
            m_trap.NewStatusChanged -= Refresh;
            m_trap.DuplicatesChanged -= Refresh;
            m_trap.ChargesChanged -= Refresh;
            ManagerCollection.Get<TrapManager>().OnTrapPurchased -= RefreshForLevelUp;
            m_hasRegisteredEvents = false;
        }
    }

    private void Refresh()
    {
        // A null trap and an unowned trap both take the placeholder branch.
        if (m_trap != null && m_trap.IsOwned)
        {
            m_frameDisplay.SetTrap(m_trap);
            m_rarity.Populate(m_trap);
            m_statusDisplay.SetTrap(m_trap);
            m_duplicateDisplay.gameObject.SetActive(true);
            m_duplicateDisplay.Initialise(m_trap);
            m_healthDisplay.gameObject.SetActive(true);
            // Passes false as the second argument to SetTrap.
            m_healthDisplay.SetTrap(m_trap, false);
            m_newBadge.SetActive(m_trap.IsNew);
        }
        else
        {
            m_frameDisplay.DisplayUnknownTrap();
            // Passes Rarity.None together with the trap, which may be null here.
            m_rarity.Populate(Rarity.None, m_trap);
            m_statusDisplay.SetEmpty();
            m_duplicateDisplay.gameObject.SetActive(false);
            m_healthDisplay.gameObject.SetActive(false);
            m_newBadge.SetActive(false);
        }
    }

    public void Initialise(Trap trap)
    {
        // Unsubscribe, swap, subscribe, refresh: this order leaves no handlers attached to the old
        // trap.
        UnRegisterEvents();
        m_trap = trap;
        RegisterEvents();
        Refresh();
    }

    public void OnClicked()
    {
        OnCardSelected(m_trap);
    }

    public void RefreshForLevelUp(Trap trap, int amount)
    {
        // This is a bit of a hack but it prevents the constantly refreshing the level for every catalogue of everything
        if (m_frameDisplay != null && (m_trap != null && m_trap == trap))
        {
            // Only the cell holding the purchased trap redraws its frame, using the trap's current
            // Level. The amount is not used.
            m_frameDisplay.SetTrap(m_trap, m_trap.Level);
        }
    }
}
