// Stand-in for the ironSource ads SDK entry point (IronSource, IronSource.Agent): a rewarded video is
// always ready (unless a test says none is) and a shown one plays to its end; nothing is drawn.
using System;
using UnityEngine;

/// <summary>
/// The ironSource calls the game makes, reached through <see cref="Agent"/>. A rewarded video is
/// ready unless a test sets <see cref="RewardedVideoAvailable"/> false; a shown video is watched to
/// the end. As the SDK does, its reports (availability, rewarded, closed, show failed) reach the
/// game on a later frame through <see cref="IronSourceEvents"/>. The offerwall reports not available
/// unless a test sets <see cref="OfferwallAvailable"/>.
/// </summary>
public class IronSource
{
    private static readonly IronSource s_agent = new IronSource();

    private IronSource()
    {
    }

    public static IronSource Agent
    {
        get { return s_agent; }
    }

    public static string pluginVersion()
    {
        return "0.0.0-stand-in";
    }

    private bool m_rewardedVideoAvailable = true;

    /// <summary>
    /// What isRewardedVideoAvailable answers: true unless a test sets it false; a change is reported
    /// as the SDK reports it.
    /// </summary>
    public bool RewardedVideoAvailable
    {
        get { return m_rewardedVideoAvailable; }
        set
        {
            if (value != m_rewardedVideoAvailable)
            {
                m_rewardedVideoAvailable = value;
                IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(value);
            }
        }
    }

    /// <summary>Set by a test only: what isOfferwallAvailable answers. False by default.</summary>
    public bool OfferwallAvailable { get; set; }

    /// <summary>The first video loads: its availability is reported.</summary>
    public void init(string appKey, params string[] adUnits)
    {
        Report(() => IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(m_rewardedVideoAvailable));
    }

    public void onApplicationPause(bool isPaused)
    {
    }

    public void setSegment(IronSourceSegment segment)
    {
    }

    public void setUserId(string userId)
    {
    }

    public bool isRewardedVideoAvailable()
    {
        return RewardedVideoAvailable;
    }

    public bool isRewardedVideoPlacementCapped(string placementName)
    {
        return false;
    }

    /// <summary>
    /// The video plays to its end: rewarded for its placement, then closed. With no video the show
    /// fails.
    /// </summary>
    public void showRewardedVideo(string placementName)
    {
        if (!RewardedVideoAvailable)
        {
            Report(() => IronSourceEvents.RaiseRewardedVideoAdShowFailed(new IronSourceError(509, "No ads to show")));
            return;
        }
        Debug.Log("IronSource: rewarded video shown for " + placementName);
        Report(() =>
        {
            IronSourceEvents.RaiseRewardedVideoAdRewarded(new IronSourcePlacement(placementName, "Reward", 1));
            IronSourceEvents.RaiseRewardedVideoAdClosed();
        });
    }

    /// <summary>The SDK's report, delivered to the game on the next frame.</summary>
    private static void Report(Action report)
    {
        new GameObject("IronSourceEvents").AddComponent<Delivery>().Report = report;
    }

    private sealed class Delivery : MonoBehaviour
    {
        public Action Report;

        private void Update()
        {
            Destroy(gameObject);
            Report();
        }
    }

    public bool isOfferwallAvailable()
    {
        return OfferwallAvailable;
    }

    /// <summary>Shows nothing.</summary>
    public void showOfferwall()
    {
    }

    /// <summary>Shows nothing.</summary>
    public void showOfferwall(string placementName)
    {
    }

    /// <summary>Asks for nothing; credits arrive only if a test raises onOfferwallAdCreditedEvent.</summary>
    public void getOfferwallCredits()
    {
    }
}
