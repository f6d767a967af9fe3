using UnityEngine;

/// <summary>
/// Visuals of each monster (prefab, projectile, spell icon, sounds), keyed by monster id.
/// </summary>
[CreateAssetMenu(fileName = "CharacterVisualDatabase", menuName = "DKC/Database/CharacterVisualDatabase")]
public class CharacterVisualDatabase : SerializableDatabase<CharacterVisualDefinition>
{
    public const string ResourcesDataFile = "Data/CharacterVisualDatabase";
}
