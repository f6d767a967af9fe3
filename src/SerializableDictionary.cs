using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary the engine can serialize: its entries are kept as parallel key and value lists
/// while serialized, and rebuilt into the dictionary after loading.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
	[SerializeField]
	private List<TKey> m_keys = new List<TKey>();

	[SerializeField]
	private List<TValue> m_values = new List<TValue>();

	public void OnBeforeSerialize()
	{
		m_keys.Clear();
		m_values.Clear();
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			m_keys.Add(pair.Key);
			m_values.Add(pair.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		Clear();
		for (int i = 0; i < Math.Min(m_keys.Count, m_values.Count); i++)
		{
			this[m_keys[i]] = m_values[i];
		}
	}
}
