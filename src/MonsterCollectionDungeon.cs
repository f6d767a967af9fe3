/*
 * Shows one dungeon's page inside a collection popup. Initialize stores the defender, spell and
 * trap lists, builds owned-only sublists and resolves the location's environment index. It also
 * shows a locked label when that index is past the highest owned environment. DisplayTabContent
 * reads the parent popup's tab and shows one of three card grids. Each grid is instantiated from
 * its template the first time it is shown and only toggled after that, with empty placeholder
 * cells added for limited locations. Clicking an owned card loads the info popup and fills it with
 * that card and the owned list of its kind for paging.
 */
using System.Collections;
using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

using Clicker.Core;

public class MonsterCollectionDungeon : MonoBehaviour
{
	[SerializeField]
	Text m_name;

	[SerializeField]
	MonsterCollectionDungeonBanner m_banner;

	[SerializeField]
	[Header("Monster Cards")]
	GameObject m_monsterCardsParent;
	[SerializeField]
	GameObject m_monsterCardTemplate;
	/// <summary>
	/// Extra empty cells added after the real monster cards, only for limited locations; the trap
	/// and spell counts below work the same way.
	/// </summary>
	[SerializeField]
	int m_monsterPlaceholderCount = 1;

	[SerializeField]
	[Header("Trap Cards")]
	GameObject m_trapCardsParent;
	[SerializeField]
	GameObject m_trapCardTemplate;
	[SerializeField]
	int m_trapPlaceholderCount = 1;

	[Header("Spell Cards")]
	[SerializeField]
	GameObject m_spellCardsParent;
	[SerializeField]
	GameObject m_spellCardTemplate;
	[SerializeField]
	int m_spellCardPlaceholderCount = 1;

	[Header("locked dungeon content")]
	[SerializeField]
	private Text m_lockedText;

	private List<Defender> m_allDefenders = new List<Defender>();
	private List<Defender> m_allOwnedDefenders = new List<Defender>();
	/// <summary>
	/// Owned defenders taken from the wider allCharacterList given to Initialize; this is the list
	/// the info popup pages through for a defender.
	/// </summary>
	private List<Defender> m_allAreaAllOwnedDefenders = new List<Defender>();
	private List<Trap> m_allTraps = new List<Trap>();
	private List<Trap> m_allOwnedTraps = new List<Trap>();
	private List<SpellCard> m_allSpells = new List<SpellCard>();
	private List<SpellCard> m_allOwnedSpells = new List<SpellCard>();

	/// <summary>
	/// Each flag records that its grid has been instantiated, so later tab switches only toggle
	/// visibility instead of adding a second set of cells.
	/// </summary>
	bool hasLoadedDefenders = false;
	bool hasLoadedTraps = false;
	bool hasLoadedSpells = false;

	MonsterCollectionPopup m_parentPopup;
	int m_environmentIndex;
	private bool m_isLimited;

	public void Initialize(string locationId, 
		List<Defender> characterList, 
		List<Defender> allCharacterList, 
		List<SpellCard> spellsList, 
		List<Trap> trapsList, 
		MonsterCollectionPopup popup)
	{
		m_parentPopup = popup;
		// Keeps the caller's list itself; the owned lists are built from it by filtering on
		// IsOwned.
		m_allDefenders = characterList;
		for (int x = 0; x < m_allDefenders.Count; x++)
		{
			if (m_allDefenders[x].IsOwned == true)
			{
				m_allOwnedDefenders.Add(m_allDefenders[x]);
			}
		}

		for (int x = 0; x < allCharacterList.Count; x++)
		{
			if (allCharacterList[x].IsOwned == true)
			{
				m_allAreaAllOwnedDefenders.Add(allCharacterList[x]);
			}
		}


		m_allSpells = spellsList;
		for (int x = 0; x < m_allSpells.Count; x++)
		{
			if (m_allSpells[x].IsOwned == true)
			{
				m_allOwnedSpells.Add(m_allSpells[x]);
			}
		}

		m_allTraps = trapsList;
		for (int x = 0; x < m_allTraps.Count; x++)
		{
			if (m_allTraps[x].IsOwned == true)
			{
				m_allOwnedTraps.Add(m_allTraps[x]);
			}
		}

		// string.Contains is case-sensitive, so an id with "limited" or "LIMITED" counts as
		// limited, while one containing only "Limited" does not.
		m_isLimited = locationId.Contains("limited") || locationId.Contains("LIMITED");
		m_environmentIndex = ManagerCollection.Get<CurrencyGeneratorManager>().CurrencyGeneratorGroupDatabase.GetIndexForId(locationId);
		// The locked label shows when this environment is beyond the highest owned one: index 3
		// with highest owned 2 shows it, index 2 hides it.
		m_lockedText.gameObject.SetActive(m_environmentIndex > ManagerCollection.Get<LifetimeStats>().HighestOwnedEnvironment);
		m_name.SetLocalisedText(LocalisationStrings.GetLocationNameNumbered(m_environmentIndex));
		m_banner.Initialise(m_environmentIndex);
		// Builds or shows whichever grid the parent popup's current tab asks for.
		DisplayTabContent();
	}

	public void DisplayTabContent()
	{
		if (m_parentPopup == null)
		{
			return;
		}
		// All three checks read the same tab value, so at most one grid is shown per call; any
		// other tab state changes nothing here.
		if (m_parentPopup.TabState == TabState.Staff)
		{
			DisplayMonsterCards();
		}

		if (m_parentPopup.TabState == TabState.Traps)
		{
			DisplayTrapCards();
		}

		if (m_parentPopup.TabState == TabState.Spells)
		{
			DisplaySpellCards();
		}
	}

	public void DisplayMonsterCards()
	{
		if (!hasLoadedDefenders)
		{
			// Example: 4 defenders in a limited location with one placeholder gives 5 cells; the
			// cell at index 4 gets Initialise(null) and no selection handler.
			var totalElements = m_allDefenders.Count;
			if (m_isLimited == true)
			{
				totalElements += m_monsterPlaceholderCount;
			}

			for (int x = 0; x < totalElements; x++)
			{
				var go = Instantiate(m_monsterCardTemplate, m_monsterCardsParent.transform, false);
				go.SetActive(true);
				if (x < m_allDefenders.Count)
				{
					var displayDefender = m_allDefenders[x];
					var monsterCell = go.GetComponent<MonsterCollectionCell>();
					monsterCell.Initialise(displayDefender);
					// Only cells holding a real card subscribe, so placeholders cannot open the
					// info popup.
					monsterCell.OnCardSelected += OnCardSelected;
				}
				else
				{
					var monsterCell = go.GetComponent<MonsterCollectionCell>();
					monsterCell.Initialise(null);
				}
			}
			hasLoadedDefenders = true;
		}

		m_monsterCardsParent.SetActive(true);
		m_trapCardsParent.SetActive(false);
		m_spellCardsParent.SetActive(false);
		// Rewritten on every display, because all three tabs share this label and each writes its
		// own count into it.
		m_lockedText.SetLocalisedText("UNLOCK_DUNGEON", m_allDefenders.Count);
	}

	void DisplayTrapCards()
	{
		if (!hasLoadedTraps)
		{
			var totalElements = m_allTraps.Count;
			if (m_isLimited == true)
			{
				totalElements += m_trapPlaceholderCount;
			}

			for (int x = 0; x < totalElements; x++)
			{
				var go = Instantiate(m_trapCardTemplate, m_trapCardsParent.transform, false);
				if (x < m_allTraps.Count)
				{
					var displayTrap = m_allTraps[x];
					var monsterCell = go.GetComponent<TrapCollectionCell>();
					monsterCell.Initialise(displayTrap);
					monsterCell.OnCardSelected += OnCardSelected;
				}
				else
				{
					var monsterCell = go.GetComponent<TrapCollectionCell>();
					monsterCell.Initialise(null);
				}
			}

			hasLoadedTraps = true;
		}

		m_monsterCardsParent.SetActive(false);
		m_trapCardsParent.SetActive(true);
		m_spellCardsParent.SetActive(false);
		// Counts above one pick the plural word; 0 and 1 both use the singular.
		var trapsLocalised = m_allTraps.Count > 1 ? Singleton<Localisation>.Instance.Translate("TRAPS_LOWERCASE") : Singleton<Localisation>.Instance.Translate("TRAP_LOWERCASE");
		m_lockedText.SetLocalisedText("UNLOCK_DUNGEON_GENERIC", m_allTraps.Count, trapsLocalised);
	}

	void DisplaySpellCards()
	{
		if (!hasLoadedSpells)
		{
			var totalElements = m_allSpells.Count;
			if (m_isLimited == true)
			{
				totalElements += m_spellCardPlaceholderCount;
			}

			for (int x = 0; x < totalElements; x++)
			{
				var go = Instantiate(m_spellCardTemplate, m_spellCardsParent.transform, false);
				if (x < m_allSpells.Count)
				{
					var displayComponent = m_allSpells[x];
					var monsterCell = go.GetComponent<SpellCardCollectionCell>();
					monsterCell.Initialise(displayComponent);
					monsterCell.OnCardSelected += OnCardSelected;
				}
				else
				{
					var monsterCell = go.GetComponent<SpellCardCollectionCell>();
					monsterCell.Initialise(null);
				}
			}
			hasLoadedSpells = true;
		}

		m_monsterCardsParent.SetActive(false);
		m_trapCardsParent.SetActive(false);
		m_spellCardsParent.SetActive(true);
		var spellsLocalised = m_allSpells.Count > 1 ? Singleton<Localisation>.Instance.Translate("SPELLS_LOWERCASE") : Singleton<Localisation>.Instance.Translate("SPELL_LOWERCASE");
		m_lockedText.SetLocalisedText("UNLOCK_DUNGEON_GENERIC", m_allSpells.Count, spellsLocalised);
	}

	public void OnCardSelected(ICollectable card)
	{
		// Unowned cards are ignored, so the info popup only opens for owned items.
		if (card.IsOwned)
		{
			StartCoroutine(DisplayCardInfo(card));
		}
	}

	public IEnumerator DisplayCardInfo(ICollectable card)
	{
		var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		// Waits for the popup scene to load; if no info popup is found afterwards, the routine
		// ends without populating anything.
		yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.CollectableInfo));
		CollectableInfoPopup m_infoPopup = sceneManager.GetCurrentPopup<CollectableInfoPopup>();
		if (m_infoPopup == null)
		{
			yield break;
		}

		if (m_infoPopup != null)
		{
			// The card's runtime type chooses the populate call; each receives the owned items of
			// its kind for paging, with defenders drawn from the wider area list.
			if (card is Defender)
			{
				m_infoPopup.PopulateDefender(m_allAreaAllOwnedDefenders, (Defender)card, SelectMenu.MonsterCollection, null, null, -1, -1);
			}

			if (card is Trap)
			{
				m_infoPopup.PopulateTrap(m_allOwnedTraps, (Trap)card, SelectMenu.MonsterCollection, null, -1, -1);
			}

			if (card is SpellCard)
			{
				m_infoPopup.PopulateSpellCard(m_allOwnedSpells, (SpellCard)card, SelectMenu.MonsterCollection, null, null);
			}
		}
	}
}
