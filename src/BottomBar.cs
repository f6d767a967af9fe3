/*
 * Drives the bottom navigation bar: button clicks open or close popup sections through the scene
 * transition manager, and the animator and button map show which section is current. Each button
 * sends press and release events before its click, and a click only toggles a section when that
 * same button was the last one pressed, so a second finger on another button is ignored. Manager
 * events subscribed in Start (sections entered or exited, raids, prestige, IVI deliveries) keep
 * the current state, raid and present fields in step. The Dungeon button either closes an open
 * section or moves the camera to a raid, an IVI present or room -1.
 */
using UnityEngine;
using MelriLor.Core.Collections;
using UnityEngine.Events;
using MelriLor;

public class BottomBar : MonoBehaviour
{
    /// <summary>
    /// Serializable so it can be filled in the inspector. SetState indexes it directly, so every
    /// state passed to SetState other than Invalid needs an entry.
    /// </summary>
    [System.Serializable]
    public class StateButtonMap : SerializableDictionary<State, BottomBarButton> { }

    /// <summary>
    /// Values are cast to and from PopupType, so these numbers are the ones the popup system sees.
    /// Invalid means no state is set.
    /// </summary>
    public enum State
    {
        Invalid = -1,
        CEO = 1,
        Store = 10,
        Dungeon = 0,
        Monsters = 2,
        PVP = 25,
        Multibuy = 26,
        GoToRaid = 27,
    }

    [SerializeField]
    private Transform m_contentParent;

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private StateButtonMap m_buttonsMap;

    [SerializeField]
    private UnityEvent m_onIVIClick;

    /// <summary>
    /// State currently shown as in front.
    /// </summary>
    private State m_currentState = State.Invalid;
    /// <summary>
    /// Button held down right now, or Invalid when none is held.
    /// </summary>
    private State m_currentPressed = State.Invalid;
    /// <summary>
    /// Button that last got a press or release event. Clicks are checked against it.
    /// </summary>
    private State m_lastPressed = State.Invalid;

    private SceneTransitionManager m_sceneManager;

    private Raid m_currentRaid;

    private BasePresent m_currentIVIPresent;

    private void Start()
    {
        m_sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        m_sceneManager.OnSectionEntered += HandleSectionEntered;
        m_sceneManager.OnSectionExited += HandleSectionExited;

        ManagerCollection.Get<RaidManager>().OnRaidStarted += OnRaidStarted;
        ManagerCollection.Get<RaidManager>().OnRaidEnded += OnRaidEnded;

        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;

        ManagerCollection.Get<PresentManager>().OnIVIDeliveryStarted += OnIVIDeliveryStarted;
        ManagerCollection.Get<PresentManager>().OnIVIDeliveryEnded += OnIVIDeliveryEnded;

        // m_currentState starts as Invalid, so this first call has no previous button to reset.
        SetState(State.Dungeon);
    }

    public void OnRaidsClicked()
    {
        ToggleSectionForButton(State.PVP);
    }

    public void OnPrestigeClicked()
    {
        ToggleSectionForButton(State.CEO);
    }

    public void OnStoreClicked()
    {
        ToggleSectionForButton(State.Store);
    }

    public void OnMonstersClicked()
    {
        ToggleSectionForButton(State.Monsters);
    }

    public void OnDungeonClicked()
    {
        // Any open section takes priority: it is closed and the dungeon entered instead of moving
        // the camera.
        if (m_sceneManager.CurrentSection != null)
        {
            ManagerCollection.Get<SceneTransitionManager>().CloseSection();
            m_sceneManager.EnterDungeon();
        }
        else
        {
            // With no section open, only a click while already in Dungeon moves the camera. An
            // active raid wins over an IVI present, which wins over room -1.
            if (m_currentState == State.Dungeon)
            {
                if (m_currentRaid != null)
                {
                    GoToRaid();
                }
                else if(m_currentIVIPresent != null)
                {
                    GoToIVIPresent();
                }
                else
                {
                    EnvironmentManager.Instance.LerpToRoom(-1);
                }
            }
        }
    }

    public void OnRaidsPressed(bool pressed)
    {
        ToggleSectionPressStateForButton(State.PVP, pressed);
    }

    public void OnPrestigePressed(bool pressed)
    {
        ToggleSectionPressStateForButton(State.CEO, pressed);
    }

    public void OnStorePressed(bool pressed)
    {
        ToggleSectionPressStateForButton(State.Store, pressed);
    }

    public void OnMonstersPressed(bool pressed)
    {
        ToggleSectionPressStateForButton(State.Monsters, pressed);
    }

    public void OnDungeonPressed(bool pressed)
    {
        ToggleSectionPressStateForButton(State.Dungeon, pressed);
    }

    public void OnDungeonMultibuyPressed(bool pressed)
    {
        ToggleSectionPressStateForButton(State.Multibuy, pressed);
    }
    
     public void OnDungeonGoToRaidPressed(bool pressed)
    {
        ToggleSectionPressStateForButton(State.GoToRaid, pressed);
    }

    private void HandleSectionEntered(PopupType popupType)
    {
        // Popup types with no button in the map leave the bar's highlight unchanged.
        if (m_buttonsMap.ContainsKey((State)popupType))
        {
            SetState((State)popupType);
        }
    }

    private void HandleSectionExited(PopupType popupType)
    {
        // Only leaving the current section resets to Dungeon. GoToRaid returns at once when no
        // raid is active.
        if (m_currentState == (State)popupType)
        {
            SetState(State.Dungeon);
            GoToRaid();
        }
    }

    private void ToggleSectionForButton(State newState)
    {
        if (m_lastPressed != newState)
        {
            // Only toggle section if the lastPressed button matches the newState.
            return;
        }

        // Shown selects the button and Hidden falls back to Dungeon. Any other result leaves the
        // state unchanged.
        SceneTransitionManager.ShowOrHidePopupResult result = ManagerCollection.Get<SceneTransitionManager>().ShowOrHidePopup((PopupType)newState);

        if (result == SceneTransitionManager.ShowOrHidePopupResult.Shown)
        {
            SetState(newState);
        }
        else if (result == SceneTransitionManager.ShowOrHidePopupResult.Hidden)
        {
            SetState(State.Dungeon);
        }
    }

    private void ToggleSectionPressStateForButton(State newState, bool pressed)
    {
        // Example: press Store, so m_currentPressed becomes Store. Pressing CEO now is ignored
        // because m_currentPressed is not CEO. Releasing Store sets it back to Invalid and
        // m_lastPressed to Store, so the Store click toggles.
        if (pressed && m_currentPressed == State.Invalid)
        {
            // multi touch not set
            m_currentPressed = newState;
        }

        if (m_currentPressed == newState)
        {
            // The animator bool name is built from the enum name, for example "StorePressed", so
            // animator parameters must match these names.
            m_animator.SetBool(newState.ToString() + "Pressed", pressed);
            m_currentPressed = pressed ? newState : State.Invalid;
            m_lastPressed = newState;
        }
    }

    private void SetState(State newState)
    {
        // Resetting the old button and trigger first keeps only one button in front. Setting the
        // same state again resets it and then sets it again.
        if (m_currentState != State.Invalid)
        {
            m_buttonsMap[m_currentState].SetInFront(false);
            m_animator.ResetTrigger(m_currentState.ToString());
        }

        m_currentState = newState;

        if (m_currentState != State.Invalid)
        {
            m_animator.SetTrigger(m_currentState.ToString());
            m_buttonsMap[m_currentState].SetInFront(true);
        }
    }

    private void GoToRaid()
    {
        if (m_currentRaid == null)
        {
            return;
        }

        int environmentIndex = m_currentRaid.Environment.Index;
        // Changes environment only when the raid is in a different one, then moves to the room the
        // raid has reached.
        if (EnvironmentManager.CurrentEnvironmentIndex != environmentIndex)
        {
            EnvironmentManager.Instance.ChangeEnvironment(environmentIndex);
        }

        EnvironmentManager.Instance.LerpToRoom(m_currentRaid.RoomIndexReached);
    }

    private void GoToIVIPresent()
    {
        if (m_currentIVIPresent == null)
        {
            return;
        }

        // IVI's can finish while the icon is still on screen
        // In that case we display another IVI if there is one otherwise finish
        if (m_currentIVIPresent.IsFinished)
        {
            m_currentIVIPresent = ManagerCollection.Get<PresentManager>().GetActiveIVIPresent();
        }

        // There may be no other active IVI
        if (m_currentIVIPresent != null)
        {
            int environmentIndex = m_currentIVIPresent.EnvironmentIndex;
            if (EnvironmentManager.CurrentEnvironmentIndex != environmentIndex)
            {
                EnvironmentManager.Instance.ChangeEnvironment(environmentIndex);
            }

            EnvironmentManager.Instance.LerpToRoom(-1);
            // Counted as a conversion for the courier alert. OnIVIDeliveryStarted records the
            // impression.
            CTAAnalyticGenerator.CourierAlertEvent(CTAAnalyticGenerator.CountType.Conversion);

            if (m_onIVIClick != null)
            {
                m_onIVIClick.Invoke();
            }
        }
    }

    private void OnRaidStarted(Raid raid)
    {
        m_currentRaid = raid;
        RefreshRaidButton();
    }

    private void OnRaidEnded(Raid raid)
    {
        // A raid ending in a different environment keeps the tracked raid. The button is refreshed
        // either way.
        if (raid != null && m_currentRaid != null && raid.Environment == m_currentRaid.Environment)
        {
            m_currentRaid = null;
        }

        RefreshRaidButton();
    }

    private void OnIVIDeliveryStarted(BasePresent present)
    {
        m_currentIVIPresent = present;
        m_animator.SetBool("Delivery", true);
        CTAAnalyticGenerator.CourierAlertEvent(CTAAnalyticGenerator.CountType.Impression);
    }

    private void OnIVIDeliveryEnded()
    {
        m_currentIVIPresent = null;
        m_animator.SetBool("Delivery", false);
    }

    private void OnPrestige()
    {
        // Prestige drops any tracked raid and turns off the raid indicator.
        m_currentRaid = null;
        RefreshRaidButton();
    }

    private void RefreshRaidButton()
    {
        m_animator.SetBool("Raid", m_currentRaid != null);
    }

    public void Show(bool show)
    {
        // Only the visuals are hidden. The component keeps receiving manager events.
        m_contentParent.gameObject.SetActive(show);
    }
}
