/// <summary>
/// The order matters: callers test "BadgeType > New" for a badge that asks for attention.
/// </summary>
public enum BadgeTypes
{
    None,
    New,
    Exclaimation,
    Count,
}
