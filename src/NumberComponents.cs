/// <summary>
/// A formatted number split for display: Number is the digits ("1.25"), Suffix the magnitude
/// ("M" or "Million", empty below it) and Full both together ("1.25M", "1.25 Million").
/// </summary>
public class NumberComponents
{
	public NumberComponents(string number, string suffix, string full)
	{
		Number = number;
		Suffix = suffix;
		Full = full;
	}

	public string Number { get; private set; }

	public string Suffix { get; private set; }

	public string Full { get; private set; }
}
