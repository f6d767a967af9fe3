using System;

/// <summary>
/// Extension forms of TimeFormatter.TimeToString for seconds held as numbers or as a TimeSpan.
/// </summary>
public static class TimeFormatterExtensions
{
	public static string TimeToString(this double seconds, int decimalplaces = 0)
	{
		return TimeFormatter.TimeToString(seconds, decimalplaces);
	}

	public static string TimeToString(this int seconds, int decimalplaces = 0)
	{
		return TimeFormatter.TimeToString((double)seconds, decimalplaces);
	}
}
