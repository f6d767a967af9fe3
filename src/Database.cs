using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A data asset holding a list of definitions, looked up by index or by their string ID.
/// </summary>
public abstract class Database<T> : ScriptableObject where T : DatabaseDefinition
{
	[SerializeField]
	protected List<T> m_definitions = new List<T>();

	public int Count
	{
		get { return m_definitions.Count; }
	}

	public List<T> Definitions
	{
		get { return m_definitions; }
	}

	public T this[int index]
	{
		get { return m_definitions[index]; }
	}

	public T GetDefinitionByIndex(int index)
	{
		return index >= 0 && index < m_definitions.Count ? m_definitions[index] : null;
	}

	/// <summary>
	/// Returns null when no definition has the ID; logWhenMissing also reports it.
	/// </summary>
	public T GetDefinitionByStringId(string id, bool logWhenMissing = true)
	{
		for (int i = 0; i < m_definitions.Count; ++i)
		{
			if (m_definitions[i] != null && m_definitions[i].ID == id)
			{
				return m_definitions[i];
			}
		}

		if (logWhenMissing)
		{
			Debug.LogWarning(string.Format("{0} has no definition with ID {1}", GetType().Name, id));
		}
		return null;
	}
}
