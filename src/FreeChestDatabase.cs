using UnityEngine;

/// <summary>
/// The database that stores all information for chests. Currently it stores:
/// 
///   - The chest id
///   - The weighting
/// </summary>
public class FreeChestDatabase : SerializableDatabase<FreeChestDefinition>
{
	#region Constants
	/// <summary>
	/// The chest data file.
	/// </summary>
	public const string ResourcesDataFile = "Data/FreeChestDatabase";
	#endregion
}
