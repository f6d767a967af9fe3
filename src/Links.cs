using UnityEngine;

/// <summary>
/// Web links opened from the settings and rate-game screens. Each already carries a query string
/// naming the platform, so callers append their own parameters with '&amp;'.
/// </summary>
public static class Links
{
    private const string BASE_URL = "http://links.example/dojo/";

    private static string Platform
    {
        get { return UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android"; }
    }

    /// <summary>
    /// The game's page in the platform's store.
    /// </summary>
    public static string RateGame()
    {
        return BASE_URL + "rate?platform=" + Platform;
    }

    public static string CustomerSupport()
    {
        return BASE_URL + "support?platform=" + Platform;
    }

    public static string MoreGames()
    {
        return BASE_URL + "more?platform=" + Platform;
    }
}
