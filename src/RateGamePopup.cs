/*
 * Rating prompt with three screens, exactly one shown at a time. It opens on the hows-it-going
 * screen; thumbs up moves to the rate screen and thumbs down to the feedback screen. Rating opens
 * the rate-game link with the user's ID, and support opens a support page with diagnostics; both
 * need a signed-in user and close the popup. Tracking events mark each step.
 */
using MelriLor.Core;
using MelriLor.PCubed.Services;
using UnityEngine;
using Application = UnityEngine.Application;
using UnityEngine.UI;
using System;

public class RateGamePopup : Popup
{
    private enum State { HowsItGoing, RateGame, GiveFeedback  };

    [SerializeField] private GameObject m_howsItGoingScreen = null;
    [SerializeField] private GameObject m_rateGameScreen = null;
    [SerializeField] private GameObject m_giveFeedBackScreen = null;

    [SerializeField] private Button m_howItGoingScreenCloseButton = null;
    [SerializeField] private Button m_rateGameScreenCloseButton = null;
    [SerializeField] private Button m_giveFeedBackScreenCloseButton = null;

    /// <summary>
    /// Records which screen is showing so that BackPressed can find the matching close button.
    /// </summary>
    private State m_popState = State.HowsItGoing;

    private void Start()
    {
        SetState(State.HowsItGoing);
        Singleton<Tracking>.Instance.SendRateGameEvent(Tracking.RateGameStates.PreRateGamePopup);
    }


    private void SetState(State newState)
    {
        m_popState = newState;

        m_howsItGoingScreen.SetActive(m_popState == State.HowsItGoing);
        m_rateGameScreen.SetActive(m_popState == State.RateGame);
        m_giveFeedBackScreen.SetActive(m_popState == State.GiveFeedback);
    }

    public void ThumbsUpOnClick()
    {
        SetState(State.RateGame);
        Singleton<Tracking>.Instance.SendRateGameEvent(Tracking.RateGameStates.ClicksThumbsUp);
        Singleton<Tracking>.Instance.SendRateGameEvent(Tracking.RateGameStates.SeesRateGame);
    }

    public void ThumbsDownOnClick()
    {
        SetState(State.GiveFeedback);
        // Thumbs down stops further automatic prompts, as rating the game does.
        ManagerCollection.Get<RateGameTrigger>().DisableTriggers();
    }

    public void RateThisGame()
    {
        // Go to the Google Play Store or the Itunes App Store

        UserService userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();

        // Without a signed-in user there is no ID to pass, so nothing happens and the popup stays
        // open.
        if (userService == null || userService.CurrentUser == null)
        {
            return;
        }

        string userRef = userService.CurrentUser.PCubedID.ToString();

        string appLaunchUrl = Links.RateGame(); 

        // The ID is appended with '&', so the base link must already carry a query string.
        appLaunchUrl += string.Format("&currentid={0}",
        userRef);

        UnityEngine.Application.OpenURL(appLaunchUrl);

        ManagerCollection.Get<RateGameTrigger>().DisableTriggers();

        Close();

        Singleton<Tracking>.Instance.SendRateGameEvent(Tracking.RateGameStates.OptsToRateGame);

    }

    public void ShowSupportPage()
    {
        UserService userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();

        if(userService == null || userService.CurrentUser == null)
        {
            return;
        }

        string userRef = userService.CurrentUser.PCubedID.ToString();

        // not sure how to get this info on unity
        string unknown = "unknown";

        string appLaunchUrl = Links.CustomerSupport();

        // The three memory fields are always sent as the literal "unknown". Uptime is whole
        // seconds since startup, with Convert.ToInt64 rounding the float to the nearest integer,
        // e.g. 3725.6 gives 3726.
        appLaunchUrl += string.Format("&currentid={0}&memused={1}&memfree={2}&totalmemused={3}&uptime={4}",
         userRef, unknown, unknown, unknown,
         Convert.ToInt64(Time.realtimeSinceStartup));

        UnityEngine.Application.OpenURL(appLaunchUrl);

        Close();
    }

    public override bool BackPressed()
    {
        if (IsOpen)
        {
            switch (m_popState)
            {
                case State.HowsItGoing:
                    // Back acts like tapping the visible screen's close button and runs whatever
                    // handlers that button has.
                    m_howItGoingScreenCloseButton.onClick.Invoke();
                    break;
                case State.RateGame:
                    m_rateGameScreenCloseButton.onClick.Invoke();
                    break;
                case State.GiveFeedback:
                    m_giveFeedBackScreenCloseButton.onClick.Invoke();
                    break;
                default:
                    break;
            }
        }

        // Returns true whether or not the popup was open.
        return true;
    }
}
