/*
 * Serialized data for one trap level: the cost of the next level for each rarity tier, and
 * multipliers for spell damage range, spell health, recharge time and power level. The ID string
 * holds the level number as text.
 */
using UnityEngine;
using System;

[Serializable]
public class TrapLevelDefinition : DatabaseDefinition
{
	[SerializeField] private string m_trapLevel;
	[SerializeField] private int m_nextLevelCostCommon;
	[SerializeField] private int m_nextLevelCostRare;
	[SerializeField] private int m_nextLevelCostEpic;
	[SerializeField] private float m_spellDamageMinMultiplier;
	[SerializeField] private float m_spellDamageMaxMultiplier;
	[SerializeField] private float m_spellHealthMultipler;
	[SerializeField] private float m_rechargeTimePerChargeMultiplier;
	[SerializeField] private float m_powerLevelMultiplier;

	public override string ID
	{
		get { return m_trapLevel; }
	}

	/// <summary>
	/// Parses the ID on every read with Int32.Parse, so an ID that is not a plain integer throws a
	/// FormatException.
	/// </summary>
	public int Level
	{
		get { return Int32.Parse(m_trapLevel); }
	}

	public int NextLevelCostCommon
	{
		get { return m_nextLevelCostCommon; }
	}

	public int NextLevelCostRare
	{
		get { return m_nextLevelCostRare; }
	}

	public int NextLevelCostEpic
	{
		get { return m_nextLevelCostEpic; }
	}

	public float SpellDamageMinMultiplier
	{
		get { return m_spellDamageMinMultiplier; }
	}

	public float SpellDamageMaxMultiplier
	{
		get { return m_spellDamageMaxMultiplier; }
	}

	public float SpellHealthMultipler
	{
		get { return m_spellHealthMultipler; }
	}

	public float RechargeTimePerChargeMultiplier
	{
		get { return m_rechargeTimePerChargeMultiplier; }
	}

	public float PowerLevelMultiplier
	{
		get { return m_powerLevelMultiplier; }
	}
}
