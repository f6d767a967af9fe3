/// <summary>
/// Sorts defence setup types into the player's own dungeon (audit or PvP defence) and an opponent's
/// PvP dungeon.
/// </summary>
public static class DefenseSetupTypeExtensions
{
    public static bool IsOwnDungeon(this DefenseSetupType type)
    {
        return type == DefenseSetupType.OwnAuditDefense || type == DefenseSetupType.OwnPvPDefense;
    }

    /// <summary>
    /// No type passes both this check and IsOwnDungeon.
    /// </summary>
    public static bool IsOpponentDungeon(this DefenseSetupType type)
    {
        return type == DefenseSetupType.OpponentPvPDefense;
    }
}
