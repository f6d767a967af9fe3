/*
 * Summarises a profile's progress so two cloud saves can be ordered when they conflict.
 * PopulateValuesFromGame snapshots lifetime stats, wallets and the PCubed ID. ToDictionary and
 * PopulateFromData turn that snapshot into string values and back, and Compare ranks two snapshots
 * field by field. Each of these steps logs its values through CloudSaveLog.
 */
using System;
using System.Collections.Generic;
using MelriLor.CloudSave;
using MelriLor.Core.Storage;
using MelriLor.Core;

public class DKCCloudSaveIdentifier : ICloudSaveIdentifier
{
    /// <summary>
    /// Currency totals within 1.0 of each other compare as equal in DoubleCompare; the value is
    /// written as a float literal, but 1.0 is exact in both types.
    /// </summary>
    private const double DOUBLE_APPROX_THRESHOLD = 1.0f;

    private uint m_totalPrestiges;
    private double m_lifetimePrestigeCurrency;
    private uint m_totalArtifactsLevel;
    private UInt64 m_totalRoomUpgrades;
    private double m_lifetimeSoftCurrency;
    private UInt64 m_totalActions;
    private double m_currentSoftCurrency;
    private double m_currentPremiumCurrency;
    private double m_totalSeconds;

    /// <summary>
    /// -1 marks data saved without this field; Compare lets a non-zero ID beat a zero one.
    /// </summary>
    private long m_pcubedId;

    /// <summary>
    /// Stays MinValue until it is populated from the game or from data.
    /// </summary>
    private DateTime m_saveTimestamp = DateTime.MinValue;

    public double TotalSeconds
    {
        get { return m_totalSeconds; }
    }

    public double CurrentSoftCurrency
    {
        get { return m_currentSoftCurrency; }
    }

    public double CurrentPremiumCurrency
    {
        get { return m_currentPremiumCurrency; }
    }

    /// <summary>
    /// Reads from the lifetime stats manager, the artifact manager and the profile wallets, so
    /// those must already exist.
    /// </summary>
    public void PopulateValuesFromGame()
    {
        LifetimeStats lifetimeStats = ManagerCollection.Get<LifetimeStats>();
        m_totalPrestiges = lifetimeStats.LifetimePrestiges;
        m_lifetimePrestigeCurrency = lifetimeStats.LifetimePrestigeCurrency;

        m_totalArtifactsLevel = ManagerCollection.Get<ArtifactManager>().TotalArtifactsLevel();
        m_totalRoomUpgrades = lifetimeStats.LifetimeRoomUpgrades;

        m_lifetimeSoftCurrency = lifetimeStats.LifetimeSoftCurrency;

        m_totalActions = lifetimeStats.LifetimeActions;

        m_currentSoftCurrency = Profile.Instance.GetWallet(Currency.SoftCurrency).Value;
        m_currentPremiumCurrency = Profile.Instance.GetWallet(Currency.PremiumCurrency).Value;

        m_totalSeconds = lifetimeStats.TotalSeconds;

        m_pcubedId = AppServer.PCubedLoginRequest.LoadPCubedId(AppServer.PCubedLoginRequest.PCubedIDSource.Any);

        // Local time, stored through ToBinary in ToDictionary so its Kind is kept.
        m_saveTimestamp = System.DateTime.Now;
    }

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dataValues = new Dictionary<string, object>();

        // All values are stored as strings, so readers convert them back with Convert, as
        // PopulateFromData does.
        dataValues["TotalPrestiges"] = m_totalPrestiges.ToString();
        dataValues["LifetimePrestigeCurrency"] = m_lifetimePrestigeCurrency.ToString(kDoubleFormat);
        dataValues["TotalArtifactsLevel"] = m_totalArtifactsLevel.ToString();
        dataValues["TotalRoomUpgrades"] = m_totalRoomUpgrades.ToString();
        dataValues["LifetimeSoftCurrency"] = m_lifetimeSoftCurrency.ToString(kDoubleFormat);
        dataValues["TotalPrestiges"] = m_totalPrestiges.ToString();
        dataValues["TotalActions"] = m_totalActions.ToString();

        dataValues["SoftCurrency"] = m_currentSoftCurrency.ToString(kDoubleFormat);
        dataValues["PremiumCurrency"] = m_currentPremiumCurrency.ToString(kDoubleFormat);

        dataValues["TotalSeconds"] = m_totalSeconds.ToString(kDoubleFormat);

        dataValues["Timestamp"] = m_saveTimestamp.ToBinary().ToString();

        dataValues["PCubedID"] = m_pcubedId.ToString();

        // Builds a one-line dump of [key: value] pairs for the cloud save log only.
        string toDictionaryContents = string.Empty;
        foreach (var kvp in dataValues)
        {
            toDictionaryContents += string.Format("[{0}: {1}], ", kvp.Key, kvp.Value);
        }

        CloudSaveLog.Log(string.Format("DKCCloudSaveIdentifier.ToDictionary dictionary contents: {0}", toDictionaryContents));

        return dataValues;
    }

    public void PopulateFromData(Dictionary<string, object> dataValues)
    {
        string populateFromDataContents = string.Empty;
        foreach (var kvp in dataValues)
        {
            populateFromDataContents += string.Format("[{0}: {1}], ", kvp.Key, kvp.Value);
        }

        CloudSaveLog.Log(string.Format("DKCCloudSaveIdentifier.PopulateFromData dictionary contents: {0}", populateFromDataContents));

        // Each key is optional: a missing key leaves the field at its current value, so a blank
        // identifier keeps zeros and MinValue for any absent fields.
        object value;
        if (dataValues.TryGetValue("TotalPrestiges", out value))
        {
            m_totalPrestiges = Convert.ToUInt32(value);
        }
        if (dataValues.TryGetValue("LifetimePrestigeCurrency", out value))
        {
            m_lifetimePrestigeCurrency = Convert.ToDouble(value);
        }
        if (dataValues.TryGetValue("TotalArtifactsLevel", out value))
        {
            m_totalArtifactsLevel = Convert.ToUInt32(value);
        }
        if (dataValues.TryGetValue("TotalRoomUpgrades", out value))
        {
            m_totalRoomUpgrades = Convert.ToUInt64(value);
        }
        if (dataValues.TryGetValue("LifetimeSoftCurrency", out value))
        {
            m_lifetimeSoftCurrency = Convert.ToDouble(value);
        }
        if (dataValues.TryGetValue("TotalActions", out value))
        {
            m_totalActions = Convert.ToUInt64(value);
        }

        if (dataValues.TryGetValue("SoftCurrency", out value))
        {
            m_currentSoftCurrency = Convert.ToDouble(value);
        }
        if (dataValues.TryGetValue("PremiumCurrency", out value))
        {
            m_currentPremiumCurrency = Convert.ToDouble(value);
        }

        if (dataValues.TryGetValue("TotalSeconds", out value))
        {
            m_totalSeconds = Convert.ToDouble(value);
        }
        if (dataValues.TryGetValue("Timestamp", out value))
        {
            // Timestamp holds the ToBinary value, so it is parsed as a long before conversion.
            m_saveTimestamp = DateTime.FromBinary(Convert.ToInt64(value));
        }

        // default pchubed id to -1 (not present) for backwards compat
        if (dataValues.TryGetValue("PCubedID", out value))
        {
            m_pcubedId = Convert.ToInt64(value);
        }
        else
        {
            // An absent PCubedID is reset to -1 rather than kept, so Compare skips the ID check
            // for such saves.
            m_pcubedId = -1L;
        }
    }

    /// <summary>
    /// Returns a positive value when this save shows more progress than other, a negative one when
    /// it shows less, and 0 when the checks cannot tell them apart.
    /// </summary>
    public int CompareTo(ICloudSaveIdentifier other)
    {
        DKCCloudSaveIdentifier otherDKCIdentifier = other as DKCCloudSaveIdentifier;

        return Compare(this, otherDKCIdentifier);
    }

    /// <summary>
    /// Checks fields in a fixed priority: prestiges, lifetime prestige currency within the
    /// threshold, artifact levels, room upgrades, actions, then whether a PCubed ID is present; the
    /// first difference decides. Lifetime soft currency is logged but never decides the result, and
    /// the current wallets are stored but not compared. Example: 5 prestiges against 4 returns 1
    /// whatever the other fields hold.
    /// </summary>
    static int Compare(DKCCloudSaveIdentifier first, DKCCloudSaveIdentifier second)
    {
        CloudSaveLog.Log(string.Format("DKCCloudSaveIdentifier.Compare: \n{0}\n{1}\n{2}\n{3}\n{4}\n{5}",
            CreateComparisonLogString("m_totalPrestiges", first.m_totalPrestiges, second.m_totalPrestiges),
            CreateComparisonLogString("m_lifetimePrestigeCurrency", first.m_lifetimePrestigeCurrency, second.m_lifetimePrestigeCurrency),
            CreateComparisonLogString("m_totalArtifactsLevel", first.m_totalArtifactsLevel, second.m_totalArtifactsLevel),
            CreateComparisonLogString("m_totalRoomUpgrades", first.m_totalRoomUpgrades, second.m_totalRoomUpgrades),
            CreateComparisonLogString("m_lifetimeSoftCurrency", first.m_lifetimeSoftCurrency, second.m_lifetimeSoftCurrency),
            CreateComparisonLogString("m_totalActions", first.m_totalActions, second.m_totalActions)));


        if (first.m_totalPrestiges > second.m_totalPrestiges)
        {
            return 1;
        }
        if (first.m_totalPrestiges < second.m_totalPrestiges)
        {
            return -1;
        }

        // Compared with tolerance so differences of up to 1.0 do not decide the order.
        int lifetimePrestigeCurrencyCompare = DoubleCompare(first.m_lifetimePrestigeCurrency, second.m_lifetimePrestigeCurrency);
        if (lifetimePrestigeCurrencyCompare != 0)
        {
            return lifetimePrestigeCurrencyCompare;
        }

        if (first.m_totalArtifactsLevel > second.m_totalArtifactsLevel)
        {
            return 1;
        }
        if (first.m_totalArtifactsLevel < second.m_totalArtifactsLevel)
        {
            return -1;
        }

        if (first.m_totalRoomUpgrades > second.m_totalRoomUpgrades)
        {
            return 1;
        }
        if (first.m_totalRoomUpgrades < second.m_totalRoomUpgrades)
        {
            return -1;
        }

        if (first.m_totalActions > second.m_totalActions)
        {
            return 1;
        }
        if (first.m_totalActions < second.m_totalActions)
        {
            return -1;
        }

        // dont compare the seconds as they can potentially change and both be equal

        if ((first.m_pcubedId != -1L) &&
            (second.m_pcubedId != -1L))
        {
            // An ID matters only when both saves carry the field: a non-zero ID beats zero, and
            // two non-zero or two zero IDs stay equal.
            if ((first.m_pcubedId != 0L) && (second.m_pcubedId == 0L))
            {
                return 1;
            }

            if ((second.m_pcubedId != 0L) && (first.m_pcubedId == 0L))
            {
                return -1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns 0 when the values are at most the threshold apart, otherwise the sign of a - b.
    /// Example: 100.4 vs 100.0 gives 0, 102.0 vs 100.0 gives 1 and 98.0 vs 100.0 gives -1. A NaN
    /// difference fails both sign checks and also returns 0.
    /// </summary>
    public static int DoubleCompare(double a, double b)
    {
        double diff = a - b;
        double thresh = DOUBLE_APPROX_THRESHOLD;

        var toDoubleLogString = string.Format("{0} vs {1}, Difference: {2}, Threshold: {3}",
            a.ToString("R") + " (" + a.ToString("N2") + ")",
            b.ToString("R") + " (" + b.ToString("N2") + ")",
            diff.ToString("R") + " (" + diff.ToString("R") + ")",
            thresh.ToString("R") + " (" + thresh.ToString("R") + ")");

        CloudSaveLog.Log("DKCCloudSaveIdentifier.DoubleCompare: " + toDoubleLogString);

        bool isResultLessThanThresholdMagnitude = Math.Abs(diff) <= thresh;
        if (isResultLessThanThresholdMagnitude == false)
        {
            if (diff > 0.0f)
            {
                return 1;
            }
            if (diff < 0.0f)
            {
                return -1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Doubles are logged with DoubleCompare's thresholded result, which writes its own log line as
    /// well; other values use their own CompareTo, so both arguments must be of the same type.
    /// </summary>
    static string CreateComparisonLogString(string variableName, IComparable first, IComparable second)
    {
        if (first is double)
        {
            return string.Format("{0}: {1} vs {2} == {3}",
                                 variableName,
                                 ((double)first).ToString("R") + " (" + ((double)first).ToString("R") + ")",
                                 ((double)second).ToString("R") + " (" + ((double)second).ToString("R") + ")",
                                 DoubleCompare((double)first, (double)second));
        }

        return string.Format("{0}: {1} vs {2} == {3}",
                             variableName,
                             first,
                             second,
                             first.CompareTo(second));
    }

    

    /// <summary>
    /// Human-readable dump of all fields except the timestamp and the PCubed ID.
    /// </summary>
    public override string ToString()
    {
        return "DKCCloudSaveIdentifier: " +
        "TotalPrestiges:" + m_totalPrestiges.ToString() + " " +
        "LifetimePrestigeCurrency:" + m_lifetimePrestigeCurrency.ToString(kDoubleFormat) + " " +
        "TotalArtifactsLevel:" + m_totalArtifactsLevel.ToString() + " " +
        "TotalRoomUpgrades:" + m_totalRoomUpgrades.ToString() + " " +
        "LifetimeSoftCurrency:" + m_lifetimeSoftCurrency.ToString(kDoubleFormat) + " " +
        "TotalPrestiges:" + m_totalPrestiges.ToString() + " " +
        "CurrentSoftCurrency:" + m_currentSoftCurrency.ToString(kDoubleFormat) + " " +
        "CurrentPremiumCurrency:" + m_currentPremiumCurrency.ToString(kDoubleFormat) + " " +
        "TotalSeconds:" + m_totalSeconds.ToString(kDoubleFormat) + " " +
        "TotalActions:" + m_totalActions.ToString();
    }

    /// <summary>
    /// Round-trip format, so doubles written as text can be parsed back to the same value.
    /// </summary>
    private const string kDoubleFormat = "R";
}
