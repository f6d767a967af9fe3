/*
 * Holds the serialized PVP rows that map a leaderboard tier to an event chest, along with their
 * database path. ChestVisualsDatabase looks up chest sprites and colours by chest type from a
 * serialized list, falling back to that list's last entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MelriLor;

[Serializable]
public class PVPChestDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_leaderboard_tier;
	[SerializeField]
	private string m_eventChest;

	public override string ID
	{
		// The tier string itself serves as the ID.
		get { return m_leaderboard_tier; }
	}

	public int LeaderboardTier
	{
		// Parsed again on every read; a non-numeric tier throws FormatException.
		get { return Int32.Parse(m_leaderboard_tier); }
	}

	public string EventChestID
	{
		get { return m_eventChest; }
	}
}

public class ChestVisualsDatabase : MonoBehaviour
{

	[SerializeField]
	List<ChestSpriteDefinition> m_chestSprites;

	[Serializable]
	protected struct ChestSpriteDefinition
	{
		public ChestType m_chestType;
		public Sprite m_closedSprite;
		public Sprite m_openSprite;
		public Sprite m_smallSprite;
		public Color m_colour;
	}

	/// <summary>
	/// A linear scan returns the first match. An unknown type falls back to the last entry, and an
	/// empty list throws ArgumentOutOfRangeException.
	/// </summary>
	private ChestSpriteDefinition GetChestForType(ChestType type)
	{
		for (int i = 0; i < m_chestSprites.Count; i++)
		{
			if (m_chestSprites[i].m_chestType == type)
				return m_chestSprites[i];
		}

		return m_chestSprites[m_chestSprites.Count - 1];
	}

	public Sprite GetClosedSpriteForChestType(ChestType type)
	{
		Sprite sprite = GetChestForType(type).m_closedSprite;
		return sprite;
	}

	public Sprite GetOpenSpriteForChestType(ChestType type)
	{
		Sprite sprite = GetChestForType(type).m_openSprite;
		return sprite;
	}

	public Sprite GetSmallSpriteForChestType(ChestType type)
	{
		Sprite sprite = GetChestForType(type).m_smallSprite;
		return sprite;
	}

	public Color GetColourForChestType(ChestType type)
	{
		Color colour = GetChestForType(type).m_colour;
		return colour;
	}
}

public class PVPChestDatabase : SerializableDatabase<PVPChestDefinition>
{
	public const string ResourcesDataFile = "Data/PVPChestDatabase";
}
