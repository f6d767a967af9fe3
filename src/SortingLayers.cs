/// <summary>
/// Fourteen layers numbered 0 to 13 without gaps, from Default and Background up to UI.
/// </summary>
public enum SortingLayers : int
{
    Default = 0,
    Background = 1,
    ScrollView = 2,
    Work = 3,
    Traps = 4,
    Attackers = 5,
    Defenders = 6,
    TrapsFG = 7,
    Foreground = 8,
    Presents = 9,
    WorldUI = 10,
    ChestBackgroundUI = 11,
    ChestBlobFX = 12,
    UI = 13,
}
