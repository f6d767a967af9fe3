using UnityEngine;

/// <summary>
/// Interface to allow sourcing NUF cloning data from a generic object (not just a NUF script).
/// </summary>
public interface INUFCloneable
{
	/// <summary>
	/// Update clone data from the given original
	/// </summary>
	/// <param name="original">Original source game data</param>
	/// <param name="clone">Gameobject to clone</param>
	void UpdateClone(GameObject original, GameObject clone);
}
