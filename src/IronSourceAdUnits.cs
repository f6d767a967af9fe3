/// <summary>
/// Exposes four fixed ad unit names as static read-only properties, each returning the same
/// lowercase literal on every call.
/// </summary>
public static class IronSourceAdUnits
{
    public static string REWARDED_VIDEO { get { return "rewardedvideo"; } }
    public static string INTERSTITIAL { get { return "interstitial"; } }
    public static string OFFERWALL { get { return "offerwall"; } }
    public static string BANNER { get { return "banner"; } }
}
