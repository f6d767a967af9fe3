using UnityEngine;

/// <summary>
/// Loads data assets from the Resources folder.
/// </summary>
public class ResourceDataLoader : IDataLoader
{
	public T Load<T>(string path) where T : Object
	{
		T asset = Resources.Load<T>(path);
		if (asset == null)
		{
			Debug.LogError("Missing data asset: " + path);
		}
		return asset;
	}

	public bool Load<T>(string path, ref T asset) where T : Object
	{
		asset = Load<T>(path);
		return asset != null;
	}
}
