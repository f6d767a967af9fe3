using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the chest definitions and makes chests from them by ID; the chest look per type comes
/// from the ChestVisualsDatabase on this object or its children.
/// </summary>
public class ChestManager : MonoBehaviour, IDataLoadable
{
	private ChestDatabase m_database;
	private ChestVisualsDatabase m_visuals;

	public ChestVisualsDatabase Visuals
	{
		get { return m_visuals; }
	}

	/// <summary>
	/// A new chest for every definition, in database order.
	/// </summary>
	public List<Chest> AllChests
	{
		get
		{
			List<Chest> chests = new List<Chest>(m_database.Count);
			for (int i = 0; i < m_database.Count; ++i)
			{
				chests.Add(new Chest(m_database[i]));
			}
			return chests;
		}
	}

	void Awake()
	{
		m_visuals = GetComponentInChildren<ChestVisualsDatabase>();
	}

	public void LoadData(IDataLoader loader)
	{
		loader.Load(ChestDatabase.ResourcesDataFile, ref m_database);
	}

	/// <summary>
	/// Null, with a logged warning, when no definition has the ID.
	/// </summary>
	public ChestDefinition GetChestDefinition(string chestId)
	{
		return m_database.GetDefinitionByStringId(chestId);
	}

	/// <summary>
	/// A new, empty chest of the definition with the ID; its contents are rolled when it is
	/// obtained. Null when the ID is unknown.
	/// </summary>
	public Chest MakeChest(string chestId)
	{
		ChestDefinition definition = GetChestDefinition(chestId);
		if (definition == null)
		{
			return null;
		}
		return new Chest(definition);
	}
}
