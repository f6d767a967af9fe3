/*
 * Collects the ad providers for the current platform into one priority-ordered list and gives the
 * game a single static front end for banners, interstitials, videos and offerwalls. Start fills
 * the list, drops unavailable providers, starts their sessions, hooks each provider's events and
 * then initialises it. Each provider event is re-raised through a matching static event, so
 * listeners never deal with individual providers. Ad getters walk the list in order and take the
 * first usable result, while cache requests go to every provider and their responses are merged by
 * GetBestResponse. Pausing the app ends all sessions and resuming starts them again.
 */
namespace MelriLor.Advertising
{
    using System;
    using System.Collections.Generic;
    using MelriLor.Core;
    using UnityEngine;

    //Manages all advertising.

    public class Advertising : Singleton<Advertising>
    {
        /// <summary>
        /// Order in this list is the priority order used by every lookup below; Start and
        /// ProritiseProvider replace the whole list.
        /// </summary>
        [HideInInspector]
        public List<AdvertisingProvider> Providers = new List<AdvertisingProvider>();
        public PlatformSpecificCollection_Providers ProviderCollection;

        /// <summary>
        /// These static events re-raise the same-named events of whichever provider fires them, so
        /// one subscription covers all providers.
        /// </summary>
        public static event Action InterstitialReady;
        public static event Action VideoReady;
        public static event Action<string, string, int> RewardedVideoRewarded;
        public static event Action VideoClosed;
        public static event Action OfferwallOpened;
        public static event Action OfferwallClosed;
        public static event Action<int, int> OfferwallAdCredited;
        
        void Start()
        {
            this.Providers = this.ProviderCollection.GetCurrentPlatformEntries();
            // IsAvailable returns true in the base class, so a provider is dropped here only if it
            // overrides that check.
            this.Providers.RemoveAll(entry => !entry.IsAvailable());

            Log.Debug(string.Format("Platform is {0}, num providers = {1}", UnityEngine.Application.platform, this.Providers.Count));
            // Sessions are started before any handler is attached and before Initialise runs on
            // any provider.
            StartSession();
            
            foreach (AdvertisingProvider provider in this.Providers)
            {
                // Handlers are attached before Initialise, so events a provider raises while
                // initialising are still forwarded.
                provider.InterstitialReady += HandleInterstitialReadyEvent;
                provider.VideoReady += HandleVideoReadyEvent;
                provider.RewardedVideoRewarded += HandleRewardedVideoRewarded;
                provider.VideoClosed += HandleVideoClosed;
                provider.OfferwallOpened += HandleOfferwallOpened;
                provider.OfferwallClosed += HandlerOfferwallClosed;
                provider.OfferwallAdCredited += HandleOfferwallAdCredited;
                provider.Initialise();
            }
        }

        /// <summary>
        /// Unity passes true when the app is paused and false when it resumes, which maps to ending
        /// and restarting every provider session.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                EndSession();
            }
            else
            {
                StartSession();
            }
        }

        //Provider methods: these allow you to access other providers, rather than the one returned in GetBanner/GetVideo etc.

        public static T GetProvider<T>() where T : AdvertisingProvider
        {
            // Returns the first provider in priority order that is a T or derives from it, or null
            // when none matches.
            for (int i = 0; i < Instance.Providers.Count; i++)
            {
                if (Instance.Providers[i] != null && Instance.Providers[i] is T)
                {
                    return Instance.Providers[i] as T;
                }
            }
            return null;
        }

        //Moves the providers with the given id to the front of the priority order.
        public static void ProritiseProvider(string providerId)
        {
            Log.Debug("Advertising: Prioritising Provider {0}", providerId);
            Log.Debug(
                "Advertising: Old prio order: {0}",
                string.Join(", ", Instance.Providers.ConvertAll(p => p.ProviderID).ToArray()));

            // Nothing changes when the list is empty or the requested provider is already first.
            if (Instance.Providers == null || Instance.Providers.Count == 0 || Instance.Providers[0].ProviderID == providerId)
            {
                return;
            }

            // FindAll keeps relative order, so with A, B, C and providerId C the result is C, A,
            // B. An unknown id leaves the order as it was.
            List<AdvertisingProvider> newProviderPriorities = Instance.Providers.FindAll(p => p.ProviderID == providerId);
            newProviderPriorities.AddRange(Instance.Providers.FindAll(p => p.ProviderID != providerId));
            Instance.Providers = newProviderPriorities;

            Log.Debug(
                "Advertising: New prio order: {0}",
                string.Join(", ", Instance.Providers.ConvertAll(p => p.ProviderID).ToArray()));
        }

        public static void StartSession()
        {
            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                provider.StartSession();
            }
        }

        public static void EndSession()
        {
            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                provider.EndSession();
            }
        }
        //We need multiple providers to allow access to metrics, but we only need one provider to serve an ad!
        public static Banner GetBanner(Banner.AdPosition position, string placementId = null)
        {
            // The first non-null banner in priority order wins, and null is returned when no
            // provider supplies one.
            Banner banner = null;

            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                banner = provider.GetBanner(position, placementId);
                if (banner != null)
                {
                    break;
                }
            }

            return banner;
        }
        
        public static CacheAdResponse CacheInterstitial(string placementId = null)
        {
            // With no providers the loop never runs and SendingRequest is returned.
            CacheAdResponse result = CacheAdResponse.SendingRequest;

            bool bFirstResult = false;

            // Every provider is asked to cache, even after one reports a cached ad. Responses are
            // folded pairwise, so AdAlreadyCached followed by SendingRequest yields
            // SendingRequest.
            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                CacheAdResponse response = provider.CacheInterstitial(placementId);
                if (bFirstResult)
                {
                    result = GetBestResponse(response, result);
                }
                else
                {
                    result = response;
                    bFirstResult = true;
                }
            }

            return result;
        }

        public static Interstitial GetInterstitial()
        {
            Interstitial interstitial = null;
            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                interstitial = provider.GetInterstitial();
                // The loop stops at the first ready interstitial. If none is ready, the last
                // provider's result is returned, which may be null or not ready.
                if (interstitial != null && interstitial.State == Interstitial.AdState.Ready)
                {
                    break;
                }
            }

            return interstitial;
        }

        private void HandleInterstitialReadyEvent()
        {
            if (InterstitialReady != null)
            {
                InterstitialReady();
            }
        }

        public static bool CanRequestVideos()
        {
            bool canRequestVideos = false;
            // Every provider is queried without stopping early, and the result is true if any of
            // them can request videos.
            foreach(AdvertisingProvider provider in Instance.Providers)
            {
                if (provider.CanRequestVideos())
                {
                    canRequestVideos = true;
                }
            }
            return canRequestVideos;
        }

        public static CacheAdResponse CacheVideo(string placementId = null)
        {
            CacheAdResponse result = CacheAdResponse.SendingRequest;

            bool bFirstResult = false;

            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                // Uses the same fold as CacheInterstitial, so every provider gets the request and
                // the merged response is returned.
                CacheAdResponse response = provider.CacheVideo(placementId);
                if (bFirstResult)
                {
                    result = GetBestResponse(response, result);
                }
                else
                {
                    result = response;
                    bFirstResult = true;
                }
            }

            return result;
        }

        public static Video GetVideo(string placementId)
        {
            Video video = null;
            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                video = provider.GetVideo(placementId);
                // As with interstitials, when no video is ready the last provider's result is
                // returned, whatever its state.
                if (video != null && video.State == Video.AdState.Ready)
                {
                    break;
                }
            }

            return video;
        }

        private void HandleVideoReadyEvent()
        {
            if (VideoReady != null)
            {
                VideoReady();
            }
        }

        private void HandleRewardedVideoRewarded(string placementId, string rewardId, int rewardAmount)
        {
            // The reward is logged only when there is a subscriber to pass it to.
            if (RewardedVideoRewarded != null)
            {
                Log.Info("Advertising: Reward Generated - Placement {0}, Reward {1}, Count {2}", placementId, rewardId, rewardAmount);
                RewardedVideoRewarded(placementId, rewardId, rewardAmount);
            }
        }

        private void HandleVideoClosed()
        {
            if (VideoClosed != null)
            {
                VideoClosed();
            }
        }

        /// <summary>
        /// Equal responses pass through unchanged. Otherwise SendingRequest outranks
        /// AdAlreadyCached, which outranks RequestStillInProgress, so NotSupported and
        /// RequestStillInProgress give RequestStillInProgress. Any other mixed pair is logged as an
        /// error and becomes NotSupported.
        /// </summary>
        private static CacheAdResponse GetBestResponse(CacheAdResponse response1, CacheAdResponse response2)
        {
            if (response1 == response2)
            {
                return response1;
            }

            if (response1 == CacheAdResponse.SendingRequest || response2 == CacheAdResponse.SendingRequest)
            {
                return CacheAdResponse.SendingRequest;
            }

            if (response1 == CacheAdResponse.AdAlreadyCached || response2 == CacheAdResponse.AdAlreadyCached)
            {
                return CacheAdResponse.AdAlreadyCached;
            }

            if (response1 == CacheAdResponse.RequestStillInProgress || response2 == CacheAdResponse.RequestStillInProgress)
            {
                return CacheAdResponse.RequestStillInProgress;
            }

            Log.Error(string.Format("Advertising.GetBestResponse(). Unexpected combination of responses. response1: {0} - response2: {1}", response1.ToString(), response2.ToString()));
            return CacheAdResponse.NotSupported;
        }

        public static bool ShowOfferwall(string placementId = null)
        {
            for (int i = 0; i < Instance.Providers.Count; i++)
            {
                // Stops at the first provider in priority order that reports it showed an
                // offerwall.
                if (Instance.Providers[i].ShowOfferwall(placementId))
                {
                    return true;
                }
            }

            return false;
        }

        public static void LoadOfferCredits()
        {
            for (int i = 0; i < Instance.Providers.Count; i++)
            {
                // Every provider is asked to load its credits.
                Instance.Providers[i].LoadOfferCredits();
            }
        }

        public static bool IsOfferwallAvailable()
        {
            for (int i = 0; i < Instance.Providers.Count; i++)
            {
                if (Instance.Providers[i].IsOfferwallAvailable())
                {
                    return true;
                }
            }

            return false;        
        }

        /// <summary>
        /// Passes the provider's credit count and total on unchanged.
        /// </summary>
        private void HandleOfferwallAdCredited(int credits, int totalCredits)
        {
            if (OfferwallAdCredited != null)
            {
                OfferwallAdCredited(credits, totalCredits);
            }
        }

        private void HandlerOfferwallClosed()
        {
            if (OfferwallClosed != null)
            {
                OfferwallClosed();
            }
        }

        private void HandleOfferwallOpened()
        {
            if (OfferwallOpened != null)
            {
                OfferwallOpened();
            }
        }

        public void SetUserId(string userId)
        {
            // Works through Instance rather than this, so it always updates the singleton's
            // providers.
            foreach (AdvertisingProvider provider in Instance.Providers)
            {
                provider.SetUserId(userId);
            }
        }
    }
}
