/// <summary>
/// Addresses of the game's pages outside the app. Each already carries a query, so callers
/// append their own "&amp;name=value" pairs.
/// </summary>
public static class Links
{
    private const string BASE_URL = "http://links.example/dojo/";

    public static string RateGame()
    {
        return PageUrl("rate");
    }

    public static string CustomerSupport()
    {
        return PageUrl("support");
    }

    public static string MoreGames()
    {
        return PageUrl("more");
    }

    private static string PageUrl(string page)
    {
        return BASE_URL + page + "?version=" + System.Uri.EscapeDataString(UnityEngine.Application.version);
    }
}
