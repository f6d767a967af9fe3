/// <summary>
/// What a reward mainly gives. The currencies come before Spell; Spell and the later types are
/// collectables, which also have a rarity.
/// </summary>
public enum CollectableType
{
	SoftCurrency,
	PremiumCurrency,
	Spell,
	Trap,
	Monster
}
