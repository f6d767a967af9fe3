/*
 * Formats numbers for display. Each ToStringStandard overload formats with the English culture and
 * then passes the text through LocaliseNumberMarkings to match the active localisation culture.
 * CurrencyToString and GetNumberComponents forward to NumberFormatter, widening integers to double
 * first.
 */
using System.Globalization;
using MelriLor.Localisation;

public static class NumberFormatterExtensions
{
	public static string ToStringStandard(this int value)
	{
		return value.ToString("N0", LocalisationCultureInfo.EnglishCultureInfo).LocaliseNumberMarkings();
	}

	public static string ToStringStandard(this int value, string format)
	{
		return value.ToString(format, LocalisationCultureInfo.EnglishCultureInfo).LocaliseNumberMarkings();
	}

	public static string ToStringStandard(this float value)
	{
		return value.ToString("N0", LocalisationCultureInfo.EnglishCultureInfo).LocaliseNumberMarkings();
	}

	public static string ToStringStandard(this float value, string format)
	{
		return value.ToString(format, LocalisationCultureInfo.EnglishCultureInfo).LocaliseNumberMarkings();
	}

	public static string ToStringStandard(this double value)
	{
		return value.ToString("N0", LocalisationCultureInfo.EnglishCultureInfo).LocaliseNumberMarkings();
	}

	public static string ToStringStandard(this double value, string format)
	{
		return value.ToString(format, LocalisationCultureInfo.EnglishCultureInfo).LocaliseNumberMarkings();
	}

	/// <summary>
	/// The int overload defaults to precision 0, while the double overload defaults to 3.
	/// </summary>
	public static string CurrencyToString(this int currency, int precision = 0, bool shortSuffix = false, bool removeTrailingZeroes = false)
	{
		return NumberFormatter.NumberToString((double)currency, precision, shortSuffix, removeTrailingZeroes);
	}

	public static string CurrencyToString(this double currency, int precision = 3, bool shortSuffix = false, bool removeTrailingZeroes = false)
	{
		return NumberFormatter.NumberToString(currency, precision, shortSuffix, removeTrailingZeroes);
	}

	public static NumberComponents GetNumberComponents(this double currency, int precision = 3, bool shortSuffix = false, bool removeTrailingZeroes = false)
	{
		return NumberFormatter.GetNumberComponents(currency, precision, shortSuffix, removeTrailingZeroes);
	}

	public static NumberComponents GetNumberComponents(this int currency, int precision = 3, bool shortSuffix = false)
	{
		return NumberFormatter.GetNumberComponents((double)currency, precision, shortSuffix, false);
	}

	/// <summary>
	/// Expects text with English separators, meaning comma grouping and dot decimal. It remaps
	/// every comma and dot anywhere in the string, not only those between digits.
	/// </summary>
	public static string LocaliseNumberMarkings(this string value)
	{
		CultureInfo originalCultureInfo = LocalisationCultureInfo.EnglishCultureInfo;
		CultureInfo targetCultureInfo = LocalisationCultureInfo.CultureInfo;
		// The same LCID as English means the separators already match, so the text is returned
		// untouched.
		if (originalCultureInfo.LCID == targetCultureInfo.LCID)
		{
			return value;
		}
		NumberFormatInfo targetNumberFormatInfo = targetCultureInfo.NumberFormat;
		bool swapGroup;
		bool swapDecimal;
		// The "nb-NO" culture is forced onto the dot/comma exchange without testing its
		// separators.
		if (targetCultureInfo.Name == "nb-NO")
		{
			swapGroup = false;
			swapDecimal = true;
		}
		else
		{
			// Only two patterns are recognised: non-breaking-space grouping with a comma decimal,
			// and dot grouping with a comma decimal. Any other culture keeps the English
			// separators.
			swapGroup = (targetNumberFormatInfo.CurrencyGroupSeparator == "\u00a0" && targetCultureInfo.NumberFormat.CurrencyDecimalSeparator == ",");
			swapDecimal = (targetCultureInfo.NumberFormat.CurrencyGroupSeparator == "." && targetCultureInfo.NumberFormat.CurrencyDecimalSeparator == ",");
		}
		if (swapGroup)
		{
			char[] values = value.ToCharArray();
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] == ',')
				{
					values[i] = '\u00a0';
				}
				else if (values[i] == '.')
				{
					values[i] = ',';
				}
			}
			value = new string(values);
		}
		else if (swapDecimal)
		{
			char[] values2 = value.ToCharArray();
			for (int j = 0; j < values2.Length; j++)
			{
				if (values2[j] == ',')
				{
					values2[j] = '.';
				}
				else if (values2[j] == '.')
				{
					values2[j] = ',';
				}
			}
			value = new string(values2);
		}
		return value;
	}
}
