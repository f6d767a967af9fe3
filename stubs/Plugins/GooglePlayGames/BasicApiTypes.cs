// Stand-in for Google Play Games plugin types that the game's copied plugin files name only in signatures (GooglePlayGames.BasicApi.*).

namespace GooglePlayGames.BasicApi
{
    /// <summary>Named as a callback argument type only.</summary>
    public class PlayerStats
    {
    }

    /// <summary>Named as a callback argument type only.</summary>
    public enum CommonStatusCodes
    {
    }

    /// <summary>Named as a callback argument type only.</summary>
    public enum ResponseStatus
    {
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>Named as a callback argument type only.</summary>
    public interface IEvent
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>Named as a delegate parameter type only.</summary>
    public class Invitation
    {
    }
}
