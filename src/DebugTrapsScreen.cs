/*
 * Debug tab for inspecting and changing traps. Awake copies TrapManager's trap list into m_traps
 * and sorts it once, and the dropdown's option indices map straight onto that list, so CurrentTrap
 * is m_traps at the dropdown value. Populate rebuilds the option labels and fills the detail texts
 * for the selected trap; each action (leveling, duplicates, unlocking, buying, random room
 * assignment) changes trap or defense-setup state and then calls Populate to redraw. The selected
 * index is persisted through KeyValueStorage by SaveProfile and LoadProfile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core.Storage;
using MelriLor.Localisation;
using MelriLor.UI;
using Clicker.Core;

public class DebugTrapsScreen : DebugMenuTab
{
    [SerializeField] private Dropdown m_trapNameDropdown = null;

    [SerializeField] private Text m_idText = null;
    [SerializeField] private Text m_spellIDText = null;
    [SerializeField] private SmartText m_spellDescText = null;

    [SerializeField] private Text m_ownedText = null;
    [SerializeField] private Text m_unlockedText = null;

    [SerializeField] private Text m_assignedRoomText = null;
    [SerializeField] private Text m_levelText = null;
    [SerializeField] private Text m_chargesText = null;

    [SerializeField] private InputField m_duplicatesInput = null;
    [SerializeField] private InputField m_levelsInput = null;
    [SerializeField] private Text m_duplicatesText = null;

    /// <summary>
    /// Sorted copy of the manager's traps; its order is fixed at Awake, so later ownership changes
    /// update the [X] labels but do not reorder entries.
    /// </summary>
    private List<Trap> m_traps = null;
    private TrapManager m_manager = null;

    public override void Awake()
    {
        base.Awake();
        m_manager = ManagerCollection.Get<TrapManager>();

        // A new list is built so sorting it leaves the manager's own list in its original order.
        m_traps = new List<Trap>(m_manager.Traps);
        m_traps.Sort(SortDropDown);

        Populate();
    }

    private void Update()
    {
        Trap trap = CurrentTrap();

        if (trap == null)
        {
            return;
        }
    }

    public void Populate()
    {
        List<string> options = new List<string>();
        // Labels are built in m_traps order, an owned trap as "[X]Name" and an unowned one as
        // "[]Name", so option index i always names m_traps[i].
        for (int i = 0; i < m_traps.Count; i++)
        {
            Trap trap = m_traps[i];
            string owned = trap.IsOwned ? "[X]" : "[]";
            string name = string.Format("{0}{1}", owned, MelriLor.Core.Singleton<Localisation>.Instance.Translate(LocalisationStrings.GetTrapName(trap.Definition.ID)));
            options.Add(name);
        }

        m_trapNameDropdown.options.Clear();
        m_trapNameDropdown.AddOptions(options);

        Trap trap2 = CurrentTrap();
        if (trap2 == null)
        {
            return;
        }

        DefenseSetup defenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();

        int envIndex;
        int roomIndex;
        // envIndex and roomIndex are only read when assigned is true, to look up the room name.
        bool assigned = defenseSetup.FindTrapAssignment(trap2.Definition.ID, out envIndex, out roomIndex);

        m_idText.text = trap2.Definition.ID;

        m_ownedText.text = trap2.IsOwned ? "Yes" : "No";
        m_unlockedText.text = trap2.IsUnlocked ? "Yes" : "No";

        m_levelText.text = string.Format("{0} / {1}", trap2.Level, trap2.MaxLevel);
        m_duplicatesText.text = string.Format("{0} / {1}", trap2.Duplicates, trap2.DuplicatesRequiredForNextLevel());
        m_chargesText.text = string.Format("{0} / {1}", trap2.Charges, trap2.MaxCharges);

        m_assignedRoomText.text = assigned ? LocalisationStrings.GetRoomName(envIndex, roomIndex) : "Not Assigned";

        m_spellIDText.text = trap2.Definition.SpellID;
        SpellDefinition spellDef = ManagerCollection.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(trap2.Definition.SpellID, true);
        // Description uses the same fixed preview arguments (-1, 3, 0) as the other debug screens.
        m_spellDescText.text = LocalisationStrings.GetFullSpellDescription(trap2, spellDef, -1, 3, 0);
    }

    public void RandomAssignTrap()
    {
        Trap trap = CurrentTrap();
        if (trap == null)
        {
            return;
        }

        // Random.Range with ints excludes the maximum, so the environment is one of
        // 0..GeneratorGroupsUnlocked-1; the room is drawn from environmentIndex up to, but
        // excluding, the unlocked generator count of group 0, and the trap is assigned only if
        // that group is purchased and that generator is owned, otherwise nothing changes before
        // the redraw.
        int environmentIndex = Random.Range(0, CurrencyGeneratorManager.Instance.GeneratorGroupsUnlocked);

        if (CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(environmentIndex).IsPurchased)
        {
            int roomIndex = Random.Range(environmentIndex, CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(0).CountUnlockedGenerators());

            if (CurrencyGeneratorManager.Instance.IsGeneratorOwned(environmentIndex, roomIndex))
            {
                DefenseSetup defenseSetup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();

                defenseSetup.AssignTrap(trap.Definition.ID, environmentIndex, roomIndex);
            }
        }

        Populate();
    }

    /// <summary>
    /// Builds, for each unlocked environment, the room indices 0..CountUnlockedGenerators-1,
    /// removes the rooms already taken by assigned traps, then shuffles a copy of the trap list and
    /// redraws.
    /// </summary>
    public void RandomAssignAll()
    {
        int numGroups = CurrencyGeneratorManager.Instance.GeneratorGroupsUnlocked;

        Dictionary<int, List<int>> freeSpaces = new Dictionary<int, List<int>>();

        for (int environment = 0; environment < CurrencyGeneratorManager.Instance.GeneratorGroupsUnlocked; environment++)
        {
            List<int> rooms = new List<int>();
            for (int room = 0; room < CurrencyGeneratorManager.Instance.GetCurrencyGeneratorGroup(environment).CountUnlockedGenerators(); room++)
            {
                rooms.Add(room);
            }

            freeSpaces.Add(environment, rooms);;
        }

        List<Trap> traps = new List<Trap>(ManagerCollection.Get<TrapManager>().Traps);

        for (int i = 0; i < traps.Count; i++)
        {
            Trap trap = traps[i];
            if (trap.IsAssigned())
            {
                // The trap's environment must be one of the keys added above, otherwise the
                // dictionary lookup throws KeyNotFoundException.
                freeSpaces[trap.EnvironmentIndex].Remove(trap.RoomIndex);
            }
        }

        traps.Shuffle();

        Populate();
    }

    /// <summary>
    /// The dropdown value must be within m_traps; the options are built from the same list, so
    /// their counts match.
    /// </summary>
    private Trap CurrentTrap()
    {
        return m_traps[m_trapNameDropdown.value];
    }

    public void ChangeTrap(bool increment)
    {
        int i = m_trapNameDropdown.value;
        int count = m_trapNameDropdown.options.Count;

        if (increment)
        {
            // Wraps around both ends: with 10 options, index 9 incremented gives (9+1+10)%10 = 0
            // and index 0 decremented gives (0-1+10)%10 = 9.
            m_trapNameDropdown.value = (i + 1 + count) % count;
        }
        else
        {
            m_trapNameDropdown.value = (i - 1 + count) % count;
        }

        Populate();
    }

    /// <summary>
    /// The index argument is not read; Populate takes the selection from the dropdown's value.
    /// </summary>
    public void SetTrap(int index)
    {
        Populate();
    }

    public void PromoteTrap()
    {
        int index;
        if (int.TryParse(m_levelsInput.text, out index))
        {
            Trap trap = CurrentTrap();
            // CanLevelUp is checked once, before the loop, and LevelUp then runs the entered
            // number of times without rechecking; a non-numeric entry skips everything, including
            // the redraw.
            if (trap.CanLevelUp())
            {
                for (int i = 0; i < index; i++)
                {
                    trap.LevelUp();
                }
            }

            Populate();
        }
    }

    public void LevelAllTraps()
    {
        int index;
        if (int.TryParse(m_levelsInput.text, out index))
        {
            // Every owned trap is leveled by the entered count with no CanLevelUp check; unowned
            // traps are left alone.
            for (int i = 0; i < m_manager.Traps.Count; i++)
            {
                Trap trap = m_manager.Traps[i];
                if (trap.IsOwned)
                {
                    for (int j = 0; j < index; j++)
                    {
                        trap.LevelUp();
                    }
                }
            }
            Populate();
        }
    }

    public void AddDuplicatesAll()
    {
        int index;
        if (int.TryParse(m_duplicatesInput.text, out index))
        {
            for (int i = 0; i < m_manager.Traps.Count; i++)
            {
                Trap trap = m_manager.Traps[i];
                if (trap.IsOwned)
                {
                    AddDuplicatesToTrap(trap, index);
                }
            }
            Populate();
        }
    }

    private void AddDuplicatesToTrap(Trap trap, int amount)
    {
        trap.AddDuplicates(amount);
    }

    public void AddDuplicates()
    {
        int index;
        if (int.TryParse(m_duplicatesInput.text, out index))
        {
            AddDuplicatesToTrap(CurrentTrap(), index);
            Populate();
        }
    }

    public void UnlockAllTraps()
    {
        for (int i = 0; i < m_manager.Traps.Count; i++)
        {
            Trap trap = m_manager.Traps[i];
            if (trap.CanBeUnlocked)
            {
                trap.Unlock();
            }
        }

        Populate();
    }

    /// <summary>
    /// Unlocks whatever can be unlocked, then gives each trap that is not owned a single duplicate.
    /// </summary>
    public void BuyAllTraps()
    {
        for (int i = 0; i < m_manager.Traps.Count; i++)
        {
            Trap trap = m_manager.Traps[i];
            if (trap.CanBeUnlocked)
            {
                trap.Unlock();
            }

            if (!trap.IsOwned)
            { 
                trap.AddDuplicates(1);
            }
        }

        Populate();
    }

    public void BuyTrap()
    {
        Trap trap = CurrentTrap();
        trap.Adopt();
        Populate();
    }

    public override void SaveProfile()
    {
        // Only the dropdown index is stored, so it points at the same trap only while the sorted
        // m_traps order stays the same.
        KeyValueStorage.SetValue("DebugTraps.SelectedTrap", m_trapNameDropdown.value);
    }

    public override void LoadProfile()
    {
        // Falls back to index 0 when no value was saved.
        m_trapNameDropdown.value = (int)KeyValueStorage.GetValue("DebugTraps.SelectedTrap", 0);
    }

    /// <summary>
    /// Comparison for List.Sort: owned traps come before unowned ones, and within each group traps
    /// are ordered by Definition.ID using string.CompareTo.
    /// </summary>
    private static int SortDropDown(Trap a, Trap b)
    {
        if (a.IsOwned != b.IsOwned)
        {
            return a.IsOwned ? -1 : 1;
        }

        return a.Definition.ID.CompareTo(b.Definition.ID);
    }
}
