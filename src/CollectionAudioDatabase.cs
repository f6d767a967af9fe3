/*
 * Looks up a clip group by definition string ID and audio key. It returns null when no definition
 * matches the ID or the definition has no group for that key.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CollectionAudioDatabase", menuName = "DKC/Database/CollectionAudioDatabase")]
public class CollectionAudioDatabase : SerializableDatabase<CollectionAudioDefinition>
{
	public const string ResourcesDataFile = "Data/CollectionAudioDatabase";

	public CollectionAudioDefinition.CollectionClipGroup Find(string key, CollectionAudioKey type)
	{
		CollectionAudioDefinition definitionByStringId = GetDefinitionByStringId(key, true);
		if (definitionByStringId == null)
		{
			return null;
		}
		return definitionByStringId.GetClipGroup(type);
	}
}
