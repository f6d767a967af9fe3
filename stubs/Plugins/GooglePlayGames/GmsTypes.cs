// Stand-in for the Google Play services Android bindings used by the Play Games plugin (Com.Google.Android.Gms.*), named only in signatures.

namespace Com.Google.Android.Gms.Common.Api
{
    /// <summary>Named as a parameter type only.</summary>
    public class GoogleApiClient
    {
    }

    /// <summary>Named as a return type only.</summary>
    public class PendingResult<R>
    {
    }

    /// <summary>Named as a return type only.</summary>
    public class Status
    {
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    /// <summary>Named as a return type only.</summary>
    public interface PlayerStats
    {
    }

    /// <summary>Named as a type argument only.</summary>
    public class Stats_LoadPlayerStatsResultObject
    {
    }
}
