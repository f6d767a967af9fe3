using Clicker.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Room panel part for the room's defender and trap: the defender portrait (a button that opens
/// the defender picker), its health, its spell button, and the trap with its charge window. Follows
/// assignments through the DefenseSetupManager events.
/// </summary>
public class RoomUIDefenderStatus : MonoBehaviour
{
#region Fields
    [SerializeField]
    private Button              m_portraitButton;

    [SerializeField]
    private Image               m_defenderPortrait;

    [SerializeField]
    private GameObject          m_emptyDefender;

    [SerializeField]
    private MonsterHealthDisplay m_defenderHealth;

    [SerializeField]
    private SpellButton         m_spellButton;

    [SerializeField]
    private GameObject          m_trapContainer;

    [SerializeField]
    private Image               m_trapPortrait;

    [SerializeField]
    private GameObject          m_trapChargeUI;

    [SerializeField]
    private TrapHealthDisplay   m_trapCharges;

    [SerializeField]
    private GameObject          m_visitedByRaidOverlay;

    // Privates
    private CurrencyGenerator   m_generator;
    private Defender            m_defender;
    private Trap                m_trap;
    private bool                m_isRegistered;
#endregion

#region Methods
    /// <summary>
    /// Takes the room's current defender and trap and starts following assignment changes. Must
    /// run before Refresh.
    /// </summary>
    public void Initialise(CurrencyGenerator generator)
    {
        m_generator = generator;

        DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
        m_defender = setup.GetAssignedCharacter(EnvironmentIndex, RoomIndex);
        m_trap = setup.GetAssignedTrap(EnvironmentIndex, RoomIndex);

        if (!m_isRegistered)
        {
            DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
            defenseSetupManager.OnDefenderAssigned += OnDefenderChanged;
            defenseSetupManager.OnTrapAssigned += OnTrapChanged;
            m_isRegistered = true;
        }
    }

    public void Unregister()
    {
        if (m_isRegistered)
        {
            DefenseSetupManager defenseSetupManager = ManagerCollection.Get<DefenseSetupManager>();
            defenseSetupManager.OnDefenderAssigned -= OnDefenderChanged;
            defenseSetupManager.OnTrapAssigned -= OnTrapChanged;
            m_isRegistered = false;
        }
    }

    /// <summary>
    /// Changes for other rooms are ignored. A null defender empties the room.
    /// </summary>
    public void OnDefenderChanged(Defender defender, int environmentIndex, int roomIndex)
    {
        if (environmentIndex != EnvironmentIndex || roomIndex != RoomIndex)
        {
            return;
        }

        m_defender = defender;
        Refresh();
    }

    public void OnTrapChanged(Trap trap, int environmentIndex, int roomIndex)
    {
        if (environmentIndex != EnvironmentIndex || roomIndex != RoomIndex)
        {
            return;
        }

        m_trap = trap;
        Refresh();
    }

    public void Refresh()
    {
        bool hasDefender = m_defender != null;
        m_defenderPortrait.gameObject.SetActive(hasDefender);
        m_emptyDefender.SetActive(!hasDefender);

        if (hasDefender)
        {
            CharacterVisualDefinition visuals = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(m_defender.Definition);
            if (visuals != null)
            {
                m_defenderPortrait.SetImage(visuals.RoundPortraitSprite);
            }

            // A defender that is down is darkened until it is revived.
            ColorKeys.ColorNames portraitColour = m_defender.IsAlive() ? ColorKeys.ColorNames.OpaquePortrait : ColorKeys.ColorNames.TransparentPortrait;
            m_defenderPortrait.SetColor(ColorKeys.GetColourValue(portraitColour));
        }

        if (m_defenderHealth != null)
        {
            m_defenderHealth.gameObject.SetActive(hasDefender);
            if (hasDefender)
            {
                m_defenderHealth.SetDefender(m_defender);
            }
        }

        m_spellButton.SetDefender(m_defender);

        bool hasTrap = m_trap != null;
        m_trapContainer.SetActive(hasTrap);

        if (hasTrap)
        {
            m_trapPortrait.SetImage(m_trap.Visuals.RoundPortraitSprite);
            m_trapCharges.SetTrap(m_trap);
        }
        else
        {
            m_trapChargeUI.SetActive(false);
        }
    }

    public void EnablePortraitSelect(bool enable)
    {
        m_portraitButton.interactable = enable;
    }

    public void SetHasBeenVisitedByRaidState(bool visited)
    {
        m_visitedByRaidOverlay.SetActive(visited);
    }

    /// <summary>
    /// Opens or closes the trap's charge window; a room without a trap keeps it closed.
    /// </summary>
    public void ToggleTrapChargeUI()
    {
        if (m_trap == null)
        {
            return;
        }

        m_trapChargeUI.SetActive(!m_trapChargeUI.activeSelf);
    }
#endregion

#region Accessors
    private int EnvironmentIndex { get { return m_generator.List.Index; } }
    private int RoomIndex { get { return m_generator.Index; } }
#endregion
}
