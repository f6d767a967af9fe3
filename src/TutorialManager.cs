/*
 * Creates every tutorial from TutorialDataSO, indexes them by id, and runs at most one active
 * tutorial at a time. Once Activate has created the view controller, Update checks each tutorial
 * every frame for skip conditions and starts the first one whose start conditions hold when none
 * is active. Completion ends the active tutorial through its OnComplete event and queues a profile
 * save. Completed tutorials are stored as true flags under their ProfileKey, and LoadProfile marks
 * each tutorial complete or resets it from those flags. Initialise must run first, since it builds
 * the lists that every other method reads.
 */
using UnityEngine;
using System.Collections.Generic;
//=============================================================================
public class TutorialManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    //-------------------------------------------------------------------------
    public TutorialViewController ViewController { get { return m_viewController; } }
    /// <summary>
    /// Created in Initialise, as is Stats.
    /// </summary>
    public TutorialSpeechQueue SpeechQueue { get { return m_speechQueue; } }
    public TutorialDataSO TutorialData { get { return m_tutorialData; } }
    public TutorialStats Stats { get { return m_stats; } }
    /// <summary>
    /// Null while no tutorial is running; Update sets it and CleanUpActiveTutorial clears it.
    /// </summary>
    public Tutorial ActiveTutorial { get { return m_activeTutorial; } }

    /// <summary>
    /// Logs an error and returns null when no tutorial is active, so callers must handle null.
    /// </summary>
    public string ActiveTutorialID
    {
        get
        {
            if (m_activeTutorial != null)
            {
                return m_activeTutorial.TutorialId;
            }
            DKCLog.Error("Tried to get ActiveTutorialID while no tutorial was active.");
            return null;
        }
    }
    /// <summary>
    /// Counts only frames in which Update gets past its enabled, active and shutdown checks.
    /// </summary>
    public float SessionPlaytimeSeconds { get { return m_sessionPlaytimeSeconds; } }

    //-------------------------------------------------------------------------
    private Dictionary<string, Tutorial> m_tutorialsByKey;
    /// <summary>
    /// Order follows the creation list and decides which tutorial Update starts first when several
    /// can start.
    /// </summary>
    private List<Tutorial> m_allTutorials;
    private Tutorial m_activeTutorial;
    private TutorialSpeechQueue m_speechQueue;
    private TutorialViewController m_viewController;
    private TutorialStats m_stats;
    /// <summary>
    /// Set during Shutdown so Update stops working on tutorials.
    /// </summary>
    private bool m_isShuttingDown = false;
    /// <summary>
    /// Set once by Activate; until then Update does nothing and ViewController is null.
    /// </summary>
    private bool m_isActive = false;

    private float m_sessionPlaytimeSeconds = 0f;

    [SerializeField]
    private bool m_isEnabled = true;

    [SerializeField]
    private TutorialDataSO m_tutorialData;
    [SerializeField]
    private TutorialViewReferences m_tutorialViewPrefab;

    private GameAreaManager m_gameAreaManager;

    /// <summary>
    /// Invoked by CallTutorialCodeCallbacks with the id it receives.
    /// </summary>
    public System.Action<string> tutorialCodeCallback;

    //=============================================================================
    public void Initialise()
    {
        m_stats = new TutorialStats();
        m_stats.Initialise();

        m_speechQueue = new TutorialSpeechQueue();

        // Each tutorial is built from the data list; UnlockTutorialAreas relies on both lists
        // sharing one index per tutorial.
        m_allTutorials = TutorialFactory.CreateAll(m_tutorialData.AllTutorials);

        m_tutorialsByKey = new Dictionary<string, Tutorial>(m_allTutorials.Count);

        m_gameAreaManager = ManagerCollection.Get<GameAreaManager>();

        for (int i = 0; i < m_allTutorials.Count; ++i)
        {
            Tutorial current = m_allTutorials[i];
            current.Initialise();

            // A repeated id replaces the earlier entry in the dictionary, while both stay in
            // m_allTutorials.
            m_tutorialsByKey[current.TutorialId] = current;
        }
    }

    //-------------------------------------------------------------------------
    public void Shutdown()
    {
        // The active tutorial is tidied up before the shutdown flag and stats shutdown.
        CleanUpActiveTutorial();

        m_isShuttingDown = true;
        m_stats.Shutdown();

    }

    //-------------------------------------------------------------------------
    public bool IsTutorialActive()
    {
        return m_activeTutorial != null;
    }

    //-------------------------------------------------------------------------
    public void Activate()
    {
        // Repeated calls have no effect, so only one view instance is ever created.
        if (!m_isActive)
        {
            m_isActive = true;

            m_viewController = new TutorialViewController();
            TutorialViewReferences viewReferencesInstance = Object.Instantiate<TutorialViewReferences>(m_tutorialViewPrefab);
            // The view instance is kept across scene loads.
            Object.DontDestroyOnLoad(viewReferencesInstance);

            //This is just needed if the tutorial is resuming

            UnlockTutorialAreas();
        }
    }

    //-------------------------------------------------------------------------
    public void Skip()
    {
        for (int i = 0; i < m_allTutorials.Count; ++i)
        {
            Tutorial current = m_allTutorials[i];
            current.MarkCompleteAndTidyUp();
        }

        // Every game area is unlocked at once instead of through each tutorial's own actions.
        m_gameAreaManager.UnlockAll();
        ManagerCollection.Get<SceneTransitionManager>().CloseEverything();
        ManagerCollection.Get<PVPAttackRaidManager>().SkipBots();

        // ViewController is created in Activate, so Skip depends on Activate having run.
        ViewController.HideDarkenator();
        ViewController.ResetOverrides();
        ViewController.HidePopup();
        ViewController.HideFinger();

        CleanUpActiveTutorial();
        // Saves directly rather than queuing, writing the completion flags straight away.
        SaveProfile();
    }

    //=============================================================================
    public string Id { get { return GetType().Name; } }

    //-------------------------------------------------------------------------
    public void SaveProfile()
    {
        for (int i = 0; i < m_allTutorials.Count; ++i)
        {
            Tutorial current = m_allTutorials[i];
            // Only Completed tutorials are written, as true; FinishedForNow is not stored, and
            // LoadProfile treats a missing key as not completed.
            if (current.CurrentState == TutorialStates.Completed)
            {
                MelriLor.Core.Storage.KeyValueStorage.SetValue(current.ProfileKey, true);
            }
        }
    }

    //-------------------------------------------------------------------------
    public void LoadProfile()
    {
        // The running tutorial and its view elements are torn down before states are replaced from
        // the profile.
        if (m_activeTutorial != null)
        {
            ViewController.HidePopup();
            ViewController.HideDarkenator();
            ViewController.HideFinger();
            ViewController.ResetOverrides();
            CleanUpActiveTutorial();
        }

        for (int i = 0; i < m_allTutorials.Count; ++i)
        {
            Tutorial current = m_allTutorials[i];
            // A missing key reads as false, so that tutorial is reset to the start.
            bool tutorialCompleted = (bool)MelriLor.Core.Storage.KeyValueStorage.GetValue(current.ProfileKey, false);
            if (tutorialCompleted)
            {
                current.MarkCompleteAndTidyUp();
            }
            else
            {
                current.Reset();
            }
        }
    }

    //-------------------------------------------------------------------------
    public void PostLoadProfile()
    {

    }

    //-------------------------------------------------------------------------
    private void UnlockTutorialAreas()
    {
        for (int i = 0; i < m_tutorialData.AllTutorials.Count; ++i)
        {
            TutorialData current = m_tutorialData.AllTutorials[i];
            // Stops at the first tutorial in data order that is not completed, so areas from later
            // tutorials stay locked even if those are completed.
            if (m_allTutorials[i].CurrentState != TutorialStates.Completed)
            {
                break;
            }

            for (int a = 0; a < current.Actions.Count; ++a)
            {
                TutorialActionData actionData = current.Actions[a];
                if (actionData.ActionType == TutorialActionTypes.UnlockGameArea)
                {
                    // The first parameter must be an integer string; int.Parse throws on anything
                    // else.
                    m_gameAreaManager.UnlockArea((GameAreas)(short)int.Parse(actionData.Parameters[0]));
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    public bool IsTutorialFinished(string tutorialId)
    {
        Tutorial tutorial = null;
        if (m_tutorialsByKey.TryGetValue(tutorialId, out tutorial))
        {
            // FinishedForNow counts as finished here although SaveProfile does not store it.
            return tutorial.CurrentState == TutorialStates.Completed ||
                tutorial.CurrentState == TutorialStates.FinishedForNow;
        }

        return false;
    }

    //-------------------------------------------------------------------------
    public bool IsTutorialFinished(string tutorialId, out double timestamp)
    {
        Tutorial tutorial = null;
        if (m_tutorialsByKey.TryGetValue(tutorialId, out tutorial))
        {
            if (tutorial.CurrentState == TutorialStates.Completed ||
                tutorial.CurrentState == TutorialStates.FinishedForNow)
            {
                timestamp = tutorial.FinishedTimestamp;
                return true;
            }
        }

        // -1 marks the case of no finished tutorial, including an unknown id.
        timestamp = -1;
        return false;
    }

    //-------------------------------------------------------------------------
    void Update()
    {
        if (!m_isEnabled || !m_isActive || m_isShuttingDown)
        {
            return;
        }

        m_sessionPlaytimeSeconds += Time.deltaTime;

        // The count is read once, so the loop walks the list as it was at the start of the frame.
        for (int i = 0, length = m_allTutorials.Count; i < length; ++i)
        {
            var tutorial = m_allTutorials[i];
            // Skip conditions are checked for every tutorial each frame, whether or not one is
            // active.
            if (tutorial.CheckSkipConditions())
            {
                tutorial.MarkCompleteAndTidyUp();
                DKCLog.Debug("Tutorial Skipping: " + tutorial.TutorialId);
                Fabric.Crashlytics.Crashlytics.SetKeyValue("TutorialSkipping", tutorial.TutorialId);
            }
            else if (m_activeTutorial == null)
            {
                // Only while nothing is active; after one starts in this loop, later tutorials
                // only get the skip check.
                if (tutorial.CheckStartConditions())
                {
                    m_activeTutorial = tutorial;
                    // Subscribing before StartTutorial means completion is caught even if it
                    // happens during the start call.
                    m_activeTutorial.OnComplete += OnActiveTutorialEnded;
                    DKCLog.Debug("Tutorial Starting: " + m_activeTutorial.TutorialId);
                    Fabric.Crashlytics.Crashlytics.SetKeyValue("TutorialStarting", m_activeTutorial.TutorialId);
                    tutorial.StartTutorial();
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    private void OnActiveTutorialEnded()
    {
        // Logged before clean-up, because CleanUpActiveTutorial sets m_activeTutorial to null.
        DKCLog.Debug("Tutorial Ended: " + m_activeTutorial.TutorialId);
        Fabric.Crashlytics.Crashlytics.SetKeyValue("TutorialEnded", m_activeTutorial.TutorialId);

        CleanUpActiveTutorial();
        Profile.Instance.QueueSave(this);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// Marks a tutorial complete from code and queues a profile save.
    /// </summary>
    public void MarkAndSaveCompleted(string tutorialID)
    {
        // Throws KeyNotFoundException for an unknown id, and calls MarkComplete rather than
        // MarkCompleteAndTidyUp.
        m_tutorialsByKey[tutorialID].MarkComplete();
        Profile.Instance.QueueSave(this);
    }

    //-------------------------------------------------------------------------
    private void CleanUpActiveTutorial()
    {
        if (m_activeTutorial != null)
        {
            // The OnComplete handler is removed before the field is cleared, so an old tutorial
            // cannot end the next one.
            m_activeTutorial.TidyUp();
            m_activeTutorial.OnComplete -= OnActiveTutorialEnded;
            m_activeTutorial = null;
        }
    }

    //-------------------------------------------------------------------------
    public void ResetTutorial(string tutorialID)
    {
        // Only the first tutorial with a matching id is reset; an unknown id does nothing.
        for (int i = 0; i < m_allTutorials.Count; ++i)
        {
            if(m_allTutorials[i].TutorialId == tutorialID)
            {
                m_allTutorials[i].Reset();
                break;
            }
        }
    }
    
    //-------------------------------------------------------------------------
    public void DebugResetAll()
    {
        for (int i = 0; i < m_allTutorials.Count; ++i)
        {
            m_allTutorials[i].Reset();
        }
    }

    //-------------------------------------------------------------------------
    public Tutorial DEBUGGetTutorial(string tutorialID)
    {
        // Linear search that returns null when no id matches.
        for (int i = 0; i < m_allTutorials.Count; ++i)
        {
            var tutorial = m_allTutorials[i];
            if(tutorial.TutorialId == tutorialID)
            {
                return tutorial;
            }
        }
        return null;
    }

    //-------------------------------------------------------------------------
    public void DebugResetTutorial(string tutorialID)
    {
        // Same behaviour as ResetTutorial.
        ResetTutorial(tutorialID);
    }

    //-------------------------------------------------------------------------
    public void CallTutorialCodeCallbacks(string id)
    {
        // Nothing happens when no callback is attached.
        if (tutorialCodeCallback != null)
        {
            tutorialCodeCallback(id);
        }
    }
}
