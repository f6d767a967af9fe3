using System;
using System.Collections.Generic;
using Clicker.Core;

/// <summary>
/// The timed multipliers on one scope (all generators, one location or one room). Their factors
/// multiply together. Every change is reported through
/// CurrencyGeneratorManager.NotifyMultipliersHaveChanged, so displays of output and speed refresh.
/// </summary>
public class MultiplierCollection
{
    private readonly List<CurrencyGeneratorMultiplier> m_timedMultipliers = new List<CurrencyGeneratorMultiplier>();

    public List<CurrencyGeneratorMultiplier> TimedMultipliers
    {
        get { return m_timedMultipliers; }
    }

    /// <summary>
    /// Adds a multiplier from startTime to endTime. DateTime.MinValue to DateTime.MaxValue makes it
    /// permanent.
    /// </summary>
    public CurrencyGeneratorMultiplier AddTimed(MultiplierTypes type, MultiplierAppState appState, double value, DateTime startTime, DateTime endTime)
    {
        return Add(new CurrencyGeneratorMultiplier(type, appState, value, ToTimestamp(startTime), ToTimestamp(endTime)));
    }

    /// <summary>
    /// Adds a multiplier lasting durationSeconds from startTime. A start in the past shortens what
    /// is left of it.
    /// </summary>
    public CurrencyGeneratorMultiplier AddTimed(MultiplierTypes type, MultiplierAppState appState, double value, DateTime startTime, double durationSeconds)
    {
        double startTimestamp = ToTimestamp(startTime);
        return Add(new CurrencyGeneratorMultiplier(type, appState, value, startTimestamp, startTimestamp + durationSeconds));
    }

    /// <summary>
    /// Product of the factors, at the timestamp, of the multipliers the filter allows; 1 when none
    /// applies.
    /// </summary>
    public double GetMultiplier(double timestamp, MultiplierTypes typesAllowed)
    {
        double multiplier = 1.0;
        for (int i = 0; i < m_timedMultipliers.Count; ++i)
        {
            CurrencyGeneratorMultiplier timedMultiplier = m_timedMultipliers[i];
            if (timedMultiplier.Matches(typesAllowed))
            {
                multiplier *= timedMultiplier.GetValue(timestamp);
            }
        }

        return multiplier;
    }

    public void Remove(CurrencyGeneratorMultiplier multiplier)
    {
        if (m_timedMultipliers.Remove(multiplier))
        {
            NotifyChanged();
        }
    }

    /// <summary>
    /// Removes the multipliers the filter allows that have ended by the timestamp.
    /// </summary>
    public void ClearFinishedMultipliers(double timestamp, MultiplierTypes multiplierFilter)
    {
        int removed = m_timedMultipliers.RemoveAll(multiplier => multiplier.Matches(multiplierFilter) && multiplier.IsDone(timestamp));
        if (removed > 0)
        {
            NotifyChanged();
        }
    }

    /// <summary>
    /// Adds to changes every start or end, strictly between after and before, of a multiplier the
    /// filter allows: the moments at which GetMultiplier can change value.
    /// </summary>
    internal void CollectChanges(double after, double before, MultiplierTypes typesAllowed, List<double> changes)
    {
        for (int i = 0; i < m_timedMultipliers.Count; ++i)
        {
            CurrencyGeneratorMultiplier multiplier = m_timedMultipliers[i];
            if (!multiplier.Matches(typesAllowed))
            {
                continue;
            }

            if (multiplier.StartTime > after && multiplier.StartTime < before)
            {
                changes.Add(multiplier.StartTime);
            }

            if (multiplier.EndTime > after && multiplier.EndTime < before)
            {
                changes.Add(multiplier.EndTime);
            }
        }
    }

    /// <summary>
    /// Seconds since the Unix epoch with the fraction kept, so that a multiplier ends with the
    /// timer that made it (DKCTime.ToTimestamp drops the fraction). A local time is taken to UTC.
    /// </summary>
    private static double ToTimestamp(DateTime time)
    {
        return ((time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time) - DKCTime.UnixEpoch).TotalSeconds;
    }

    private CurrencyGeneratorMultiplier Add(CurrencyGeneratorMultiplier multiplier)
    {
        m_timedMultipliers.Add(multiplier);
        NotifyChanged();
        return multiplier;
    }

    private static void NotifyChanged()
    {
        CurrencyGeneratorManager manager = CurrencyGeneratorManager.Instance;
        if (manager != null)
        {
            manager.NotifyMultipliersHaveChanged();
        }
    }
}
