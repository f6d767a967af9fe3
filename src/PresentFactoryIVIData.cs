/*
 * Asset listing spell IDs whose IVI presents may only spawn once a given raid area is available;
 * PresentFactory.MeetsSpellConditions reads this list.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using IVIPresentSpellCondition = PresentFactoryIVIData.IVISpellCondition;

[System.Serializable]
public class PresentFactoryIVIData : ScriptableObject
{
	public List<IVIPresentSpellCondition> Conditions
	{
		get
		{
			return m_conditions;
		}
	}

	/// <summary>
	/// Each value names the game area that must be available: PvERaids for AuditRaidsUnlocked and
	/// PvPRaids for PVPUnlocked.
	/// </summary>
	public enum Condition
	{
		AuditRaidsUnlocked,
		PVPUnlocked
	}

	[System.Serializable]
	public struct IVISpellCondition
	{
		public string SpellID;

		public Condition SpellCondition;
	}

	[SerializeField]
	List<IVIPresentSpellCondition> m_conditions;
}
