using UnityEngine;

/// <summary>
/// Interface to define a collection of managers within a group or register
/// </summary>
public interface IManagerCollection
{
	/// <summary>
	/// Constrained typed call to create instance of given typed object (inherited from unity object) if present in symantec type
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <returns>typed object instance or null</returns>
	T GetManager<T>() where T : MonoBehaviour;
}
