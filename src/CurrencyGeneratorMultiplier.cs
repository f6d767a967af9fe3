using Clicker.Core;

/// <summary>
/// A factor on gold value or production speed that holds between two timestamps (seconds since the
/// Unix epoch). Type carries the multiplier's kind together with its app state bits (OnlyOnline or
/// OnlyOffline), so a filter such as AllOnline leaves out a multiplier that only counts offline.
/// </summary>
public class CurrencyGeneratorMultiplier
{
    private readonly MultiplierTypes m_type;
    private readonly double m_value;
    private readonly double m_startTime;
    private readonly double m_endTime;

    public CurrencyGeneratorMultiplier(MultiplierTypes type, MultiplierAppState appState, double value, double startTime, double endTime)
    {
        // MultiplierAppState uses the same bits as OnlyOffline and OnlyOnline.
        m_type = type | (MultiplierTypes)appState;
        m_value = value;
        m_startTime = startTime;
        m_endTime = endTime;
    }

    public MultiplierTypes Type
    {
        get { return m_type; }
    }

    public double StartTime
    {
        get { return m_startTime; }
    }

    public double EndTime
    {
        get { return m_endTime; }
    }

    /// <summary>
    /// The factor at the given timestamp: the multiplier's value from StartTime up to EndTime, and
    /// 1 (no effect) outside that range.
    /// </summary>
    public double GetValue(double timestamp)
    {
        return IsActiveAt(timestamp) ? m_value : 1.0;
    }

    public bool IsDone()
    {
        return IsDone(DKCTime.UtcNowTimestamp);
    }

    public bool IsDone(double timestamp)
    {
        return timestamp >= m_endTime;
    }

    internal bool IsActiveAt(double timestamp)
    {
        return timestamp >= m_startTime && timestamp < m_endTime;
    }

    /// <summary>
    /// True when every bit of Type is allowed by the filter. A multiplier of type Wheel matches
    /// AllOnline and AllOffline; one of type Spell with OnlyOffline matches AllOffline only.
    /// </summary>
    internal bool Matches(MultiplierTypes filter)
    {
        return (m_type & filter) == m_type;
    }
}
