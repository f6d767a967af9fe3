/*
 * Serializable audio definition, identified by its character ID, that holds clip groups keyed by
 * CollectionAudioKey, each of which can also carry an SFX redirect key. GetClipGroup scans the
 * list in order and returns the first group whose Key matches, or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CollectionAudioDefinition : DatabaseDefinition
{
	[Serializable]
	public class CollectionClipGroup : AudioDatabase.AudioClipGroup<CollectionAudioKey>
	{
		public SFXAudioKey RedirectSoundKey;
	}

	[SerializeField]
	private string m_characterID;

	[SerializeField]
	private List<CollectionClipGroup> m_sounds;

	public override string ID => m_characterID;

	public List<CollectionClipGroup> Sounds => m_sounds;

	/// <summary>
	/// The given list is stored by reference, not copied.
	/// </summary>
	public void Initialize(string id, List<CollectionClipGroup> group)
	{
		m_characterID = id;
		m_sounds = group;
	}

	public CollectionClipGroup GetClipGroup(CollectionAudioKey type)
	{
		for (int i = 0; i < m_sounds.Count; i++)
		{
			if (m_sounds[i].Key == type)
			{
				return m_sounds[i];
			}
		}
		return null;
	}
}
