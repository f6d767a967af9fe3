/*
 * Serializable table rows for trap charges, retrigger times and unlocks, each keyed by its trap ID
 * through the ID override. Charge and retrigger rows keep one list of values each and declare
 * CSVMappings, which pair mapping entries with field names.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TrapChargeDefinition : DatabaseDefinition
{
    public override string ID => m_trapId;
    public List<int> ChargeAmounts => m_chargeCountLevel;

    /// <summary>
    /// Only the list field's entry ends in a pipe, unlike the ID entry; new list columns would
    /// follow the same form.
    /// </summary>
    [NonSerialized]
    public static string[] CSVMappings =
    {
        "m_trapId",
        "m_chargeCountLevel|",
    };

    [UnityEngine.SerializeField]
    private string m_trapId;
    [UnityEngine.SerializeField]
    private List<int> m_chargeCountLevel;
}
[Serializable]
public class TrapRetriggerDefinition : DatabaseDefinition
{
    public override string ID => m_trapId;
    public List<float> RetriggerTimes => m_retriggerTimeLevel;
    [NonSerialized]
    public static string[] CSVMappings =
    {
        "m_trapId",
        "m_retriggerTimeLevel|",
    };

    [UnityEngine.SerializeField]
    private string m_trapId;
    [UnityEngine.SerializeField]
    private List<float> m_retriggerTimeLevel;
}
/// <summary>
/// Unlike the other two rows, this one declares no CSVMappings.
/// </summary>
[Serializable]
public class TrapUnlockDefinition : DatabaseDefinition
{
    public override string ID => m_trapId;
    public string LocationId => m_locationUnlock;
    public int Weight => m_weight;
    public int FirstTimeWeight => m_firstTimeWeight;

    [UnityEngine.SerializeField]
    private string m_trapId;
    [UnityEngine.SerializeField]
    private string m_locationUnlock;
    [UnityEngine.SerializeField]
    private int m_weight;
    [UnityEngine.SerializeField]
    private int m_firstTimeWeight;
}
