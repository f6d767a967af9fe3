using System;
using UnityEngine;

[CreateAssetMenu(fileName = "OfferVisualCollection", menuName = "DKC/Database/OfferVisualCollection")]
public class OfferVisualCollection : SerializableDatabase<OfferVisualDefinition>
{
	// Data file path
	public const string ResourcesDataFile = "Data/OfferVisualCollection";

    /// <summary>
	/// Static match check on string key search.
	/// </summary>
	/// <param name="def"></param>
	/// <param name="id"></param>
	/// <returns></returns>
	static bool MatchID(OfferVisualDefinition def, string id)
	{
		return def.ID == id;
	}

	/// <summary>
	/// Linear search returning the first match, or null when no ID matches.
	/// </summary>
	public OfferVisualDefinition FindVisualDefinition(string id)
	{
		for (int i = 0; i < m_definitions.Count; ++i)
		{
			if (m_definitions[i].ID == id)
			{
				return m_definitions[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Sort the entries in the list.
	/// </summary>
	protected override int SortBy(OfferVisualDefinition objectA, OfferVisualDefinition objectB)
	{
		/// cast the objects to the full type, instead of the interface
		OfferVisualDefinition realObjectA = objectA as OfferVisualDefinition;
		OfferVisualDefinition realObjectB = objectB as OfferVisualDefinition;
		// Sorts alphabetically by ID; a null ID throws here.
		return realObjectA.ID.CompareTo(realObjectB.ID);
	}

}
