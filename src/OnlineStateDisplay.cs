/*
 * Shows a live online-status panel that survives scene loads. Each frame, Update rebuilds a
 * ten-line text from OnlineServiceManager and its services, NetworkState and
 * LeaderboardEventManager. The lines cover connectivity, authentication, refresher step, message
 * and event counts, event ID, time to the next refresh and the current user's ID.
 */
using System;
using MelriLor.Core;
using MelriLor.PCubed.Services;
using UnityEngine;
using UnityEngine.UI;

public class OnlineStateDisplay : SingletonInstance<OnlineStateDisplay>
{
	public Text m_displayText;

    private void Awake()
    {
        UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
    }

    private void Update()
    {
        // LastRefreshTime is subtracted from UtcNow, so it must be a UTC time for the countdown to
        // be right.
        var tsTimeSinceLast = DateTime.UtcNow - ManagerCollection.Get<OnlineServiceManager>().Refresher.LastRefreshTime;
        // Seconds left equal the delay minus the elapsed time: a 60 s delay with 45 s elapsed
        // gives 15, formatted by TimeToString, and zero or less shows "0".
        var dTimeUntilNext = ManagerCollection.Get<OnlineServiceManager>().Refresher.RefreshDelay.TotalSeconds - tsTimeSinceLast.TotalSeconds;
        var userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();
        // Without a current user, the PCubedID line is left blank.
        var currentPCubedID = userService.CurrentUser != null ? userService.CurrentUser.PCubedID.ToString() : string.Empty;
        m_displayText.SetText(
              string.Format(
                    "Internet: {0}\n" +
					"PCubed: {1}\n" +
                    "NetworkState: {2}\n" +
                    "Authenticated: {3}\n" +
                    "Step: {4}\n" +
					"Messages: {5}\n" +
					"Events: {6}\n" +
					"EventId: {7}\n" +
                    "RefreshTime: {8}\n" +
					"PCubedID: {9}",
					ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true),
					ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected(),
					MelriLor.Core.NetworkState.CurrentState,
					userService.IsCurrentUserAuthenticated,
					ManagerCollection.Get<OnlineServiceManager>().Refresher.Step,
					ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MessagingService>().AllMessages.Count,
					ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<LimitedTimeEventService>().CurrentEvents.Count,
					ManagerCollection.Get<LeaderboardEventManager>().CurrentEventID,
                    dTimeUntilNext > 0 ? dTimeUntilNext.TimeToString() : "0",
					currentPCubedID
                        ));
    }
}
