/*
 * Asset holding a list that maps each leaderboard type to its Google Play and Game Center IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardDatabase : ScriptableObject
{
    public enum LeaderBoardType
    {
        TotalHexCreditsFrauded,

        TotalPVPRaidsWon
    }

    [Serializable]
    public class LeaderboardDefinition
    {
        public LeaderBoardType leaderBoardType;
        public string googlePlayId = string.Empty;
        public string gameCenterId = string.Empty;
    }
   
    [SerializeField]
    private List<LeaderboardDefinition> m_leaderboards;

    public LeaderboardDefinition GetLeaderboardDefinition(LeaderBoardType type)
    {
        // Linear search that returns the first entry of the given type, or null when none matches.
        foreach(var l in m_leaderboards)
        {
            if(type == l.leaderBoardType)
            {
                return l;
            }
        }
        return null;
    }
}
