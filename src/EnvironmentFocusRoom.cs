/// <summary>
/// Room indexes the environment view can be jumped to by name.
/// </summary>
public static class EnvironmentFocusRoom
{
    /// <summary>
    /// The top floor, -1 in EnvironmentManager's room indexes, where the view of a dungeon starts
    /// and where it returns after a prestige.
    /// </summary>
    public const int InitialReception = -1;
}
