/*
 * Provides one shared clock: the constructor registers the instance as the static singleton, and
 * UtcNow and its timestamp are cached at construction and again every frame in Update, so code
 * reading them within one frame sees the same moment.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class TimeManager : MonoBehaviour
{
    static TimeManager s_instance = null;

    DateTime m_utcNow;
    double m_utcNowTimestamp;

    // Properties ---------------------------------------------------------------------------------
    public static TimeManager Instance { get { return s_instance; } }
    public DateTime UtcNow { get { return m_utcNow; } }
    public double UtcNowTimestamp { get { return m_utcNowTimestamp; } }

    // Constructors -------------------------------------------------------------------------------
    protected TimeManager()
    {
        s_instance = this;
        CacheTime();
    }

    // Methods ------------------------------------------------------------------------------------
    private void Update()
    {
        CacheTime();
    }

    public void CacheTime()
    {
        m_utcNow = DateTime.UtcNow;
        m_utcNowTimestamp = DKCTime.ToTimestamp(m_utcNow);
    }
}
