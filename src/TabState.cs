/// <summary>
/// Tab selection where None is last at 3, so the default value 0 is Staff.
/// </summary>
public enum TabState : int
{
    Staff = 0,
    Traps = 1,
    Spells = 2,
    None = 3,
}
