/*
 * Coordinates all currency generator groups. LoadData reads three databases and creates one group
 * per group-database entry. After that, each time advance asks every group for its gain over the
 * span, puts the total into the soft-currency wallet, and then drops expired multipliers. Counts
 * of upgrades, unlocked generators and unlocked groups are cached and recomputed after profile
 * load, prestige and purchases. LoadData must run before any member that walks the groups, and
 * AddTime does nothing until both LoadData and LoadProfile have run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Clicker.Core
{
    public class CurrencyGeneratorManager : SingletonInstance<CurrencyGeneratorManager>, IProfileDelegate, IUpdatable, IDataLoadable
    {
        // Data.
        private Clicker.Data.CurrencyGeneratorDatabase m_generatorDatabase;
        private Clicker.Data.CurrencyGeneratorGroupDatabase m_generatorGroupDatabase;
        private Clicker.Data.CurrencyGeneratorLevelDatabase m_generatorLevelDatabase;

        /// <summary>
        /// One entry per row of the group database, created in LoadData; it stays null until then,
        /// so the loops over it in other members throw if called earlier.
        /// </summary>
        private CurrencyGeneratorGroup[] m_generatorGroups;

        /// <summary>
        /// Each event starts with an empty handler, so raising it works even with no subscriber.
        /// </summary>
        public event Action<CurrencyGenerator, int> OnGeneratorPurchased = delegate {};
        public event Action<int> OnGeneratorGroupPurchased = delegate {};
        public event Action OnMultipliersChanged = delegate {};
        public event Action<CurrencyGenerator, CurrencyGeneratorRarity, CurrencyGeneratorRarity> OnRoomRarityChanged = delegate {};

        /// <summary>
        /// Manager-wide value and speed multipliers; RemoveMultipler and ClearFinishedMultipliers
        /// always act on both collections together.
        /// </summary>
        private MultiplierCollection m_multipliers = new MultiplierCollection();
        private MultiplierCollection m_speedMultipliers = new MultiplierCollection();

        private int m_totalUpgrades = 0;
        /// <summary>
        /// Both limits are derived in LoadData from the database counts and fix the shape of the
        /// array returned by SaveUserState.
        /// </summary>
        private int m_maxGeneratorGroups = 0;
        private int m_maxGeneratorsPerGroup = 0;
        private int m_generatorsUnlocked = 0;
        private int m_generatorGroupsUnlocked = 0;

        private bool m_profileLoaded = false;
        private bool m_dataLoaded = false;

        /// <summary>
        /// Sum of the most recent AddTime pass; it keeps its old value when AddTime returns early
        /// before loading.
        /// </summary>
        private double m_lastAddTimeGain = 0;

        /// <summary>
        /// Cached result buffer for SaveUserState, allocated once and handed back to every caller.
        /// </summary>
        private int[][] m_roomLevelsResult;

        /// <summary>
        /// Updated by Unity's OnApplicationFocus message; UpdateTime refuses to run while it is
        /// false.
        /// </summary>
        private bool m_applicationActive = true;

        public Clicker.Data.CurrencyGeneratorDatabase CurrencyGeneratorDatabase
        {
            get { return m_generatorDatabase; }
        }

        public Clicker.Data.CurrencyGeneratorGroupDatabase CurrencyGeneratorGroupDatabase
        {
            get { return m_generatorGroupDatabase; }
        }

        public Clicker.Data.CurrencyGeneratorLevelDatabase CurrencyGeneratorLevelDatabase
        {
            get { return m_generatorLevelDatabase; }
        }

        public MultiplierCollection ValueMultipliers
        {
            get { return m_multipliers; }
        }

        public MultiplierCollection SpeedMultipliers
        {
            get { return m_speedMultipliers; }
        }

        public int TotalUpgrades
        {
            get { return m_totalUpgrades; }
        }
        public int GeneratorsUnlocked
        {
            get { return m_generatorsUnlocked; }
        }
        public int GeneratorGroupsUnlocked
        {
            get { return m_generatorGroupsUnlocked; }
        }

        public double LastAddTimeGain
        {
            get { return m_lastAddTimeGain; }
        }

        public int MaxGeneratorGroups
        {
            get { return m_maxGeneratorGroups; }
        }

        public int MaxGeneratorsPerGroup
        {
            get { return m_maxGeneratorsPerGroup; }
        }

        private void OnApplicationFocus(bool focus)
        {
            m_applicationActive = focus;
        }

        public void UpdateTime(double deltaTime)
        {
            if (!m_applicationActive)
            {
                DKCLog.Error("UpdateTime should only be called when app is active!");
                return;
            }

            // The online tick treats the current moment as the span's start and allows every
            // online multiplier type.
            double currentTimestamp = VALVANIATime.UtcNowTimestamp;
            AddTime(currentTimestamp, deltaTime, MultiplierTypes.AllOnline);
        }

        /// <summary>
        /// Offline catch-up. The whole span is taken as ending at the current moment with only
        /// offline multipliers allowed.
        /// </summary>
        public void AddTime(double deltaTime)
        {
            // Example: with deltaTime 3600 at timestamp T the span runs from T-3600 to T, so
            // time-limited multipliers are judged against the span's start.
            double startTimestamp = VALVANIATime.UtcNowTimestamp - deltaTime;
            AddTime(startTimestamp, deltaTime, MultiplierTypes.AllOffline);
        }

        private void AddTime(double startTimestamp, double deltaTime, MultiplierTypes multiplierFilter)
        {
            // Cant go forward in time before game has loaded.
            if (!m_dataLoaded || !m_profileLoaded)
            {
                return;
            }

            // Reset here, after the load guard, so the field holds only this pass's gain.
            m_lastAddTimeGain = 0;

            for(int i = 0; i < m_generatorGroups.Length; ++i)
            {
                // Each group computes its own gain for the span from the same start and filter.
                m_lastAddTimeGain += m_generatorGroups[i].AddTime(deltaTime, startTimestamp, multiplierFilter);
            }

            // update wallet
            SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(m_lastAddTimeGain, EconomyTracking.Context.Room);

            // Expiry is checked against the span's start timestamp with the same filter used for
            // the gain.
            ClearFinishedMultipliers(startTimestamp, multiplierFilter);
        }

        public CurrencyGenerator GetGenerator(int listIndex, int generatorIndex)
        {
            CurrencyGeneratorGroup group = GetCurrencyGeneratorGroup(listIndex);
            if (group != null)
            {
                CurrencyGenerator generator = group.GetGenerator(generatorIndex);
                return generator;
            }

            return null;
        }

        /// <summary>
        /// Fills a groups-by-generators grid of current levels; a slot whose generator or level is
        /// null keeps its earlier value, which is 0 after the first allocation.
        /// </summary>
        public void SaveUserState(out int[][] roomLevels)
        {
            if (m_roomLevelsResult == null)
            {
                // Allocated once, because group count and per-group size cannot change after
                // LoadData.
                m_roomLevelsResult = new int[m_generatorGroups.Length][];
                for (int i = 0; i < m_generatorGroups.Length; ++i)
                {
                    m_roomLevelsResult[i] = new int[m_maxGeneratorsPerGroup];
                }
            }

            // The caller receives the shared cache, so its contents are overwritten by the next
            // call.
            roomLevels = m_roomLevelsResult;

            for(int groupIndex = 0; groupIndex < m_generatorGroups.Length; ++groupIndex)
            {
                CurrencyGeneratorGroup group = m_generatorGroups[groupIndex];
                for(int generatorIndex = 0; generatorIndex < m_maxGeneratorsPerGroup; ++generatorIndex)
                {
                    CurrencyGenerator generator = group.GetGenerator(generatorIndex);
                    if (generator != null)
                    {
                        CurrencyGeneratorLevelDefinition genLevel = generator.CurrentLevel;
                        if (genLevel != null)
                        {
                            m_roomLevelsResult[groupIndex][generatorIndex] = genLevel.Level;
                        }
                    }
                }
            }
        }

        #region IProfileDelegate

        public string Id
        {
            // Resolves to the runtime type name, so a subclass would report a different Id.
            get { return GetType().Name; }
        }

        public void SaveProfile()
        {
            for (int i = 0; i < m_generatorGroups.Length; ++i)
            {
                m_generatorGroups[i].SaveProfile();
            }
        }

        /// <summary>
        /// Groups restore their state first because the stats and the unlocked-group count below
        /// are computed from that restored state.
        /// </summary>
        public void LoadProfile()
        {
            for(int i = 0; i < m_generatorGroups.Length; ++i)
            {
                m_generatorGroups[i].LoadProfile();
            }

            GatherGeneratorStats();
            CalculateOwnedGeneratorGroups();

            // Set last; from here on AddTime is no longer a no-op, provided LoadData has also run.
            m_profileLoaded = true;
        }

        public void PostLoadProfile()
        {
            for (int i = 0; i < m_generatorGroups.Length; ++i)
            {
                m_generatorGroups[i].PostLoadProfile();
            }
        }

        /// <summary>
        /// After every group resets for prestige, the cached counters are rebuilt so they match the
        /// reset state.
        /// </summary>
        public void OnPrestige()
        {
            for(int i = 0; i < m_generatorGroups.Length; ++i)
            {
                m_generatorGroups[i].OnPrestige();
            }

            GatherGeneratorStats();
            CalculateOwnedGeneratorGroups();
        }

        #endregion

        #region IDataLoadable

        public void LoadData(IDataLoader loader)
        {
            loader.Load("Data/CurrencyGeneratorDatabase", ref m_generatorDatabase);
            loader.Load("Data/CurrencyGeneratorLevelDatabase", ref m_generatorLevelDatabase);
            loader.Load("Data/CurrencyGeneratorGroupDatabase", ref m_generatorGroupDatabase);

            // Generators are assumed to be split evenly across groups. Example: 5 groups and 40
            // generators give 8 per group. Integer division drops any remainder, and an empty
            // group database throws DivideByZeroException.
            m_maxGeneratorGroups = m_generatorGroupDatabase.Count;
            m_maxGeneratorsPerGroup = m_generatorDatabase.Count / m_maxGeneratorGroups;

            m_generatorGroups = new CurrencyGeneratorGroup[m_maxGeneratorGroups];

            for (int i = 0; i < m_generatorGroupDatabase.Count; ++i)
            {
                // Each group gets this manager and its index.
                m_generatorGroups[i] = new CurrencyGeneratorGroup(this, i);
            }

            m_dataLoaded = true;
        }
        #endregion

        /// <summary>
        /// Returns null for any index outside the array rather than throwing.
        /// </summary>
        public CurrencyGeneratorGroup GetCurrencyGeneratorGroup(int list)
        {
            if (list >= 0 &&
                list < m_generatorGroups.Length)
            {
                return m_generatorGroups[list];
            }

            return null;
        }
      
        /// <summary>
        /// Returns the first entry i whose Count is at or below count while entry i+1's Count is
        /// above it. Example: with thresholds 0, 10 and 25, a count of 12 gives entry 1. A count of
        /// 30, or any count that matches no pair (for example -1), falls through to the last entry.
        /// </summary>
        public CurrencyGeneratorLevelDefinition GetLevel(int count)
        {
            for(int i = 0; i < m_generatorLevelDatabase.Count - 1; ++i)
            {
                if (m_generatorLevelDatabase[i].Count <= count && count < m_generatorLevelDatabase[i+1].Count)
                {
                    return m_generatorLevelDatabase[i];
                }
            }

            return m_generatorLevelDatabase[m_generatorLevelDatabase.Count - 1];
        }

        public bool IsGeneratorOwned(int groupIndex, int generatorIndex)
        {
            CurrencyGeneratorGroup group = GetCurrencyGeneratorGroup(groupIndex);
            // A generator counts as owned only if its group is purchased and its own Count is
            // above zero.
            if (group != null && group.IsPurchased)
            {
                CurrencyGenerator generator = group.GetGenerator(generatorIndex);
                if (generator.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the group is purchased and every generator in it is purchased; a
        /// purchased group with no generators also yields true.
        /// </summary>
        public bool IsGeneratorsInGroupPurchased(int groupIndex)
        {
            CurrencyGeneratorGroup group = GetCurrencyGeneratorGroup(groupIndex);
            if (group != null && group.IsPurchased)
            {
                List<CurrencyGenerator> generators = group.Generators;
                for (int i = 0; i < generators.Count; ++i)
                {
                    if (!generators[i].IsPurchased)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Plain sum of each group's base rate, with no multipliers applied.
        /// </summary>
        public double TotalUnmultipliedOutputPerSecond()
        {
            double total = 0;
            for (int i = 0; i < m_generatorGroups.Length; ++i)
            {
                total += m_generatorGroups[i].OutputPerSecond();
            }

            return total;
        }

        public double CalculateTotalMultipliedOutputPerSecond(MultiplierTypes typesAllowed)
        {
            return CalculateTotalMultipliedOutputPerSecond(VALVANIATime.UtcNowTimestamp, typesAllowed);
        }

        /// <summary>
        /// Instantaneous rate at the given timestamp, using only the multiplier types allowed by
        /// the filter.
        /// </summary>
        public double CalculateTotalMultipliedOutputPerSecond(double timestamp, MultiplierTypes typesAllowed)
        {
            double totalOutput = 0;
            for (int i = 0; i < m_generatorGroups.Length; ++i)
            {
                totalOutput += m_generatorGroups[i].CalculateMultipliedOutputPerSecondForMoment(timestamp, typesAllowed);
            }

            return totalOutput;
        }

        /// <summary>
        /// Total output over a span, with each group given the same duration, start and filter.
        /// </summary>
        public double CalculateOutputOverTime(double deltaTime, double timestamp, MultiplierTypes typesAllowed)
        {
            double totalOutput = 0;
            for (int i = 0; i < m_generatorGroups.Length; ++i)
            {
                totalOutput += m_generatorGroups[i].CalculateOutputOverTime(deltaTime, timestamp, typesAllowed);
            }

            return totalOutput;
        }

        /// <summary>
        /// Counts purchased groups from index 0 and stops at the first unpurchased one. Example:
        /// purchased, purchased, unpurchased, purchased gives 2.
        /// </summary>
        private void CalculateOwnedGeneratorGroups()
        {
            int count = 0;
            for(int i = 0; i < m_generatorGroups.Length; ++i)
            {
                CurrencyGeneratorGroup group = m_generatorGroups[i];
                if (!group.IsPurchased)
                { 
                    break;
                }

                count++;
            }

            m_generatorGroupsUnlocked = count;
        }

        /// <summary>
        /// Increments the cached count instead of recounting, so correctness relies on groups being
        /// bought in index order, matching CalculateOwnedGeneratorGroups.
        /// </summary>
        public void CurrencyGeneratorGroupPurchased(int indexPurchased)
        {
            Tracking.TrackProgress(Tracking.ProgressionType.Environments, null, indexPurchased);

            m_generatorGroupsUnlocked++;
            OnGeneratorGroupPurchased(indexPurchased);
        }

        internal void GeneratorPurchased(CurrencyGenerator generator, int amount, int oldCount, int newCount)
        {
            // Stats are refreshed before listeners run, so handlers read the updated TotalUpgrades
            // and GeneratorsUnlocked.
            GatherGeneratorStats();

            OnGeneratorPurchased(generator, amount);
        }

        /// <summary>
        /// Rebuilds both totals from scratch by summing every group's counts.
        /// </summary>
        void GatherGeneratorStats()
        {
            int unlocked = 0;
            int upgraded = 0;

            for (int i = 0; i < m_generatorGroups.Length; ++i)
            {
                upgraded += m_generatorGroups[i].CountUpgrades();
                unlocked += m_generatorGroups[i].CountUnlockedGenerators();
            }

            m_totalUpgrades = upgraded;
            m_generatorsUnlocked = unlocked;
        }

        /// <summary>
        /// Adds up the current level number of every generator in every group.
        /// </summary>
        public int CalculateTotalRoomLevel()
        {
            int roomLevel = 0;
            for (int i = 0; i < m_generatorGroups.Length; ++i)
            {
                CurrencyGeneratorGroup group = m_generatorGroups[i];
                for( int levelIndex = 0; levelIndex < group.Generators.Count; ++levelIndex)
                {
                    roomLevel += group.Generators[levelIndex].CurrentLevel.Level;
                }
            }

            return roomLevel;
        }

        public void NotifyRoomLevelChanged(CurrencyGenerator generator,
            CurrencyGeneratorLevelDefinition oldLevel)
        {
           
            // A missing previous level is treated as Bronze, so a first level above Bronze still
            // raises the event.
            CurrencyGeneratorRarity oldRarity = oldLevel != null ? oldLevel.Rarity : CurrencyGeneratorRarity.Bronze;
            CurrencyGeneratorRarity newRarity = generator.CurrentLevel.Rarity;

            // Fires only when rarity rises in enum order; an equal or lower rarity is ignored.
            if (oldRarity < newRarity)
            {
                NotifyRoomRarityChanged(generator, oldRarity, newRarity);
            }
        }

        private void NotifyRoomRarityChanged(CurrencyGenerator generator, CurrencyGeneratorRarity oldRarity, CurrencyGeneratorRarity newRarity)
        {
            if (OnRoomRarityChanged != null)
            {
                OnRoomRarityChanged(generator, oldRarity, newRarity);
            }
        }

        /// <summary>
        /// The same multiplier object is removed from both the value and the speed collections.
        /// </summary>
        public void RemoveMultipler(CurrencyGeneratorMultiplier multiplier)
        {
            m_multipliers.Remove(multiplier);
            m_speedMultipliers.Remove(multiplier);
        }

        public void ClearFinishedMultipliers(MultiplierTypes multiplierFilter)
        {
            // Uses the current moment as the expiry reference.
            ClearFinishedMultipliers(VALVANIATime.UtcNowTimestamp, multiplierFilter);
        }

        public void ClearFinishedMultipliers(double currentTimestamp, MultiplierTypes multiplierFilter)
        {
            m_multipliers.ClearFinishedMultipliers(currentTimestamp, multiplierFilter);
            m_speedMultipliers.ClearFinishedMultipliers(currentTimestamp, multiplierFilter);

            // Manager-level collections are cleared first, then each group, walking from the last
            // index down.
            for (int i = m_generatorGroups.Length - 1; i >= 0; --i)
            {
                m_generatorGroups[i].ClearFinishedMultipliers(currentTimestamp, multiplierFilter);
            }
        }

        public void NotifyMultipliersHaveChanged()
        {
            // Any exception thrown by a handler is logged and swallowed, so the caller continues;
            // handlers after the failing one are skipped for this notification.
            try
            {
                if (OnMultipliersChanged != null)
                {
                    OnMultipliersChanged();
                }
            }
            catch (Exception e)
            {
                DKCLog.Exception(e);
            }
        }
        
    }
}
