/*
 * Shows detail for one spell, trap or defender inside a single popup that holds three panels. Each
 * Populate method hands its data, the selection callback and any room context to one panel, then
 * activates that panel and deactivates the other two, so only one panel is visible at a time.
 */
using System;
using System.Collections.Generic;

public class CollectableInfoPopup : Popup
{
	[UnityEngine.SerializeField]
	private SpellInfo m_spellInfo;

	[UnityEngine.SerializeField]
	private TrapInfo m_trapInfo;

	[UnityEngine.SerializeField]
	private MonsterInfo m_monsterInfo;

	public void PopulateSpellCard(List<SpellCard> allSpells, SpellCard spell, SelectMenu selectMenu, Action<SpellCard> selectAction, List<SpellCard> selectedSpells = null)
	{
		m_spellInfo.Initialise(allSpells, spell, selectMenu, selectAction, selectedSpells);
		m_spellInfo.gameObject.SetActive(value: true);
		m_trapInfo.gameObject.SetActive(value: false);
		m_monsterInfo.gameObject.SetActive(value: false);
	}

	public void PopulateDefender(List<Defender> allDefenders, Defender defender, SelectMenu selectMenu, Action<Defender> selectAction, List<Character> selectedCharacters = null, int environment = -1, int room = -1)
	{
		m_monsterInfo.Initialise(allDefenders, defender, selectMenu, selectAction, selectedCharacters, environment, room);
		m_spellInfo.gameObject.SetActive(value: false);
		m_trapInfo.gameObject.SetActive(value: false);
		m_monsterInfo.gameObject.SetActive(value: true);
	}

	public void PopulateTrap(List<Trap> allTraps, Trap trap, SelectMenu selectMenu, Action<Trap> selectAction, int environment = -1, int room = -1)
	{
		m_trapInfo.Initialise(allTraps, trap, selectMenu, selectAction, environment, room);
		m_spellInfo.gameObject.SetActive(value: false);
		m_trapInfo.gameObject.SetActive(value: true);
		m_monsterInfo.gameObject.SetActive(value: false);
		// The refresh coroutine runs on this popup rather than on the trap panel, and it starts
		// only after the panel has been activated above.
		StartCoroutine(m_trapInfo.RefreshAfterFrame());
	}

	public override void Close()
	{
		// The monster and trap panels are told about the close before the base popup closes.
		m_monsterInfo.OnPopupClosed();
		m_trapInfo.OnPopupClosed();
		base.Close();
	}
}
