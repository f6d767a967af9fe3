/*
 * Room defence picker: for one room in an environment it lists owned defenders and owned traps on
 * two tabs, shows which of each is assigned to the room, and assigns or unassigns them through the
 * current DefenseSetup. OpenSelection builds both grids and the room header, then subscribes to
 * multiplier and faction events, which Close removes. Clicking a tile loads the collectable info
 * popup asynchronously and passes AssignDefender or AssignTrap as its callback, so the assignment
 * happens when the player confirms in the popup. The arrow buttons move between rooms, clamping
 * the index and refreshing the header, arrows and assigned items.
 */
using Clicker.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class DefenderSelection : Popup
{
	public enum DefenderState
	{
		Hidden,
		Shown,
		MonsterInfo,
		TrapInfo
	}

	/// <summary>
	/// Reset to Cancel whenever a grid is rebuilt, set to Selected by a defender assignment and set
	/// to Unassign by any unassignment, so a caller can read the outcome after the picker closes.
	/// </summary>
	public enum Result
	{
		Cancel,
		Selected,
		Unassign
	}

	[SerializeField]
	private GameObject m_staffActiveTab;

	[SerializeField]
	private GameObject m_staffInactiveTab;

	[SerializeField]
	private GameObject m_trapActiveTab;

	[SerializeField]
	private GameObject m_trapInactiveTab;

	[SerializeField]
	private Transform m_staffGridContainer;

	[SerializeField]
	private Transform m_trapsGridContainer;

	[SerializeField]
	private GameObject m_noTrapText;

	[SerializeField]
	private DefenderSelectItem m_staffTemplate;

	[SerializeField]
	private DefenderSelectTrap m_trapTemplate;

	[SerializeField]
	private DefenderSelectItem m_currentDefenderItem;

	[SerializeField]
	private DefenderSelectTrap m_currentTrapItem;

	[SerializeField]
	private GameObject m_noDefenderContainer;

	[SerializeField]
	private GameObject m_noTrapContainer;

	[SerializeField]
	private ScrollRect m_staffGridScrollRect;

	[SerializeField]
	private ScrollRect m_trapGridScrollRect;

	[SerializeField]
	private RoomUIInfo m_roomUIInfo;

	[SerializeField]
	private RoomUITimer m_roomUITimer;

	[SerializeField]
	private Text m_roomName;

	[SerializeField]
	private GameObject m_leftArrowObject;

	[SerializeField]
	private GameObject m_rightArrowObject;

	[SerializeField]
	private GameObject m_beingAuditedAlertObject;

	[SerializeField]
	private SmartText m_factionBonusText;

	/// <summary>
	/// Pooled tiles: PopulateStaff grows this list as needed and hides surplus tiles rather than
	/// destroying them.
	/// </summary>
	private List<DefenderSelectItem> m_defenderItems;

	private List<DefenderSelectTrap> m_trapItems;

	/// <summary>
	/// Rebuilt and sorted on each populate, and also the list handed to the info popup, so the
	/// popup order matches the grid order.
	/// </summary>
	private List<Defender> ownedDefenders = new List<Defender>();

	private List<Trap> ownedTraps = new List<Trap>();

	private bool m_open;

	private Defender m_currentDefender;

	private Trap m_currentTrap;

	private int m_environmentIndex;

	private int m_roomIndex;

	private CollectableInfoPopup m_infoPopup;

	private DefenderState m_state;

	private CurrencyGenerator m_currencyGenerator;

	private bool m_isRegistered;

	/// <summary>
	/// True when the current setup type is OwnPvPDefense; it fixes the last room index at 7 and
	/// disables the room economy panel.
	/// </summary>
	private bool m_inDefendeSetup;

	public Defender SelectedDefender
	{
		get;
		private set;
	}

	public Trap SelectedTrap
	{
		get;
		private set;
	}

	public Result CurrentResult
	{
		get;
		private set;
	}

	public DefenderState State => m_state;

	protected override void Awake()
	{
		base.Awake();
		SelectedDefender = null;
		SelectedTrap = null;
		m_currencyGenerator = null;
		CurrentResult = Result.Cancel;
		m_defenderItems = new List<DefenderSelectItem>();
		m_trapItems = new List<DefenderSelectTrap>();
	}

	/// <summary>
	/// Guarded by m_isRegistered so that repeated OpenSelection calls do not attach the handlers
	/// twice; the faction query runs after ShowDefenderBonus is attached.
	/// </summary>
	private void Register()
	{
		if (!m_isRegistered)
		{
			ManagerCollection.Get<CurrencyGeneratorManager>().OnMultipliersChanged += OnMultipliersChanged;
			ManagerCollection.Get<FactionsManager>().ShowDefenderBonus += ShowDefenderBonus;
			ManagerCollection.Get<FactionsManager>().IdentifyDefenderFaction();
			m_isRegistered = true;
		}
	}

	private void Unregister()
	{
		if (m_isRegistered)
		{
			ManagerCollection.Get<CurrencyGeneratorManager>().OnMultipliersChanged -= OnMultipliersChanged;
			ManagerCollection.Get<FactionsManager>().ShowDefenderBonus -= ShowDefenderBonus;
			m_isRegistered = false;
		}
	}

	private void OnMultipliersChanged()
	{
		// The timer is refreshed only once Initialize has supplied a generator.
		if (m_currencyGenerator != null)
		{
			m_roomUITimer.Refresh();
		}
	}

	private void OnEnable()
	{
		m_state = DefenderState.Shown;
		Localisation.OnLanguageChangedEvent += Refresh;
		// Room objects stay concealed for as long as the picker is enabled and are restored in
		// OnDisable.
		ManagerCollection.Get<EnvironmentManager>().ConcealRoomObjects(isHidden: true);
	}

	private void OnDisable()
	{
		m_state = DefenderState.Hidden;
		Localisation.OnLanguageChangedEvent -= Refresh;
		ManagerCollection.Get<EnvironmentManager>().ConcealRoomObjects(isHidden: false);
	}

	public void Initialize(int environment, CurrencyGenerator currencyGenerator)
	{
		m_environmentIndex = environment;
		// The room index is taken from the generator, so the picker opens on that generator's
		// room.
		m_roomIndex = currencyGenerator.Index;
		m_currencyGenerator = currencyGenerator;
		m_inDefendeSetup = ManagerCollection.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnPvPDefense;
	}

	public bool IsSelecting()
	{
		return m_open;
	}

	private bool HasBeenVisitedByRaidersInCurrentRaid()
	{
		// Applies only in the player's own dungeon outside setup mode. For example, if the active
		// raid has reached room 3, rooms 0 to 3 return true and room 4 returns false.
		if (EnvironmentManager.IsInOwnDungeon && !m_inDefendeSetup)
		{
			Raid raidInEnvironment = ManagerCollection.Get<RaidManager>().GetRaidInEnvironment(EnvironmentManager.CurrentEnvironmentIndex);
			if (RaidManager.IsActive(raidInEnvironment) && raidInEnvironment.RoomIndexReached >= m_roomIndex)
			{
				return true;
			}
		}
		return false;
	}

	public void OpenSelection()
	{
		// Staff is populated before traps, and the room header before the tab is chosen;
		// StaffTabClicked always opens on the staff tab, and registration comes last.
		m_state = DefenderState.Shown;
		m_open = true;
		PopulateStaff();
		PopulateTraps();
		PopulateRoomUI();
		StaffTabClicked();
		RefreshNavigationArrows();
		Register();
	}

	public void Refresh()
	{
		for (int i = 0; i < m_defenderItems.Count; i++)
		{
			m_defenderItems[i].Populate();
		}
	}

	private void PopulateRoomUI()
	{
		m_roomName.SetLocalisedText(LocalisationStrings.GetRoomName(m_environmentIndex, m_roomIndex));
		// In a raided room or in setup mode the economy panel is disabled; the audit alert shows
		// only in the raided case, because setup mode hides it.
		if (HasBeenVisitedByRaidersInCurrentRaid() || m_inDefendeSetup)
		{
			m_roomUIInfo.EnableUI(false);
			m_beingAuditedAlertObject.SetActive(!m_inDefendeSetup);
			return;
		}
		m_beingAuditedAlertObject.SetActive(false);
		m_roomUIInfo.EnableUI(true);
		m_roomUIInfo.Initialise(m_currencyGenerator);
		m_roomUITimer.Initialise(m_currencyGenerator);
		m_roomUIInfo.Refresh();
		m_roomUITimer.Refresh();
	}

	public void PopulateStaff()
	{
		CurrentResult = Result.Cancel;
		// Scrolls the grid back to its left edge each time it is rebuilt.
		m_staffGridScrollRect.horizontalNormalizedPosition = 0f;
		List<Defender> defenders = ManagerCollection.Get<CharacterManager>().Defenders;
		ownedDefenders.Clear();
		for (int i = 0; i < defenders.Count; i++)
		{
			if (defenders[i].IsOwned)
			{
				ownedDefenders.Add(defenders[i]);
			}
		}
		ownedDefenders.Sort(SortDefendersGenerally);
		// Must run after the rebuild and sort, because it searches ownedDefenders for the defender
		// placed in this room.
		RefreshAssignedDefender();
		for (int j = 0; j < ownedDefenders.Count; j++)
		{
			if (m_defenderItems.Count <= j)
			{
				DefenderSelectItem defenderSelectItem = UnityEngine.Object.Instantiate(m_staffTemplate, m_staffGridContainer);
				defenderSelectItem.transform.localScale = Vector3.one;
				defenderSelectItem.transform.localPosition = Vector3.zero;
				m_defenderItems.Add(defenderSelectItem);
			}
			m_defenderItems[j].SetVisible(visible: true);
			m_defenderItems[j].Initialize(this, ownedDefenders[j]);
		}
		// Tiles past the owned count are hidden; for example, 5 owned defenders and 8 pooled tiles
		// leave tiles 5 to 7 hidden.
		for (int k = ownedDefenders.Count; k < m_defenderItems.Count; k++)
		{
			m_defenderItems[k].SetVisible(visible: false);
		}
	}

	public void StaffTabClicked()
	{
		m_staffActiveTab.SetActive(value: true);
		m_staffInactiveTab.SetActive(value: false);
		m_trapActiveTab.SetActive(value: false);
		m_trapInactiveTab.SetActive(value: true);
		m_staffGridScrollRect.gameObject.SetActive(value: true);
		m_trapGridScrollRect.gameObject.SetActive(value: false);
		m_noTrapText.gameObject.SetActive(value: false);
		// Opening the staff tab marks every defender as seen in the collection.
		ManagerCollection.Get<CharacterManager>().MarkAllSeenInCollection();
	}

	public void RefreshAssignedDefender()
	{
		m_currentDefender = null;
		for (int i = 0; i < ownedDefenders.Count; i++)
		{
			// The first owned defender whose active room and environment both match is taken; if
			// none matches, the empty-slot container is shown instead.
			if (ownedDefenders[i].GetActiveRoomIndex() == m_roomIndex && ownedDefenders[i].GetActiveEnvironmentIndex() == m_environmentIndex)
			{
				m_currentDefender = ownedDefenders[i];
				break;
			}
		}
		if (m_currentDefender != null)
		{
			m_currentDefenderItem.gameObject.SetActive(value: true);
			m_noDefenderContainer.SetActive(value: false);
			m_currentDefenderItem.Initialize(this, m_currentDefender);
		}
		else
		{
			m_currentDefenderItem.gameObject.SetActive(value: false);
			m_noDefenderContainer.SetActive(value: true);
		}
	}

	public static int SortDefendersGenerally(Defender a, Defender b)
	{
		// Sorts in descending order: higher rarity first, then higher level, then the larger ID.
		// For example, a with rarity 1 against b with rarity 3 gives 2, a positive result that
		// places a after b.
		int rarityDiff = (int)(b.Definition.Rarity - a.Definition.Rarity);
		if (rarityDiff != 0)
		{
			return rarityDiff;
		}
		int levelDiff = b.Level - a.Level;
		if (levelDiff != 0)
		{
			return levelDiff;
		}
		return b.Definition.ID.CompareTo(a.Definition.ID);
	}

	public int SortDefendersForPickerRoom(Defender a, Defender b)
	{
		// Unassigned defenders come first: a unassigned and b assigned gives 0 - 1 = -1. When both
		// have the same assigned state, one already in this room comes first; otherwise the
		// general order applies.
		int assignedA = (a.IsAssigned() ? 1 : 0);
		int assignedB = (b.IsAssigned() ? 1 : 0);
		int assignedDiff = assignedA - assignedB;
		if (assignedDiff != 0)
		{
			return assignedDiff;
		}
		if (a.GetActiveEnvironmentIndex() == m_environmentIndex && a.GetActiveRoomIndex() == m_roomIndex)
		{
			return -1;
		}
		if (b.GetActiveEnvironmentIndex() == m_environmentIndex && b.GetActiveRoomIndex() == m_roomIndex)
		{
			return 1;
		}
		return SortDefendersGenerally(a, b);
	}

	public void DefenderClicked(Defender defender)
	{
		SelectedDefender = defender;
		m_state = DefenderState.MonsterInfo;
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.MonsterSelectInfoPopup);
		ManagerCollection.Get<CharacterSoundManager>().PlayPokeSound(defender);
		ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(defender, CollectionAudioKey.Poke);
		StartCoroutine(DisplayDefenderInfo());
	}

	public IEnumerator DisplayDefenderInfo()
	{
		SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		// Waits for the popup scene to load before looking the popup up; if no
		// CollectableInfoPopup is current afterwards, nothing is populated.
		yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.CollectableInfo));
		m_infoPopup = sceneManager.GetCurrentPopup<CollectableInfoPopup>();
		if (!(m_infoPopup == null) && m_infoPopup != null)
		{
			// AssignDefender is passed as the callback, so confirming in the popup assigns the
			// chosen defender to this room.
			m_infoPopup.PopulateDefender(ownedDefenders, SelectedDefender, SelectMenu.DefensePicker, AssignDefender, null, m_environmentIndex, m_roomIndex);
		}
	}

	public void AssignDefender(Defender defender)
	{
		// Choosing the defender already in this room toggles it off instead of assigning it again.
		if (defender == m_currentDefender)
		{
			UnassignDefender();
			return;
		}
		DefenseSetup currentDefenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		currentDefenseSetup.AssignCharacter(defender, m_environmentIndex, m_roomIndex);
		CurrentResult = Result.Selected;
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.MonsterSelectAssign);
		ManagerCollection.Get<CharacterSoundManager>().PlayPokeSound(defender);
		ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(defender, CollectionAudioKey.Poke);
		// After the setup changes, the assigned tile is rebuilt, the defender is updated with a
		// zero time step, and the occupied-room count is worked out again from ownedDefenders.
		RefreshAssignedDefender();
		defender.AssignedUpdate(0.0);
		CheckAssignedDefenders();
	}

	public void CheckAssignedDefenders()
	{
		// Counts the owned defenders whose IsAssigned is true, with no room or environment filter,
		// and reports that number to the mission tracker.
		int count = ownedDefenders.FindAll((Defender obj) => obj.IsAssigned()).Count;
		ManagerCollection.Get<MissionManager>().Tracker.RoomsOccupied(count);
	}

	public void UnassignDefender()
	{
		DefenseSetup currentDefenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		// Clears the slot by environment and room, whichever defender holds it.
		currentDefenseSetup.UnassignCharacter(m_environmentIndex, m_roomIndex);
		m_currentDefender = null;
		RefreshAssignedDefender();
		CurrentResult = Result.Unassign;
	}

	public void PopulateTraps()
	{
		CurrentResult = Result.Cancel;
		m_trapGridScrollRect.horizontalNormalizedPosition = 0f;
		List<Trap> traps = ManagerCollection.Get<TrapManager>().Traps;
		ownedTraps.Clear();
		for (int i = 0; i < traps.Count; i++)
		{
			if (traps[i].IsOwned)
			{
				ownedTraps.Add(traps[i]);
			}
		}
		// Traps use the same rarity, level and ID ordering as defenders.
		ownedTraps.Sort(SortTrapsGenerally);
		RefreshAssignedTrap();
		for (int j = 0; j < ownedTraps.Count; j++)
		{
			if (m_trapItems.Count <= j)
			{
				DefenderSelectTrap defenderSelectTrap = UnityEngine.Object.Instantiate(m_trapTemplate, m_trapsGridContainer);
				defenderSelectTrap.transform.localScale = Vector3.one;
				defenderSelectTrap.transform.localPosition = Vector3.zero;
				m_trapItems.Add(defenderSelectTrap);
			}
			m_trapItems[j].SetVisible(visible: true);
			m_trapItems[j].Initialize(this, ownedTraps[j]);
		}
		for (int k = ownedTraps.Count; k < m_trapItems.Count; k++)
		{
			m_trapItems[k].SetVisible(visible: false);
		}
	}

	public static int SortTrapsGenerally(Trap a, Trap b)
	{
		int rarityDiff = (int)(b.Definition.Rarity - a.Definition.Rarity);
		if (rarityDiff != 0)
		{
			return rarityDiff;
		}
		int levelDiff = b.Level - a.Level;
		if (levelDiff != 0)
		{
			return levelDiff;
		}
		return b.Definition.ID.CompareTo(a.Definition.ID);
	}

	public void TrapsTabClicked()
	{
		m_staffActiveTab.SetActive(value: false);
		m_staffInactiveTab.SetActive(value: true);
		m_trapActiveTab.SetActive(value: true);
		m_trapInactiveTab.SetActive(value: false);
		m_staffGridScrollRect.gameObject.SetActive(value: false);
		// With no owned traps the grid stays hidden and the no-trap text is shown in its place.
		if (ownedTraps.Count > 0)
		{
			m_trapGridScrollRect.gameObject.SetActive(value: true);
		}
		else
		{
			m_noTrapText.SetActive(value: true);
		}
		ManagerCollection.Get<TrapManager>().MarkAllSeenInCollection();
	}

	public void RefreshAssignedTrap()
	{
		m_currentTrap = null;
		for (int i = 0; i < ownedTraps.Count; i++)
		{
			if (ownedTraps[i].RoomIndex == m_roomIndex && ownedTraps[i].EnvironmentIndex == m_environmentIndex)
			{
				m_currentTrap = ownedTraps[i];
				break;
			}
		}
		if (m_currentTrap != null)
		{
			m_currentTrapItem.gameObject.SetActive(value: true);
			// The empty-trap container is optional, so it is null-checked in both branches.
			if (m_noTrapContainer != null)
			{
				m_noTrapContainer.SetActive(value: false);
			}
			m_currentTrapItem.Initialize(this, m_currentTrap);
			return;
		}
		m_currentTrapItem.gameObject.SetActive(value: false);
		if (m_noTrapContainer != null)
		{
			m_noTrapContainer.SetActive(value: true);
		}
	}

	public void TrapClicked(Trap trap)
	{
		SelectedTrap = trap;
		m_state = DefenderState.TrapInfo;
		StartCoroutine(DisplayTrapInfo());
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.MonsterSelectInfoPopup);
	}

	public IEnumerator DisplayTrapInfo()
	{
		SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.CollectableInfo));
		m_infoPopup = sceneManager.GetCurrentPopup<CollectableInfoPopup>();
		if (!(m_infoPopup == null) && m_infoPopup != null)
		{
			m_infoPopup.PopulateTrap(ownedTraps, SelectedTrap, SelectMenu.DefensePicker, AssignTrap, m_environmentIndex, m_roomIndex);
		}
	}

	public void AssignTrap(Trap trap)
	{
		if (trap == m_currentTrap)
		{
			UnassignTrap(m_currentTrap);
			return;
		}
		// The current trap, if there is one, is removed before the new one is assigned; assignment
		// uses the definition ID, while removal uses the trap's Id.
		UnassignTrap(m_currentTrap);
		DefenseSetup currentDefenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
		currentDefenseSetup.AssignTrap(trap.Definition.ID, m_environmentIndex, m_roomIndex);
		RefreshAssignedTrap();
	}

	public void UnassignTrap()
	{
		UnassignTrap(m_currentTrap);
	}

	private void UnassignTrap(Trap trap)
	{
		// A null trap does nothing, which covers rooms that have no current trap.
		if (!(trap == null))
		{
			DefenseSetup currentDefenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
			currentDefenseSetup.UnassignTrap(trap.Id);
			m_currentTrap = null;
			RefreshAssignedTrap();
			CurrentResult = Result.Unassign;
		}
	}

	private int GetIndexOfDeepestUnlockedRoom()
	{
		// The unlocked generator count minus one, so 3 unlocked rooms give index 2.
		return ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(m_environmentIndex).CountUnlockedGenerators() - 1;
	}

	private void ChangeRoom(int room)
	{
		SingletonInstance<EnvironmentManager>.Instance.LerpToRoom(room);
		SingletonInstance<EnvironmentManager>.Instance.RoomZeroCamera(room);
		CurrencyGeneratorGroup currencyGeneratorList = EnvironmentManager.CurrencyGeneratorList;
		// Setup mode uses a fixed last index of 7; otherwise the last index is the deepest
		// unlocked room. Mathf.Clamp includes both ends, so with a last index of 2 a request for
		// room 3 becomes 2 and a request for -1 becomes 0.
		int exclusiveUpper = ((!m_inDefendeSetup) ? GetIndexOfDeepestUnlockedRoom() : 7);
		m_roomIndex = Mathf.Clamp(room, 0, exclusiveUpper);
		m_currencyGenerator = currencyGeneratorList.GetGenerator(m_roomIndex);
		PopulateRoomUI();
		RefreshNavigationArrows();
		RefreshAssignedTrap();
		RefreshAssignedDefender();
	}

	private void RefreshNavigationArrows()
	{
		int lastRoomIndex = ((!m_inDefendeSetup) ? GetIndexOfDeepestUnlockedRoom() : 7);
		// For example, room 2 with a last index of 2 shows only the left arrow, and room 0 hides
		// the left arrow.
		m_leftArrowObject.SetActive(m_roomIndex > 0);
		m_rightArrowObject.SetActive(m_roomIndex < lastRoomIndex);
	}

	public void _OnLeftArrowPressed()
	{
		ChangeRoom(m_roomIndex - 1);
	}

	public void _OnRightArrowPressed()
	{
		ChangeRoom(m_roomIndex + 1);
	}

	public override void Close()
	{
		SingletonInstance<EnvironmentManager>.Instance.RoomZeroCamera(1);
		// Clears the open flag and the state, and removes the handlers added by Register, before
		// the base close.
		m_open = false;
		m_state = DefenderState.Hidden;
		Unregister();
		base.Close();
	}

	public void CloseScreenForEmergency()
	{
		Close();
	}

	public void ShowDefenderBonus(FactionsManager.DominantFaction domFac)
	{
		// The bonus line shows only when the modifier differs from 1 and some faction is dominant;
		// a modifier of 1.25 is shown as + 25% HP Bonus.
		m_factionBonusText.gameObject.SetActive(domFac.modifier != 1f && domFac.dominantFaction != Faction.Null);
		m_factionBonusText.SetText(string.Format("+ {0}% HP Bonus for    <img={1}/> Masters", (domFac.modifier - 1f) * 100f, domFac.dominantFaction));
	}

	public override bool BackPressed()
	{
		// When the trap tab is open, back returns to the staff tab and is consumed; from the staff
		// tab it falls through to the base popup.
		if (!m_staffActiveTab.activeSelf)
		{
			StaffTabClicked();
			return true;
		}
		return base.BackPressed();
	}
}
