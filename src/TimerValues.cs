/// <summary>
/// Serialized timing and cost values; properties of minute fields convert them to seconds by
/// multiplying by 60, so 30 minutes reads as 1800, while per-second costs and counts pass through
/// unchanged.
/// </summary>
public class TimerValues : DataValues
{
    public const string ResourcesDataFile = "Data/TimerValuesDatabase";

    // Set Timers in Minutes
    [UnityEngine.SerializeField]
    private int m_firstTimeOfferTimeMinutes;

    [UnityEngine.SerializeField]
    private int m_freeChestCooldownTimeMinutes;

    [UnityEngine.SerializeField]
    private float m_reviveSkipCostPerSecond;

    [UnityEngine.SerializeField]
    private int m_iviWheelActivatedTimeMinutes;

    [UnityEngine.SerializeField]
    private float m_aiRaidSkipCostPerSecond;

    [UnityEngine.SerializeField]
    private int m_pvpEnergyRefillMinutes;

    [UnityEngine.SerializeField]
    private float m_trapRechargeCostPerSecond;

    [UnityEngine.SerializeField]
    private int m_offerPopupsPerSession;

    [UnityEngine.SerializeField]
    private int m_iviWheelGemCost;

    /// <summary>
    /// Unlike the other minute fields, this one is exposed in minutes, unconverted, by
    /// IviWheelFreeSpinTimerMins.
    /// </summary>
    [UnityEngine.SerializeField]
    private float m_iviWheelFreeSpinTimerMins;

    [UnityEngine.SerializeField]
    private int m_iviWheelMaximumTimeMinutes;

    /// <summary>
    /// Minute values above 35,791,394 exceed the int range when multiplied by 60.
    /// </summary>
    public int FirstTimeOfferSeconds { get { return m_firstTimeOfferTimeMinutes * 60; } }
    public int FreeChestSeconds { get { return m_freeChestCooldownTimeMinutes * 60; } }
    public float ReviveSkipCostPerSecond { get { return m_reviveSkipCostPerSecond; } }
    public int IVIWheelSeconds { get { return m_iviWheelActivatedTimeMinutes * 60; } }
    public int IVIWheelMaximumSeconds { get { return m_iviWheelMaximumTimeMinutes * 60; } }
    public float AIRaidSkipCostPerSecond { get { return m_aiRaidSkipCostPerSecond; } }
    public int EnergyRefillSeconds { get { return m_pvpEnergyRefillMinutes * 60; } }
    public int OfferPopupsPerSession { get { return m_offerPopupsPerSession; } }
    public float TrapRechargeCostPerSecond { get { return m_trapRechargeCostPerSecond; } }
    public int IviWheelGemCost { get { return m_iviWheelGemCost; } }
    public float IviWheelFreeSpinTimerMins { get { return m_iviWheelFreeSpinTimerMins; } }
}
