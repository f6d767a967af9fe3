/*
 * Holds one set of present spawning timings as floats: Min/Max pairs for the first spawn, the
 * later spawns and the lifetime, each for basic and Ivi presents. It also holds a basic location
 * maximum and an Ivi post-watch spawn delay. Every getter returns its stored field as is.
 */
using UnityEngine;

[System.Serializable]
public class PresentSpawningDefinition : DatabaseDefinition
{
    /// <summary>
    /// There are fourteen names, in the same order as the fields below, one for each getter. They
    /// are plain strings, so renaming a field without changing its entry here is not caught by the
    /// compiler.
    /// </summary>
    public static string[] CSVMappings = new [] {"m_basicPresentFirstSpawnTimeMin",
                                                  "m_basicPresentFirstSpawnTimeMax",
                                                  "m_basicPresentSpawnTimeMin",
                                                  "m_basicPresentSpawnTimeMax",
                                                  "m_basicPresentLocationMaximum",
                                                  "m_basicPresentLifetimeMin",
                                                  "m_basicPresentLifetimeMax",
                                                  "m_iviPresentFirstSpawnTimeMin",
                                                  "m_iviPresentFirstSpawnTimeMax",
                                                  "m_iviPresentSpawnTimeMin",
                                                  "m_iviPresentSpawnTimeMax",
                                                  "m_iviPresentLifetimeMin",
                                                  "m_iviPresentLifetimeMax",
                                                  "m_iviPresentPostWatchSpawnDelay"};

    /// <summary>
    /// Nothing in this class compares a Min with its Max, so a pair where Min exceeds Max is
    /// returned as stored.
    /// </summary>
    [SerializeField] private float m_basicPresentFirstSpawnTimeMin;
    [SerializeField] private float m_basicPresentFirstSpawnTimeMax;
    [SerializeField] private float m_basicPresentSpawnTimeMin;
    [SerializeField] private float m_basicPresentSpawnTimeMax;
    [SerializeField] private float m_basicPresentLocationMaximum;
    [SerializeField] private float m_basicPresentLifetimeMin;
    [SerializeField] private float m_basicPresentLifetimeMax;
    [SerializeField] private float m_iviPresentFirstSpawnTimeMin;
    [SerializeField] private float m_iviPresentFirstSpawnTimeMax;
    [SerializeField] private float m_iviPresentSpawnTimeMin;
    [SerializeField] private float m_iviPresentSpawnTimeMax;
    [SerializeField] private float m_iviPresentLifetimeMin;
    [SerializeField] private float m_iviPresentLifetimeMax;
    [SerializeField] private float m_iviPresentPostWatchSpawnDelay;

    /// <summary>
    /// The ID is a constant, so every instance reports the same ID, and a collection holding two of
    /// them has duplicate IDs. PresentSpawningDatabase reads only its first entry.
    /// </summary>
    public override string ID
    {
        get { return "PresentSpawningDefinition"; }
    }

    /// <summary>
    /// Values come back unchanged: a first spawn range of 5 and 10 returns 5 here and 10 from the
    /// Max getter.
    /// </summary>
    public float BasicPresentFirstSpawnTimeMin
    {
        get { return m_basicPresentFirstSpawnTimeMin; }
    }

    public float BasicPresentFirstSpawnTimeMax
    {
        get { return m_basicPresentFirstSpawnTimeMax; }
    }

    public float BasicPresentSpawnTimeMin
    {
        get { return m_basicPresentSpawnTimeMin; }
    }

    public float BasicPresentSpawnTimeMax
    {
        get { return m_basicPresentSpawnTimeMax; }
    }

    /// <summary>
    /// Although it reads like a count, this is stored and returned as a float.
    /// </summary>
    public float BasicPresentLocationMaximum
    {
        get { return m_basicPresentLocationMaximum; }
    }

    public float BasicPresentLifetimeMin
    {
        get { return m_basicPresentLifetimeMin; }
    }

    public float BasicPresentLifetimeMax
    {
        get { return m_basicPresentLifetimeMax; }
    }

    /// <summary>
    /// The Ivi getters mirror the basic ones, each returning its own field.
    /// </summary>
    public float IviPresentFirstSpawnTimeMin
    {
        get { return m_iviPresentFirstSpawnTimeMin; }
    }

    public float IviPresentFirstSpawnTimeMax
    {
        get { return m_iviPresentFirstSpawnTimeMax; }
    }

    public float IviPresentSpawnTimeMin
    {
        get { return m_iviPresentSpawnTimeMin; }
    }

    public float IviPresentSpawnTimeMax
    {
        get { return m_iviPresentSpawnTimeMax; }
    }

    public float IviPresentLifetimeMin
    {
        get { return m_iviPresentLifetimeMin; }
    }

    public float IviPresentLifetimeMax
    {
        get { return m_iviPresentLifetimeMax; }
    }

    /// <summary>
    /// This delay has no basic counterpart, and it is returned as stored like the others.
    /// </summary>
    public float IviPresentPostWatchSpawnDelay
    {
        get { return m_iviPresentPostWatchSpawnDelay; }
    }
}
