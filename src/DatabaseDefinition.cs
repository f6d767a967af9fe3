/*
 * Base for serializable database entries; each subclass supplies its string ID.
 */
using UnityEngine;

[System.Serializable]
public abstract class DatabaseDefinition
{
    public abstract string ID { get; }
}
