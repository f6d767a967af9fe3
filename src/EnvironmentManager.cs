/*
 * Owns which environment (dungeon) is shown, builds it through the required
 * EnvironmentConstructor, and drives automatic vertical scrolling of the room column. Initialise
 * must run before anything else: it builds the rooms, initialises the UI, raid, raider and timer
 * parts, selects environment 0, and turns the room y positions into a table of offsets that every
 * scroll call reads. Update then moves verticalNormalizedPosition toward a target taken from that
 * table. For PvP raids and defense setup it swaps to a temporary environment, remembers the local
 * index, and returns to it afterwards. Profile save and load calls are passed on to the
 * EnvironmentContext.
 */
using System;
using Clicker.Core;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(EnvironmentConstructor))]
public class EnvironmentManager : SingletonInstance<EnvironmentManager>, IInitialised, IProfileDelegate
{
    /// <summary>
    /// The index of no environment, as the -1 fields below use it.
    /// </summary>
    public const int INVALID_ENVIRONMENT = -1;

    /// <summary>
    /// Starts at -1 (INVALID_ENVIRONMENT), so the first ChangeEnvironment call always counts as a
    /// change. OnPrestige resets it to -1 so that environment 0 is rebuilt even when it is already
    /// current.
    /// </summary>
    private int m_currentEnvironmentIndex = -1;
    private EnvironmentContext m_context = new EnvironmentContext();

    public Action OnEnvironmentIndexChanged;
    public Action<bool> OnHideRoomObjects;

    /// <summary>
    /// Environment to return to after a temporary PvP environment; ChangeToTempEnvironment stores
    /// it and ReturnFromTempEnvironment reads it.
    /// </summary>
    private int m_localEnvironmentIndex = -1;
    /// <summary>
    /// Environment of the active PvP raid or defense setup, or -1 when in the own dungeon. While it
    /// is set, ChangeEnvironment accepts only this index.
    /// </summary>
    private int m_pvpRaidEnvironmentIndex = -1;
    [SerializeField] private EnvironmentPresent m_environmentPresent;
    [SerializeField] private EnvironmentUI m_ui;
    [SerializeField] private EnvironmentRaidManager m_environmentRaidManager;
    [SerializeField] private RaidTimerButton m_raidTimerButton;
    [SerializeField] private EnvironmentFloor m_topEnvironmentFloor;
    [SerializeField] private RaiderUIManager m_raiderUIManager;
    [SerializeField] private AudioProducer m_environmentSound;
    private RoomCollection m_rooms;
    private EnvironmentConstructor m_constructor;


    private SproingyScrollRect m_scrollRect;
    private enum AutoScrollType
    {
        NotScrolling,
        Spring,
        ConstantSpeed,
        SmoothFixedTime
    }
    private AutoScrollType m_autoScrollType = AutoScrollType.NotScrolling;
    private float m_targetVerticalScrollPos;
    private float m_startVerticalScrollPos;
    private float m_defaultSpringScrollSpeed = 7.5f; //pixels per second
    /// <summary>
    /// Holds one entry per generator slot plus one. Entry 0 stays 0 (the top area) and entry i
    /// comes from room i-1's clamped y. The last entry is the divisor for every normalized
    /// position.
    /// </summary>
    private float[] m_adjustedRoomHeights;
    private float m_totalRoomHeights;
    private CameraScroll m_cameraScroll;
    private float m_lerpSpeed;     //if using spring, units are pixels per second, if using constant speed, units should be pixels per second, if using smoothfixedtime, units are in seconds (to travel)
    private float m_scrollTimeElapsed;

    /// <summary>
    /// Last index passed to RoomZeroCamera, which uses it to detect leaving room 0.
    /// </summary>
    private int previousRoomIndex = -1;
    /// <summary>
    /// Stays -1 until StorePosition runs; RestorePosition applies the stored value without checking
    /// it.
    /// </summary>
    private float m_lastPosition = -1;

    private bool m_isInitialised = false;



    /// <summary>
    /// These static accessors read s_instance without a null check, so they need the singleton to
    /// exist. Rooms also stays null until Initialise has run.
    /// </summary>
    public static EnvironmentContext Context
    {
        get
        {
            return s_instance.m_context;
        }
    }

    public static EnvironmentUI UI
    {
        get
        {
            return s_instance.m_ui;
        }
    }

    public static RoomCollection Rooms
    {
        get
        {
            return s_instance.m_rooms;
        }
    }

    public static EnvironmentRaidManager EnvironmentRaidManager
    {
        get
        {
            return s_instance.m_environmentRaidManager;
        }
    }

    public static EnvironmentPresent EnvironmentPresent
    {
        get
        {
            return s_instance.m_environmentPresent;
        }
    }
    public static RaiderUIManager RaiderUIManager
    {
        get
        {
            return s_instance.m_raiderUIManager;
        }
    }
    public static AudioProducer TopSoundController
    {
        get
        {
            return s_instance.m_environmentSound;
        }
    }

    public static RaidTimerButton RaidTimer
    {
        get
        {
            return s_instance.m_raidTimerButton;
        }
    }

    public static int CurrentEnvironmentIndex
    {
        get
        {
            return s_instance.m_currentEnvironmentIndex;
        }
    }

    public static bool IsInitialised
    {
        get
        {
            return s_instance.m_isInitialised;
        }
    }

    /// <summary>
    /// Also false when there is no instance yet, which is the only null-guarded accessor here.
    /// </summary>
    public static bool IsInOwnDungeon
    {
        get
        {
            return s_instance != null && s_instance.m_pvpRaidEnvironmentIndex == -1;
        }
    }

    /// <summary>
    /// Defense setup is placed in the highest environment the player owns, according to
    /// LifetimeStats.
    /// </summary>
    public static int PvPDefenseLocationIndex
    {
        get
        {
            return ManagerCollection.Get<LifetimeStats>().HighestOwnedEnvironment;
        }
    }

    /// <summary>
    /// A negative index selects the serialized top floor, following the same -1 means top
    /// convention as the scroll methods.
    /// </summary>
    public static IFloor GetFloor(int roomIndex)
    {
        if (roomIndex < 0)
        {
            return EnvironmentManager.Instance.m_topEnvironmentFloor;
        }
        else
        {
            return EnvironmentManager.Instance.m_rooms.GetRoom(roomIndex);
        }
    }
    /// <summary>
    /// Before the first environment change this passes -1 to the generator manager.
    /// </summary>
    public static CurrencyGeneratorGroup CurrencyGeneratorList
    {
        get
        {
            return CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(EnvironmentManager.CurrentEnvironmentIndex);
        }
    }
    /// <summary>
    /// True for every auto-scroll mode, including SmoothFixedTime and not only lerping.
    /// </summary>
    public bool IsLerping
    {
        get
        {
            return m_autoScrollType != AutoScrollType.NotScrolling;
        }
    }

    public void SetScrollEnabled(bool enabled)
    {
        m_scrollRect.CanScroll = enabled;
    }

    public float LerpSpeed
    {
        get
        {
            return m_lerpSpeed;
        }
        set
        {
            m_lerpSpeed = value;
        }
    }

    public SproingyScrollRect ScrollRect
    {
        get
        {
            return m_scrollRect;
        }
    }


    /// <summary>
    /// BuildRooms must run before the height table is filled, because the loop below reads the
    /// transform of each room from GetRoom(0) to GetRoom(MaxGeneratorsPerGroup - 1).
    /// </summary>
    public void Initialise()
    {
        m_context.Initialise();

        // Shutdown removes this handler again.
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;

        m_constructor = GetComponent<EnvironmentConstructor>();

        m_rooms = GetComponentInChildren<RoomCollection>();

        m_constructor.BuildRooms();





        m_ui.Initialise();
        m_environmentRaidManager.Initialise();
        m_raiderUIManager.Initialise();
		m_raidTimerButton.Initialise();



        m_scrollRect = transform.GetComponentInParent<SproingyScrollRect>();


        m_lerpSpeed = m_defaultSpringScrollSpeed;
        // No PvP index is set yet and the current index is -1, so this always builds environment 0
        // and notifies listeners.
        ChangeEnvironment(0);


        //calculate normalized scroll position for smooth move based on room heights

        int totalRooms = ManagerCollection.Get<CurrencyGeneratorManager>().MaxGeneratorsPerGroup + 1;

        float[] roomYPositions = new float[totalRooms];

        m_adjustedRoomHeights = new float[totalRooms];

        m_cameraScroll = GetComponentInParent<CameraScroll>();

        float minYOffset = m_cameraScroll.MinYOffset();
        float maxYOffset = m_cameraScroll.MaxYOffset();

        // Slot 0 is the top area and is pinned to the camera's upper limit.
        roomYPositions[0] = maxYOffset; 

        for (int i = 1; i < roomYPositions.Length; i++)
        {
            // Each room's world y is clamped into the camera's range, so a room outside it scrolls
            // to the nearest limit.
            roomYPositions[i] = Mathf.Clamp(m_rooms.GetRoom(i - 1).transform.position.y, minYOffset, maxYOffset);
        }
        m_totalRoomHeights = maxYOffset;


        m_adjustedRoomHeights[0] = 0f;
        
        for (int i = 1; i < m_adjustedRoomHeights.Length; i++)
        {
            // Example with minYOffset 100 and clamped room y values 300, 600 and 900: the entries
            // become 0, 400, 700 and 1000.
            m_adjustedRoomHeights[i] = Mathf.Abs(roomYPositions[i]) + minYOffset;
            Debug.LogFormat("Room {0}: {1}", i, m_adjustedRoomHeights[i]);
            m_totalRoomHeights += m_adjustedRoomHeights[i];
        }

        Debug.Log("Total room heights " + m_totalRoomHeights);


        // Set only once the height table exists; CalculateTargetNormalizedPosition and
        // DetermineBottomMostVisibleRoomIndex index that table.
        m_isInitialised = true;

        //set normalized scroll position near the bottom (dont use CalculateTargetNormalizedPosition here because we dont want IsScrolling to be enabled.
        m_scrollRect.verticalNormalizedPosition = 0.1f;
        // Index -1 maps to normalized 1, so the view eases from 0.1 up to the top over 0.2
        // seconds.
        SmoothToRoom(-1, 0.2f);

    }

    /// <summary>
    /// Undoes Initialise for the context, raid manager, raider UI and timer, and removes the
    /// prestige handler.
    /// </summary>
    public void Shutdown()
    {
        m_context.Shutdown();
        m_environmentRaidManager.Shutdown();
        m_raiderUIManager.Shutdown();
        m_raidTimerButton.Shutdown();

        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass -= OnPrestige;
    }

    private void OnPrestige()
    {
        m_currentEnvironmentIndex = -1;
        ChangeEnvironment(0);
        JumpToRoom(-1);
    }

    /// <summary>
    /// Returns true only when the index actually changed. The environment is built before listeners
    /// are called. Example: with a PvP index of 3, asking for 0 returns false and changes nothing.
    /// </summary>
    public bool ChangeEnvironment(int newIndex)
    {
        bool envChanged = false;

        if (m_pvpRaidEnvironmentIndex == -1 || newIndex == m_pvpRaidEnvironmentIndex)
        {
            if (m_currentEnvironmentIndex != newIndex)
            {
                m_currentEnvironmentIndex = newIndex;
                m_constructor.BuildEnvironment(m_currentEnvironmentIndex);
                envChanged = true;

                if (OnEnvironmentIndexChanged != null)
                {
                    OnEnvironmentIndexChanged();
                }
            }
        }



        return envChanged;
    }

    /// <summary>
    /// Returns false, leaving the local environment in place, when the raid's environment index is
    /// out of range.
    /// </summary>
    public bool LoadRemoteDungeon(AppServer.UserState opponentState, PvPRaidSetup raidSetup)
    {
        if (ChangeToTempEnvironment(raidSetup.EnvironmentIndex))
        {
            m_rooms.GoingToPvP();
            return true;
        }
        else
        {
            return false;
        }
    }

    public void RestoreLocalDungeon()
    {
        m_rooms.ReturningFromPvP();
        ReturnFromTempEnvironment();
    }


    public void EnterPvPDefenseSetup()
    {
        if (ChangeToTempEnvironment(PvPDefenseLocationIndex))
        {
            m_rooms.EnteringDefenseSetup();
        }
    }

    public void ExitPvPDefenseSetup()
    {
        m_rooms.ExitingDefenseSetup();
        ReturnFromTempEnvironment();
    }

    /// <summary>
    /// Accepts indices from 0 to MaxGeneratorGroups - 1. The PvP index is stored before
    /// ChangeEnvironment so that its guard lets this index through. If the target is already
    /// current, ChangeEnvironment returns false, so listeners are called here directly and any
    /// exception they throw is only logged.
    /// </summary>
    private bool ChangeToTempEnvironment(int environmentIndex)
    {
        CurrencyGeneratorManager currencyManager = ManagerCollection.Get<CurrencyGeneratorManager>();

        if (environmentIndex >= 0 && environmentIndex < currencyManager.MaxGeneratorGroups)
        {
            m_environmentRaidManager.CleanUpForPvP(environmentIndex);

            m_pvpRaidEnvironmentIndex = environmentIndex;

            // Remember the environment index we should return to after PvP.
            m_localEnvironmentIndex = m_currentEnvironmentIndex;

            if (!ChangeEnvironment(environmentIndex))
            {
                if (OnEnvironmentIndexChanged != null)
                {
                    try
                    {
                        OnEnvironmentIndexChanged();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The PvP index is cleared before ChangeEnvironment; otherwise its guard would refuse the
    /// local index. If no local index was recorded, the current environment is kept.
    /// </summary>
    private void ReturnFromTempEnvironment()
    {
        m_environmentRaidManager.CleanUpForPvP(m_pvpRaidEnvironmentIndex);
        m_pvpRaidEnvironmentIndex = -1;

        if (m_localEnvironmentIndex == -1)
            m_localEnvironmentIndex = m_currentEnvironmentIndex;

        if (!ChangeEnvironment(m_localEnvironmentIndex))
        {
            if (OnEnvironmentIndexChanged != null)
            {
                try
                {
                    OnEnvironmentIndexChanged();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    private void Update()
    {
        if (m_autoScrollType != AutoScrollType.NotScrolling)
        {
            m_scrollTimeElapsed += Time.deltaTime;

            float newNormalizedPosition = -1;

            switch (m_autoScrollType)
            {
                // Each frame covers the fraction lerpSpeed * deltaTime of the remaining gap.
                // Example: 7.5 at 60 fps closes about 12.5% per frame, and Lerp clamps that
                // fraction at 1.
                case AutoScrollType.Spring:    //exponential decay of velocity when approaching the target
                    newNormalizedPosition = Mathf.Lerp(m_scrollRect.verticalNormalizedPosition, m_targetVerticalScrollPos, m_lerpSpeed * Time.deltaTime);
                    break;
                case AutoScrollType.ConstantSpeed:     //constant velocity until target is reached (not used)
                    float step = m_lerpSpeed * Time.deltaTime;
                    // The clamp keeps the value between 0 and the target, so this mode can only
                    // move upward.
                    newNormalizedPosition = Mathf.Clamp((m_scrollRect.verticalNormalizedPosition + step), 0, m_targetVerticalScrollPos);
                    break;
                case AutoScrollType.SmoothFixedTime:       //smooth movement over a fixed period
                    // t is elapsed time over the period, and SmoothStep clamps it. Example: a
                    // period of 0.2 s at 60 fps reaches the target in about 12 frames.
                    float t = m_scrollTimeElapsed  / m_lerpSpeed;
                    newNormalizedPosition = Mathf.SmoothStep(m_startVerticalScrollPos, m_targetVerticalScrollPos, t);
                    break;
            }
    
            m_scrollRect.verticalNormalizedPosition = newNormalizedPosition;

            var currentError = Mathf.Abs(m_scrollRect.verticalNormalizedPosition - m_targetVerticalScrollPos);

            // Below this error the motion stops, and the scroll input that LerpToRoom and
            // SmoothToRoom disabled is enabled again.
            if (currentError < 0.001f)
            {
                // re-enable driving the scroll
                // Only needed for smooth scrolling since the Scroll rect dow not block scroll events when scrolling/
                ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.EnvironmentScroll);

                m_scrollRect.verticalNormalizedPosition = m_targetVerticalScrollPos; //required to forefully put it at the target because of the limited precision of floats
                m_autoScrollType = AutoScrollType.NotScrolling;

                m_scrollTimeElapsed = 0;
            }
        }
    }

    public void LerpToRoom(int roomIndex)
    {
        LerpToRoom(roomIndex, m_defaultSpringScrollSpeed);
    }


    /// <summary>
    /// Scroll input stays blocked until Update reaches the target.
    /// </summary>
    public void LerpToRoom(int roomIndex, float lerpSpeed)
    {
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.EnvironmentScroll);

        m_targetVerticalScrollPos = CalculateTargetNormalizedPosition(roomIndex);
        m_autoScrollType = AutoScrollType.Spring;
        m_lerpSpeed = lerpSpeed;

        m_scrollTimeElapsed = 0;
    }

    /// <summary>
    /// Leaving room 0 enables the scroll rect again and resyncs the camera. Entering room 0
    /// disables scrolling and pins the camera at local y -200. Any other index only records itself.
    /// </summary>
    public void RoomZeroCamera(int roomIndex)
    {
        m_scrollRect.enabled = true;
        if (previousRoomIndex == 0)
        {
            m_cameraScroll.OnScrollValueChanged(Vector2.zero);
        }

        previousRoomIndex = roomIndex;
        if (roomIndex != 0)
        {
            return;
        }

        m_scrollRect.enabled = false;

        Vector3 mainCameraLPos = m_cameraScroll.MainCamera.transform.localPosition;
        m_cameraScroll.MainCamera.transform.localPosition = new Vector3(mainCameraLPos.x, -200, mainCameraLPos.z);
    }

    public void SmoothToRoom(int roomIndex, float period)
    {
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.EnvironmentScroll);

        m_targetVerticalScrollPos = CalculateTargetNormalizedPosition(roomIndex);
        m_autoScrollType = AutoScrollType.SmoothFixedTime;
        m_lerpSpeed = period;

        m_scrollTimeElapsed = 0;
        // The start point is stored so that SmoothStep interpolates from a fixed origin instead of
        // the moving current position.
        m_startVerticalScrollPos = m_scrollRect.verticalNormalizedPosition;

    }

    /// <summary>
    /// Using the example table 0, 400, 700, 1000: index -1 gives 1 (top), 0 gives 0, 1 gives 1 -
    /// 700/1000 = 0.3, and 2 gives 0.6. Indices above Length - 2 are clamped to it.
    /// </summary>
    public float CalculateTargetNormalizedPosition(int roomIndex)
    {  
        roomIndex = Mathf.Clamp(roomIndex, -1, m_adjustedRoomHeights.Length-2); //only support up to total # of rooms
        // Reverses the order: room 0 reads the last entry (bottom) and -1 reads entry 0 (top).
        var targetIndex = roomIndex < 0 ? 0 : Mathf.Clamp(m_adjustedRoomHeights.Length - 1 - roomIndex, 0, m_adjustedRoomHeights.Length - 1);
        Debug.Log("inverted index " + targetIndex);

        float normalizedPosition = 1 - (m_adjustedRoomHeights[targetIndex] / m_adjustedRoomHeights[m_adjustedRoomHeights.Length - 1]);
       
        Debug.Log("Pre-clamped normalized pos: " + normalizedPosition);

        //this does not guarantee the camera wont get stuck at bound (like minY for camera) when normalized positions are out of bounds because it depends from IVRC rect
        //the camera will go as fas up as the IVRC Bounds are set. We could add an offset to the normalized position if it is > 0.9 and < 0.1. But it will work in most cases
        normalizedPosition = Mathf.Clamp(normalizedPosition, 0, 1);


        return normalizedPosition;

    }

    public void StorePosition()
    {
        m_lastPosition = m_scrollRect.verticalNormalizedPosition;
    }

    /// <summary>
    /// Cancels any auto-scroll; unlike JumpToRoom, it leaves the input block as it is.
    /// </summary>
    public void RestorePosition()
    {
        m_targetVerticalScrollPos = m_lastPosition;
        m_scrollRect.verticalNormalizedPosition = m_lastPosition;
        m_autoScrollType = AutoScrollType.NotScrolling;
    }

    /// <summary>
    /// Moves to the room at once and enables scroll input again.
    /// </summary>
    public void JumpToRoom(int roomIndex)
    {
        m_targetVerticalScrollPos = CalculateTargetNormalizedPosition(roomIndex);
        m_scrollRect.verticalNormalizedPosition = m_targetVerticalScrollPos;
        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.EnvironmentScroll);
        m_autoScrollType = AutoScrollType.NotScrolling;
    }

    /// <summary>
    /// Converts the position into a fraction from the top, 1 - position, and returns i - 1 for the
    /// table segment that contains it. On shared boundaries the later segment wins. Example with
    /// the table 0, 400, 700, 1000: position 0.5 gives 0.5, which lies in 0.4 to 0.7 at i 2, so the
    /// result is 1. If no segment matches, the result is -1.
    /// </summary>
    public int DetermineBottomMostVisibleRoomIndex()
    {
        int index = -1;

        float normalizedPosition = m_scrollRect.verticalNormalizedPosition;
        float topOfBottomRoom = m_adjustedRoomHeights[m_adjustedRoomHeights.Length - 1];
        float holder1 = 0;
        float holder2 = 0;

        for (int i = 0; i < m_adjustedRoomHeights.Length; i++)
        {
            holder2 = m_adjustedRoomHeights[i] / topOfBottomRoom;
            if (1 - normalizedPosition >= holder1 && 1 - normalizedPosition <= holder2)
            {
                index = i-1;
            }
            holder1 = holder2;
        }
         
        return index;
    }

    public string Id
    {
        get
        {
            return GetType().Name;
        }
    }

    public void SaveProfile()
    {
        m_context.SaveProfile();
    }

    public void LoadProfile()
    {
        m_context.LoadProfile();
    }

    /// <summary>
    /// Listeners are notified only after the context has applied the loaded data.
    /// </summary>
    public void PostLoadProfile()
    {
        m_context.PostLoadProfile(); 
        if (OnEnvironmentIndexChanged != null)
        {
            OnEnvironmentIndexChanged();
        }
    }

    public void ConcealRoomObjects(bool isHidden)
    {
        if (OnHideRoomObjects != null)
        {
            OnHideRoomObjects(isHidden);
        }
    }
}
