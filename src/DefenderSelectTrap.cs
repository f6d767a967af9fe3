/*
 * Shows one trap as an entry on a defender selection screen. Initialize stores the screen and
 * trap, fills the owned-item displays, and attaches event handlers that keep the new badge and
 * frame level current. Handlers are attached on enable and removed on disable, with a flag so that
 * Initialize and OnEnable can both call RegisterEvents. Buy adopts the trap and redraws the entry,
 * and Select passes only owned traps back to the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefenderSelectTrap : MonoBehaviour
{
#region Fields
    [SerializeField]
    protected Purchased m_owned;

    [SerializeField]
    protected GameObject m_newBadge;

    // Privates
    private DefenderSelection m_defenderScreen;
    protected Trap m_trap;

    /// <summary>
    /// True while handlers are attached to the trap and to TrapManager. It stops a second
    /// subscription when both OnEnable and Initialize run, and it skips removal when nothing was
    /// attached.
    /// </summary>
    private bool m_hasRegisteredEvents;
#endregion

#region Methods
    public void Initialize(DefenderSelection screen, Trap trap)
    {
        m_defenderScreen = screen;
        m_trap = trap;

        Populate();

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
        // If OnEnable runs before Initialize, m_trap is still null, so nothing is attached here
        // and Initialize attaches the handlers later.
        if (m_trap != null && !m_hasRegisteredEvents)
        {
            m_trap.NewStatusChanged += NewStatusChanged;
            ManagerCollection.Get<TrapManager>().OnTrapPurchased += RefreshForLevelUp;
            m_hasRegisteredEvents = true;
        }
    }

    private void UnRegisterEvents()
    {
        if (m_trap != null && m_hasRegisteredEvents)
        {
            m_trap.NewStatusChanged -= NewStatusChanged;
            ManagerCollection.Get<TrapManager>().OnTrapPurchased -= RefreshForLevelUp;
            m_hasRegisteredEvents = false;
        }
    }

    private void NewStatusChanged()
    {
        if (m_newBadge != null && m_trap != null)
        {
            m_newBadge.SetActive(m_trap.IsNew);
        }
    }

    public void Populate()
    {
        // Only the screen decides visibility. With a null trap the entry is shown, but its
        // displays are left as they were.
        if (m_defenderScreen != null)
        {
            UIExtensions.Show(gameObject);

            if (m_trap != null)
            {
                m_owned.m_container.SetActive(true);

                // The level argument is -1 here, while RefreshForLevelUp passes the trap's current
                // Level.
                m_owned.m_frameDisplay.SetTrap(m_trap, -1, false);
                m_owned.m_trapRarity.Populate(m_trap);
                m_owned.m_statusDisplay.SetTrap(m_trap);
                m_owned.m_healthDisplay.SetTrap(m_trap, false);
            }
        }
        else
        {
            gameObject.SetActive(false);
            DKCLog.Warning("DefenderSelectItem is missing m_defenderScreen or m_defender.");
        }
    }

    /// <summary>
    /// Runs on every trap purchase reported by TrapManager. Both arguments are ignored, and this
    /// entry redraws its own trap's frame.
    /// </summary>
    public void RefreshForLevelUp(Trap trap, int amount)
    {
        if (m_owned.m_frameDisplay != null)
        {
            m_owned.m_frameDisplay.SetTrap(m_trap, m_trap.Level, false);
        }
    }

    public virtual void Buy()
    {
        if (m_trap != null)
        {
            m_trap.Adopt();
            Populate();
        }
    }

    public virtual void Select()
    {
        // Clicks on unowned traps do nothing.
        if (m_trap != null && m_trap.IsOwned)
        {
            m_defenderScreen.TrapClicked(m_trap);
        }
    }
#endregion

#region Accessors
#endregion

#region Nested Types
    /// <summary>
    /// Groups the inspector references used to show a purchased trap.
    /// </summary>
    [System.Serializable]
    protected struct Purchased
    {
        public Text m_name;
        public GameObject m_container;
        public UberButton m_select;
        public TrapFrameDisplay m_frameDisplay;
        public CollectableFramePopulator m_trapRarity;
        public TrapStatus m_statusDisplay;
        public TrapHealthDisplay m_healthDisplay;
    }
#endregion
}
