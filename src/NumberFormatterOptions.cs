/// <summary>
/// Option values passed to NumberFormatter in place of a precision.
/// </summary>
public static class NumberFormatterOptions
{
	/// <summary>
	/// Up to two decimals below a thousand and three with a suffix, trailing zeros removed:
	/// 12.5 gives "12.5", 12 gives "12".
	/// </summary>
	public const int Decimals = -3;
}
