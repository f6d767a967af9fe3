/// <summary>
/// Kind of prize a reward gives. The currencies come before Spell, and only the card kinds from
/// Spell on have a rarity.
/// </summary>
public enum CollectableType
{
	SoftCurrency,
	PremiumCurrency,
	PrestigeCurrency,
	RaidKeyCurrency,
	PoisonCurrency,
	Spell,
	Trap,
	Monster,
	Pet,
}
