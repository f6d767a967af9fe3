using System;
using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// Schedules the AI raids (audits): which environment is raided next, how far each environment is
/// through its raid sequence, and the countdown until the next raid may start.
/// </summary>
public class AuditManager : MonoBehaviour, IInitialised, IUpdatable, IProfileDelegate, IDataLoadable
{
    private const string PROFILE_KEY = "AuditManager";

    /// <summary>
    /// The raid that comes next: its definition and its index in the environment's raid sequence.
    /// A default value has no definition and is not valid.
    /// </summary>
    public struct NextAuditInfo
    {
        private readonly int m_environmentIndex;
        private readonly int m_raidIndex;
        private readonly RaidDefinition m_definition;

        public NextAuditInfo(int environmentIndex, int raidIndex, RaidDefinition definition)
        {
            m_environmentIndex = environmentIndex;
            m_raidIndex = raidIndex;
            m_definition = definition;
        }

        public int EnvironmentIndex { get { return m_environmentIndex; } }
        public int RaidIndex { get { return m_raidIndex; } }
        public RaidDefinition Definition { get { return m_definition; } }

        public bool IsValid()
        {
            return m_definition != null;
        }
    }

    /// <summary>
    /// Fired whenever a new countdown begins: after an audit ends and after a prestige.
    /// </summary>
    public Action OnRaidTimerStarted;

    private RaidDatabase m_raidDatabase;
    private RaidTimerDatabase m_raidTimerDatabase;
    private RaidValues m_raidValues;
    private RaidStatOffsetDatabase m_raidStatOffsets;

    private RaidChests m_chests = new RaidChests();

    private int m_nextEnvironmentIndex = 0;
    /// <summary>
    /// Position in each environment's raid sequence, indexed by environment. Missing entries read
    /// as 0.
    /// </summary>
    private List<int> m_auditIndices = new List<int>();
    /// <summary>
    /// Goes below zero once the countdown is over; the raid then waits for the player to start it.
    /// </summary>
    private double m_secondsRemaining;

    public RaidTimerDatabase RaidTimerDatabase { get { return m_raidTimerDatabase; } }
    public RaidValues RaidValues { get { return m_raidValues; } }
    public RaidChests Chests { get { return m_chests; } }

    public int NextRaidLocationIndex { get { return m_nextEnvironmentIndex; } }
    public double SecondsRemainingBeforeNextAudit { get { return m_secondsRemaining; } }

    #region IDataLoadable
    public void LoadData(IDataLoader loader)
    {
        loader.Load(RaidDatabase.ResourcesDataFile, ref m_raidDatabase);
        loader.Load(RaidTimerDatabase.ResourcesDataFile, ref m_raidTimerDatabase);
        loader.Load(RaidValues.ResourcesDataFile, ref m_raidValues);
        loader.Load(RaidStatOffsetDatabase.ResourcesDataFile, ref m_raidStatOffsets);
    }
    #endregion

    #region IInitialised
    public void Initialise()
    {
        // Raids are grouped by the location ids of the environments, which the generator data
        // holds.
        Clicker.Data.CurrencyGeneratorGroupDatabase groups = ManagerCollection.Get<CurrencyGeneratorManager>().CurrencyGeneratorGroupDatabase;
        List<string> locationNames = new List<string>(groups.Count);
        for (int i = 0; i < groups.Count; i++)
        {
            locationNames.Add(groups[i].ID);
        }
        m_raidDatabase.TransposeData(locationNames);

        ManagerCollection.Get<RaidManager>().OnAuditEnded += HandleAuditEnded;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<RaidManager>().OnAuditEnded -= HandleAuditEnded;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
    }
    #endregion

    #region IUpdatable
    public void UpdateTime(double deltaTime)
    {
        // The countdown holds while an audit is being fought.
        if (!RaidManager.IsActive(ManagerCollection.Get<RaidManager>().GetCurrentAudit()))
        {
            m_secondsRemaining -= deltaTime;
        }
    }

    public void AddTime(double deltaTime)
    {
        m_secondsRemaining -= deltaTime;
    }
    #endregion

    /// <summary>
    /// Skips the countdown forward by the given seconds, stopping at zero so the raid does not
    /// become due through this call.
    /// </summary>
    public void AddTimeButDontComplete(double seconds)
    {
        if (m_secondsRemaining > 0)
        {
            m_secondsRemaining = Math.Max(m_secondsRemaining - seconds, 0);
            SingletonInstance<Profile>.Instance.QueueSave(this);
        }
    }

    public bool AreEnoughRoomsUnlockedForAuditsAnywhere()
    {
        return ManagerCollection.Get<RaidManager>().IsEnoughRoomsUnlockedForRaidsAnywhere();
    }

    public NextAuditInfo NextAuditDefinition()
    {
        int raidIndex = GetAuditIndex(m_nextEnvironmentIndex);
        RaidDefinition definition = m_raidDatabase.FindRaidDefinition(GetLocationId(m_nextEnvironmentIndex), raidIndex);
        return new NextAuditInfo(m_nextEnvironmentIndex, raidIndex, definition);
    }

    /// <summary>
    /// True when the given info still describes the raid that comes next.
    /// </summary>
    public bool IsNextAudit(NextAuditInfo info)
    {
        if (!info.IsValid())
        {
            return false;
        }

        NextAuditInfo next = NextAuditDefinition();
        return next.IsValid()
            && info.EnvironmentIndex == next.EnvironmentIndex
            && info.RaidIndex == next.RaidIndex
            && info.Definition.ID == next.Definition.ID;
    }

    /// <summary>
    /// Starts the next raid in its environment now, whatever the countdown says. Does nothing while
    /// an audit is already running.
    /// </summary>
    public void StartAudit()
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        if (RaidManager.IsActive(raidManager.GetCurrentAudit()))
        {
            return;
        }

        NextAuditInfo next = NextAuditDefinition();
        if (!next.IsValid())
        {
            return;
        }

        CurrencyGeneratorGroup environment = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(next.EnvironmentIndex);
        raidManager.StartAuditAtEnvironment(next.Definition, GetRaidLeveloffset(), environment);
    }

    public void ForceSetNextAuditEnvironment(int environmentIndex)
    {
        m_nextEnvironmentIndex = environmentIndex;
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    public void ForceSetAuditIndexForEnvironment(int environmentIndex, int raidIndex)
    {
        SetAuditIndex(environmentIndex, raidIndex);
        SingletonInstance<Profile>.Instance.QueueSave(this);
    }

    /// <summary>
    /// Raider levels are raised by the offset row that matches the power of the player's audit
    /// defence.
    /// </summary>
    public int GetRaidLeveloffset()
    {
        float defensePower = PowerLevel.CalculateForSetup(DefenseSetupType.OwnAuditDefense, Character.Side.Defense);
        return m_raidStatOffsets.GetOffsetForPowerLevel(defensePower).RaidAttackerLevelIncrease;
    }

    /// <summary>
    /// Legs are the raids of an environment's sequence. currentAuditLeg is the 1-based number of
    /// the leg fought next; the result is how many legs of the sequence are left from it on, 0
    /// once the sequence only repeats its looping raids.
    /// </summary>
    public int DetermineAuditLegProgressionForEnvironment(int environmentIndex, out int currentAuditLeg)
    {
        int auditIndex = GetAuditIndex(environmentIndex);
        currentAuditLeg = auditIndex + 1;

        return Mathf.Max(CountRaidsInEnvironment(environmentIndex) - auditIndex, 0);
    }

    /// <summary>
    /// A leg's tier follows the rarity of its first raider, Common being tier 0, as the raid timer
    /// colours do.
    /// </summary>
    public int DetermineAuditTier(int environmentIndex, int raidIndex)
    {
        RaidDefinition definition = m_raidDatabase.FindRaidDefinition(GetLocationId(environmentIndex), raidIndex);
        if (definition == null || definition.RaiderDefinitions.Count == 0)
        {
            return 0;
        }

        var raider = ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(definition.RaiderDefinitions[0].Id);
        if (raider == null)
        {
            return 0;
        }

        return Mathf.Max((int)raider.Rarity - (int)Rarity.Common, 0);
    }

    private void HandleAuditEnded(Audit audit)
    {
        int environmentIndex = audit.Environment.Index;

        // The audit counts as defeated when the player held the dungeon; only then does the
        // environment move on to its next raid, otherwise the same raid comes back sooner.
        bool playerWon = audit.IsDefeated();
        if (playerWon)
        {
            SetAuditIndex(environmentIndex, GetAuditIndex(environmentIndex) + 1);
        }

        m_nextEnvironmentIndex = DetermineNextEnvironment();

        if (playerWon)
        {
            NextAuditInfo next = NextAuditDefinition();
            m_secondsRemaining = next.IsValid() ? next.Definition.DelaySeconds : 0;
        }
        else
        {
            m_secondsRemaining = m_raidValues.RaidFailedDelay;
        }

        SingletonInstance<Profile>.Instance.QueueSave(this);

        if (OnRaidTimerStarted != null)
        {
            OnRaidTimerStarted();
        }
    }

    private void OnPrestige()
    {
        m_auditIndices.Clear();
        m_chests.ResetAllChests(m_raidDatabase);
        m_nextEnvironmentIndex = 0;
        m_secondsRemaining = m_raidValues.RaidBootDelay;

        SingletonInstance<Profile>.Instance.QueueSave(this);

        if (OnRaidTimerStarted != null)
        {
            OnRaidTimerStarted();
        }
    }

    /// <summary>
    /// Raids go to the furthest environment the player has bought.
    /// </summary>
    private static int DetermineNextEnvironment()
    {
        CurrencyGeneratorManager generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        for (int i = generatorManager.MaxGeneratorGroups - 1; i > 0; i--)
        {
            if (generatorManager.GetCurrencyGeneratorGroup(i).IsPurchased)
            {
                return i;
            }
        }

        return 0;
    }

    private static string GetLocationId(int environmentIndex)
    {
        return ManagerCollection.Get<CurrencyGeneratorManager>().CurrencyGeneratorGroupDatabase[environmentIndex].ID;
    }

    /// <summary>
    /// Counts the raids the database files under the environment's location, the same way
    /// RaidDatabase.TransposeData groups them.
    /// </summary>
    private int CountRaidsInEnvironment(int environmentIndex)
    {
        string locationId = GetLocationId(environmentIndex);
        int count = 0;
        for (int i = 0; i < m_raidDatabase.Count; i++)
        {
            RaidDefinition definition = m_raidDatabase[i];
            if (definition != null && definition.ID.Contains(locationId))
            {
                count++;
            }
        }

        return count;
    }

    private int GetAuditIndex(int environmentIndex)
    {
        return environmentIndex < m_auditIndices.Count ? m_auditIndices[environmentIndex] : 0;
    }

    private void SetAuditIndex(int environmentIndex, int raidIndex)
    {
        while (m_auditIndices.Count <= environmentIndex)
        {
            m_auditIndices.Add(0);
        }
        m_auditIndices[environmentIndex] = raidIndex;
    }

    #region IProfileDelegate
    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        DictionaryValue values = KeyValueStorage.GrabDictionary(PROFILE_KEY);
        values.BulkClear();
        values.BulkSet("NextEnvironment", m_nextEnvironmentIndex);
        values.BulkSet("SecondsRemaining", m_secondsRemaining);
        values.BulkSet("IndexCount", m_auditIndices.Count);
        for (int i = 0; i < m_auditIndices.Count; i++)
        {
            values.BulkSet("Index" + i, m_auditIndices[i]);
        }
        values.FinishBulk();
    }

    public void LoadProfile()
    {
        m_auditIndices.Clear();

        DictionaryValue values;
        if (KeyValueStorage.TryGetKeyValue(PROFILE_KEY, out values))
        {
            m_nextEnvironmentIndex = values.SafeGet("NextEnvironment", 0);
            m_secondsRemaining = values.SafeGet("SecondsRemaining", 0d);
            int count = values.SafeGet("IndexCount", 0);
            for (int i = 0; i < count; i++)
            {
                m_auditIndices.Add(values.SafeGet("Index" + i, 0));
            }
        }
        else
        {
            // A new profile waits the boot delay before its first raid.
            m_nextEnvironmentIndex = 0;
            m_secondsRemaining = m_raidValues.RaidBootDelay;
        }
    }

    public void PostLoadProfile()
    {
    }
    #endregion
}
