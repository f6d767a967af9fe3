// Stand-in for Google Play Games native-client types that the game's copied plugin files name only in signatures (GooglePlayGames.Native.PInvoke).

namespace GooglePlayGames.Native.PInvoke
{
    /// <summary>Named as a return type only.</summary>
    public class PlatformConfiguration
    {
    }

    /// <summary>Named as a return type only.</summary>
    public interface TokenClient
    {
    }
}
