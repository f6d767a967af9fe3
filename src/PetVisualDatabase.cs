/*
 * Editor-created asset listing pet visual definitions, found by its ResourcesDataFile path.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PetVisualDatabase", menuName = "Dojo/Database/PetVisualDatabase")]
public class PetVisualDatabase : SerializableDatabase<PetVisualDefinition>
{
    public const string ResourcesDataFile = "Data/PetVisualDatabase";
}
