using UnityEngine;

/// <summary>
/// Base Database class. All database types you create should inherit from this
/// </summary>
/// 
public abstract class AbstractDatabase : ScriptableObject
{
}
