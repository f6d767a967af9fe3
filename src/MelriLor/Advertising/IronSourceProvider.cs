/*
 * Adapts the IronSource SDK to the AdvertisingProvider contract by offering rewarded videos and an
 * offerwall, while banners and interstitials are reported as unsupported. StartSession initialises
 * the SDK once and then unpauses it, and EndSession pauses it again. Initialisation loads a
 * per-day engagement count from PlayerPrefs into a segment, calls init and subscribes the SDK
 * event handlers. GetVideo hands out IronSourceVideo objects kept per placement in m_activeVideos,
 * and the SDK event handlers move those objects to Shown, Finished or Invalid and drop them from
 * the map. Offerwall availability is cached from its SDK event, and credit, open and close events
 * are forwarded through this class's own events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor;
using MelriLor.Core;

namespace MelriLor.Advertising
{
    public class IronSourceProvider : AdvertisingProvider
    {
        public const string ID = "IronSource";
        [SerializeField]
        private string m_appKey;
        private bool m_initialised = false;
        public override string ProviderID { get { return ID; } }
        /// <summary>
        /// Show-failure error codes in this set invalidate every tracked video instead of only the
        /// one showing; see OnRewardedVideoShowError.
        /// </summary>
        private HashSet<int> m_errorCodesForVideoInvalidation = new HashSet<int>  { 508, 509, 520, 524 };
        /// <summary>
        /// Written only by OnOfferwallAvailabilityChanged, so it stays false until the SDK raises
        /// that event.
        /// </summary>
        private bool m_offerwallAvailable = false;
        /// <summary>
        /// Holds at most one video per placement. The case-insensitive comparer lets a placement
        /// name reported by the SDK in different letter case still remove the entry in
        /// OnRewardedVideoRewarded.
        /// </summary>
        private Dictionary<string, IronSourceVideo> m_activeVideos = new Dictionary<string, IronSourceVideo>(StringComparer.OrdinalIgnoreCase);

        public IronSourceProvider() 
        {
        }

        /// <summary>
        /// Left empty: SDK setup happens in StartSession through InitialiseIfNecessary.
        /// </summary>
        public override void Initialise()
        {
        }

        public override void StartSession()
        {
            // Initialisation runs before the unpause call, so the agent has been set up by the
            // time it is resumed.
            InitialiseIfNecessary();
            IronSource.Agent.onApplicationPause(false);
        }

        public override void EndSession()
        {
            IronSource.Agent.onApplicationPause(true);
        }

        private void InitialiseIfNecessary()
        {
            // Guards against repeated StartSession calls, so init runs once and each handler is
            // subscribed once; a second subscription would deliver every SDK event twice.
            if (!m_initialised)
            {
                IronSourceConfig.Instance.setClientSideCallbacks(true);
                
                var advMgr = ManagerCollection.Get<AdvertisingManager>();
                // The stored count is restored only when the stored date string equals today's
                // short date in the current culture's format. Otherwise the stored count is reset
                // to 0, and the manager's counter keeps whatever value it already had.
                if (PlayerPrefs.GetString("Edate") == DateTime.Now.ToShortDateString())
                {
                    advMgr.engagementCounter = PlayerPrefs.GetInt ("Ecount");
                }
                else
                {
                    PlayerPrefs.SetInt("Ecount", 0);
                }
        
                // The segment carries the engagement counter and is set before init is called
                // below.
                var segment = new IronSourceSegment ();
                segment.segmentName = "BRAND_IVI";
                var customs = new Dictionary<string, string> ();
                customs.Add ("LastCount",advMgr.engagementCounter.ToString());
                segment.customs = customs;
                IronSource.Agent.setSegment (segment);
                
                // Only the rewarded video and offerwall ad units are initialised, which matches
                // the banner and interstitial methods below returning null or NotSupported.
                IronSource.Agent.init (m_appKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.OFFERWALL);
                m_initialised = true;

                IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnRewardedVideoAvaliabilityChange;
                IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnRewardedVideoShowError;
                IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoRewarded;
                IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoClosed;

                IronSourceEvents.onOfferwallAdCreditedEvent += OnOfferwallAdCredited;
                IronSourceEvents.onOfferwallAvailableEvent += OnOfferwallAvailabilityChanged;
                IronSourceEvents.onOfferwallClosedEvent += OnOfferwallClosed;
                IronSourceEvents.onOfferwallOpenedEvent += OnOfferwallOpened;
                IronSourceEvents.onOfferwallShowFailedEvent += OnOfferwallShowFailed;
            }
        }

        public override string GetVersion()
        {
            return IronSource.pluginVersion();
        }

        /// <summary>
        /// Banners are not provided, so callers receive null.
        /// </summary>
        public override Banner GetBanner(Banner.AdPosition position, string placementId)
        {
            return null;
        }

        public override CacheAdResponse CacheInterstitial(string placementId)
        {
            return CacheAdResponse.NotSupported;
        }

        public override Interstitial GetInterstitial()
        {
            return null;
        }

        public override bool CanRequestVideos()
        {
            return true;
        }

        /// <summary>
        /// Makes no load request itself. It reports AdAlreadyCached when the SDK has a video and
        /// the placement is not capped, and RequestStillInProgress otherwise, leaving loading to
        /// the SDK.
        /// </summary>
        public override CacheAdResponse CacheVideo(string placementId)
        {
            //Already cached video
            if (IronSource.Agent.isRewardedVideoAvailable() && !IronSource.Agent.isRewardedVideoPlacementCapped(placementId))
            {
                return CacheAdResponse.AdAlreadyCached;
            }

            return CacheAdResponse.RequestStillInProgress;
        }

        /// <summary>
        /// A tracked video that is still Ready is reused. Otherwise a new one is created if the SDK
        /// can serve this placement, and it overwrites any non-Ready entry. For example, a "home"
        /// entry left in Shown after a close is replaced by a fresh Ready video. The method returns
        /// null when nothing can play.
        /// </summary>
        public override Video GetVideo(string placementId)
        {
            IronSourceVideo video = null;
            m_activeVideos.TryGetValue(placementId, out video);

            if (video != null && video.State == Video.AdState.Ready)
            {
                return video;
            }
             
            //No pending active video request - check API state
            if (IronSource.Agent.isRewardedVideoAvailable() && !IronSource.Agent.isRewardedVideoPlacementCapped(placementId))
            {
                //This object will be used to track ad playback
                video = new IronSourceVideo();
                video.State = Video.AdState.Ready;
                video.PlacementId = placementId;
                m_activeVideos[placementId] = video;
                return video;
            }

            return null;
        }

        public override bool ShowOfferwall(string placementId = null)
        {
            if (IronSource.Agent.isOfferwallAvailable())
            {
                if (string.IsNullOrEmpty(placementId))
                {
                    IronSource.Agent.showOfferwall();
                }
                else
                {
                    IronSource.Agent.showOfferwall(placementId);
                }
            }
            // The return value is a second availability query made after the show call, not
            // confirmation that the offerwall was displayed.
            return IronSource.Agent.isOfferwallAvailable();
        }

        public override void LoadOfferCredits()
        {
            IronSource.Agent.getOfferwallCredits();
        }

        /// <summary>
        /// Returns true whether or not the SDK has been initialised yet.
        /// </summary>
        public override bool IsAvailable()
        {
            return true;
        }

        public override bool IsOfferwallAvailable()
        {
            return m_offerwallAvailable;
        }

        public override void SetUserId(string userId)
        {
            IronSource.Agent.setUserId(userId);
        }

        public override event Action InterstitialReady;
        public override event Action VideoReady;
        public override event Action VideoClosed;
        public override event Action<string, string, int> RewardedVideoRewarded;
        public override event Action OfferwallOpened;
        public override event Action OfferwallClosed;
        public override event Action<int, int> OfferwallAdCredited;

        /// <summary>
        /// Videos in Showing become Shown but stay in the map. Because they are no longer Ready,
        /// the next GetVideo for that placement replaces them.
        /// </summary>
        private void OnRewardedVideoClosed()
        {
            foreach (KeyValuePair<string, IronSourceVideo> pair in m_activeVideos)
            {
                var video = pair.Value;
                if (video.State == Video.AdState.Showing)
                {
                    video.State = Video.AdState.Shown;
                }
            }
            if (VideoClosed != null)
            {
                VideoClosed();
            }
        }

        /// <summary>
        /// Every tracked video whose placement matches is marked as not skipped and Finished. The
        /// entry is then removed and listeners get the placement name, reward name and amount.
        /// </summary>
        private void OnRewardedVideoRewarded(IronSourcePlacement placementDetails)
        {
            foreach (KeyValuePair<string, IronSourceVideo> pair in m_activeVideos)
            {
                var video = pair.Value;
                if (video.PlacementId.Equals(placementDetails.getPlacementName(), StringComparison.OrdinalIgnoreCase))
                {
                    video.Skipped(false);
                    video.State = Video.AdState.Finished;
                }
            }
            m_activeVideos.Remove(placementDetails.getPlacementName());
            if (RewardedVideoRewarded != null)
            {
                RewardedVideoRewarded(placementDetails.getPlacementName(), placementDetails.getRewardName(), placementDetails.getRewardAmount());
            }
        }

        private void OnRewardedVideoShowError(IronSourceError error)
        {
            var toRemove = new List<string>();
            // With a listed code, every tracked video is invalidated whatever its state; with any
            // other code, only videos in Showing are.
            var invalidate = m_errorCodesForVideoInvalidation.Contains(error.getErrorCode());
            foreach (KeyValuePair<string, IronSourceVideo> pair in m_activeVideos)
            {
                var video = pair.Value;
                if (invalidate || video.State == Video.AdState.Showing)
                {
                    video.State = Video.AdState.Invalid;
                    toRemove.Add(pair.Key);
                }
            }
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it with foreach throws.
            toRemove.ForEach((string key) =>
            {
                m_activeVideos.Remove(key);
            });
        }

        private void OnRewardedVideoAvaliabilityChange(bool available)
        {
            // Only Ready videos are invalidated, so a video still in Showing stays tracked and its
            // close or reward event can still find it.
            if (!available)
            {
                var toRemove = new List<string>();
                foreach (KeyValuePair<string, IronSourceVideo> pair in m_activeVideos)
                {
                    if (pair.Value.State == Video.AdState.Ready)
                    {
                        pair.Value.State = Video.AdState.Invalid;
                        toRemove.Add(pair.Key);
                    }
                }
                toRemove.ForEach((string key) =>
                {
                    m_activeVideos.Remove(key);
                });
            }

            // VideoReady fires only on a change to available, never on loss of availability.
            if (available && VideoReady != null)
            {
                VideoReady();
            }
        }

        private void OnOfferwallAdCredited(Dictionary<string, object> creditDict)
        {

            // Nothing is parsed when there are no subscribers.
            if (OfferwallAdCredited != null)
            {
                int credits = 0;
                int totalCredits = 0;
                object credit;
                // Each value counts only when it is a string. A missing, non-string or unparseable
                // value leaves 0, because int.TryParse writes 0 on failure. For example,
                // {"credits":"5"} with no "totalCredits" key gives (5, 0).
                if (creditDict.TryGetValue("credits", out credit) && credit is string)
                {
                    int.TryParse(credit as string, out credits);
                }
                object totalCredit;
                if (creditDict.TryGetValue("totalCredits", out totalCredit) && totalCredit is string)
                {
                    int.TryParse(totalCredit as string, out totalCredits);
                }

                OfferwallAdCredited(credits, totalCredits);
            }
        }

        private void OnOfferwallOpened()
        {
            if (OfferwallOpened != null)
            {
                OfferwallOpened();
            }
        }

        private void OnOfferwallClosed()
        {
            if (OfferwallClosed != null)
            {
                OfferwallClosed();
            }
        }

        /// <summary>
        /// A failed show is reported as a close, so listeners waiting on OfferwallClosed are
        /// released, and then the code and description are logged.
        /// </summary>
        private void OnOfferwallShowFailed(IronSourceError error)
        {
            OnOfferwallClosed();
            Log.Error("IS: Offerwall failed to show - {0}: {1}", error.getCode(), error.getDescription());
        }

        private void OnOfferwallAvailabilityChanged(bool available)
        {
            m_offerwallAvailable = available;
        }

    }
}
