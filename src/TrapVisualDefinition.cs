/*
 * Serializable visual tuning for a trap: zone and trigger offsets, editable through properties,
 * plus attack and poke sound keys.
 */
using System;
using UnityEngine;

[Serializable]
public class TrapVisualDefinition : ACollectableVisualDefinition
{
	[SerializeField]
	private float m_trapZoneMin;

	[SerializeField]
	private float m_trapZoneMax;

	/// <summary>
	/// Trap.Update adds these offsets to the trap's RoomPosition; a raider in the same room
	/// triggers when its position is above the min sum and at most the max sum.
	/// </summary>
	[SerializeField]
	private float m_trapTriggerMin;

	[SerializeField]
	private float m_trapTriggerMax;

	[SerializeField]
	private SFXAudioKey m_attackSound;

	[SerializeField]
	private SFXAudioKey m_pokeSound;

	public float TrapZoneMin
	{
		get
		{
			return m_trapZoneMin;
		}
		set
		{
			m_trapZoneMin = value;
		}
	}

	public float TrapZoneMax
	{
		get
		{
			return m_trapZoneMax;
		}
		set
		{
			m_trapZoneMax = value;
		}
	}

	public float TrapTriggerMin
	{
		get
		{
			return m_trapTriggerMin;
		}
		set
		{
			m_trapTriggerMin = value;
		}
	}

	public float TrapTriggerMax
	{
		get
		{
			return m_trapTriggerMax;
		}
		set
		{
			m_trapTriggerMax = value;
		}
	}

	public SFXAudioKey AttackSound => m_attackSound;

	public SFXAudioKey PokeSound => m_pokeSound;
}
