/*
 * Lets the player build a raid party by placing owned raiders and spell cards into fixed slots,
 * and the slots are the source of truth. Populate fills pooled list items from the owned
 * collections, reusing items by index and hiding the surplus. Tapping an item or a slot goes
 * through Toggle, which fills or empties a slot and calls RefreshPicked to rebuild the picked
 * lists, faction bonus text and party power. Slot contents are loaded by string ID from key-value
 * storage in Awake and saved back in OnDisable. Two tab groups switch between the raider and spell
 * card views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core.Storage;
using System.Linq;

public class RaiderPicker : MonoBehaviour
{
    /// <summary>
    /// Storage key for the raider slot list; spell card slots are stored under a separate literal
    /// key that begins with the same text.
    /// </summary>
    const string PROFILE_KEY = "RaiderPicker";

    //
    // Serialized fields
    [SerializeField]
    PVPHubPopupNew m_pvpHub;
    [SerializeField]
    RaiderPickerSlot[] m_slots;
    [SerializeField]
    SpellCardPickerSlot[] m_spellCardSlots;
    [SerializeField]
    RectTransform m_raiderContainer;
    [SerializeField]
    RectTransform m_spellCardContainer;
    [SerializeField]
    GameObject m_noSpellsText;
    [SerializeField]
    RaiderPickerItem m_itemTemplate;
    [SerializeField]
    SpellCardPickerItem m_spellCardTemplate;
    [SerializeField]
    DKCButton m_continueButton;
    [SerializeField]
    MelriLor.UI.SmartText m_partyPowerText;
    [SerializeField]
    MelriLor.UI.SmartText m_factionBonusText;
    [SerializeField]
    List<TabGroup> m_tabs;

    //
    // Private variables
    TabGroup m_tabState;

    /// <summary>
    /// Rebuilt from the slots by RefreshPicked. The capacity of 8 is only a starting size; the slot
    /// arrays decide how many items can be picked.
    /// </summary>
    List<Character> m_pickedCharacters = new List<Character>(8);
    List<SpellCard> m_pickedSpellCards = new List<SpellCard>(8);

    /// <summary>
    /// Pools of list items, reused by index across Populate calls; items are only ever added, never
    /// removed.
    /// </summary>
    List<RaiderPickerItem> m_pickableMonsters = new List<RaiderPickerItem>(60);
    List<SpellCardPickerItem> m_pickableSpellCards = new List<SpellCardPickerItem>(60);
    List<SpellCard> m_allSpellCards = new List<SpellCard>();
    List<Defender> m_allDefenders = new List<Defender>();

    /// <summary>
    /// These guards keep repeated Populate calls from adding the ClearSlot click handler more than
    /// once.
    /// </summary>
    bool m_initialisedSpellSlots = false;
    bool m_initialisedRaiderSlots = false;

    
    //
    // Public properties
    public List<Character> PickedRaiders
    {
        // Reading either property runs RefreshPicked, which also updates the bonus text, power
        // text and item marks, and then returns the internal list itself.
        get
        {
            RefreshPicked();
            return m_pickedCharacters;
        }
    }

    public List<SpellCard> PickedSpellCards
    {
        get
        {
            RefreshPicked();
            return m_pickedSpellCards;
        }
    }

    // Public function

    void Awake()
    {
        // Slots are loaded before the first tab state is set, because ChangeTabState calls
        // Populate, which builds the picked lists from the slot contents.
        LoadProfile();

        ChangeTabState(TabState.Staff);
    }


    public void OnEnable()
    {
        // Hides the top and bottom bars while the picker is open; PVPHubPopupNew restores them
        // when back is pressed on the AttackerPicker page.
        ManagerCollection.Get<SceneTransitionManager>().ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
        Populate();
    }


    public void OnDisable()
    {
        // Persists whatever the slots hold when the picker closes.
        SaveProfile();
    }


    public void Populate()
    {
        PopulateCharacters();
        PopulateSpellCards();

        RefreshPicked();

        // Only the view is switched here; both collections are populated above whichever tab is
        // active. Showing a tab also marks that collection as seen.
        if (m_tabState == null)
        {
            DKCLog.Error("No Tab State assigned");
        }
        else if (m_tabState.TabState == TabState.Staff)
        {
            m_raiderContainer.Show();
            m_spellCardContainer.Hide();
            m_noSpellsText.Hide();

            ManagerCollection.Get<CharacterManager>().MarkAllSeenInCollection();
        }
        else if (m_tabState.TabState == TabState.Spells)
        {
            m_raiderContainer.Hide();

            // With no owned spell cards, the empty-state text replaces the container.
            if (m_allSpellCards.Count == 0)
            {
                m_noSpellsText.Show();
                m_spellCardContainer.Hide();
            }
            else
            {
                m_noSpellsText.Hide();
                m_spellCardContainer.Show();
            }

            ManagerCollection.Get<SpellCardManager>().MarkAllSeenInCollection();
        }
        else
        {
            DKCLog.Error("Unknown Tab State " + m_tabState.TabState);
        }

        // Continue depends only on raiders; spell cards alone leave it grey.
        m_continueButton.SetState(m_pickedCharacters.Count > 0 ? DKCButton.ButtonStates.ON : DKCButton.ButtonStates.GREY);
    }


    void PopulateSpellCards()
    {
        // Sorting first means pool indices follow rarity, then level, then ID.
        m_allSpellCards = ManagerCollection.Get<SpellCardManager>().OwnedSpellCards();
        m_allSpellCards.Sort(SortSpellCardsGenerally);

        for (int i = 0; i < m_allSpellCards.Count; i++)
        {
            // Get Defender
            SpellCard spellCard = m_allSpellCards[i];

            // Get Picker
            SpellCardPickerItem item = null;
            // Example: 5 owned cards and 8 pooled items reuse items 0 to 4 and hide 5 to 7, while
            // 10 owned cards would instantiate two more. Handlers are attached only when an item
            // is created, so reused items keep a single subscription.
            if (i < m_pickableSpellCards.Count)
            {
                item = m_pickableSpellCards[i];
            }
            else
            {
                item = Instantiate(m_spellCardTemplate);
                item.transform.SetParent(m_spellCardContainer);
                item.transform.localPosition = Vector3.zero;
                item.transform.localScale = Vector3.one;
                item.Selected += SelectSpellCard;
                item.Opened += OpenSpellCard;

                m_pickableSpellCards.Add(item);
            }

            item.Initialise(spellCard);
            item.MarkPicked(m_pickedSpellCards);
            item.gameObject.SetVisible(true);
        }

        for (int i = m_allSpellCards.Count; i < m_pickableSpellCards.Count; i++)
        {
            m_pickableSpellCards[i].gameObject.SetVisible(false);
        }

        // Each slot is given its index and clears itself through ClearSlot when clicked.
        if (!m_initialisedSpellSlots)
        {
            // Init Slots
            for (int i = 0; i < m_spellCardSlots.Length; i++)
            {
                m_spellCardSlots[i].SetIndex(i);
                m_spellCardSlots[i].Clicked += (SpellCardPickerSlot slot) =>
                {
                    ClearSlot(slot, this.m_spellCardSlots, this.m_pickableSpellCards, this.m_pickedSpellCards);
                };
            }

            m_initialisedSpellSlots = true;
        }
    }

    /// <summary>
    /// Sets the GameObject visibility of every slot in the list.
    /// </summary>
    void ToggleSlotsVisibility<T>(List<T> slots, bool visible) where T : Component
    {
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].gameObject.SetVisible(visible);
        }
    }


    void PopulateCharacters()
    {
        // The sorted order carries into the pool, and AutoChoose fills slots in that order.
        m_allDefenders = ManagerCollection.Get<CharacterManager>().GetOwnedDefenders();
        m_allDefenders.Sort(DefenderSelection.SortDefendersGenerally);

        for (int i = 0; i < m_allDefenders.Count; i++)
        {
            // Get Defender
            Defender defender = m_allDefenders[i];

            // Get Picker
            RaiderPickerItem item = null;
            if (i < m_pickableMonsters.Count)
            {
                item = m_pickableMonsters[i];
            }
            else
            {
                item = Instantiate(m_itemTemplate);
                item.transform.SetParent(m_raiderContainer);
                item.transform.localPosition = Vector3.zero;
                item.transform.localScale = Vector3.one;
                item.Selected += SelectRaider;
                item.Opened += OpenRaider;

                m_pickableMonsters.Add(item);
            }

            item.Initialise(defender);
            item.MarkPicked(m_pickedCharacters);
            item.gameObject.SetVisible(true);
        }

        for (int i = m_allDefenders.Count; i < m_pickableMonsters.Count; i++)
        {
            m_pickableMonsters[i].gameObject.SetVisible(false);
        }

        if (!m_initialisedRaiderSlots)
        {
            // Init Slots
            for (int i = 0; i < m_slots.Length; i++)
            {
                m_slots[i].SetIndex(i);
                m_slots[i].Clicked += (RaiderPickerSlot slot) =>
                {
                    ClearSlot(slot, this.m_slots, this.m_pickableMonsters, this.m_pickedCharacters);
                };
            }

            m_initialisedRaiderSlots = true;
        }
    }


    /// <summary>
    /// Clears both picked lists and rebuilds them from slot contents in slot order, so empty slots
    /// leave no gaps; every pooled item is then re-marked against the new lists.
    /// </summary>
    public void RefreshPicked()
    {
        m_pickedCharacters.Clear();
        m_pickedSpellCards.Clear();

        // Counts picked raiders per faction. Example: three raiders of one faction and one of
        // another give counts of 3 and 1, which FactionsManager turns into a modifier and a
        // dominant faction.
        var factionSums = new Dictionary<Faction, int>();

        for (int i = 0; i < m_slots.Length; i++)
        {
            if (m_slots[i].Item != null)
            {
                m_pickedCharacters.Add(m_slots[i].Item);
                Faction faction = m_slots[i].Item.FactionAffiliation;
                if (!factionSums.ContainsKey(faction))
                {
                    factionSums.Add(faction, 0);
                }
                factionSums[faction]++;
            }
        }

        var bonusDamageInfo = ManagerCollection.Get<FactionsManager>().IdentifyRaiderFaction(factionSums);

        // The bonus line is shown only when the modifier differs from 1 and a faction was found,
        // though its text is set either way. Example: a modifier of 2 reads as a 100% bonus.
        m_factionBonusText.gameObject.SetActive(bonusDamageInfo.modifier != 1 && bonusDamageInfo.dominantFaction != Faction.Null);
        m_factionBonusText.SetText($"+ {(bonusDamageInfo.modifier - 1) * 100}% DMG Bonus for    <img={bonusDamageInfo.dominantFaction}/> Masters");

        for (int i = 0; i < m_pickableMonsters.Count; i++)
        {
            m_pickableMonsters[i].MarkPicked(m_pickedCharacters);
        }

        for (int i = 0; i < m_spellCardSlots.Length; i++)
        {
            if (m_spellCardSlots[i].Item != null)
            {
                m_pickedSpellCards.Add(m_spellCardSlots[i].Item);
            }
        }

        for (int i = 0; i < m_pickableSpellCards.Count; i++)
        {
            m_pickableSpellCards[i].MarkPicked(m_pickedSpellCards);
        }

        float raiderPower = PowerLevel.CalculateForAttackers(m_pickedCharacters);
        float spellCardPower = PowerLevel.CalculateForSpellCards(m_pickedSpellCards);

        // Example: raider power 100, spell power 20 and an AttackDamageMultiplier of 1 give (100 +
        // 20) * 2 = 240.
        int bonusMultiplier = 1;
        bonusMultiplier += ManagerCollection.Get<PlayerLevel>().AttackDamageMultiplier;
        // Dont need player level awards because this is only for PVP summary.
        
        float totalPower = (raiderPower + spellCardPower) * bonusMultiplier;
        
        m_partyPowerText.text = $"<img=power_level/> {totalPower.ToStringStandard()}";
    }



    /// <summary>
    /// Fills empty slots in pool order, which follows the sorted owned lists, and skips items
    /// already picked; the bound on the owned count keeps hidden surplus items out. The picked
    /// lists are not rebuilt until Populate runs at the end, so the count limit uses the picks from
    /// before the call. Once every slot is full, the inner search places nothing.
    /// </summary>
    public void AutoChoose()
    {
        // Set all the raiders we have
        for (int i = 0; i < m_pickableMonsters.Count && i < m_allDefenders.Count && m_pickedCharacters.Count < m_slots.Length; i++)
        {
            RaiderPickerItem item = m_pickableMonsters[i];

            if (m_pickedCharacters.Contains(item.Item)) continue;

            for (int j = 0; j < m_slots.Length; j++)
            {
                if (m_slots[j].Item == null)
                {
                    m_slots[j].SetItem(item.Item);
                    break;
                }
            }
        }

        // Set all the spell cards we have
        for (int i = 0; i < m_pickableSpellCards.Count && i < m_allSpellCards.Count && m_pickedSpellCards.Count < m_spellCardSlots.Length; i++)
        {
            SpellCardPickerItem item = m_pickableSpellCards[i];

            if (m_pickedSpellCards.Contains(item.Item)) continue;

            for (int j = 0; j < m_spellCardSlots.Length; j++)
            {
                if (m_spellCardSlots[j].Item == null)
                {
                    m_spellCardSlots[j].SetItem(item.Item);
                    break;
                }
            }
        }

        Populate();
    }


    /// <summary>
    /// Empties every slot and both picked lists directly, without RefreshPicked, then re-marks the
    /// raider items and greys Continue.
    /// </summary>
    public void Clear()
    {
        m_pickedCharacters.Clear();
        m_pickedSpellCards.Clear();

        for (int i = 0; i < m_slots.Length; i++)
        {
            m_slots[i].SetItem(null);
        }
        
        for (int i = 0; i < m_spellCardSlots.Length; i++)
        {
            m_spellCardSlots[i].SetItem(null);
        }
        
        for (int i = 0; i < m_pickableMonsters.Count; i++)
        {
            m_pickableMonsters[i].MarkPicked(m_pickedCharacters);
        }

        m_continueButton.SetState(m_pickedCharacters.Count > 0 ? DKCButton.ButtonStates.ON : DKCButton.ButtonStates.GREY);
    }
    
    
    
    /// <summary>
    /// Plays the info and poke sounds, then opens the info popup through a coroutine.
    /// </summary>
    public void OpenRaider(Defender defender)
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.MonsterSelectInfoPopup);

        ManagerCollection.Get<CharacterSoundManager>().PlayPokeSound(defender);
        ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(defender, CollectionAudioKey.Poke);

        StartCoroutine(DisplayDefenderInfo(defender));
    }

    public IEnumerator DisplayDefenderInfo(Defender defender)
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        // Waits for the info popup to finish loading before looking it up.
        yield return StartCoroutine(sceneManager.LoadPopupAysnc( PopupType.CollectableInfo));

        CollectableInfoPopup m_infoPopup = sceneManager.GetCurrentPopup<CollectableInfoPopup>();

        // Stops when no CollectableInfoPopup is returned.
        if (m_infoPopup == null) yield break;

        if (m_infoPopup != null)
        {
            // Passing SelectRaider and the picked list lets the info popup toggle this raider in
            // or out of a slot by the same path as tapping the list item.
            m_infoPopup.PopulateDefender(m_allDefenders, defender, SelectMenu.RaidSelect, SelectRaider, m_pickedCharacters);
        }


    }

  

    public void OpenSpellCard(SpellCard spellCard)
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.MonsterSelectInfoPopup);

        StartCoroutine(DisplaySpellInfo(spellCard));
    }

    /// <summary>
    /// Follows the same sequence as DisplayDefenderInfo, with SelectSpellCard as the selection
    /// callback.
    /// </summary>
    public IEnumerator DisplaySpellInfo(SpellCard spellCard)
    {
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        yield return StartCoroutine(sceneManager.LoadPopupAysnc( PopupType.CollectableInfo));

        CollectableInfoPopup m_infoPopup = sceneManager.GetCurrentPopup<CollectableInfoPopup>();

        if (m_infoPopup == null) yield break;

        if (m_infoPopup != null)
        {
            m_infoPopup.PopulateSpellCard(m_allSpellCards, spellCard, SelectMenu.RaidSelect, SelectSpellCard, m_pickedSpellCards);
        }


    }

    /// <summary>
    /// A raider that is already slotted is removed; otherwise it goes into the first empty slot.
    /// </summary>
    public void SelectRaider(Defender defender)
    {
        Toggle(defender, m_slots);
    }


    public void SelectSpellCard(SpellCard spell)
    {
        Toggle(spell, m_spellCardSlots);
    }


    /// <summary>
    /// A slotted item is always removed by Toggle, since it is found in the slots. The pickables
    /// are then re-marked against picked, which RemoveFromSlot's RefreshPicked has already rebuilt.
    /// Clicking an empty slot does nothing.
    /// </summary>
    public void ClearSlot<T, Y>(ARaidingPickerSlot<T> slot, ARaidingPickerSlot<T>[] slots, List<Y> pickables, List<T> picked) where Y : APickerItem<T>
    {
        if (slot.Item != null)
        {
            this.Toggle(slot.Item, slots);

            // Mark picks
            for (int i = 0; i < pickables.Count; i++)
            {
                pickables[i].MarkPicked(picked);
            }
        }
    }



    //
    // Private functions
    void Toggle<T>(T character, ARaidingPickerSlot<T>[] slots)
    {
        // Removal is tried first, so a second tap on the same item takes it out; if the item isn't
        // slotted and every slot is full, FillSlot places nothing.
        bool removed = RemoveFromSlot(character, slots);
        if (!removed)
        {
            FillSlot(character, slots);
        }

        // Continue is re-evaluated from the raiders even when a spell card was toggled.
        m_continueButton.SetState(m_pickedCharacters.Count > 0 ? DKCButton.ButtonStates.ON : DKCButton.ButtonStates.GREY);
    }


    /// <summary>
    /// Places the item in the lowest-index empty slot and returns true; the sound and RefreshPicked
    /// run only when a slot was filled.
    /// </summary>
    bool FillSlot<T>(T character, ARaidingPickerSlot<T>[] slots)
    {
        bool filled = false;
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i].Item == null)
            {
                filled = true;
                slots[i].SetItem(character);
                ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.MonsterSelectAssign);
                RefreshPicked();
                break;
            }
        }

        return filled;
    }


    /// <summary>
    /// Clears every slot holding an equal item, so any duplicates are all removed, then refreshes
    /// once at the end. Equals is called on the item, so it must not be null.
    /// </summary>
    bool RemoveFromSlot<T>(T character, ARaidingPickerSlot<T>[] slots)
    {
        bool found = false;

        for (int i = 0; i < slots.Length; i++)
        {
            if (character.Equals(slots[i].Item))
            {
                found = true;
                slots[i].SetItem(default(T));
            }
        }

        if (found) RefreshPicked();

        return found;
    }


    void SaveProfile()
    {
        // One entry per slot is written in slot order between BulkClear and FinishBulk, with an
        // empty string for an empty slot so positions line up on load. Example: slots holding A,
        // nothing and B save as A's ID, an empty string and B's ID.
        var list = KeyValueStorage.GrabList(PROFILE_KEY);
        var spellList = KeyValueStorage.GrabList("RaiderPicker.SpellCards");
        list.BulkClear();
        spellList.BulkClear();

        for (int i = 0; i < m_slots.Length; i++)
        {
            var slot = m_slots[i];
            list.Add(slot.Item == null ? string.Empty : slot.Item.Definition.ID);
        }
        list.FinishBulk();

        for (int i = 0; i < m_spellCardSlots.Length; i++)
        {
            var slot = m_spellCardSlots[i];
            spellList.Add(slot.Item == null ? string.Empty : slot.Item.Definition.ID);
        }
        spellList.FinishBulk();
    }


    void LoadProfile()
    {
        var list = KeyValueStorage.GrabList(PROFILE_KEY);
        var spellList = KeyValueStorage.GrabList("RaiderPicker.SpellCards");
        for (int i = 0; i < list.Count; i++)
        {
            // Stored entries past the current slot count are skipped, and slots past the stored
            // count keep their contents.
            if (i >= m_slots.Length) continue;
            var script = (string)list[i];
            if (string.IsNullOrEmpty(script))
            {
                m_slots[i].SetItem(null);
            }
            else
            {
                // The ID is resolved through CharacterManager, and whatever it returns is placed
                // in the slot.
                var defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId(script);
                m_slots[i].SetItem(defender);
            }
        }
        for (int i = 0; i < spellList.Count; i++)
        {
            if (i >= m_spellCardSlots.Length) continue;
            var script = (string)spellList[i];
            if (string.IsNullOrEmpty(script))
            {
                m_spellCardSlots[i].SetItem(null);
            }
            else
            {
                var spellCard = ManagerCollection.Get<SpellCardManager>().GetSpellCardByStringId(script);
                m_spellCardSlots[i].SetItem(spellCard);
            }
        }
    }

    /// <summary>
    /// Checks the list as of the last RefreshPicked, not the slots directly.
    /// </summary>
    public bool IsThisCharacterPicked(Character character)
    {
        bool retVal = false;
        if (m_pickedCharacters.Contains(character))
        {
            retVal = true;
        }
        return retVal;
    }

    /// <summary>
    /// True only when every raider slot holds an item; spell card slots are not checked, and with
    /// no slots it returns true.
    /// </summary>
    public bool isPickedListFull()
    {
        bool isListFull = true;
        for (int i = 0; i < m_slots.Length; i++)
        {
            if(m_slots[i].Item == null)
            {
                isListFull = false;
            }
        }
        return isListFull;
    }
    


    /// <summary>
    /// Does nothing if the state is already active or no tab group matches it. On a match, the old
    /// group's visuals are swapped back, the new group is shown, and Populate redraws the view.
    /// </summary>
    void ChangeTabState(TabState state)
    {
        if (m_tabState != null && m_tabState.TabState == state) return;

        for (int i = 0; i < m_tabs.Count; i++)
        {
            if (m_tabs[i].TabState == state)
            {
                if (m_tabState != null)
                {
                    m_tabState.TabActive.Hide();
                    m_tabState.TabDisabled.Show();
                }

                m_tabState = m_tabs[i];
                m_tabState.TabActive.Show();
                m_tabState.TabDisabled.Hide();

                Populate();

                break;
            }
        }
    }



    public void StaffButtonPressed()
    {
        ChangeTabState(TabState.Staff);
    }

    public void SpellsButtonPressed()
    {
        ChangeTabState(TabState.Spells);
    }

    /// <summary>
    /// Goes through the hub's BackPressed, which on the AttackerPicker page restores the bars and
    /// returns to Main.
    /// </summary>
    public void BackButtonPressed()
    {
        m_pvpHub.BackPressed();
    }

    /// <summary>
    /// Orders by descending rarity, then descending level, then descending ID. Example: a rarity 3
    /// card against a rarity 1 card gives 1 - 3 = -2, so the rarer card sorts first.
    /// </summary>
    public static int SortSpellCardsGenerally(SpellCard a, SpellCard b)
    {
        int result = (int)b.Definition.Rarity - (int)a.Definition.Rarity;
        if (result != 0) return result;

        result = b.Level - a.Level;
        if (result != 0) return result;

        return b.Definition.ID.CompareTo(a.Definition.ID);
    }
}
