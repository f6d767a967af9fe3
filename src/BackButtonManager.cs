using Fabric.Crashlytics;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Turns the device back key (Escape) into popup closing, battle pausing or the exit prompt. The
/// checks run in priority order and each one returns as soon as it has handled the press.
/// </summary>
public class BackButtonManager : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Managers may not exist before the app has initialised, so the press is ignored until
            // then.
            if(!App.HasInitialized)
            {
                return;
            }

            SceneTransitionManager sceneTransitionManager = GetManager<SceneTransitionManager>();

            // A second back press while the exit prompt is open is passed to that prompt instead
            // of starting the exit flow again.
            if (sceneTransitionManager.CurrentPopupType == PopupType.ExitConfirmation)
            {
                sceneTransitionManager.BackPressed();
                return;
            }

            InputManager inputManager = GetManager<InputManager>();
            // While input is disabled, back goes straight to the exit flow and no screen sees it.
            if(!inputManager.IsEnabled)
            {
                sceneTransitionManager.StartExitAppFlow();
                return;
            }

            TutorialManager tutorialManager = GetManager<TutorialManager>();
            if (tutorialManager.ViewController != null && tutorialManager.ViewController.BackPressed())
            {
                //If the tutorial view controller handled it, then don't worry about anything else
                return;
            }

            //If we are in the tutorial, only allow back button to close out of certain screens
            if (tutorialManager.IsTutorialActive())
            {
                // During the tutorial, only these result or prompt popups may be closed with back.
                // Any other screen offers to exit instead, unless the tutorial view explicitly
                // allows back.
                bool canCloseTutorialStandardPopup = (sceneTransitionManager.CurrentPopupType == PopupType.ChestSummary ||
                                              sceneTransitionManager.CurrentPopupType == PopupType.RaidSummary ||
                                              sceneTransitionManager.CurrentPopupType == PopupType.PvPAttackResults ||
                                              sceneTransitionManager.CurrentPopupType == PopupType.RateGame ||
                                              sceneTransitionManager.CurrentPopupType == PopupType.EnableNotifications ||
                                              sceneTransitionManager.CurrentPopupType == PopupType.PvPDefenseResults ||
                                              sceneTransitionManager.CurrentPopupType == PopupType.ArtifactConjured ||
                                              sceneTransitionManager.CurrentPopupType == PopupType.ExitConfirmation);


                bool allowedToCloseTutorialPopup = canCloseTutorialStandardPopup ||
                                                   (tutorialManager.ViewController != null &&
                                                   tutorialManager.ViewController.IsBackButtonAllowed);

                if (!allowedToCloseTutorialPopup)
                {
                    sceneTransitionManager.StartExitAppFlow();
                    return;
                }
            }

            // A press that a popup or section took is done; only an unhandled one goes on to the
            // raid pause, defense setup and exit checks below.
            if(sceneTransitionManager.BackPressed() != BackPressedResult.NotHandled)
            {
                return;
            }
            
            //We can have exceptions here for when you are in a pvp battle and exit out
            if (ShouldPauseRaids())
            {
                sceneTransitionManager.ShowPopup(PopupType.PvPBattlePause);
                return;
            }
            
            //Check if we are in the middle of setting up defenses
            var pvpSetupUI = GetDefenseSetupUI();
            var characterManager = GetManager<CharacterManager>();
            var isInDefenseSetup = pvpSetupUI != null && characterManager.InPvPDefenseSetup;
            if(isInDefenseSetup)
            {
                //Show popup asking if they want to discard changes
                pvpSetupUI.DoneClicked();
            }

            //If the user is adding something to defense, don't exit the application
            if (characterManager.InPvPDefenseSetup)
            {
                return;
            }

            sceneTransitionManager.StartExitAppFlow();
        }
    }

    /// <summary>
    /// A missing manager is reported to Crashlytics and returns null. The callers above do not
    /// check for null before using the result.
    /// </summary>
    T GetManager<T>() where T : MonoBehaviour
    {
        var manager = ManagerCollection.Get<T>();
        if (manager == null)
        {
            Crashlytics.RecordCustomException("MissingManagerException", "Couldn't find " + typeof(T), new StackTrace(true));
            return null;
        }

        return manager;

    }

    bool ShouldPauseRaids()
    {
        var raidManager = GetManager<RaidManager>();
        // Pause only when in a raid whose current PvP raid is active and the raid manager does not
        // already call for a pause.
        bool shouldPause = raidManager.IsInRaid() && RaidManager.IsActive(raidManager.GetCurrentPvPRaid()) && !RaidManager.RaidShouldPause();
        return shouldPause;
    }

    PVPDefenseSetupUI GetDefenseSetupUI()
    {
        return SingletonInstance<UserInterfaceManager>.Instance.PVPDefenseSetupUI;
    }
}
