// Stand-in for ironSource's callback hub (IronSourceEvents): the rewarded video's events are raised by the
// IronSource stand-in (availability, rewarded, closed, show failed); the offerwall's only by a test.
using System;
using System.Collections.Generic;

/// <summary>
/// The ironSource events the game subscribes to, raised through the matching Raise method: the
/// rewarded video's by the IronSource stand-in, the offerwall's by a test.
/// </summary>
public static class IronSourceEvents
{
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;

    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action<bool> onOfferwallAvailableEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action<IronSourceError> onOfferwallShowFailedEvent;

    public static void RaiseRewardedVideoAvailabilityChanged(bool available)
    {
        onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
    }

    public static void RaiseRewardedVideoAdShowFailed(IronSourceError error)
    {
        onRewardedVideoAdShowFailedEvent?.Invoke(error);
    }

    public static void RaiseRewardedVideoAdRewarded(IronSourcePlacement placement)
    {
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
    }

    public static void RaiseRewardedVideoAdClosed()
    {
        onRewardedVideoAdClosedEvent?.Invoke();
    }

    public static void RaiseOfferwallAdCredited(Dictionary<string, object> credits)
    {
        onOfferwallAdCreditedEvent?.Invoke(credits);
    }

    public static void RaiseOfferwallAvailable(bool available)
    {
        onOfferwallAvailableEvent?.Invoke(available);
    }

    public static void RaiseOfferwallClosed()
    {
        onOfferwallClosedEvent?.Invoke();
    }

    public static void RaiseOfferwallOpened()
    {
        onOfferwallOpenedEvent?.Invoke();
    }

    public static void RaiseOfferwallShowFailed(IronSourceError error)
    {
        onOfferwallShowFailedEvent?.Invoke(error);
    }
}
