/// <summary>
/// Kinds of reward that can wait to be granted: characters, currencies, traps, spell cards, pets.
/// </summary>
public enum PendingRewardType
{
	NewCharacter,
	DuplicateCharacter,
	PremiumCurrency,
	SoftCurrency,
	PrestigeCurrency,
	RaidKeyCurrency,
	PoisonCurrency,
	NewTrap,
	NewSpellCard,
	DuplicateTrap,
	DuplicateSpellCard,
	NewPet
}
