/*
 * Shows a tabbed collection of defenders, traps and spell cards grouped by dungeon location, with
 * tab badges for new and level-ready items. Awake caches the three managers and picks the opening
 * tab from their counts. It then clones the first child dungeon panel so there is one panel per
 * generator group plus one, and a coroutine fills the panels, sorted by rarity. Changing tab marks
 * that category as seen, refreshes badges and, once every panel is filled, redraws each panel. A
 * separate scroll lerp centres a chosen element over a set time while input is blocked.
 */
using Clicker.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class MonsterCollectionPopup : Popup
{
    [SerializeField]
    private SproingyScrollRect m_scrollRect;

    [SerializeField]
    private List<TabGroup> m_tabs;

    [SerializeField]
    private BadgeUI[] m_monsterTabBadges;

    [SerializeField]
    private BadgeUI[] m_spellCardTabBadges;

    [SerializeField]
    private BadgeUI[] m_trapTabBadges;

    /// <summary>
    /// Set by SetLerpTarget; LerpNormalizePosition reads it, so SetLerpTarget must be called first.
    /// </summary>
    private RectTransform m_lerpTarget;

    /// <summary>
    /// Null until PopulatePanels; index i holds the panel for CharacterSortUtility.LOCATIONS[i].
    /// </summary>
    private List<MonsterCollectionDungeon> m_dungeonPanels;

    /// <summary>
    /// Content position captured in SetLerpTarget; a lerp fraction of 0 returns the content here.
    /// </summary>
    private Vector3 m_lerpStartScrollPosition;

    /// <summary>
    /// Stays false until AsyncPrepare has filled every panel; until then ChangeTabState skips
    /// redrawing panels that may not be initialised yet.
    /// </summary>
    private bool m_hasLoadedAllDungeons;

    private CharacterManager m_characterManager;

    private TrapManager m_trapManager;

    private SpellCardManager m_spellCardManager;

    /// <summary>
    /// Starts as None so the first ChangeTabState call from Awake is never skipped as a repeat.
    /// </summary>
    private TabState m_tabState = TabState.None;

    public TabState TabState
    {
        get
        {
            return m_tabState;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Managers are cached here because OnEnable subscribes to them, and Unity runs Awake
        // before the first OnEnable.
        m_characterManager = ManagerCollection.Get<CharacterManager>();
        m_trapManager = ManagerCollection.Get<TrapManager>();
        m_spellCardManager = ManagerCollection.Get<SpellCardManager>();

        // Runs before the panels exist; m_hasLoadedAllDungeons is still false, so only tabs and
        // badges update.
        DetermineDefaultTab();

        // Guard so the panel clones are made only once.
        if (m_dungeonPanels == null)
        {
            PopulatePanels();
        }
    }

    private void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so no handler stays attached
        // while the popup is disabled.
        m_characterManager.OnNewStatusChanged += UpdateBadging;
        m_characterManager.OnDefenderPurchased += OnDefenderPurchased;

        m_trapManager.OnNewStatusChanged += UpdateBadging;
        m_trapManager.OnTrapPurchased += OnTrapPurchased;

        m_spellCardManager.OnNewStatusChanged += UpdateBadging;
        m_spellCardManager.OnSpellCardPurchased += OnSpellCardPurchased;
    }

    private void OnDisable()
    {
        m_characterManager.OnNewStatusChanged -= UpdateBadging;
        m_characterManager.OnDefenderPurchased -= OnDefenderPurchased;

        m_trapManager.OnNewStatusChanged -= UpdateBadging;
        m_trapManager.OnTrapPurchased -= OnTrapPurchased;

        m_spellCardManager.OnNewStatusChanged -= UpdateBadging;
        m_spellCardManager.OnSpellCardPurchased -= OnSpellCardPurchased;
    }

    /// <summary>
    /// The purchase arguments are unused; any purchase may change the badge counts, so all badges
    /// are recounted.
    /// </summary>
    private void OnDefenderPurchased(Defender d, int i)
    {
        UpdateBadging();
    }

    private void OnTrapPurchased(Trap d, int i)
    {
        UpdateBadging();
    }

    private void OnSpellCardPurchased(SpellCard d, int i)
    {
        UpdateBadging();
    }

    /// <summary>
    /// Level-up counts take priority over new counts, and Staff, Traps, Spells is the order within
    /// each group. For example, newStaff 3 and levelUpTrap 1 opens Traps. All zero opens Staff.
    /// Going through ChangeTabState also marks the chosen category as seen.
    /// </summary>
    private void DetermineDefaultTab()
    {
        int newStaff = m_characterManager.NewDefenderCount(true);
        int levelUpStaff = m_characterManager.ReadyToLevelDefenderCount();

        int newTrap = m_trapManager.NewTrapCount(true);
        int levelUpTrap = m_trapManager.ReadyToLevelTrapCount();

        int newSpell = m_spellCardManager.NewSpellCardCount(true);
        int levelUpSpell = m_spellCardManager.ReadyToLevelSpellCardCount();

        //Level up first
        if (levelUpStaff > 0)
        {
            ChangeTabState(TabState.Staff);
        }
        else if (levelUpTrap > 0)
        {
            ChangeTabState(TabState.Traps);
        }
        else if (levelUpSpell > 0)
        {
            ChangeTabState(TabState.Spells);
        }
        //New second
        else if (newStaff > 0)
        {
            ChangeTabState(TabState.Staff);
        }
        else if (newTrap > 0)
        {
            ChangeTabState(TabState.Traps);
        }
        else if (newSpell > 0)
        {
            ChangeTabState(TabState.Spells);
        }
        //finally default to monsters
        else
        {
            ChangeTabState(TabState.Staff);
        }
    }

    private void PopulatePanels()
    {
        CurrencyGeneratorManager currencyGeneratorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        // The list ends up with MaxGeneratorGroups + 1 panels, the existing one plus one clone per
        // group; for example, 4 groups give 5 panels.
        m_dungeonPanels = new List<MonsterCollectionDungeon>(currencyGeneratorManager.MaxGeneratorGroups);

        //Add the start panel
        MonsterCollectionDungeon startPanel = GetComponentInChildren<MonsterCollectionDungeon>();
        // The first MonsterCollectionDungeon found among the children is both panel 0 and the
        // template for every clone.
        m_dungeonPanels.Add(startPanel);

        //Instantiate the rest
        for (int i = 1; i < currencyGeneratorManager.MaxGeneratorGroups + 1; i++)
        {
            GameObject g = GameObject.Instantiate(startPanel.gameObject, startPanel.transform.parent, true);
            MonsterCollectionDungeon defenderPanel = g.GetComponent<MonsterCollectionDungeon>();
            defenderPanel.transform.SetAsLastSibling();
            // Moving the clone to last and then to childCount - 2 leaves it just before the child
            // that was last before it was added, so that child keeps the final position.
            defenderPanel.transform.SetSiblingIndex(defenderPanel.transform.parent.childCount - 2);
            m_dungeonPanels.Add(defenderPanel);
        }

        // Panel contents are filled over several frames by the coroutine.
        StartCoroutine(AsyncPrepare());
    }

    /// <summary>
    /// Builds the location dictionaries once and then fills the panels. Panels 0 to 2 are filled in
    /// the first frame and later ones one per frame. With 5 panels, panels 3 and 4 come on the next
    /// two frames, and the loaded flag is set a frame after that.
    /// </summary>
    private IEnumerator AsyncPrepare()
    {
        SortedDictionary<string, List<Defender>> charactersByLocation = LoadDefenders();
        SortedDictionary<string, List<SpellCard>> spellsByLocation = LoadSpellCards();
        SortedDictionary<string, List<Trap>> trapsByLocation = LoadTraps();

        // Every location's sorted defender list is appended in the dictionary's key order, giving
        // all panels one shared list of every defender.
        List<Defender> allAreaDefenders = new List<Defender>();

        //Sort each list of characters
        foreach(List<Defender> triggers in charactersByLocation.Values)
        {
            triggers.Sort(CardSorter);
            allAreaDefenders.AddRange(triggers);
        }

        for (int i = 0; i < m_dungeonPanels.Count; i++)
        {
            PopulateDungeon(i, charactersByLocation, spellsByLocation, trapsByLocation, allAreaDefenders);

            //Delay display of dungeons no immediately visible to avoid hitching up front
            if (i >= 2)
            {
                yield return 0;
            }
        }

        m_hasLoadedAllDungeons = true;
    }

    private void PopulateDungeon(int dungeonIndex,
                                 SortedDictionary<string, List<Defender>> charactersByLocation,
                                 SortedDictionary<string, List<SpellCard>> spellsByLocation,
                                 SortedDictionary<string, List<Trap>> trapsByLocation,
                                 List<Defender> allAreaDefenders)
    {
        // LOCATIONS needs at least as many entries as there are panels, or this index is out of
        // range.
        string dungeonLocationId = CharacterSortUtility.LOCATIONS[dungeonIndex];

        List<Defender> characterList = null;
        List<SpellCard> spellList = null;
        List<Trap> trapList = null;

        //If we don't have characters for a location, make sure we have an empty list
        if (!charactersByLocation.TryGetValue(dungeonLocationId, out characterList))
        {
            characterList = new List<Defender>();
        }

        if (!spellsByLocation.TryGetValue(dungeonLocationId, out spellList))
        {
            spellList = new List<SpellCard>();
        }

        if (!trapsByLocation.TryGetValue(dungeonLocationId, out trapList))
        {
            trapList = new List<Trap>();
        }

        characterList.Sort(CardSorter);
        spellList.Sort(CardSorter);
        trapList.Sort(CardSorter);


        MonsterCollectionDungeon panel = m_dungeonPanels[dungeonIndex];
        panel.Initialize(dungeonLocationId, characterList, allAreaDefenders, spellList, trapList, this);
    }

    /// <summary>
    /// Walks the trap unlock database in index order and groups traps by LocationId. The entry for
    /// a location is created before the lookup, so a location whose traps are all missing still
    /// maps to an empty list. Ids with no matching trap are logged and skipped.
    /// </summary>
    private static SortedDictionary<string, List<Trap>> LoadTraps()
    {
        SortedDictionary<string, List<Trap>> trapsByLocation = new SortedDictionary<string, List<Trap>>();
        TrapUnlockDatabase db = ManagerCollection.Get<TrapManager>().TrapUnlockDatabase;

        for (int i = 0; i < db.Count; i++)
        {
            TrapUnlockDefinition def = db[i];

            if (!trapsByLocation.ContainsKey(def.LocationId))
            {
                trapsByLocation[def.LocationId] = new List<Trap>();
            }

            Trap trap = ManagerCollection.Get<TrapManager>().GetTrapByStringId(def.ID);

            if (trap != null)
            {
                trapsByLocation[def.LocationId].Add(trap);
            }
            else
            {
                DKCLog.Error("Missing trap definition for trap " + def.ID + " referenced in TrapUnlockDatabase.");
            }
        }

        return trapsByLocation;
    }

    /// <summary>
    /// Works like LoadTraps but keys spell cards by LocationUnlockID.
    /// </summary>
    private static SortedDictionary<string, List<SpellCard>> LoadSpellCards()
    {
        SortedDictionary<string, List<SpellCard>> spellsByLocation = new SortedDictionary<string, List<SpellCard>>();
        SpellCardUnlockDatabase db = ManagerCollection.Get<SpellCardManager>().SpellCardUnlockDatabase;

        for (int i = 0; i < db.Count; i++)
        {
            SpellCardUnlockDefinition def = db[i];

            if (!spellsByLocation.ContainsKey(def.LocationUnlockID))
            {
                spellsByLocation[def.LocationUnlockID] = new List<SpellCard>();
            }

            SpellCard d = ManagerCollection.Get<SpellCardManager>().GetSpellCardByStringId(def.ID);

            if (d != null)
            {
                spellsByLocation[def.LocationUnlockID].Add(d);
            }
            else
            {
                DKCLog.Error("Missing spell definition for spell " + def.ID + " referenced in SpellCardUnlockDatabase.");
            }
        }

        return spellsByLocation;
    }

    /// <summary>
    /// Works like LoadTraps but keys defenders by UnlockLocation.
    /// </summary>
    private static SortedDictionary<string, List<Defender>> LoadDefenders()
    {
        SortedDictionary<string, List<Defender>> charactersByLocation = new SortedDictionary<string, List<Defender>>();
        CharacterUnlockDatabase db = ManagerCollection.Get<CharacterManager>().CharacterUnlockDatabase;

        for (int i = 0; i < db.Count; i++)
        {
            CharacterUnlockDefinition def = db[i];

            if (!charactersByLocation.ContainsKey(def.UnlockLocation))
            {
                charactersByLocation[def.UnlockLocation] = new List<Defender>();
            }

            Defender d = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId(def.ID);

            if (d != null)
            {
                charactersByLocation[def.UnlockLocation].Add(d);
            }
            else
            {
                DKCLog.Error("Missing character definition for defender " + def.ID + " referenced in CharacterUnlockDatabase.");
            }
        }

        return charactersByLocation;
    }

    private void ChangeTabState(TabState state)
    {
        // A repeat press on the current tab does nothing, so nothing is re-marked or redrawn.
        if (m_tabState == state)
        {
            return;
        }

        m_tabState = state;
        UpdateTabUIElements();

        if (state == TabState.Staff)
        {
            m_characterManager.MarkAllSeenInCollection();
        }
        else if (state == TabState.Traps)
        {
            m_trapManager.MarkAllSeenInCollection();
        }
        else if (state == TabState.Spells)
        {
            m_spellCardManager.MarkAllSeenInCollection();
        }

        // Badges are refreshed after marking, so the counts they read include this tab's marking.
        UpdateBadging();

        // Before loading finishes, the remaining panels have not been initialised yet and are
        // skipped.
        if (m_hasLoadedAllDungeons)
        {
            for (int i = 0; i < m_dungeonPanels.Count; i++)
            {
                m_dungeonPanels[i].DisplayTabContent();
            }
        }

    }

    /// <summary>
    /// Each tab shows its active graphic if its TabState matches the current one; otherwise it
    /// shows its disabled graphic.
    /// </summary>
    public void UpdateTabUIElements()
    {
        for (int i = 0; i < m_tabs.Count; i++)
        {
            if (m_tabs[i].TabState == m_tabState)
            {
                m_tabs[i].TabActive.Show();
                m_tabs[i].TabDisabled.Hide();
            }
            else
            {
                m_tabs[i].TabActive.Hide();
                m_tabs[i].TabDisabled.Show();
            }
        }
    }

    /// <summary>
    /// Reads all six counts, then applies each category's pair to every badge of that category's
    /// tab.
    /// </summary>
    private void UpdateBadging()
    {
        int newStaff = m_characterManager.NewDefenderCount(true);
        int levelUpStaff = m_characterManager.ReadyToLevelDefenderCount();

        int newTrap = m_trapManager.NewTrapCount(true);
        int levelUpTrap = m_trapManager.ReadyToLevelTrapCount();

        int newSpell = m_spellCardManager.NewSpellCardCount(true);
        int levelUpSpell = m_spellCardManager.ReadyToLevelSpellCardCount();

        for (int i = 0; i < m_monsterTabBadges.Length; ++i)
        {
            SetBadge(m_monsterTabBadges[i], newStaff, levelUpStaff);
        }
        for (int i = 0; i < m_trapTabBadges.Length; ++i)
        {
            SetBadge(m_trapTabBadges[i], newTrap, levelUpTrap);
        }
        for (int i = 0; i < m_spellCardTabBadges.Length; ++i)
        {
            SetBadge(m_spellCardTabBadges[i], newSpell, levelUpSpell);
        }
    }

    /// <summary>
    /// A level-ready count wins over a new count. New 3 with ready 2 shows a Count badge of 2. New
    /// 3 with ready 0 shows New 3. Both zero clear the badge.
    /// </summary>
    private void SetBadge(BadgeUI badgeUI, int newCount, int readyToLevelCount)
    {
        if (readyToLevelCount == 0)
        {
            if (newCount == 0)
            {
                badgeUI.SetBadge(BadgeTypes.None);
            }
            else
            {
                badgeUI.SetBadge(BadgeTypes.New, newCount);
            }
        }
        else
        {
            badgeUI.SetBadge(BadgeTypes.Count, readyToLevelCount);
        }
    }

    /// <summary>
    /// Orders by descending rarity, then by descending Id. With a.Rarity 1 and b.Rarity 3, the
    /// result is 2, so b comes first. On equal rarity, the reversed CompareTo puts the larger Id
    /// first.
    /// </summary>
    private static int CardSorter(ICollectable a, ICollectable b)
    {
        int result = b.Rarity - a.Rarity;
        if (result == 0)
        {
            result = b.Id.CompareTo(a.Id);
        }

        return result;
    }

    ///////////
    //  NUF  //
    ///////////

    public void SetLerpTarget(RectTransform rectTransform)
    {
        // Captures the current content position as the lerp start.
        m_lerpTarget = rectTransform;
        m_lerpStartScrollPosition = m_scrollRect.content.position;
    }

    /// <summary>
    /// Finds the world-space offset between the centre of the scroll rect and the centre of the
    /// target, and adds only its y to the content position, which gives the position where the
    /// target sits vertically centred. The content then moves a fraction of the way there from the
    /// captured start. The end point is recomputed from the current content position on each call.
    /// </summary>
    public void LerpNormalizePosition(float percentage)
    {
        Vector3 lerpStart = m_scrollRect.transform.TransformPoint(m_scrollRect.transform.GetComponent<RectTransform>().rect.center);
        Vector3 lerpTarget = m_lerpTarget.TransformPoint(m_lerpTarget.rect.center);
        Vector3 difference = lerpStart - lerpTarget;

        Vector3 newPosition = m_scrollRect.content.position;
        newPosition.y += difference.y;

        Vector3 lerped = Vector3.Lerp(m_lerpStartScrollPosition, newPosition, percentage);
        m_scrollRect.content.position = lerped;
    }

    public IEnumerator PerformNUFLerp(float duration)
    {
        // Input stays blocked under this flag until the final position is applied below.
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.MonsterCollectionAnim);

        float elapsed = 0;
        while (elapsed < duration)
        {
            // elapsed is increased only after the yield, so the first frame uses a fraction of 0.
            LerpNormalizePosition(elapsed / duration);
            yield return 0;

            elapsed += Time.deltaTime;
        }

        // The final call with 1 lands exactly on the centred position even if the last frame
        // overshot; a duration of zero or less skips the loop and jumps straight here.
        LerpNormalizePosition(1);

        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.MonsterCollectionAnim);
        yield break;
    }

    public void StaffButtonPressed()
    {
        ChangeTabState(TabState.Staff);
    }

    public void TrapsButtonPressed()
    {
        ChangeTabState(TabState.Traps);
    }

    public void SpellsButtonPressed()
    {
        ChangeTabState(TabState.Spells);
    }

    public override bool BackPressed()
    {
        // On Traps or Spells, back returns to Staff and consumes the press; only Staff or any
        // other state falls through to the base popup's back handling.
        switch (TabState)
        {
            case TabState.Traps:
            case TabState.Spells:
                StaffButtonPressed();
                return true;

            case TabState.Staff:
            default:
                return base.BackPressed();
        }
    }
}
