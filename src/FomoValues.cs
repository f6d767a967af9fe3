/*
 * Holds the key costs and maximum duplicate counts for common, rare and epic offers, set in the
 * asset and exposed only through getters.
 */
using UnityEngine;

// Fomo value database file
public class FomoValues : DataValues
{
    /// <summary>
    /// Resources path of the asset that holds these values.
    /// </summary>
    public const string ResourcesDataFile = "Data/FomoValuesDatabase";

    // common cost
    [SerializeField]
    private int m_keyFomoCostCommon;

    // rare cost
    [SerializeField]
    private int m_keyFomoCostRare;

    // epic cost
    [SerializeField]
    private int m_keyFomoCostEpic;

    // common max
    [SerializeField]
    private int m_keyFomoMaxDupsCommon;

    // rare max
    [SerializeField]
    private int m_keyFomoMaxDupsRare;

    // epic max
    [SerializeField]
    private int m_keyFomoMaxDupsEpic;

    // Getters
    public int CostCommon { get { return m_keyFomoCostCommon; } }
    public int CostRare { get { return m_keyFomoCostRare; } }
    public int CostEpic { get { return m_keyFomoCostEpic; } }
    public int MaxCommon { get { return m_keyFomoMaxDupsCommon; } }
    public int MaxRare { get { return m_keyFomoMaxDupsRare; } }
    public int MaxEpic { get { return m_keyFomoMaxDupsEpic; } }

}
