// Stand-in for the ironSource ads SDK entry point (IronSource, IronSource.Agent): no ads are shown.

/// <summary>
/// The ironSource calls the game makes, reached through <see cref="Agent"/>. No ad is ever
/// loaded or shown. Rewarded video and offerwall report not available unless a test sets
/// <see cref="RewardedVideoAvailable"/> or <see cref="OfferwallAvailable"/>; the SDK's callbacks
/// are raised only by a test, through <see cref="IronSourceEvents"/> or
/// <see cref="EndRewardedVideo"/>.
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

    /// <summary>Set by a test only: what isRewardedVideoAvailable answers. False by default.</summary>
    public bool RewardedVideoAvailable { get; set; }

    /// <summary>Set by a test only: what isOfferwallAvailable answers. False by default.</summary>
    public bool OfferwallAvailable { get; set; }

    public void init(string appKey, params string[] adUnits)
    {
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
    /// Shows nothing: the video stays on show until a test ends it with EndRewardedVideo. Nothing is
    /// on show when no video is available.
    /// </summary>
    public void showRewardedVideo(string placementName)
    {
        if (RewardedVideoAvailable)
        {
            m_shownPlacement = placementName;
        }
    }

    /// <summary>
    /// Test only: ends the rewarded video on show as the SDK reports it, watched to the end
    /// (rewarded for its placement, then closed) or skipped (closed only). Does nothing when no
    /// video is on show.
    /// </summary>
    public void EndRewardedVideo(bool completed)
    {
        string placement = m_shownPlacement;
        if (placement == null)
        {
            return;
        }
        m_shownPlacement = null;
        if (completed)
        {
            IronSourceEvents.RaiseRewardedVideoAdRewarded(new IronSourcePlacement(placement, "Reward", 1));
        }
        IronSourceEvents.RaiseRewardedVideoAdClosed();
    }

    private string m_shownPlacement;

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
