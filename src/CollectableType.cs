/// <summary>
/// Kind of reward a collection icon stands for. Types before Spell are matched on type alone;
/// Spell and after are also matched on rarity.
/// </summary>
public enum CollectableType
{
    Currency,
    Spell,
    Trap,
    Monster
}
