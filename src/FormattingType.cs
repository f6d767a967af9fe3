/// <summary>
/// Formatting values passed to NumberFormatter in place of a precision.
/// </summary>
public static class FormattingType
{
	/// <summary>
	/// Short suffixes from a thousand on, one decimal at most and whole numbers below a thousand:
	/// 1500 gives "1.5K", 2000 gives "2K", 950 gives "950".
	/// </summary>
	public const int SimpleK = -4;
}
