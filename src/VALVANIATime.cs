using System;

/// <summary>
/// Framework-level clock used by the profile and the currency generators.
/// </summary>
public static class VALVANIATime
{
	private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Seconds since 1-1-1970 UTC by the device clock, with the fraction of a second.
	/// </summary>
	public static double UtcNowTimestamp
	{
		get { return (DateTime.UtcNow - s_unixEpoch).TotalSeconds; }
	}
}
