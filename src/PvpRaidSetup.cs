/*
 * Plain data describing a player-versus-player raid, exposed to raid code through
 * IRaidEnvironment.
 */
using System;

public sealed class PvPRaidSetup : IRaidEnvironment
{
    public int     EnvironmentIndex;
    public int     NumberOfUnlockedRooms;
    public int     AttackerLevel;
    public int     AttackerPowerLevel;
    public string  OpponentName;
    public int     OpponentLevel;
    public int     OpponentPowerLevel;
    public Faction OpponentFaction;
    public float   TimeLimit;

    #region IRaidEnvironment Implementation
    public int Index                                { get { return EnvironmentIndex; } }
    public int     RoomsUnlockedCount()             { return NumberOfUnlockedRooms; }
    /// <summary>
    /// Rooms unlock from index 0 upward: with 3 unlocked rooms, indexes 0, 1 and 2 pass.
    /// </summary>
    public bool    FloorIsUnlocked(int roomIndex)   { return roomIndex < NumberOfUnlockedRooms; }
    #endregion
}
