/*
 * Runs the app's scene flow with Unity's additive scene loading: one full screen scene, at most
 * one section scene above it, and a stack of popup scenes above that. Initialise copies the
 * serialized name/type lists into dictionaries, and every lookup by popup or screen type needs
 * that to have run. Every load goes through the ChangeScene coroutine, whose in-progress flag
 * makes BackPressed, PopPopup, ShowScene and ChangeToScreen refuse new work until the post-load
 * callback has run. Closing works down the popup stack from the top, moving the active scene and
 * focus to the next popup, the section or the screen, and restoring bar UI state and cameras.
 * Listeners learn of each change through the events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;


using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// Uses StartCoroutine, so it must live on an active object for loads and the exit flow to run.
/// </summary>
public sealed class SceneTransitionManager : SingletonInstance<SceneTransitionManager>, IInitialised
{
    /// <summary>
    /// Each event starts with an empty delegate, so raising it needs no null check even with no
    /// listeners.
    /// </summary>
    public event Action<PopupType> OnPopupClosed = delegate { };
    public event Action<PopupType> OnPopupShown = delegate { };
    public event Action<PopupType> OnSectionEntered = delegate { };
    public event Action<PopupType> OnSectionExited = delegate { };
    public event Action OnPreLoadSection = delegate { };
    public event Action OnPostLoadSection = delegate { };

    /// <summary>
    /// Step added to the previous popup's canvas sorting order when a popup loads. It is public,
    /// static and writable, so changing it shifts every later popup.
    /// </summary>
    public static int POPUP_SORTING_OFFSET = 100;

    [Serializable]
    public class ScreenName
    {
        public string Name;
        public ScreenType Type;
    }

    [Serializable]
    public class PopupName
    {
        public string Name;
        public PopupType Type;
        public UIState UIState;
        /// <summary>
        /// Acts as a floor for the popup canvas sorting order, not as the order itself.
        /// </summary>
        public PopupSort Sorting;
        public bool IsOpaque;
    }

    /// <summary>
    /// The numeric values are used directly as minimum sorting orders: 0 or 50.
    /// </summary>
    public enum PopupSort
    {
        BehindUiFrame = 0,
        InfrontUiFrame = 50
    }

    [SerializeField]
    private List<ScreenName> m_screens = new List<ScreenName>();
    [SerializeField]
    private List<PopupName> m_popups = new List<PopupName>();
    [SerializeField]
    private List<PopupName> m_sections = new List<PopupName>();

    /// <summary>
    /// Filled once by Initialise; the first entry wins for a repeated type.
    /// </summary>
    private Dictionary<ScreenType, string> m_sceneLookup = new Dictionary<ScreenType, string>();
    private Dictionary<PopupType, PopupName> m_popupLookup = new Dictionary<PopupType, PopupName>();
    private Dictionary<PopupType, PopupName> m_sectionLookup = new Dictionary<PopupType, PopupName>();
    /// <summary>
    /// Popup scenes in load order, with the top popup last. Sections and the debug menu are never
    /// pushed here.
    /// </summary>
    private List<Scene> m_popUpStack = new List<Scene>();

    private PopupType m_currentPopupType;
    private PopupType m_currentSectionType;

    private string m_currentScreenName;
    private string m_previousScreenName;

    private string m_currentSectionName;
    private string m_currentPopUpName;

    private bool m_isLoadInProgress;

    /// <summary>
    /// Stays a default Scene until the debug menu is first opened, and a default Scene reports not
    /// loaded.
    /// </summary>
    private Scene m_debugMenu;
    private Popup m_currentPopup;
    private Popup m_previousPopup;
    private Popup m_currentSectionObject;
    private Scene m_currentSectionScene;

    private bool m_switchingSection;

    /// <summary>
    /// Keeps the last load operation after it ends, so SceneLoadProgress keeps reporting its final
    /// value rather than 0.
    /// </summary>
    private AsyncOperation m_sceneLoadOperation;


    public bool IsLoadInProgress { get { return m_isLoadInProgress; } }
    public string CurrentScreenName { get { return m_currentScreenName; } }
    public string PreviousScreen { get { return m_previousScreenName; } }
    public Popup CurrentPopup { get { return m_currentPopup; } }
    public Popup PreviousPopup { get { return m_previousPopup; } }
    public Popup CurrentSection { get { return m_currentSectionObject; } }
    public bool IsSwitchingSection { get { return m_switchingSection; } }
    public bool IsPopupVisible { get { return m_popUpStack.Count > 0; } }
    public float SceneLoadProgress { get { return m_sceneLoadOperation == null ? 0.0f : m_sceneLoadOperation.progress; } }

    public ScreenType CurrentScreenType { get { return GetScreenTypeByName(m_currentScreenName); } }
    public ScreenType PreviousScreenType { get { return GetScreenTypeByName(m_previousScreenName); } }

    public string CurrentPopUpName
    {
        get
        {
            return m_currentPopUpName;
        }
    }

    public PopupType CurrentPopupType { get { return m_currentPopupType; } }
    public PopupType CurrentSectionType { get { return m_currentSectionType; } }
    /// <summary>
    /// A current popup takes precedence; the section type is returned only when no popup type is
    /// set.
    /// </summary>
    public PopupType CurrentPopupOrSectionType { get { return m_currentPopupType != PopupType.None ? m_currentPopupType : m_currentSectionType; } }

    // ---------------------------------------------
    // IInitialised
    // ---------------------------------------------

    public void Initialise()
    {
        // A type listed twice keeps its first entry; later duplicates are only logged. The popup
        // and section loops below follow the same rule.
        for (Int32 i = 0; i < m_screens.Count; ++i)
        {
            if (m_sceneLookup.ContainsKey(m_screens[i].Type) == false)
            {
                m_sceneLookup.Add(m_screens[i].Type, m_screens[i].Name);
            }
            else
            {
                DKCLog.Warning("Tried to add scene {0} to {1}.", m_screens[i].Name, m_screens[i].Type);
            }
        }

        for (Int32 i = 0; i < m_popups.Count; ++i)
        {
            if (m_popupLookup.ContainsKey(m_popups[i].Type) == false)
            {
                m_popupLookup.Add(m_popups[i].Type, m_popups[i]);
            }
            else
            {
                DKCLog.Warning("Tried to add popup {0} to {1}.", m_popups[i].Name, m_popups[i].Type);
            }
        }

        for (Int32 i = 0; i < m_sections.Count; ++i)
        {
            if (m_sectionLookup.ContainsKey(m_sections[i].Type) == false)
            {
                m_sectionLookup.Add(m_sections[i].Type, m_sections[i]);
            }
            else
            {
                DKCLog.Warning("Tried to add section {0} to {1}.", m_sections[i].Name, m_sections[i].Type);
            }
        }
        // The scene that is active at start-up becomes the current screen name, so a later
        // ChangeToScreen to that same name is refused.
        SetFirstScene();
    }

    public void Shutdown()
    {
    }

    /// <summary>
    /// Runs the exit confirmation flow as a coroutine and returns at once.
    /// </summary>
    public void StartExitAppFlow()
    {
        StartCoroutine(ExitApp());
    }

    // ---------------------------------------------
    // External API
    // ---------------------------------------------

    public void SetFirstScene()
    {
        m_currentScreenName = SceneManager.GetActiveScene().name;
    }

    public enum ShowOrHidePopupResult
    {
        Shown,
        Hidden,
        FailedToShow,
        FailedToHide
    }
    
    /// <summary>
    /// Tries, in order: the current popup's own back handler, popping the top popup, the section's
    /// own back handler, then closing the section. Returns NotHandled while a load is running or
    /// when nothing is open.
    /// </summary>
    public BackPressedResult BackPressed()
    {
        if(m_isLoadInProgress)
            return BackPressedResult.NotHandled;

        if (m_currentPopup != null)
        {
            if (m_currentPopup.BackPressed())
                return BackPressedResult.ConsumedByCustomHandler;
        }

        if(PopPopup())
            return BackPressedResult.PopupPopped;

        if (m_currentSectionObject != null)
        {
            if (m_currentSectionObject.BackPressed())
                return BackPressedResult.ConsumedByCustomHandler;

            // Passing toggleUI restores the bar state of whatever remains below the section.
            CloseCurrentSection(toggleUI: true);
            return BackPressedResult.SectionExited;
        }

        return BackPressedResult.NotHandled;
    }

    /// <summary>
    /// Closes only the top popup and hands focus and the active scene to the scene below it.
    /// </summary>
    public bool PopPopup()
    {
        if (m_isLoadInProgress)
            return false;

        if (m_popUpStack.Count > 0)
        {
            CloseTopPopupAndLoadNextSceneDown();
            return true;
        }

        return false;
    }

    /// <summary>
    /// ShowPopup starts ChangeScene synchronously, and ChangeScene raises the in-progress flag
    /// before its first yield. The wait therefore lasts until the post-load callback has run. If
    /// nothing was loaded, the flag is already false and the wait ends at once.
    /// </summary>
    public IEnumerator LoadPopupAysnc(PopupType type)
    {
        ShowPopup(type);
        yield return new WaitUntil(() => m_isLoadInProgress == false);
    }

    public enum ShowPopupResult
    {
        Shown,
        FailedToShow
    }

    /// <summary>
    /// Sections are looked up before popups, so a type present in both lists is shown as a section.
    /// </summary>
    public ShowPopupResult ShowPopup(PopupType type)
    {
        ShowPopupResult result = ShowPopupResult.FailedToShow;

        PopupName definition;
        bool foundDefinition = false;
        bool hasPopUp = false;
        if(m_sectionLookup.TryGetValue(type, out definition))
        {
            foundDefinition = true;
        }
        else if(m_popupLookup.TryGetValue(type, out definition))
        {
            foundDefinition = true;
            hasPopUp = true;
        }
        else
        {
            DKCLog.Warning("Tried to open Popup {0} but it doesn't exist.", type);
        }

        if (foundDefinition)
        {
            // The Debug type opens the debug menu, which stays out of the popup stack.
            if (type != PopupType.Debug)
            {
                // The casts give both conditional branches a common delegate type. Popups get
                // popup pre/post-load handling and sections get section handling.
                result = ShowScene(definition, (hasPopUp) ? PreLoadPopup : (Action)PreLoadSection, (hasPopUp) ? PostLoadPopup : (Action<PopupName, Scene>)PostLoadSection);
            }
            else
            {
                // The Debug type skips the pre-load step, and its post-load callback does not
                // touch the popup stack or the current popup fields.
                ShowDebugMenu(definition, PostOpenDebugMenu);
                result = ShowPopupResult.Shown;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns Shown as soon as a load has been started; the post-load callback runs later, when
    /// the coroutine finishes.
    /// </summary>
    private ShowPopupResult ShowScene(PopupName definition, Action preLoadCallback, Action<PopupName, Scene> postLoadCallback) {
        if (m_isLoadInProgress)
            return ShowPopupResult.FailedToShow;

        // Compares against the screen name and the top popup's name only, so a popup lower in the
        // stack takes the branch below.
        if (m_currentScreenName == definition.Name || m_currentPopUpName == definition.Name) {
            // Popup is already in focus so just return!
            return ShowPopupResult.Shown;
        }
        else
        {
            // Here we check whether the popup is already present in the popup stack. If it is then it makes more sense
            // to close the popups that are on top of it instead of loading it again
            if (IsPopupAlreadyInStack(definition.Name) && ClosePopupsUntilSpecificPopupIsFound(definition.Name))
            {
                // Example: stack [A, B, C] and A requested. C is closed, then B is closed with A
                // made active, which leaves [A]. A is then removed and re-pushed by the post-load
                // callback, with no new scene load.
                if (preLoadCallback != null)
                    preLoadCallback();

                // The post-load callback pushes the popup again, so it leaves the stack first.
                m_popUpStack.RemoveAt(m_popUpStack.Count - 1);
                if (postLoadCallback != null)
                    postLoadCallback(definition, SceneManager.GetActiveScene());

                return ShowPopupResult.Shown;
            }
        }

        // For a new load, the pre-load step runs right away, before the coroutine begins.
        if (preLoadCallback != null)
            preLoadCallback();

        StartCoroutine(ChangeScene(definition.Name, definition, postLoadCallback));

        return ShowPopupResult.Shown;
    }

    /// <summary>
    /// Blocks input under the PopupLoading flag; PostLoadPopup lifts that same flag when loading
    /// ends.
    /// </summary>
    void PreLoadPopup()
    {
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.PopupLoading);
    }

    /// <summary>
    /// Makes the loaded scene the top of the stack, then applies its UI state, focus, sorting order
    /// and cameras.
    /// </summary>
    void PostLoadPopup(PopupName popupDefinition, Scene activeScene) {
        m_previousPopup = m_currentPopup;
        m_currentPopup  = GetPopupFromScene(activeScene);
        m_currentPopUpName  = activeScene.name;
        m_currentPopupType  = popupDefinition.Type;
        m_popUpStack.Add(activeScene);

        ToggleUI(popupDefinition.UIState);

        //Idempotency reversed
        if (m_currentPopup != null && (m_currentPopup != m_previousPopup)) {
            m_currentPopup.OnPopupFocused();
        }
        
        OnPopupShown(popupDefinition.Type);

        // An opaque popup turns the environment camera off and has the UI camera clear only depth.
        // PopupClosed reverses both when it closes.
        if (popupDefinition.IsOpaque) {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = false;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Depth;
        }

        // ChestSummary and ExitConfirmation keep the sorting order their canvas already has.
        // Example: previous canvas 200 and Sorting InfrontUiFrame (50) gives max(50, 200 + 100) =
        // 300. With no previous popup it gives max(50, 0 + 100) = 100. CloudConflict uses a base
        // of 100 * 100 = 10000.
        if (popupDefinition.Type != PopupType.ChestSummary && CurrentPopup != null && popupDefinition.Type != PopupType.ExitConfirmation)
        {
            int baseOrder = POPUP_SORTING_OFFSET;
            if(popupDefinition.Type == PopupType.CloudConflict)
            {
                baseOrder = POPUP_SORTING_OFFSET * 100;
            }
            
            int overlayOrder  = (int)popupDefinition.Sorting;
            int currentSorting = (PreviousPopup != null) ? PreviousPopup.PopupCanvas.sortingOrder : 0;
            CurrentPopup.PopupCanvas.sortingOrder = Mathf.Max(overlayOrder, currentSorting + baseOrder);
        }

        if (m_currentPopup != null && m_currentPopup != m_previousPopup)
        {
            m_currentPopup.OnPopupLoaded();
        }

        // The popup that was current before this load is told it lost focus.
        if (m_previousPopup != null)
        {
            m_previousPopup.OnPopupUnfocused();
        }
        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.PopupLoading);
    }

    /// <summary>
    /// The section-switching flag stays set until PostLoadSection clears it.
    /// </summary>
    void PreLoadSection() {
        m_switchingSection = true;
        OnPreLoadSection();

        //Disable input whilst we're loading the section
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.PopupLoading);

        // Every popup closes before a section loads. The old section closes without a UI toggle,
        // because the new section applies its own UI state.
        PopAllPopups();
        CloseCurrentSection(false);           //Close the previous section during the pre-load phase so that the loading screen does not fade out into the previous section
    }

    /// <summary>
    /// The section is kept in its own fields and is not pushed onto the popup stack.
    /// </summary>
    void PostLoadSection(PopupName popupDefinition, Scene activeScene) {
        m_currentSectionScene = activeScene;
        m_currentSectionObject = GetPopupFromScene(activeScene);
        m_currentSectionType = popupDefinition.Type;
        m_currentSectionName = activeScene.name;

        ToggleUI(popupDefinition.UIState);

        if (m_currentSectionObject != null) {
            m_currentSectionObject.OnPopupFocused();
        }

        OnSectionEntered(popupDefinition.Type);
        OnPostLoadSection();
        m_switchingSection = false;

        if (popupDefinition.IsOpaque) {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = false;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Depth;
        }

        //Input back on for after the section is loaded
        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.PopupLoading);

    }

    /// <summary>
    /// The int parameter lets this method match ChangeScene's Action&lt;T, Scene&gt; with T = int,
    /// since ChangeToScreen passes 0. The popup list and popup name and type are cleared; section
    /// fields are left as they are.
    /// </summary>
    void PostLoadScene(int unused, Scene activeScene)
    {
        m_currentScreenName = activeScene.name;
        m_currentPopUpName = String.Empty;
        m_currentPopupType = PopupType.None;
        m_popUpStack.Clear();
    }

    /// <summary>
    /// Example: previous popup canvas at 200 and Sorting 50 gives the debug menu max(50, 201) =
    /// 201, one above that popup.
    /// </summary>
    private void PostOpenDebugMenu(PopupName popupDefinition, Scene activeScene) {
        m_debugMenu = activeScene;
        Popup debugMenu = GetDebugMenuPopup();
        if (debugMenu != null) {
            int overlayOrder  = (int)popupDefinition.Sorting;
            int currentSorting = (PreviousPopup != null) ? PreviousPopup.PopupCanvas.sortingOrder : 0;
            debugMenu.PopupCanvas.sortingOrder = Mathf.Max(overlayOrder, currentSorting + 1);
        }
    }
        
    // ---------------------------------------------
    // Popup / Screen UI
    // ---------------------------------------------

    public void ToggleUI(UIState state) {
        if (state == UIState.DontChange)
            return;
        
        var uiManager = SingletonInstance<UserInterfaceManager>.Instance;
        if (uiManager == null)
            return;

        uiManager.SetUIState(ToFlags(state));
    }

    /// <summary>
    /// Any state without a case here, such as DontChange, maps to UIStateFlags.None.
    /// </summary>
    private UIStateFlags ToFlags(UIState state) {
        UIStateFlags stateFlags = UIStateFlags.None;
        switch(state) {
            case UIState.ShowOnlyTopBar:
            stateFlags = (UIStateFlags)47;
            break;
            case UIState.ShowOnlyBottomBar:
            stateFlags =  UIStateFlags.BottomBar;
            break;
            case UIState.ShowBothBars:
            stateFlags = (UIStateFlags)303;
            break;
            case UIState.ShowNoBars:
            stateFlags = UIStateFlags.None;
            break;
            case UIState.ShowOnlyTopBarWallet:
            stateFlags = (UIStateFlags)15;
            break;
            case UIState.ShowTopWalletAndBottomBar:
            stateFlags = (UIStateFlags)271;
            break;
            case UIState.ShowTopCurrencyAndBottomBar:
            stateFlags = (UIStateFlags)275;
            break;
            case UIState.ShowOnlyTopBarCurrency:
            stateFlags = (UIStateFlags)19;
            break;
            case UIState.ShowOnlyTopBarCurrencyNoInteract:
            stateFlags = UIStateFlags.Currency;
            break;
            case UIState.ShowTopCurrencyAndBottomBarNoInteract:
            stateFlags = (UIStateFlags)257;
            break;
            case UIState.ShowTopCurrencyNoWheel:
            stateFlags = (UIStateFlags)259;
            break;
        }
        return stateFlags;
    }

    /// <summary>
    /// Unity serializes enum fields by number, so renumbering these changes the meaning of existing
    /// PopupName entries.
    /// </summary>
    public enum UIState {
        DontChange = 0,
        ShowOnlyTopBar = 1,
        ShowOnlyTopBarWallet = 5,
        ShowOnlyTopBarCurrency = 8,
        ShowOnlyTopBarCurrencyNoInteract = 9,
        ShowOnlyBottomBar = 2,
        ShowBothBars = 3,
        ShowNoBars = 4,
        ShowTopWalletAndBottomBar = 6,
        ShowTopCurrencyAndBottomBar = 7,
        ShowTopCurrencyAndBottomBarNoInteract = 10,
        ShowTopCurrencyNoWheel = 11,
    }
    
    /// <summary>
    /// Types found in neither table get ShowBothBars, the fallback in PopupUIState.
    /// </summary>
    public void SetUIState(PopupType type) {
        ToggleUI(PopupUIState(type));
    }

    // ---------------------------------------------
    // Screen
    // ---------------------------------------------

    public enum ScreenType
    {
        None,
        Loading,
        Game
    }

    /// <summary>
    /// A type missing from the screen table is ignored without a log.
    /// </summary>
    public void ChangeToScreen(ScreenType type, bool unloadResources = false)
    {
        string name = String.Empty;
        if(m_sceneLookup.TryGetValue(type, out name))
        {
            ChangeToScreen(name, unloadResources);
        }
    }

    /// <summary>
    /// Searches the serialized list, not the dictionary, so with duplicates the first match wins.
    /// An unknown or null name logs a warning and gives None.
    /// </summary>
    private ScreenType GetScreenTypeByName(string name)
    {
        for (Int32 i = 0; i < m_screens.Count; ++i)
        {
            if (m_screens[i].Name == name)
                return m_screens[i].Type;
        }
        DKCLog.Warning("Could not find ScreenType with name {0}.", name);
        return ScreenType.None;
    }

    /// <summary>
    /// Popups are searched before sections, the opposite of ShowPopup's order, so a name in both
    /// lists resolves to its popup type.
    /// </summary>
    private PopupType GetPopupTypeByName(string name) {
        if (name == null) {
            return PopupType.None;
        }

        for (Int32 i = 0; i < m_popups.Count; ++i) {
            if (m_popups[i].Name == name)
                return m_popups[i].Type;
        }

        for (Int32 i = 0; i < m_sections.Count; ++i)
        {
            if (m_sections[i].Name == name)
                return m_sections[i].Type;
        }

        return PopupType.None;
    }

    /// <summary>
    /// Popup types close by scene name wherever they sit in the stack. A section type closes only
    /// if it is the current section; otherwise a warning is logged.
    /// </summary>
    public void ClosePopupOrSection(PopupType type) {
        PopupName definition;

        if (m_popupLookup.TryGetValue(type, out definition)) {
            ClosePopup(definition.Name);
        } else if(m_currentSectionType == type) {
            CloseSection();
        } else
        {
            DKCLog.Warning("Tried to close Popup {0} but it doesn't exist.", type);
        }
    }

    /// <summary>
    /// The popup table is checked before the section table. Unknown types get ShowBothBars.
    /// </summary>
    public UIState PopupUIState(PopupType popupType) {
        PopupName definition;
        if (m_popupLookup.TryGetValue(popupType, out definition))
        {
            return definition.UIState;
        }
        if (m_sectionLookup.TryGetValue(popupType, out definition))
        {
            return definition.UIState;
        }

        return UIState.ShowBothBars;
    }

    /// <summary>
    /// Computes the UI state from what remains on the stack, so it must run after the closed scene
    /// has been removed, as CloseTopPopup does.
    /// </summary>
    private void PopupClosed(string sceneName) {
        PopupType type = GetPopupTypeByName(sceneName);
        OnPopupClosed(type);
        UIState state = GetPreviousUIState();
        ToggleUI(state);

        if (m_popupLookup[type].IsOpaque) {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = true;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Nothing;
        }
    }

    /// <summary>
    /// CloseCurrentSection clears the section fields first, so GetPreviousUIState finds no section
    /// here and uses the popups or the ShowBothBars fallback.
    /// </summary>
    private void SectionExited(string sceneName, bool toggleUI) {
        PopupType type = GetPopupTypeByName(sceneName);
        OnSectionExited(type);
        if(toggleUI) {
            UIState state = GetPreviousUIState();
            ToggleUI(state);
        }

        if (m_sectionLookup[type].IsOpaque) {
            SingletonInstance<Cameras>.Instance.EnvironmentCamera.enabled = true;
            SingletonInstance<Cameras>.Instance.UICamera.clearFlags = CameraClearFlags.Nothing;
        }
    }

    /// <summary>
    /// Scans the stack from the top and returns the first popup whose definition is not DontChange.
    /// Example: [A (ShowNoBars), B (DontChange)] gives ShowNoBars. Only the popup list is searched
    /// for stack entries. With no match, the current section's state is used, else ShowBothBars.
    /// </summary>
    private UIState GetPreviousUIState()
    {
        for (int popUpIndex = m_popUpStack.Count - 1; popUpIndex >= 0; popUpIndex--)
        {
            for (int index = 0; index < m_popups.Count; ++index)
            {
                PopupName def = m_popups[index];
                if (def.Name == m_popUpStack[popUpIndex].name && def.UIState != UIState.DontChange)
                {
                    return def.UIState;
                }
            }
        }

        if(m_currentSectionType != PopupType.None)
        {
            // In the PvPHub section, the AttackerPicker page overrides the section's own state
            // with no bars.
            if (m_currentSectionType == PopupType.PvPHub)
            {
                var poppy = GetCurrentPopup<PVPHubPopupNew>();
                if (poppy != null && poppy.CurrentPage != null && poppy.CurrentPage.Type == PVPHubPopupNew.PageType.AttackerPicker)
                {
                    return UIState.ShowNoBars;
                }
            }
            return m_sectionLookup[m_currentSectionType].UIState;
        }

        return UIState.ShowBothBars;
    }

    /// <summary>
    /// Acts as a toggle. A type that is already current as popup or section goes through
    /// BackPressed, so any open popup is popped first. A custom back handler that consumes the
    /// press gives FailedToHide.
    /// </summary>
    public ShowOrHidePopupResult ShowOrHidePopup(PopupType type) {
        ShowOrHidePopupResult result = ShowOrHidePopupResult.FailedToShow;

        if(m_currentSectionType == type || m_currentPopupType == type)
        {
            var pResult = BackPressed();
            if(pResult == BackPressedResult.PopupPopped || pResult == BackPressedResult.SectionExited)
            {
                result = ShowOrHidePopupResult.Hidden;
            }
            else
            {
                result = ShowOrHidePopupResult.FailedToHide;
            }

            if( result == ShowOrHidePopupResult.Hidden ) {
                EnterDungeon();
            }
        }
        else
        {
            var showPopupResult = ShowPopup(type);
            if(showPopupResult == ShowPopupResult.Shown)
            {
                result = ShowOrHidePopupResult.Shown;
            }
            else
            {
                result = ShowOrHidePopupResult.FailedToShow;
            }
        }

        return result;
    }

    /// <summary>
    /// Raises OnSectionEntered with None only when no popup is current.
    /// </summary>
    public void EnterDungeon()
    {
        if(m_currentPopup == null)
            OnSectionEntered(PopupType.None);
    }

    /// <summary>
    /// Waits for the load, then for the popup's own close. The popup is fetched only after the load
    /// has finished.
    /// </summary>
    public IEnumerator ShowAndWaitOnPopup(PopupType type) {
        yield return LoadPopupAysnc(type);
        var popup = GetCurrentPopup<Popup>();
        yield return popup.WaitForClose();
    }

    /// <summary>
    /// Only a Confirm result continues: notifications are refreshed, all profile data is saved, and
    /// one frame passes before the process is killed.
    /// </summary>
    private IEnumerator ExitApp() {
        yield return ShowAndWaitOnPopup(PopupType.ExitConfirmation);
        if (ExitConfirmationPopup.PopupResult == ExitConfirmationPopup.Result.Confirm) {
            ManagerCollection.Get<NotificationsManager>().RefreshNotifications();
            // Save all persisted data possibly interactions done by any the popups or sections.
            SingletonInstance<Profile>.Instance.SaveAll();
            yield return null;
            Process.GetCurrentProcess().Kill();
        }
    }

    // ---------------------------------------------
    // Popup / Screen
    // ---------------------------------------------

    private bool IsPopupAlreadyInStack(string screenName)
    {
        bool popupExists = false;
        for(Int32 i = m_popUpStack.Count - 1; i >= 0; --i)
        {
            if(m_popUpStack[i].name == screenName)
            {
                popupExists = true;
                break;
            }
        }
        return popupExists;
    }

    /// <summary>
    /// Closes popups until the target sits just below the top, then closes the top one with focus
    /// moving onto the target. If the target is absent, the loop runs down to one popup and that
    /// one is closed too, emptying the stack. Returns whether the target was found.
    /// </summary>
    private bool ClosePopupsUntilSpecificPopupIsFound(string screenName)
    {
        bool found = false;
        while(m_popUpStack.Count > 1)
        {
            int index = m_popUpStack.Count - 2;
            if(m_popUpStack[index].name == screenName)
            {
                found = true;
                break;
            }
            CloseTopPopup();
        }
        CloseTopPopupAndLoadNextSceneDown();
        return found;
    }

    /// <summary>
    /// Uses CloseTopPopup, so each close restores UI state and raises OnPopupClosed, but no scene
    /// below is made active or sent a focus message.
    /// </summary>
    private void PopAllPopups()
    {
        while (m_popUpStack.Count > 0)
        {
            CloseTopPopup();
        }
    }

    /// <summary>
    /// Example: [A, B, C] and closing B. The helper closes C and makes B active, then CloseTopPopup
    /// closes B, leaving [A] with A as current.
    /// </summary>
    public void ClosePopup(string screenName) {

        // A target already on top is closed alone, with focus moving to the scene below.
        if (m_popUpStack.Count > 0 && m_popUpStack[m_popUpStack.Count - 1].name == screenName) {
            CloseTopPopupAndLoadNextSceneDown();
            return;
        }
        ClosePopupsUntilSpecificPopupIsFound(screenName);
        CloseTopPopup();
    }

    /// <summary>
    /// Restores the previous UI state through the default toggleUI of true.
    /// </summary>
    public void CloseSection() {
        CloseCurrentSection();
    }

    /// <summary>
    /// Popups close before the section, so the section's UI state is the last one considered.
    /// </summary>
    public void CloseEverything() {
        PopAllPopups();
        CloseCurrentSection();
    }

    /// <summary>
    /// Loads the debug scene through the same coroutine as other loads, so it also sets the
    /// in-progress flag.
    /// </summary>
    private void ShowDebugMenu(PopupName definition, Action<PopupName, Scene> callback) {
        StartCoroutine(ChangeScene(definition.Name, definition, callback));
    }

    /// <summary>
    /// Does nothing before the debug menu has been opened, because a default Scene is not loaded.
    /// The active scene moves to the next popup, section or screen before the unload starts.
    /// </summary>
    public void CloseDebugMenu() {
        if (m_debugMenu.isLoaded)
        {
            ActivateNextPopupSceneDownFromTop();
            SceneManager.UnloadSceneAsync(m_debugMenu);
            PopupClosed(m_debugMenu.name);
        }
    }

    public Popup GetDebugMenuPopup() {
        return GetPopupFromScene(m_debugMenu);
    }

    /// <summary>
    /// The current popup is checked before the section. Returns null, with an info log, when
    /// neither is of type T.
    /// </summary>
    public T GetCurrentPopup<T>() where T : Popup {
        if (m_currentPopup is T) {
            return m_currentPopup as T;
        }

        if (m_currentSectionObject is T) {
            return m_currentSectionObject as T;
        }

        DKCLog.Info("Tried to get Popup of type {0} but it isn't the current Popup", typeof(T).ToString());

        return null;
    }

    /// <summary>
    /// Refused while a load is running or when the target is already the current screen. Returns
    /// true once the load coroutine has started.
    /// </summary>
    public bool ChangeToScreen(string screenName, bool unloadResources = false) {
        if (m_isLoadInProgress || m_currentScreenName == screenName) {
            return false;
        }

        if (unloadResources)
        {
            // Runs only when asked to, before the new scene starts loading.
            Resources.UnloadUnusedAssets();
        }
        StartCoroutine(ChangeScene(screenName, 0, PostLoadScene));
        return true;
    }

    /// <summary>
    /// Every load, including popups, sections and the debug menu, copies the current screen name
    /// into the previous screen name. The in-progress flag clears only after the callback, so the
    /// callback still sees a load in progress.
    /// </summary>
    private IEnumerator ChangeScene<T>(string screenName, T data, Action<T, Scene> callback) {
        m_previousScreenName = m_currentScreenName;
        m_isLoadInProgress = true;
        m_sceneLoadOperation = SceneManager.LoadSceneAsync(screenName, LoadSceneMode.Additive);
        yield return m_sceneLoadOperation;
        Scene activeScene = SceneManager.GetSceneByName(screenName);
        // Making the new scene active sends objects created afterwards into it by default, and
        // ActivateNextPopupSceneDownFromTop reads this when closing.
        SceneManager.SetActiveScene(activeScene);

        if (callback != null) {
            callback(data, activeScene);
        }
        m_isLoadInProgress = false;
    }

    /// <summary>
    /// Empty names and scenes not found by name are ignored.
    /// </summary>
    public void UnloadScreen(string name) {
        if(String.IsNullOrEmpty(name) || !SceneManager.GetSceneByName(name).IsValid())
            return;
        SceneManager.UnloadSceneAsync(name);
    }

    // ---------------------------------------------
    // Helpers
    // ---------------------------------------------

    private Popup GetPopupFromScene(Scene newScene) {
        if (newScene.isLoaded) {
            GameObject[] rootObjects = newScene.GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; i++) {
                Popup popup = rootObjects[i].GetComponent<Popup>();
                if (popup != null) {
                    return popup;
                }
            }
        } else {
            DKCLog.Error("Tried to get main script for Popup {0} but the scene isn't loaded", newScene.name);
        }
        return null;
    }

    /// <summary>
    /// The scene below is made active before the top popup is removed, because that lookup reads
    /// the stack at Count - 2. Focus then goes to the new current popup or, failing that, the
    /// section.
    /// </summary>
    private void CloseTopPopupAndLoadNextSceneDown() {
        var sceneDown = ActivateNextPopupSceneDownFromTop();
        CloseTopPopup();

        //Idempotency reversed
        if (m_currentPopup != null && (m_currentPopup != m_previousPopup)) {
            m_currentPopup.OnPopupFocused();
        } else if (m_currentSectionObject != null) {
            m_currentSectionObject.OnPopupFocused();
        }

        SendSceneRegainedFocusMessage(sceneDown);
    }

    /// <summary>
    /// Example: with [A, B], A becomes active and current. With one or zero popups, the section
    /// scene is chosen if a section name is set, otherwise the screen scene. A scene that is not
    /// loaded is returned but not made active.
    /// </summary>
    private Scene ActivateNextPopupSceneDownFromTop() {
        Scene newScene;
        // if the popup Stack has more than 1 popup then we should load the next popup
        if(m_popUpStack.Count > 1) {
            newScene = m_popUpStack[m_popUpStack.Count - 2];

            m_currentPopUpName = newScene.name;
            m_currentPopupType = (String.IsNullOrEmpty(m_currentPopUpName)) ? PopupType.None : GetPopupTypeByName(m_currentPopUpName);
        }
        // If we have closed the last popup in the stack then we should load the last section (if there is one)
        else
        {
            m_currentPopUpName = String.Empty;
            m_currentPopupType = (String.IsNullOrEmpty(m_currentPopUpName)) ? PopupType.None : GetPopupTypeByName(m_currentPopUpName);
            newScene = (String.IsNullOrEmpty(m_currentSectionName)) ? SceneManager.GetSceneByName(m_currentScreenName) : SceneManager.GetSceneByName(m_currentSectionName);
        }

        if (newScene.isLoaded) {
            SceneManager.SetActiveScene(newScene);
        }

        return newScene;
    }

    /// <summary>
    /// Starts the unload and pops the stack first, so the current popup fields and PopupClosed see
    /// the stack without the closed scene.
    /// </summary>
    private void CloseTopPopup() {
        if (m_popUpStack.Count == 0) {
            return;
        }

        Scene closingScene = m_popUpStack[m_popUpStack.Count - 1];
        string closingSceneName = closingScene.name;
        SceneManager.UnloadSceneAsync(closingScene);
        m_popUpStack.RemoveAt(m_popUpStack.Count - 1);

        m_previousPopup = m_currentPopup;
        if (m_popUpStack.Count > 0) {
            Scene newPopupScene = m_popUpStack[m_popUpStack.Count - 1];

            m_currentPopup = GetPopupFromScene(newPopupScene);
            m_currentPopUpName = newPopupScene.name;
            m_currentPopupType = (String.IsNullOrEmpty(m_currentPopUpName)) ? PopupType.None : GetPopupTypeByName(m_currentPopUpName);
        } else {
            m_currentPopUpName = String.Empty;
            m_currentPopupType = PopupType.None;
            m_currentPopup = null;
        }

        PopupClosed(closingSceneName);
    }

    /// <summary>
    /// Acts only while the section scene is loaded. Its fields are reset before SectionExited runs
    /// and the screen scene is made active again.
    /// </summary>
    private void CloseCurrentSection(bool toggleUI = true) {
        if (m_currentSectionScene.isLoaded) {
            string closingSceneName = m_currentSectionScene.name;
            SceneManager.UnloadSceneAsync(m_currentSectionScene);
            // A default Scene reports not loaded, so calling this again does nothing.
            m_currentSectionScene = new Scene();
            m_currentSectionObject = null;
            m_currentSectionType = PopupType.None;
            m_currentSectionName = String.Empty;
            SectionExited(closingSceneName, toggleUI);

            //restore the active scene to the current game scene
            if (!String.IsNullOrEmpty(m_currentScreenName)) {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(m_currentScreenName));
            }
        }
    }

    /// <summary>
    /// SendMessage reaches the components of each root object, not their children.
    /// DontRequireReceiver keeps roots without an OnSceneRegainedFocus method from raising an
    /// error.
    /// </summary>
    private void SendSceneRegainedFocusMessage(Scene scene) {
        if (scene.isLoaded == false) {
            return;
        }

        GameObject[] rootObjects = scene.GetRootGameObjects();
        for (int i = 0; i < rootObjects.Length; i++) {
            rootObjects[i].SendMessage("OnSceneRegainedFocus", SendMessageOptions.DontRequireReceiver);
        }
    }
}
