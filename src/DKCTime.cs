using System;
using MelriLor.PCubed.Services;

/// <summary>
/// Game time: the device's UTC clock, Unix timestamps in seconds since 1-1-1970 UTC, and the
/// server time kept by the PCubed TimeService once the game is online.
/// </summary>
public static class DKCTime
{
	public const int MINUTES_PER_DAY = 24 * 60;
	public const int SECONDS_PER_DAY = MINUTES_PER_DAY * 60;

	public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// The device clock in UTC. It can be changed by the player; server time cannot.
	/// </summary>
	public static DateTime UtcNow
	{
		get { return DateTime.UtcNow; }
	}

	/// <summary>
	/// Seconds since the Unix epoch for the device clock, with the fraction of a second.
	/// </summary>
	public static double UtcNowTimestamp
	{
		get { return (DateTime.UtcNow - UnixEpoch).TotalSeconds; }
	}

	/// <summary>
	/// Whole seconds since the Unix epoch. A local time is converted to UTC first; an unspecified
	/// kind is taken as UTC, as the game keeps its times in UTC.
	/// </summary>
	public static long ToTimestamp(DateTime dateTime)
	{
		if (dateTime.Kind == DateTimeKind.Local)
		{
			dateTime = dateTime.ToUniversalTime();
		}
		return (long)Math.Floor((dateTime - UnixEpoch).TotalSeconds);
	}

	/// <summary>
	/// The UTC time for seconds since the Unix epoch. DateTime.MaxValue's timestamp (rounded up
	/// past the last representable second) reads as DateTime.MaxValue, the game's "never".
	/// </summary>
	public static DateTime ToDateTime(double timestamp)
	{
		return timestamp >= (DateTime.MaxValue - UnixEpoch).TotalSeconds ? DateTime.MaxValue : UnixEpoch.AddSeconds(timestamp);
	}

	public static DateTime ToDateTime(this long timestamp)
	{
		return ToDateTime((double)timestamp);
	}

	/// <summary>
	/// Server time as computed by the TimeService. Before the online services exist this is the
	/// device time; check ShouldTrustServerTime before relying on it.
	/// </summary>
	public static DateTime GetCurrentServerTime()
	{
		TimeService timeService = GetTimeService();
		if (timeService == null)
		{
			return UtcNow;
		}
		return timeService.ComputedCurrentServerTime;
	}

	/// <summary>
	/// True only while the TimeService reports its server time as reliable.
	/// </summary>
	public static bool ShouldTrustServerTime()
	{
		TimeService timeService = GetTimeService();
		return timeService != null && timeService.ServerTimeReliability == TimeService.Reliability.TimeReliable;
	}

	private static TimeService GetTimeService()
	{
		OnlineServiceManager onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
		if (onlineServiceManager == null)
		{
			return null;
		}
		return onlineServiceManager.GetPCubedService<TimeService>();
	}
}
