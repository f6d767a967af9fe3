using System;

/// <summary>
/// Formats a span of time for timers with its two largest units: "2d 5h", "3h 20m", "4m 9s",
/// "12s". Below one minute the seconds show decimalplaces decimals, e.g. 12.5 with 1 gives
/// "12.5s". Spans below zero show as zero.
/// </summary>
public static class TimeFormatter
{
	public static string TimeToString(double seconds, int decimalplaces = 0)
	{
		if (double.IsNaN(seconds) || seconds < 0.0)
		{
			seconds = 0.0;
		}

		// Whole units are counted on the floored seconds, so 59.9 s still shows under a minute.
		long totalSeconds = (long)Math.Floor(Math.Min(seconds, (double)long.MaxValue));
		long days = totalSeconds / DKCTime.SECONDS_PER_DAY;
		long hours = (totalSeconds / 3600) % 24;
		long minutes = (totalSeconds / 60) % 60;
		long secs = totalSeconds % 60;

		if (days > 0)
		{
			return string.Format("{0}d {1}h", days.ToString(), hours.ToString());
		}
		if (hours > 0)
		{
			return string.Format("{0}h {1}m", hours.ToString(), minutes.ToString());
		}
		if (minutes > 0)
		{
			return string.Format("{0}m {1}s", minutes.ToString(), secs.ToString());
		}

		if (decimalplaces <= 0)
		{
			return secs.ToString() + "s";
		}

		// Truncated rather than rounded, so a timer never shows more time than is left.
		double scale = Math.Pow(10.0, decimalplaces);
		double shown = Math.Floor(seconds * scale) / scale;
		return shown.ToStringStandard("F" + decimalplaces) + "s";
	}

	public static string TimeToString(TimeSpan time, int decimalplaces = 0)
	{
		return TimeToString(time.TotalSeconds, decimalplaces);
	}
}
