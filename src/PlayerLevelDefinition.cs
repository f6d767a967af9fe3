/*
 * Holds one player level's cost to reach the next level and the spell it grants at a given spell
 * level.
 */
using UnityEngine;

[System.Serializable]
public class PlayerLevelDefinition : DatabaseDefinition
{
    /// <summary>
    /// These field names are plain strings that the compiler does not check, so they must be kept
    /// in step with the fields below by hand.
    /// </summary>
    public static string[] CSVMappings =
        new string[]
        {
            "m_playerLevel", "m_nextLevelCost",
            "m_spellId", "m_spellLevel"
        };

    [SerializeField] private int m_playerLevel;
    [SerializeField] private int m_nextLevelCost;
    [SerializeField] private string m_spellId;
    [SerializeField] private int m_spellLevel;

    /// <summary>
    /// The ID is the level as decimal text; for example, level 7 gives "7".
    /// </summary>
    override public string ID
    {
        get { return m_playerLevel.ToString(); }
    }

    public int PlayerLevel
    {
        get { return m_playerLevel; }
    }

    public int NextLevelCost
    {
        get { return m_nextLevelCost; }
    }

    public string SpellID
    {
        get { return m_spellId; }
    }

    public int SpellLevel
    {
        get { return m_spellLevel; }
    }
}
