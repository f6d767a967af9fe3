using System;
using MelriLor.Localisation;

/// <summary>
/// Formats currency amounts for display with a magnitude suffix.
/// The short form uses letters from a thousand on: "12.345K", "1.250M", "3B", "7T", then two
/// letters "aa", "ab"... for each further thousandfold. The long form writes numbers below a
/// million in full ("12,345") and words from a million on ("1.250 Million").
/// A precision of zero or more is the number of decimals shown, truncated so a balance is never
/// shown higher than it is; negative precisions select one of the option values in
/// CurrencyOptions, NumberFormatterOptions and FormattingType. Separators follow the current
/// language (LocaliseNumberMarkings).
/// </summary>
public static class NumberFormatter
{
	/// <summary>
	/// Option values passed in place of a precision.
	/// </summary>
	public static class CurrencyOptions
	{
		/// <summary>
		/// Rounded to a whole number below the first suffix, three decimals with a suffix.
		/// </summary>
		public const int Round = -1;

		/// <summary>
		/// At most three significant digits: "532", "5.32", "1.23M", "12.3M", "123M".
		/// </summary>
		public const int Limit = -2;
	}

	private const int LimitSignificantDigits = 3;

	private static readonly string[] s_shortSuffixes = { "", "K", "M", "B", "T" };

	// The long form has no word for thousands: they are written in full.
	private static readonly string[] s_longSuffixes = { "", "", "Million", "Billion", "Trillion", "Quadrillion", "Quintillion", "Sextillion", "Septillion", "Octillion", "Nonillion", "Decillion" };

	public static string NumberToString(double value, int precision = 3, bool shortSuffix = false, bool removeTrailingZeroes = false)
	{
		return GetNumberComponents(value, precision, shortSuffix, removeTrailingZeroes).Full;
	}

	public static NumberComponents GetNumberComponents(double value, int precision = 3, bool shortSuffix = false, bool removeTrailingZeroes = false)
	{
		if (double.IsNaN(value) || double.IsInfinity(value))
		{
			string text = value.ToString(LocalisationCultureInfo.EnglishCultureInfo);
			return new NumberComponents(text, string.Empty, text);
		}

		int plainDecimals = precision;
		int suffixDecimals = precision;
		bool trimZeroes = removeTrailingZeroes;
		bool roundPlain = false;
		bool limitDigits = false;
		switch (precision)
		{
			case CurrencyOptions.Round:
				plainDecimals = 0;
				suffixDecimals = 3;
				roundPlain = true;
				break;
			case CurrencyOptions.Limit:
				limitDigits = true;
				break;
			case NumberFormatterOptions.Decimals:
				plainDecimals = 2;
				suffixDecimals = 3;
				trimZeroes = true;
				break;
			case FormattingType.SimpleK:
				plainDecimals = 0;
				suffixDecimals = 1;
				trimZeroes = true;
				shortSuffix = true;
				break;
			default:
				if (precision < 0)
				{
					plainDecimals = 0;
					suffixDecimals = 0;
				}
				break;
		}

		bool negative = value < 0.0;
		double magnitude = Math.Abs(value);

		// The long form starts its words at a million; thousands are written in full.
		int firstTier = shortSuffix ? 1 : 2;
		int tier = 0;
		while (magnitude >= Math.Pow(1000.0, tier + 1) && tier < 1000)
		{
			tier++;
		}
		if (tier < firstTier)
		{
			tier = 0;
		}

		// Decimal arithmetic keeps values such as 0.29 exact when truncating.
		decimal number = (decimal)(tier == 0 ? magnitude : magnitude / Math.Pow(1000.0, tier));

		int decimals;
		if (limitDigits)
		{
			int integerDigits = number >= 100m ? 3 : (number >= 10m ? 2 : 1);
			decimals = Math.Max(0, LimitSignificantDigits - integerDigits);
		}
		else if (tier > 0)
		{
			decimals = suffixDecimals;
		}
		else if (number >= 1000m)
		{
			// Full numbers of a thousand or more are shown whole.
			decimals = 0;
		}
		else
		{
			decimals = plainDecimals;
		}

		if (tier == 0 && roundPlain)
		{
			number = Math.Round(number, 0, MidpointRounding.AwayFromZero);
		}
		else
		{
			decimal factor = 1m;
			for (int i = 0; i < decimals; i++)
			{
				factor *= 10m;
			}
			number = Math.Truncate(number * factor) / factor;
		}

		string digits = number.ToString("N" + decimals, LocalisationCultureInfo.EnglishCultureInfo);
		if (trimZeroes && decimals > 0)
		{
			digits = digits.TrimEnd('0').TrimEnd('.');
		}
		if (negative && number != 0m)
		{
			digits = "-" + digits;
		}
		digits = digits.LocaliseNumberMarkings();

		string suffix = GetSuffix(tier, shortSuffix);
		string full;
		if (suffix.Length == 0)
		{
			full = digits;
		}
		else if (shortSuffix)
		{
			full = digits + suffix;
		}
		else
		{
			full = digits + " " + suffix;
		}
		return new NumberComponents(digits, suffix, full);
	}

	/// <summary>
	/// Past the named suffixes each thousandfold gets two letters: "aa", "ab"... "az", "ba"...
	/// </summary>
	private static string GetSuffix(int tier, bool shortSuffix)
	{
		string[] names = shortSuffix ? s_shortSuffixes : s_longSuffixes;
		if (tier < names.Length)
		{
			return names[tier];
		}

		int index = tier - names.Length;
		char first = (char)('a' + (index / 26) % 26);
		char second = (char)('a' + index % 26);
		return new string(new[] { first, second });
	}
}
