using System;
using System.Collections;

using MelriLor.Advertising;

using UnityEngine;

/// <summary>
/// The game's side of rewarded videos (IVI): keeps one video cached through the advertising
/// providers, plays it and tells whether the player earned the reward. Where restrictions replace
/// videos with premium currency, rewards need no video at all.
/// </summary>
public class AdvertisingManager : MonoBehaviour, IInitialised
{
    public enum VideoAvailability
    {
        NONE,
        FetchingVideo,
        NoVideos,
        VideoReady
    }

    public enum AdvertisingMode
    {
        /// <summary>
        /// A reward is earned by watching a video to the end.
        /// </summary>
        RewardsRequireVideos,
        /// <summary>
        /// The player pays premium currency instead, so every request is rewarded without a video.
        /// </summary>
        ImmediateRewards
    }

    /// <summary>
    /// What a video is watched for; each trigger plays on its own placement.
    /// </summary>
    public enum AdsTrigger
    {
        NONE,
        Courier
    }

    private const string DEFAULT_PLACEMENT = "DefaultRewardedVideo";
    /// <summary>
    /// How long to wait, once the video has closed, for the provider's reward callback, which may
    /// arrive after the close.
    /// </summary>
    private const float REWARD_CALLBACK_WAIT_SECONDS = 1f;
    private const string ENGAGEMENT_COUNT_KEY = "Ecount";
    private const string ENGAGEMENT_DATE_KEY = "Edate";

    /// <summary>
    /// Videos watched to the end today; kept in PlayerPrefs with the date it counts for, and
    /// passed to the ad provider to segment players.
    /// </summary>
    public int engagementCounter;

    public event Action<VideoAvailability> OnVideoAvailabilityChanged;
    /// <summary>
    /// Raised when a video was watched to the end and earned its reward.
    /// </summary>
    public event Action OnVideoCompleted;
    /// <summary>
    /// Raised after OnVideoCompleted, once every completion handler has run.
    /// </summary>
    public event Action OnPostVideoCompleted;

    private VideoAvailability m_videoAvailability = VideoAvailability.NONE;

    public VideoAvailability CurrentVideoAvailability
    {
        get { return m_videoAvailability; }
    }

    public AdvertisingMode Mode
    {
        get
        {
            return ManagerCollection.Get<RestrictionsManager>().Restrictions.ReplaceIVIWithPremiumCurrency
                ? AdvertisingMode.ImmediateRewards
                : AdvertisingMode.RewardsRequireVideos;
        }
    }

    /// <summary>
    /// The video waiting to be played, or null.
    /// </summary>
    public Video CachedVideo { get; private set; }

    /// <summary>
    /// The outcome of the last WatchVideoRoutine.
    /// </summary>
    public bool IsEntitledToReward { get; private set; }

    public bool IsPlaying { get; private set; }

    public void Initialise()
    {
        Advertising.VideoReady += HandleVideoReady;
    }

    public void Shutdown()
    {
        Advertising.VideoReady -= HandleVideoReady;
    }

    /// <summary>
    /// A provider can drop a cached video (it expired, or ads ran out); the availability then goes
    /// back to fetching, as the provider keeps loading.
    /// </summary>
    private void Update()
    {
        if (m_videoAvailability == VideoAvailability.VideoReady && Mode == AdvertisingMode.RewardsRequireVideos && !IsVideoReady())
        {
            CachedVideo = null;
            SetAvailability(VideoAvailability.FetchingVideo);
        }
    }

    public bool IsVideoReady()
    {
        if (Mode == AdvertisingMode.ImmediateRewards)
        {
            return true;
        }

        return CachedVideo != null && CachedVideo.State == Video.AdState.Ready;
    }

    /// <summary>
    /// Makes sure a video is ready or on its way, and reports the availability. Unless forced, a
    /// video already ready or being fetched is kept.
    /// </summary>
    public void CacheVideo(bool force = false)
    {
        if (Mode == AdvertisingMode.ImmediateRewards)
        {
            SetAvailability(VideoAvailability.VideoReady);
            return;
        }

        if (!force && (IsVideoReady() || m_videoAvailability == VideoAvailability.FetchingVideo))
        {
            return;
        }

        // The providers live on a scene object; without it there is nothing to play.
        if (!Advertising.Exists || !Advertising.CanRequestVideos())
        {
            CachedVideo = null;
            SetAvailability(VideoAvailability.NoVideos);
            return;
        }

        CacheAdResponse response = Advertising.CacheVideo(DEFAULT_PLACEMENT);
        if (TryTakeReadyVideo(DEFAULT_PLACEMENT))
        {
            return;
        }

        SetAvailability(response == CacheAdResponse.NotSupported ? VideoAvailability.NoVideos : VideoAvailability.FetchingVideo);
    }

    /// <summary>
    /// Plays a video for the trigger and waits until it is over; IsEntitledToReward then tells
    /// whether it was watched to the end. In ImmediateRewards mode no video plays and the reward
    /// is always earned.
    /// </summary>
    public IEnumerator WatchVideoRoutine(AdsTrigger trigger)
    {
        IsEntitledToReward = false;

        if (Mode == AdvertisingMode.ImmediateRewards)
        {
            IsEntitledToReward = true;
            yield break;
        }

        string placement = (trigger == AdsTrigger.NONE) ? DEFAULT_PLACEMENT : trigger.ToString();
        Video video = CachedVideo;
        if (video == null || video.State != Video.AdState.Ready || video.PlacementId != placement)
        {
            video = Advertising.Exists ? Advertising.GetVideo(placement) : null;
        }

        // The cached video is used up either way; the next one has to be fetched.
        CachedVideo = null;
        SetAvailability(VideoAvailability.NONE);

        if (video == null || !video.Show())
        {
            yield break;
        }

        IsPlaying = true;
        while (video.State == Video.AdState.Showing)
        {
            yield return null;
        }

        float waited = 0f;
        while (video.State == Video.AdState.Shown && waited < REWARD_CALLBACK_WAIT_SECONDS)
        {
            waited += Time.unscaledDeltaTime;
            yield return null;
        }
        IsPlaying = false;

        IsEntitledToReward = (video.State == Video.AdState.Finished) && video.AwardUser;
        if (IsEntitledToReward)
        {
            CountEngagement();

            if (OnVideoCompleted != null)
            {
                OnVideoCompleted();
            }

            if (OnPostVideoCompleted != null)
            {
                OnPostVideoCompleted();
            }
        }
    }

    private void HandleVideoReady()
    {
        if (Mode == AdvertisingMode.RewardsRequireVideos && !IsVideoReady())
        {
            TryTakeReadyVideo(DEFAULT_PLACEMENT);
        }
    }

    private bool TryTakeReadyVideo(string placement)
    {
        Video video = Advertising.GetVideo(placement);
        if (video != null && video.State == Video.AdState.Ready)
        {
            CachedVideo = video;
            SetAvailability(VideoAvailability.VideoReady);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The count restarts on a new local day.
    /// </summary>
    private void CountEngagement()
    {
        string today = DateTime.Now.ToShortDateString();
        if (PlayerPrefs.GetString(ENGAGEMENT_DATE_KEY) != today)
        {
            engagementCounter = 0;
        }

        engagementCounter++;
        PlayerPrefs.SetString(ENGAGEMENT_DATE_KEY, today);
        PlayerPrefs.SetInt(ENGAGEMENT_COUNT_KEY, engagementCounter);
    }

    private void SetAvailability(VideoAvailability availability)
    {
        if (m_videoAvailability == availability)
        {
            return;
        }

        m_videoAvailability = availability;
        if (OnVideoAvailabilityChanged != null)
        {
            OnVideoAvailabilityChanged(availability);
        }
    }
}
