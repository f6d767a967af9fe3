/*
 * One credits entry: a name, which also serves as its ID, and a Type flag, with CSVMappings naming
 * both serialized fields.
 */
using UnityEngine;
using System;


[Serializable]
public class CreditsDefinition : DatabaseDefinition
{
    /// <summary>
    /// Each value is a distinct bit, so values can be combined as flags, with NONE as zero.
    /// </summary>
    public enum Type : uint
    {
        NONE = 0,
        Name = 1u << 0,
        Title = 1u << 1,
        Space = 1u << 2,
        Copyright = 1u << 3
    }

    [SerializeField] private string m_name;
    [SerializeField] private Type m_type;

    public override string ID
    {
        get { return m_name; }
    }

    public string CreditsName
    {
        get { return m_name; }
    }

    public Type CreditsType
    {
        get { return m_type; }
    }

    public static string[] CSVMappings = 
    {
        "m_name",
        "m_type"
    };

}
