/*
 * Runs a configurable series of startup steps one after another as coroutines. The steps cover
 * waiting for the game scene, a welcome-back earnings popup, a limited-time offer and the
 * tutorial. Initialise turns the serialized sequence into a list of coroutine factories.
 * OnGameStart, and resuming the app once the profile has loaded, both start
 * ShowStartupSequenceCoroutine, which runs that list in order. A small state value stops runs from
 * overlapping: a second request marks the manager as waiting and polls each frame until the
 * current run is back to idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DKC;
using UnityEngine;

public class IntroPopupManager : MonoBehaviour, IProfileDelegate, IInitialised
{
    public enum IntroPopupType
    {
        GameScene,
        WelcomeBackMessage,
        LimitedTimeOffer,
        Tutorial
    }

    /// <summary>
    /// Order in which the startup steps run. Initialise maps each entry to a coroutine method and
    /// skips any value it has no case for.
    /// </summary>
    [SerializeField] private IntroPopupType[] m_startupSequence;

    /// <summary>
    /// Compared with the profile's away time. The welcome-back popup shows only when at least this
    /// much time has passed and the earnings are positive.
    /// </summary>
    [SerializeField] private int m_minimumSecondsBeforeWelcomeBackDisplay = 300;
    
    [SerializeField] private float m_maximumSecondsBeforeLTODisplay = 3f;

    private List<Func<IEnumerator>> m_startupActions = new List<Func<IEnumerator>>();

    /// <summary>
    /// Set by PostLoadProfile and cleared by Initialise, so resuming the app starts the sequence
    /// only after the profile has loaded.
    /// </summary>
    private bool m_loaded;

    private State m_state;


    // IInitialised

    public void Initialise()
    {
        m_startupActions.Clear();

        for (int i = 0; i < m_startupSequence.Length; i++)
        {
            Func<IEnumerator> method = null;

            switch (m_startupSequence[i])
            {
                case IntroPopupType.GameScene:
                    method = WaitForGameScene;
                    break;
                
                case IntroPopupType.WelcomeBackMessage:
                    method = ShowAwayEarnings;
                    break;

                case IntroPopupType.LimitedTimeOffer:
                    method = ShowLimitedTimeOffer;
                    break;

                case IntroPopupType.Tutorial:
                    method = StartTutorial;
                    break;

                default:
                    continue;
            }

            if (method != null)
            {
                m_startupActions.Add(method);
            }
        }

        m_loaded = false;
    }


    // IInitialised

    public void Shutdown() { }


    // IDelegate

    public string Id
    {
        get { return GetType().Name; }
    }


    // IProfileDelegate

    public void SaveProfile() { }

    public void LoadProfile() { }

    public void PostLoadProfile()
    {
        m_loaded = true;
    }


    void OnApplicationPause(bool paused)
    {
        if (!Profile.Instance.IsEnabled)
        {
            return;
        }
        
        DKCLog.Debug($"IntroPopupManager: OnApplicationPause. m_loaded {m_loaded}, paused {paused}, m_state {m_state}");
        
        // Acts only on resume, and only while Idle or Running, so a run that is already waiting is
        // not queued a second time. If a run is active, the new one waits for it to end and then
        // replays the whole sequence.
        if (m_loaded && !paused && m_state < State.Waiting)
        {
            StartCoroutine(ShowStartupSequenceCoroutine());
        }
    }

    public void OnGameStart()
    {
        StartCoroutine(ShowStartupSequenceCoroutine());
    }

    public IEnumerator WaitForGameScene()
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        
        yield return new WaitUntil(() => (sceneManager.CurrentScreenType == SceneTransitionManager.ScreenType.Game));
    }


    public IEnumerator ShowStartupSequenceCoroutine()
    {
        // If another run is active, this one sets Waiting and polls each frame. The other run's
        // finally block sets the state back to Idle, which lets this one start.
        if (m_state != State.Idle)
        {
            m_state = State.Waiting;

            while (m_state != State.Idle)
            {
                yield return 0;
            }
        }

        m_state = State.Running;

        try
        {
            int startupActionIndex = 0;

            while (startupActionIndex < m_startupActions.Count)
            {
                DKCLog.Debug("Running startup method: " + m_startupActions[startupActionIndex].Method);

                // Each step runs as its own coroutine and is awaited, so the next step begins only
                // after the previous one finishes.
                yield return StartCoroutine(m_startupActions[startupActionIndex].Invoke());

                ++startupActionIndex;
            }
        }
        finally
        {
            m_state = State.Idle;

            DKCLog.Debug("Finished running startup methods.");
        }
    }

    IEnumerator ShowAwayEarnings()
    {
        yield return 0;

        DKCLog.Debug("$$$ Displaying away earnings $$$");

        Profile.AwayEarnings awayEarnings = Profile.Instance.LastAwayEarnings;

        DKCLog.Debug(awayEarnings.ToString());

        // With the default threshold of 300, a player away for 200 sees nothing even with
        // earnings. At 300 or more, with earnings above zero, the popup shows.
        if (awayEarnings.earnings > 0 && awayEarnings.timeAway >= m_minimumSecondsBeforeWelcomeBackDisplay)
        {
            yield return StartCoroutine(ShowAwayEarningsCoroutine(awayEarnings));
        }
    }

    IEnumerator ShowAwayEarningsCoroutine(Profile.AwayEarnings awayEarnings)
    {
        if (ManagerCollection.Get<TutorialManager>().IsTutorialActive())
            yield break;

        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        // Loads the popup only when it is not already current, then fetches it. If none is found,
        // nothing is populated and the step ends.
        if (sceneManager.CurrentPopupType != PopupType.WelcomeBackMessage)
        {
            yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.WelcomeBackMessage));
        }

        WelcomeBackMessagePopup popup = sceneManager.GetCurrentPopup<WelcomeBackMessagePopup>();

        if (popup != null)
        {
            popup.Populate(awayEarnings);

            yield return popup.WaitForClose();
        }
    }


    IEnumerator ShowLimitedTimeOffer()
    {
        LimitedTimeOfferManager ltoManager = ManagerCollection.Get<LimitedTimeOfferManager>();

        float timeElapsed = 0f;

        // Wait for the offer popup to be queued
        while (!ltoManager.OfferPopupQueued)
        {
            // Time is added after each frame, so with the default of 3 the loop gives up after
            // about three seconds even if no offer was queued. The display checks below still run
            // after that.
            yield return 0;

            timeElapsed += Time.deltaTime;

            if (timeElapsed > m_maximumSecondsBeforeLTODisplay)
            {
                break;
            }
        }

        // Offers show only when no popup or section is open, no raid is in progress and the store
        // area is available.
        if (ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType ==
            PopupType.None
            && !ManagerCollection.Get<RaidManager>().IsInRaid()
            && ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.IAPStore).IsAvailable)
        {
            yield return StartCoroutine(
                ltoManager.DisplayLimitedTimeOfferPopupsCoroutine(LimitedTimeOfferPopup.Origin.none));
        }
    }

    IEnumerator StartTutorial()
    {
        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();
        
        tutorialManager.Activate();

        yield return 0;
    }

    IEnumerator DefaultShowPopupAction(PopupType type)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        yield return StartCoroutine(sceneManager.ShowAndWaitOnPopup(type));
    }

    /// <summary>
    /// Order matters: OnApplicationPause tests for less than Waiting, so Idle and Running both
    /// count as below it.
    /// </summary>
    enum State
    {
        Idle,
        Running,
        Waiting
    }
}
