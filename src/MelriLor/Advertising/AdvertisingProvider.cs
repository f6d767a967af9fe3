/*
 * Sets the contract each ad network adapter fulfils as a ScriptableObject, so adapters can live as
 * assets in the platform collection. Advertising subscribes to every event here, calls Initialise,
 * drives sessions and queries ads through these methods in priority order.
 */
namespace MelriLor.Advertising
{
    using System;

    using MelriLor.Core;

    using UnityEngine;

    /// <summary>
    /// Abstract base class for ad providers. Callers can query providers at runtime for the ad
    /// classes they support.
    /// </summary>
    public abstract class AdvertisingProvider : ScriptableObject
    {
        public abstract event Action InterstitialReady;

        public abstract event Action VideoReady;

        public abstract event Action VideoClosed;

        public abstract event Action<string, string, int> RewardedVideoRewarded;

        public abstract event Action OfferwallOpened;

        public abstract event Action OfferwallClosed;

        public abstract event Action<int, int> OfferwallAdCredited;

        /// <summary>
        /// Called once per provider in Advertising.Start, after its events have been subscribed.
        /// </summary>
        public abstract void Initialise();

        /// <summary>
        /// Matched by Advertising.ProritiseProvider to reorder providers.
        /// </summary>
        public abstract string ProviderID { get; }

        public abstract void StartSession();

        public abstract void EndSession();
        public abstract string GetVersion();
        public abstract Banner GetBanner(Banner.AdPosition position, string placementId);
        /// <summary>
        /// Returned responses from all providers are merged by Advertising.GetBestResponse.
        /// </summary>
        public abstract CacheAdResponse CacheInterstitial(string placementId);
        public abstract Interstitial GetInterstitial();
        public abstract bool CanRequestVideos();
        public abstract CacheAdResponse CacheVideo(string placementId);
        public abstract Video GetVideo(string placementId);
        public abstract bool ShowOfferwall(string placementId = null);
        public abstract void LoadOfferCredits();
        public abstract bool IsOfferwallAvailable();

        public abstract void SetUserId(string userId);

        /// <summary>
        /// Returning false removes the provider from the list when Advertising starts.
        /// </summary>
        public virtual bool IsAvailable()
        {
            return true;
        }
    }
}
