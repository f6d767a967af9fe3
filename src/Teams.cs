/// <summary>
/// Two sides: Player at 0, the default value, and Enemy at 1.
/// </summary>
public enum Teams : int
{
    Player = 0,
    Enemy = 1,
}
