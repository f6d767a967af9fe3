/*
 * Database asset of PetDefinition entries, which can be created from the Unity asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PetDatabase", menuName = "Dojo/Database/PetDatabase")]
public class PetDatabase : SerializableDatabase<PetDefinition>
{
	// Data file path
	public const string ResourcesDataFile = "Data/PetDatabase";
}
