/*
 * Only a subclass can set each value except SecurityScore, so callers see the others as read-only.
 * SecurityScore has a public setter that any code may use. Each string value stays null until a
 * subclass assigns it, and each bool stays false.
 */
namespace MelriLor.Core.Platform
{
    /// <summary>
    /// App and device values that a platform implementation reads from the device; Parameters
    /// hands them out.
    /// </summary>
    public abstract class ParametersPlatform
    {
        public string AppVersion { get; protected set; }
        public string AppVersionCode { get; protected set; }
        public string BundleIdentifier { get; protected set; }

        public string AdvertisingID { get; protected set; }
        public string AdvertisingIDType { get; protected set; }
        public bool IsAdvertisingTrackingEnabled { get; protected set; }

        public string Carrier { get; protected set; }
        public string DeviceName { get; protected set; }
        public string DeviceShortName { get; protected set; }
        public string DeviceType { get; protected set; }
        public string DeviceManufacturer { get; protected set; }
        public bool IsTablet { get; protected set; }
        public string Language { get; protected set; }
        public string Locale { get; protected set; }
        public string OS { get; protected set; }
        public string OsVersion { get; protected set; }
        public string UDID { get; protected set; }

        public int SecurityScore { get; set; }
    }
}
