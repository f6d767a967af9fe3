/*
 * Holds three defense setups indexed by DefenseSetupType and keeps one of them active. Only the
 * active setup is advanced by UpdateTime, and only its defender and trap assignment events are
 * re-raised through OnDefenderAssigned and OnTrapAssigned. LoadData must run before the other
 * methods, because it builds the character and trap collections, creates and registers the setups,
 * and attaches profile delegates that persist the two own setups. PostLoadProfile then moves
 * legacy per-defender assignments into those setups. Shutdown removes the event subscriptions and
 * profile registrations made earlier.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core.Storage;

using Clicker.Core;

public class DefenseSetupManager : MonoBehaviour, IInitialised, IDataLoadable, IProfileDelegate, IUpdatable
{
    /// <summary>
    /// Per-setup listener subscribed to one DefenseSetup's assignment events. It forwards an event
    /// to the manager only while its SetupType equals the manager's active type, so events from
    /// inactive setups are dropped.
    /// </summary>
    public class EventHandler
    {
        private DefenseSetupManager m_manager;

        public EventHandler(
            DefenseSetupManager manager, 
            DefenseSetupType    type)
        {
            SetupType = type;
            m_manager = manager;
        }

        public DefenseSetupType SetupType { get; private set; }

        public void HandleDefenderAssigned(Defender defender, int location, int room)
        {
            if (m_manager.SetupType == SetupType)
            {
                m_manager.HandleDefenderAssigned(defender, location, room);
            }
        }

        public void HandleTrapAssigned(Trap trap, int location, int room)
        {
            if (m_manager.SetupType == SetupType)
            {
                m_manager.HandleTrapAssigned(trap, location, room);
            }
        }
    }

    /// <summary>
    /// Persists one DefenseSetup under a storage key and asks the Profile to queue a save of itself
    /// whenever the setup's assignments change. Shutdown must be called to remove that
    /// AssignmentChanged subscription.
    /// </summary>
    public class ProfileDelegate : IProfileDelegate
    {
        private DefenseSetup    m_defenseSetup;
        private string          m_profileKey;

        public ProfileDelegate(
            DefenseSetup    setup,
            string          key)
        {
            m_defenseSetup      = setup;
            m_profileKey        = key;

            m_defenseSetup.AssignmentChanged += HandleAssignementChanged;
        }

        public void Shutdown()
        {
            m_defenseSetup.AssignmentChanged -= HandleAssignementChanged;
        }

        public string Id => m_profileKey;

        /// <summary>
        /// Saving uses GrabList, while loading uses TryGetKeyValue and leaves the setup untouched
        /// when nothing is stored under the key.
        /// </summary>
        public void SaveProfile()
        {
            MelriLor.Core.Storage.ListValue profileValue = MelriLor.Core.Storage.KeyValueStorage.GrabList(m_profileKey);
            m_defenseSetup.SaveIntoProfile(profileValue);
        }

        public void LoadProfile()
        {
            ListValue profileValue = null;
            if (KeyValueStorage.TryGetKeyValue(m_profileKey, out profileValue))
            {
                m_defenseSetup.LoadFromProfile(profileValue);
            }
        }

        public void PostLoadProfile() { }

        /// <summary>
        /// Queues the save instead of saving at once, so several assignment changes can be written
        /// by one later save of this delegate.
        /// </summary>
        private void HandleAssignementChanged()
        {
            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    /// <summary>
    /// These start as empty lambdas so HandleDefenderAssigned and HandleTrapAssigned can invoke
    /// them without a null check.
    /// </summary>
    public System.Action<Defender, int, int>    OnDefenderAssigned = (a, b, c) => {};
    public System.Action<Trap, int, int>        OnTrapAssigned = (a, b, c) => {};

    private DefenseSetupType                            m_setupType;
    /// <summary>
    /// Both arrays are indexed by the integer value of DefenseSetupType, and their length of 3
    /// bounds the types that Register and GetDefenseSetup accept.
    /// </summary>
    private DefenseSetup[]                              m_defenseSetups =   new DefenseSetup[3];
    private DefenseSetupManager.EventHandler[]          m_eventHandlers =   new DefenseSetupManager.EventHandler[3];
    private CharacterCollection                         m_ownCharacterCollection;

    private List<ProfileDelegate>                       m_profileDelegates = new List<ProfileDelegate>();

    public DefenseSetupType SetupType => m_setupType;

    public DefenseSetup GetCurrentDefenseSetup()
    {
        return GetDefenseSetup(m_setupType);
    }

    /// <summary>
    /// Logs an error and returns null when the type's integer value is not below the array length.
    /// Callers such as UpdateTime and ClearOngoingEffect check for null.
    /// </summary>
    public DefenseSetup GetDefenseSetup(DefenseSetupType type)
    {
        if ((int)type < m_defenseSetups.Length)
        {
            return m_defenseSetups[(int)type];
        }

        DKCLog.Error("Invalid defense setup type selected");
        return null;
    }

    /// <summary>
    /// The old setup is read before m_setupType changes so the new one can take over from it
    /// through ChangeFrom. If either slot is empty, the type still changes but nothing is handed
    /// over. Passing the current type calls ChangeFrom with the setup itself.
    /// </summary>
    public void ChangeActiveSetupType(DefenseSetupType type)
    {
        DefenseSetup oldSetup = GetCurrentDefenseSetup();

        m_setupType             = type;

        DefenseSetup newSetup   = GetCurrentDefenseSetup();

        if (oldSetup != null && newSetup != null)
        {
            newSetup.ChangeFrom(oldSetup);
        }
    }

    public void ClearOngoingEffect(ulong effectId)
    {
        DefenseSetup currentSetup = GetCurrentDefenseSetup();

        if (currentSetup != null)
        {
            currentSetup.ClearOngoingEffect(effectId);
        }
    }
    public void Initialise()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
    }

    /// <summary>
    /// Undoes the subscriptions made by Initialise, Register and AddProfileDelegate. Slots with no
    /// handler were never registered and are skipped.
    /// </summary>
    public void Shutdown()
    {
        if (ManagerCollection.Get<PrestigeManager>() != null)
        {
            ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
        }

        for (int i = 0; i < m_defenseSetups.Length; ++i)
        {
            var handler = m_eventHandlers[i];
            if (handler != null)
            {
                m_defenseSetups[i].OnDefenderAssigned   -= handler.HandleDefenderAssigned;
                m_defenseSetups[i].OnTrapAssigned       -= handler.HandleTrapAssigned;
            }
        }

        // Each delegate is deregistered from the Profile before its own Shutdown removes its
        // AssignmentChanged subscription. The list is then emptied, so a repeated Shutdown does
        // nothing more for them.
        for (int i = 0; i < m_profileDelegates.Count; ++i)
        {
            SingletonInstance<Profile>.Instance.Deregister(m_profileDelegates[i]);

            m_profileDelegates[i].Shutdown();
        }
        m_profileDelegates.Clear();
    }

    public void LoadData(IDataLoader loader)
    {
        var currencyGeneratorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        var characterManager = ManagerCollection.Get<CharacterManager>();
        var trapManager = ManagerCollection.Get<TrapManager>();

        // The audit and own PvP setups share these own-dungeon character and trap collections,
        // which are the only collections loaded from the loader here. The opponent collections are
        // created without loading.
        m_ownCharacterCollection = new CharacterCollection(
            characterManager,
            ownDungeon: true);

        CharacterCollection opponentCollection = new CharacterCollection(
            characterManager,
            ownDungeon: false);

        TrapCollection trapCollection = new TrapCollection(
            trapManager,
            ownDungeon: true);

        TrapCollection opponentTrapCollection = new TrapCollection(
            trapManager,
            ownDungeon: false);

        m_ownCharacterCollection.LoadData(loader);
        trapCollection.LoadData(loader);

        DefenseSetup auditSetup = new DefenseSetup(
            m_ownCharacterCollection,
            trapCollection,
            currencyGeneratorManager.MaxGeneratorGroups,
            currencyGeneratorManager.MaxGeneratorsPerGroup);

        DefenseSetup pvpOwnSetup = new LocalPvPDefenseSetup(
            m_ownCharacterCollection,
            trapCollection,
            currencyGeneratorManager.MaxGeneratorGroups,
            currencyGeneratorManager.MaxGeneratorsPerGroup);

        DefenseSetup pvpOpponentSetup = new RemotePvPDefenseSetup(
            opponentCollection,
            opponentTrapCollection,
            currencyGeneratorManager.MaxGeneratorGroups,
            currencyGeneratorManager.MaxGeneratorsPerGroup);

        // Each setup is stored at the index of its type, and that index decides which setup
        // GetDefenseSetup returns.
        Register(DefenseSetupType.OwnAuditDefense, auditSetup);
        Register(DefenseSetupType.OwnPvPDefense, pvpOwnSetup);
        Register(DefenseSetupType.OpponentPvPDefense, pvpOpponentSetup);

        // CharacterAssignmentManager works against the audit setup, which is also the one
        // OnPrestige clears.
        ManagerCollection.Get<CharacterAssignmentManager>().SetDefenseSetup(auditSetup);

        // Only the audit and own PvP setups get profile delegates, so the opponent setup is never
        // saved to or loaded from storage.
        AddProfileDelegate(new ProfileDelegate(auditSetup, "dojo:ownds"));
        AddProfileDelegate(new ProfileDelegate(pvpOwnSetup, "dojo:ownpvpds"));
    }

    private void AddProfileDelegate(ProfileDelegate profileDelegate)
    {
        SingletonInstance<Profile>.Instance.Register(profileDelegate);
        m_profileDelegates.Add(profileDelegate);
    }

    /// <summary>
    /// The runtime type name serves as the profile id. The manager's own save and load are empty
    /// because the setups are persisted by their ProfileDelegates.
    /// </summary>
    public string Id => this.GetType().Name;

    public void SaveProfile() {}

    public void LoadProfile() {}

    /// <summary>
    /// Migrates legacy per-defender assignments after profiles load. A defender with a
    /// LegacyEnvironmentIndex other than -1 is assigned to the audit setup at that environment and
    /// its LegacyRoomIndex. A defender with a LegacyPvPDefenseRoomIndex other than -1 is assigned
    /// to the own PvP setup at location 0 and that room.
    /// </summary>
    public void PostLoadProfile()
    {
        DefenseSetup ownSetup = GetDefenseSetup(DefenseSetupType.OwnAuditDefense);
        ownSetup.PostLoadProfile();

        var characterManager = ManagerCollection.Get<CharacterManager>();

        var defenders = characterManager.Defenders;
        for (int i = 0; i < defenders.Count; ++i)
        {
            var defender = defenders[i];
            if (defender.LegacyEnvironmentIndex != -1)
            {
                ownSetup.AssignCharacter(defender, defender.LegacyEnvironmentIndex, defender.LegacyRoomIndex);
            }
        }

        // Assign Original PVP
        DefenseSetup ownPVPSetup = GetDefenseSetup(DefenseSetupType.OwnPvPDefense);
        ownPVPSetup.PostLoadProfile();

        var defenders2 = characterManager.Defenders;
        for (int i = 0; i < defenders2.Count; ++i)
        {
            var defender = defenders2[i];
            if (defender.LegacyPvPDefenseRoomIndex != -1)
            {
                ownPVPSetup.AssignCharacter(defender, 0, defender.LegacyPvPDefenseRoomIndex);
            }
        }

        // Remove Old Setup
        var defenders3 = characterManager.Defenders;
        // Legacy data is cleared for every defender only after both passes above have read it.
        // Clearing it earlier would lose the PvP room index before the second pass.
        for (int i = 0; i < defenders3.Count; ++i)
        {
            var defender = defenders3[i];
            defender.ClearLegacyData();            
        }
    }

    /// <summary>
    /// Only the active setup receives elapsed time, and the other setups stay unchanged while
    /// inactive.
    /// </summary>
    public void UpdateTime(double deltaTime)
    {
        DefenseSetup currentSetup = GetCurrentDefenseSetup();

        if (currentSetup != null)
        {
            currentSetup.UpdateTime(deltaTime);
        }
    }

    public void AddTime(double deltaTime) { }

    /// <summary>
    /// Stores the setup and a handler bound to its type at the type's index, then subscribes the
    /// handler. Shutdown later unsubscribes through the same arrays.
    /// </summary>
    protected void Register(DefenseSetupType type, DefenseSetup defenseSetup)
    {
        m_defenseSetups[(int)type] = defenseSetup;

        var eventHandler            = new DefenseSetupManager.EventHandler(this, type);
        m_eventHandlers[(int)type]  = eventHandler;

        defenseSetup.OnDefenderAssigned += eventHandler.HandleDefenderAssigned;
        defenseSetup.OnTrapAssigned     += eventHandler.HandleTrapAssigned;
    }

    private void HandleDefenderAssigned(Defender defender, int location, int room)
    {
        OnDefenderAssigned(defender, location, room);
    }

    private void HandleTrapAssigned(Trap trap, int location, int room)
    {
        OnTrapAssigned(trap, location, room);
    }

    /// <summary>
    /// Clears every assignment in the audit setup on prestige. CharacterAssignmentManager is told
    /// to ignore events for the whole bulk unassignment and resumes afterwards.
    /// </summary>
    private void OnPrestige()
    {
        DefenseSetup ownSetup = GetDefenseSetup(DefenseSetupType.OwnAuditDefense);
        ManagerCollection.Get<CharacterAssignmentManager>().IgnoreEvents();
        ownSetup.UnassignAll();
        ManagerCollection.Get<CharacterAssignmentManager>().ResumeEvents();
    }
}
