/*
 * Holds the common, rare and epic defense level offsets for one PvP tier. The tier number also
 * serves as the definition's ID.
 */
using UnityEngine;

[System.Serializable]
public class PVPDefenseLevelOffsetDefinition : DatabaseDefinition
{
    [SerializeField] private int m_pvpTier;
    [SerializeField] private int m_defenseLevelOffsetCommon;
    [SerializeField] private int m_defenseLevelOffsetRare;
    [SerializeField] private int m_defenseLevelOffsetEpic;

    /// <summary>
    /// The ID is the tier as decimal text, so tier 12 gives "12", and two entries with the same
    /// tier share an ID.
    /// </summary>
    override public string ID
    {
        get { return m_pvpTier.ToString(); }
    }

    public int PvPTier
    {
        get { return m_pvpTier; }
    }

    public int DefenseLevelOffsetCommon
    {
        get { return m_defenseLevelOffsetCommon; }
    }

    public int DefenseLevelOffsetRare
    {
        get { return m_defenseLevelOffsetRare; }
    }

    public int DefenseLevelOffsetEpic
    {
        get { return m_defenseLevelOffsetEpic; }
    }
}
