using UnityEngine;

/// <summary>
/// Base Values class for all Value types
/// </summary>

public class DataValues : ScriptableObject
{
}
