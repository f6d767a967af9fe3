using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Clicker.Core;

public class PVPDefenseSetupUI : MonoBehaviour
{
    #region Inspector configured properties
    [Header("Top bar")]
    [SerializeField] private Text m_defensePowerText = null;

    [SerializeField, Header("Buttons")]
    private DKCButton m_doneButton = null;

    [SerializeField]
    private DKCButton m_autoChooseButton = null;
    #endregion

    bool m_autoChoose = false;

    bool m_registeredEvents = false;

    const float AUTOCHOOSE_SUMMARY_SCROLL_TIME = 0.45f;
    const float AUTOCHOOSE_SUMMARY_PAUSE_TIME = 0.25f;

    #region Unity methods
    public void OnEnable()
    {
        // Avoid audits whilst setting up PvP defences 
        // as we restore defence to what was just setup in Pvp
        ManagerCollection.Get<RaidManager>().PostponeActiveRaids(false);

        ManagerCollection.Get<DefenseSetupManager>().ChangeActiveSetupType(DefenseSetupType.OwnPvPDefense);
        ManagerCollection.Get<CharacterManager>().EnterPvPDefenseSetup();
        EnvironmentManager.Instance.EnterPvPDefenseSetup();

        UserInterfaceManager.Instance.SetInRemoteDungeon(true);
        EnvironmentManager.Instance.JumpToRoom(EnvironmentManager.INVALID_ENVIRONMENT);

        m_defensePowerText.text = PowerLevel.CalculateForSetup(DefenseSetupType.OwnPvPDefense, Character.Side.Defense).ToStringStandard();

        RegisterEvents();

        RefreshButtons();
    }
    #endregion

    #region Events methods
    void RegisterEvents()
    {
        // Guards against subscribing twice when the object is enabled again before Exit
        // unsubscribes.
        if(m_registeredEvents)
        {
            return;
        }

        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned += HandleDefenderAssigned;
        ManagerCollection.Get<DefenseSetupManager>().OnTrapAssigned += HandleTrapAssigned;

        m_registeredEvents = true;
    }
    void UnregisterEvents()
    {
        if(!m_registeredEvents)
        {
            return;
        }

        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned -= HandleDefenderAssigned;
        ManagerCollection.Get<DefenseSetupManager>().OnTrapAssigned -= HandleTrapAssigned;

        m_registeredEvents = false;
    }
    #endregion

    void Exit()
    {
        UnregisterEvents();

        ManagerCollection.Get<DefenseSetupManager>().ChangeActiveSetupType(DefenseSetupType.OwnAuditDefense);
        ManagerCollection.Get<CharacterManager>().ExitPvPDefenseSetup();
        ManagerCollection.Get<PetManager>().isInDefenseSetup = false;
        EnvironmentManager.Instance.ExitPvPDefenseSetup();

        UserInterfaceManager.Instance.SetInRemoteDungeon(false); // Return saved Defense Setup/Position                    
    }

    #region UI button methods
    public void DoneClicked()
    {
        ManagerCollection.Get<OnlineServiceManager>().QueueSubmitDungeon();

        // Deactivate and show the hub before Exit restores the audit setup type and leaves the
        // remote dungeon view.
        gameObject.SetActive(false);
        ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PvPHub);

        Exit();
    }

    public void AutoChooseClicked()
    {
        DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnPvPDefense);

        // Use up owned defenders
        CharacterManager charMan = ManagerCollection.Get<CharacterManager>();
        List<Defender> ownedDefenders = charMan.GetOwnedDefenders();
        // Drop defenders already placed in this setup so the same one is not assigned to a second
        // room.
        ownedDefenders.RemoveIf(setup.IsCharacterAssigned);
        ownedDefenders.Sort(DefenderSelection.SortDefendersGenerally);

        // Use up owned traps
        TrapManager trapMan = ManagerCollection.Get<TrapManager>();
        List<Trap> ownedTraps = trapMan.GetOwnedTraps();
        ownedTraps.RemoveIf(setup.IsTrapAssigned);
        ownedTraps.Sort(DefenderSelection.SortTrapsGenerally);

        // Using the sorted owned defenders, fill slots from top to bottom.

        int environment = EnvironmentManager.PvPDefenseLocationIndex;

        int defenderIndex = 0;
        int trapIndex = 0;
        // Each bit records a room that received a defender or a trap, so room 3 sets bit 8;
        // SummaryScrollCoroutine reads the same bits to decide which rooms to visit.
        int assignedRoomsFlags = 0;

        // Set while filling so HandleDefenderAssigned and HandleTrapAssigned skip the
        // per-placement wave and button refresh; the power text is still updated for every
        // assignment.
        m_autoChoose = true;

        var rooms = EnvironmentManager.Rooms;

        for(int roomIndex = 0; roomIndex < rooms.Count; roomIndex++)
        {
            // Stops as soon as the sorted list is used up, so later empty rooms stay empty rather
            // than reusing a defender.
            if(defenderIndex >= ownedDefenders.Count)
            {
                break;
            }

            string charID = setup.GetAssignedCharacterID(environment, roomIndex);

            if(string.IsNullOrEmpty(charID))
            {
                setup.AssignCharacter(ownedDefenders[defenderIndex++], environment, roomIndex);
                // Both loops OR into the same mask, so a room given a defender and a trap still
                // appears once in the summary.
                assignedRoomsFlags |= 1 << roomIndex;
            }
        }

        for(int roomIndex = 0; roomIndex < rooms.Count; roomIndex++)
        {
            if(trapIndex >= ownedTraps.Count)
            {
                break;
            }

            string trapID = setup.GetAssignedTrapID(environment, roomIndex);

            if(string.IsNullOrEmpty(trapID))
            {
                setup.AssignTrap(ownedTraps[trapIndex++], environment, roomIndex);
                assignedRoomsFlags |= 1 << roomIndex;
            }
        }

        // Cleared before RefreshButtons so button state reflects the finished fill rather than
        // each step.
        m_autoChoose = false;

        RefreshButtons();

        StartCoroutine(SummaryScrollCoroutine(setup, assignedRoomsFlags));
    }

    IEnumerator SummaryScrollCoroutine(DefenseSetup defenseSetup, int assignedRoomsFlags)
    {
        int environmentIndex = EnvironmentManager.PvPDefenseLocationIndex;
        // Walks MaxGeneratorsPerGroup rooms, not Rooms.Count, so only rooms below that limit whose
        // bit is set are shown.
        int maxRooms = CurrencyGeneratorManager.Instance.MaxGeneratorsPerGroup;

        for(int roomIndex = 0 ; roomIndex < maxRooms ; roomIndex++)
        {
            // Yields once per room, including skipped ones, so the summary always spreads over
            // frames.
            yield return null;

            if((assignedRoomsFlags & (1 << roomIndex)) == 0)
            {
                continue;
            }

            // Scroll to the room and wait for it to arrive

            EnvironmentManager.Instance.SmoothToRoom(roomIndex, AUTOCHOOSE_SUMMARY_SCROLL_TIME);
            float timeSpent = 0;

            while(EnvironmentManager.Instance.IsLerping)
            {
                // First wait is capped at 0.27 seconds of the 0.45 scroll, so the wave starts
                // while the camera is still settling.
                if(timeSpent > 0.27f)
                {
                    // If for some reason the camera doesn't arrive in the expected time, give up
                    // waiting for it - this should never happen but is a safety mechanism in case
                    // something goes wrong and the delegate is not called.

                    break;
                }

                yield return null;
                timeSpent += Time.deltaTime;
            }

            // Check that something got assigned (might have failed)

            Defender defender = defenseSetup.GetAssignedCharacter(environmentIndex, roomIndex);

            if(defender != null)
            {
                // Wave the defender to show who's new

                defender.VictoryShort();
            }

            // Wait for a little bit before going to the next room.  This is done before the camera
            // has started moving, so that it can be seen that the defender has been assigned and it's
            // not just that the camera has scrolled enough that the defender is visible.

            while(EnvironmentManager.Instance.IsLerping)
            {
                // timeSpent carries over from the first wait, so both waits together never exceed
                // AUTOCHOOSE_SUMMARY_SCROLL_TIME.
                if(timeSpent > AUTOCHOOSE_SUMMARY_SCROLL_TIME)
                {
                    // If for some reason the camera doesn't arrive in the expected time, give up
                    // waiting for it - this should never happen but is a safety mechanism in case
                    // something goes wrong and the delegate is not called.

                    break;
                }

                yield return null;
                timeSpent += Time.deltaTime;
            }

            yield return new WaitForSeconds(AUTOCHOOSE_SUMMARY_PAUSE_TIME);
        }
    }

    #endregion

    #region Delegate methods
    void HandleDefenderAssigned(Defender defender, int environment, int room)
    {
        // Manual placements wave and refresh buttons at once; during auto-fill AutoChooseClicked
        // refreshes once at the end instead.
        if(!m_autoChoose)
        {
            defender.VictoryShort();
            RefreshButtons();
        }

        m_defensePowerText.text = PowerLevel.CalculateForSetup(DefenseSetupType.OwnPvPDefense, Character.Side.Defense).ToStringStandard();
    }

    void HandleTrapAssigned(Trap trap, int environment, int room)
    {
        if(!m_autoChoose)
        {
            RefreshButtons();
        }

        m_defensePowerText.text = PowerLevel.CalculateForSetup(DefenseSetupType.OwnPvPDefense, Character.Side.Defense).ToStringStandard();
    }
    #endregion

    public bool HasFillableRooms()
    {
        bool canBeDone;

        return HasFillableRooms(out canBeDone);
    }

    public bool HasFillableRooms(out bool canBeDone)
    {
        // Work out how many rooms are assigned and not assigned

        DefenseSetup defenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnPvPDefense);

        int definedDefenders = defenseSetup.CharactersCount();
        int definedTraps = defenseSetup.TrapsCount();

        int maxRooms = CurrencyGeneratorManager.Instance.MaxGeneratorsPerGroup;

        // Done needs at least one defender placed; this value stands if every room is already
        // full.
        canBeDone = (definedDefenders > 0);

        // Every room already has a defender and a trap, so auto-fill has nothing to add.
        if((definedDefenders >= maxRooms) && (definedTraps >= maxRooms))
        {
            return false;
        }

        // Work out how many defenders (and traps) are owned, limited to what might be placed in the rooms

        CharacterManager charMan = ManagerCollection.Get<CharacterManager>();
        TrapManager trapMan = ManagerCollection.Get<TrapManager>();

        int maxDefenders = Mathf.Min(charMan.OwnedDefendersCount(), maxRooms);
        int maxTraps = Mathf.Min(trapMan.OwnedTrapsCount(), maxRooms);

        // Owning no defenders also allows Done, so a player with none is not stuck on this screen.
        canBeDone = (definedDefenders > 0) || (maxDefenders == 0);

        // Use this to ensure there are remainder

        return ((definedDefenders < maxDefenders) || (definedTraps < maxTraps));
    }

    void RefreshButtons()
    {
        // Check if there is a way to fill the current defense setup

        bool canBeDone;

        bool hasEmptySlots = HasFillableRooms(out canBeDone);

        m_autoChooseButton.gameObject.SetActive(hasEmptySlots);

        // Refresh button states

        m_autoChooseButton.SetState(DKCButton.ButtonStates.CTA);         // No HEL copy for this button
        m_doneButton.SetState(canBeDone ? DKCButton.ButtonStates.Normal : DKCButton.ButtonStates.Disabled);
    }
}
