/*
 * Sorts the definitions in place with SortBy, which subclasses override; the default warns and
 * treats all pairs as equal.
 */
using System;
using UnityEngine;

public abstract class SerializableDatabase<T> : Database<T> where T : DatabaseDefinition, new()
{
	public void Sort()
	{
		m_definitions.Sort(SortBy);
	}

	protected virtual int SortBy(T a, T b)
	{
		Debug.LogWarning("You tried to sort a list that doesn't have a sort method implemented.");
		return 0;
	}
}
