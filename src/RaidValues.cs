/*
 * Raid tuning values: boot and failure delays in seconds, and the share of gold an enemy steals.
 */
using UnityEngine;

public class RaidValues : DataValues
{
    public const string ResourcesDataFile = "Data/RaidValuesDatabase";

    [SerializeField]
    private float m_bootDelaySeconds;

    [SerializeField]
    private float m_raidFailedDelaySeconds;

    public float RaidBootDelay
    {
        get { return m_bootDelaySeconds; }
    }

    public float RaidFailedDelay
    {
        get { return m_raidFailedDelaySeconds; }
    }

    [SerializeField]
    private float m_enemyGoldStealPercentage;
    public float EnemyGoldStealPercentage
    {
        // Capped at 1.0, so an authored 1.5 reads as 1.0; values below 1.0 pass through unchanged.
        get { return Mathf.Min( m_enemyGoldStealPercentage, 1.0f ); }
    }
}
