/// <summary>
/// Powers of two, so flags combine by bits; 64 and 128 are unused.
/// </summary>
public enum UIStateFlags : int
{
    None = 0,
    Currency = 1,
    TopBarInteractive = 2,
    LimitedTimeOffer = 4,
    Wheel = 8,
    WheelIfCTA = 16,
    NavigationBar = 32,
    BottomBar = 256,
    NoPoison = 512,
}
