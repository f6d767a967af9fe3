/*
 * Serializable data row for a raid bot, keyed by its name ID, with a leaderboard score and a list
 * of defending characters, each given by ID and level. CSVMappings lists the fields to import. Its
 * two m_roomMonster entries pair the list with its elements' m_id and m_level fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Metadata for raids.
/// </summary>
[Serializable]
public class PVPRaidBotDefinition : DatabaseDefinition
{
    [Serializable]
    public class BotCharacterDefinition
    {
        [SerializeField]
        private string m_id;
        public string ID
        {
            get { return m_id; }
        }

        [SerializeField]
        private int m_level;
        public int Level
        {
            get { return m_level; }
        }
    }

    [SerializeField]
    private string                      m_botNameId;

    [SerializeField]
    private int                         m_leaderboardScore;

    [SerializeField]
    private List<BotCharacterDefinition> m_roomMonster;

    //------------------------------------------------------------------------
    public static string[] CSVMappings = new string[]
    {
        "m_botNameId",
        "m_leaderboardScore",
        "m_roomMonster|/m_id",
        "m_roomMonster|/m_level"
    };

    //------------------------------------------------------------------------
    public override string ID
    {
        // The ID and PlayerNameKey return the same string, so the name key is also the lookup ID.
        get { return m_botNameId; }
    }

    public string PlayerNameKey
    {
        get { return m_botNameId; }
    }

    public int LeaderboardRank
    {
        // Exposes the stored score under a rank name without any conversion.
        get { return m_leaderboardScore; }
    }

    public List<BotCharacterDefinition> Defenders
    {
        get { return m_roomMonster; }
    }

}
