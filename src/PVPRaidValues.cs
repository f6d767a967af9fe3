/*
 * Serialized tuning values for PvP raids: the raid time limit, a base tap damage, and send-next
 * cooldowns for raiders and for spell cards at the common, rare and epic tiers. ResourcesDataFile
 * names the data asset path.
 */
using UnityEngine;

public class PVPRaidValues : DataValues
{
	public const string ResourcesDataFile = "Data/PVPRaidValuesDatabase";

	[SerializeField] float m_pvpRaidTimeSeconds;

    [SerializeField] private int m_pvpBaseTapDamage;

	[SerializeField] float m_sendNextCooldownSecondsCommon;
	[SerializeField] float m_sendNextCooldownSecondsRare;
	[SerializeField] float m_sendNextCooldownSecondsEpic;

	[SerializeField] float m_sendNextSpellCooldownSecondsCommon;
	[SerializeField] float m_sendNextSpellCooldownSecondsRare;
	[SerializeField] float m_sendNextSpellCooldownSecondsEpic;

	public float RaidTimeSeconds
	{
		get { return m_pvpRaidTimeSeconds; }
	}
	
    /// <summary>
    /// Stored as an int and widened to float on return, so the data can only hold whole damage
    /// values.
    /// </summary>
    public float BaseTapDamage
    {
        get { return m_pvpBaseTapDamage; }
    }

	public float RadierCooldownSecondsCommon
	{
		get { return m_sendNextCooldownSecondsCommon; }
	}

	public float RaiderCooldownSecondsRare
	{
		get { return m_sendNextCooldownSecondsRare; }
	}

	public float RaiderCooldownSecondsEpic
	{
		get { return m_sendNextCooldownSecondsEpic; }
	}

	public float SpellCardCooldownSecondsCommon
	{
		get { return m_sendNextSpellCooldownSecondsCommon; }
	}

	public float SpellCardCooldownSecondsRare
	{
		get { return m_sendNextSpellCooldownSecondsRare; }
	}

	public float SpellCardCooldownSecondsEpic
	{
		get { return m_sendNextSpellCooldownSecondsEpic; }
	}
}
