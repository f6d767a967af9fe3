using UnityEngine;

/// <summary>
/// Interface to device object which loads a const string path into an requested UnityEngine.Object type. 
/// </summary>
/// <remarks>NB: Currently only supports asset in "resources" folder.</remarks>
public interface IDataLoader
{
	/// <summary>
	/// Reads the file and returns a pointer to object in memory
	/// </summary>
	/// <returns>The file.</returns>
	/// <param name="path">Path.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	T Load<T>(string path) where T : Object;

	/// <summary>
	/// Reads the file and loads the object to the given object T value
	/// </summary>
	/// <param name="path">file location as a string</param>
	/// <param name="asset">Asset.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	/// <returns>true or false depending on success</returns>
	bool Load<T>(string path, ref T asset) where T : Object;
}
