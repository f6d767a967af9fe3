/// <summary>
/// Currency kinds; NumCurrencies equals the last currency plus one, which is five.
/// </summary>
public enum Currency
{
	SoftCurrency,
	PremiumCurrency,
	PrestigeCurrency,
	RaidKeyCurrency,
	PreTranscendCurrency,
	NumCurrencies = PreTranscendCurrency + 1
}
