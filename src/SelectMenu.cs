/// <summary>
/// One of four selectable menus, numbered 0 to 3; MonsterCollection is the default at 0.
/// </summary>
public enum SelectMenu : int
{
    MonsterCollection = 0,
    DefensePicker = 1,
    RaidSelect = 2,
    FomoStore = 3
}
