/*
 * Holds advertising debug switches as a ScriptableObject asset. Boolean flags turn banner,
 * interstitial and video ads on at once or off, and four string fields pick the phone and tablet
 * banner and interstitial ad units. Each string field carries several ConfigValueMetaData
 * attributes, each pairing a preset display name with a preset value, which gives the field its
 * list of named presets.
 */
using UnityEngine;
using MelriLor.Core.Settings;

namespace MelriLor.Advertising
{
    public class AdvertisingDebugSettings : ScriptableObject
    {
        public bool EnableBannersImmediately;

        public bool EnableInterstitialsImmediately;

        public bool EnableVideosImmediately;

        public bool EnableKiipImmediately;

        public bool EnableUnlimitedVideos;

        public bool EnableDebugFyberSettings;

        /// <summary>
        /// ConfigValueMetaData allows multiple uses, so each attribute line adds one more preset
        /// for this phone banner field.
        /// </summary>
        [ConfigValueMetaData("Default","")]
        [ConfigValueMetaData("iAd","PHONE_BANNER_IAD_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML","PHONE_BANNER_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "PHONE_BANNER_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial","PHONE_BANNER_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID","PHONE_BANNER_MRAID_AD_UNIT_ID")]
        public string PhoneBannerAd;
        
        /// <summary>
        /// Offers the same presets as the phone banner field, but the values use the tablet prefix
        /// and are listed in a different order.
        /// </summary>
        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("iAd", "TABLET_BANNER_IAD_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "TABLET_BANNER_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "TABLET_BANNER_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "TABLET_BANNER_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "TABLET_BANNER_MRAID_AD_UNIT_ID")]
        public string TabletBannerAd;

        /// <summary>
        /// These Disable flags sit beside the Enable...Immediately flags, and both kinds can be set
        /// at once; this class does nothing to settle that.
        /// </summary>
        public bool DisableBanners;
        public bool DisableInterstitials;
        public bool DisableVideos;

        /// <summary>
        /// Compared with the banner fields, the interstitial presets drop iAd and add Playhaven and
        /// Chartboost.
        /// </summary>
        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("Admob", "PHONE_INTERSTITIAL_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "PHONE_INTERSTITIAL_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "PHONE_INTERSTITIAL_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "PHONE_INTERSTITIAL_MRAID_AD_UNIT_ID")]
        [ConfigValueMetaData("Playhaven", "PHONE_INTERSTITIAL_PLAYHAVEN_AD_UNIT_ID")]
        [ConfigValueMetaData("Chartboost", "PHONE_INTERSTITIAL_CHARTBOOST_AD_UNIT_ID")]
        public string PhoneInterstitialAd;

        /// <summary>
        /// Matches PhoneInterstitialAd preset for preset, with tablet-prefixed values.
        /// </summary>
        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("Admob", "TABLET_INTERSTITIAL_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "TABLET_INTERSTITIAL_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "TABLET_INTERSTITIAL_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "TABLET_INTERSTITIAL_MRAID_AD_UNIT_ID")]
        [ConfigValueMetaData("Playhaven", "TABLET_INTERSTITIAL_PLAYHAVEN_AD_UNIT_ID")]
        [ConfigValueMetaData("Chartboost", "TABLET_INTERSTITIAL_CHARTBOOST_AD_UNIT_ID")]
        public string TabletInterstitialAd;
    }
}
