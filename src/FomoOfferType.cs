/// <summary>
/// Kinds of time-limited offer content; the trailing MAX marks the end of the list.
/// </summary>
public enum FomoOfferType {
	None,
	Character,
	Trap,
	SpellCard,
	MAX
};
