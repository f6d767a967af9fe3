using UnityEngine;

public class PlayerLevelRestrictionValues : DataValues
{
    // Data file path
    public const string ResourcesDataFile = "Data/PlayerLevelRestrictionDatabase";

    /// <summary>
    /// Limited to 0-23 and 0-59 so the DateTime constructor below cannot throw.
    /// </summary>
    [Range(0, 23)]
    [SerializeField] private int m_keyUtcResetTimeHour;

    [Range(0, 59)]
    [SerializeField] private int m_keyUtcResetTimeMinute;

    // The limit for levelling on exp gain (not commeserate goal level)
    [SerializeField] private int m_keyExpGainLimit;
    [SerializeField] private int m_keyExpGainWin;
    [SerializeField] private int m_keyExpGainLose;

    // How many player constructed battles occur before earning points (not commeserate goal stages)
    [SerializeField] private int m_keyPVPBattlesBeforeExpGain = 1;

    /// <summary>
    /// The date comes from a single read of DateTime.UtcNow, combined with the UTC hour and minute,
    /// and the result has Kind Utc.
    /// </summary>
    public System.DateTime ResetTime
    {
        get
        {
            System.DateTime utcNow = System.DateTime.UtcNow;
            return new System.DateTime(utcNow.Year, utcNow.Month, utcNow.Day,
                                       m_keyUtcResetTimeHour, m_keyUtcResetTimeMinute, 0, System.DateTimeKind.Utc);
        }
    }

    public int ExpGainLimit
    {
        get { return m_keyExpGainLimit; }
    }

    public int ExpGainWin
    {
        get { return m_keyExpGainWin; }
    }

    public int ExpGainLose
    {
        get { return m_keyExpGainLose; }
    }

    public int PVPBattlesBeforeExpGain
    {
        get { return m_keyPVPBattlesBeforeExpGain; }
    }
}
