/*
 * Serializable daily login definition holding an ID, a cycle type and an array of chest IDs, one
 * per day, all exposed read-only.
 */
using System;
using UnityEngine;
using Clicker.Core;

[System.Serializable]
public class DailyLoginDefinition : DatabaseDefinition
{
    /// <summary>
    /// Lists the serialized field names used as CSV column mappings for this definition.
    /// </summary>
    public static string[] CSVMappings = { "m_loginId", "m_cycleType", "m_chestIdDay|" };

    #region Fields
    [SerializeField]
    string m_loginId;

    [SerializeField]
    string m_cycleType;

    [SerializeField]
    string[] m_chestIdDay;

    #endregion

    #region Properties

    public override string ID { get { return m_loginId; } }

    public string CycleType { get { return m_cycleType; } }
    
    /// <summary>
    /// Returns the stored array itself, so changes made through it alter this definition.
    /// </summary>
    public string[] Rewards { get { return m_chestIdDay; } }
  
    #endregion

}
