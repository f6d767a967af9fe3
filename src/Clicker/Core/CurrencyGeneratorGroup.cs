using System.Collections.Generic;
using Clicker.Data;
using MelriLor.Core.Storage;

namespace Clicker.Core
{
    /// <summary>
    /// One location: its rooms (generators), whether it is bought, and the multipliers that act on
    /// all its rooms. It is also the environment that audits raid.
    /// </summary>
    public class CurrencyGeneratorGroup : IRaidEnvironment
    {
        private const string KV_ROOT = "CurrencyGeneratorGroup.";
        private const string KEY_PURCHASED = "Purchased";
        private const string KEY_COUNT = "Count.";
        private const string KEY_TIME = "Time.";

        private readonly CurrencyGeneratorManager m_manager;
        private readonly CurrencyGeneratorGroupDefinition m_definition;
        private readonly int m_index;
        private readonly List<CurrencyGenerator> m_generators;

        private bool m_isPurchased;

        private MultiplierCollection m_valueMultipliers = new MultiplierCollection();
        private MultiplierCollection m_speedMultipliers = new MultiplierCollection();

        /// <summary>
        /// Takes the group's definition at index, and for rooms the MaxGeneratorsPerGroup generator
        /// definitions that follow the ones of the groups before it.
        /// </summary>
        public CurrencyGeneratorGroup(CurrencyGeneratorManager manager, int index)
        {
            m_manager = manager;
            m_index = index;
            m_definition = manager.CurrencyGeneratorGroupDatabase[index];

            int generatorsPerGroup = manager.MaxGeneratorsPerGroup;
            m_generators = new List<CurrencyGenerator>(generatorsPerGroup);
            for (int i = 0; i < generatorsPerGroup; ++i)
            {
                CurrencyGeneratorDefinition definition = manager.CurrencyGeneratorDatabase[index * generatorsPerGroup + i];
                m_generators.Add(new CurrencyGenerator(manager, this, i, definition));
            }

            m_isPurchased = IsOwnedFromStart;
        }

        public int Index
        {
            get { return m_index; }
        }

        public CurrencyGeneratorGroupDefinition Definition
        {
            get { return m_definition; }
        }

        public List<CurrencyGenerator> Generators
        {
            get { return m_generators; }
        }

        public bool IsPurchased
        {
            get { return m_isPurchased; }
        }

        public MultiplierCollection ValueMultipliers
        {
            get { return m_valueMultipliers; }
        }

        public MultiplierCollection SpeedMultipliers
        {
            get { return m_speedMultipliers; }
        }

        /// <summary>
        /// The first location is owned from the start and after a prestige: the location screen only
        /// sells the location that follows a fully bought one.
        /// </summary>
        private bool IsOwnedFromStart
        {
            get { return m_index == 0; }
        }

        /// <summary>
        /// Null when no room has that index.
        /// </summary>
        public CurrencyGenerator GetGenerator(int index)
        {
            if (index >= 0 && index < m_generators.Count)
            {
                return m_generators[index];
            }

            return null;
        }

        /// <summary>
        /// Marks the location bought without paying; the caller pays its BasePrice. Buying an owned
        /// location again changes nothing.
        /// </summary>
        public void Purchase()
        {
            if (m_isPurchased)
            {
                return;
            }

            m_isPurchased = true;
            m_manager.CurrencyGeneratorGroupPurchased(m_index);
            SingletonInstance<Profile>.Instance.QueueSave(m_manager);
        }

        public bool CanAfford()
        {
            return SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).CanAfford(m_definition.BasePrice);
        }

        #region Output

        /// <summary>
        /// Runs every room for deltaTime seconds from startTimestamp and returns what they earned.
        /// </summary>
        public double AddTime(double deltaTime, double startTimestamp, MultiplierTypes typesAllowed)
        {
            double earned = 0;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                earned += m_generators[i].AddTime(deltaTime, startTimestamp, typesAllowed);
            }

            return earned;
        }

        /// <summary>
        /// What AddTime would earn, leaving the rooms as they are.
        /// </summary>
        public double CalculateOutputOverTime(double deltaTime, double timestamp, MultiplierTypes typesAllowed)
        {
            double output = 0;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                output += m_generators[i].CalculateOutputOverTime(deltaTime, timestamp, typesAllowed);
            }

            return output;
        }

        /// <summary>
        /// Output per second of all rooms with no multiplier.
        /// </summary>
        public double OutputPerSecond()
        {
            double output = 0;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                output += m_generators[i].OutputPerSecond();
            }

            return output;
        }

        public double CalculateMultipliedOutputPerSecondForMoment(double timestamp, MultiplierTypes typesAllowed)
        {
            double output = 0;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                output += m_generators[i].CalculateMultipliedOutputPerSecond(timestamp, typesAllowed);
            }

            return output;
        }

        /// <summary>
        /// The location's trophy: the multiplier of the lowest room rarity reached in it.
        /// </summary>
        public double GetTrophyMultiplier()
        {
            return ManagerCollection.Get<TrophyManager>().GetEnvironmentMultiplier(m_index);
        }

        public void ClearFinishedMultipliers(double timestamp, MultiplierTypes multiplierFilter)
        {
            m_valueMultipliers.ClearFinishedMultipliers(timestamp, multiplierFilter);
            m_speedMultipliers.ClearFinishedMultipliers(timestamp, multiplierFilter);

            for (int i = 0; i < m_generators.Count; ++i)
            {
                m_generators[i].ClearFinishedMultipliers(timestamp, multiplierFilter);
            }
        }

        #endregion

        #region Stats

        /// <summary>
        /// Counts bought over all rooms.
        /// </summary>
        public int CountUpgrades()
        {
            int upgrades = 0;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                upgrades += m_generators[i].Count;
            }

            return upgrades;
        }

        /// <summary>
        /// Rooms bought. Rooms open in order, so these are the rooms 0 to the count less one.
        /// </summary>
        public int CountUnlockedGenerators()
        {
            int unlocked = 0;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                if (m_generators[i].IsPurchased)
                {
                    unlocked++;
                }
            }

            return unlocked;
        }

        /// <summary>
        /// The lowest rarity among the rooms, Platinum when there are none.
        /// </summary>
        public CurrencyGeneratorRarity LowestGeneratorRarity()
        {
            CurrencyGeneratorRarity lowest = CurrencyGeneratorRarity.Platinum;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                CurrencyGeneratorRarity rarity = m_generators[i].CurrentLevel.Rarity;
                if (rarity < lowest)
                {
                    lowest = rarity;
                }
            }

            return lowest;
        }

        #endregion

        #region IRaidEnvironment

        public int RoomsUnlockedCount()
        {
            return CountUnlockedGenerators();
        }

        /// <summary>
        /// The top floor (-1) and the bought rooms are open; with 3 rooms bought, -1 to 2 are.
        /// </summary>
        public bool FloorIsUnlocked(int floor)
        {
            return floor < RoomsUnlockedCount();
        }

        #endregion

        #region Profile

        public void SaveProfile()
        {
            DictionaryValue dictionary = KeyValueStorage.GrabDictionary(KV_ROOT + m_index);

            // Cleared first, so only what is written below is stored.
            dictionary.BulkClear();

            dictionary.BulkSet(KEY_PURCHASED, m_isPurchased);
            for (int i = 0; i < m_generators.Count; ++i)
            {
                dictionary.BulkSet(KEY_COUNT + i, m_generators[i].Count);
                dictionary.BulkSet(KEY_TIME + i, m_generators[i].AccumulatedTime);
            }

            dictionary.FinishBulk();
        }

        /// <summary>
        /// With nothing saved, the location is as at the start: only the first one owned, no room
        /// bought. Every room gets its level here.
        /// </summary>
        public void LoadProfile()
        {
            DictionaryValue dictionary;
            KeyValueStorage.TryGetKeyValue(KV_ROOT + m_index, out dictionary);

            m_isPurchased = dictionary.SafeGet(KEY_PURCHASED, IsOwnedFromStart);
            for (int i = 0; i < m_generators.Count; ++i)
            {
                int count = dictionary.SafeGet(KEY_COUNT + i, 0);
                double accumulatedTime = dictionary.SafeGet(KEY_TIME + i, 0.0);
                m_generators[i].Load(count, accumulatedTime);
            }
        }

        public void PostLoadProfile()
        {
            // Everything the location keeps is restored in LoadProfile; its multipliers are not
            // saved, their owners (spells, the super charger) add them again when they load.
            UnlockStartingCollectables();
        }

        /// <summary>
        /// Back to the start: only the first location owned and every room unbought.
        /// </summary>
        public void OnPrestige()
        {
            m_isPurchased = IsOwnedFromStart;
            for (int i = 0; i < m_generators.Count; ++i)
            {
                m_generators[i].OnPrestige();
            }
            UnlockStartingCollectables();
        }

        /// <summary>
        /// The location owned from the start unlocks its starting defenders, traps and spell cards as
        /// a bought location does (EnvironmentUI.BuyLocation), in a new game and after a prestige;
        /// those already unlocked stay as they are.
        /// </summary>
        private void UnlockStartingCollectables()
        {
            if (IsOwnedFromStart)
            {
                ManagerCollection.Get<CharacterManager>().UnlockStartingDefenders(m_index);
                ManagerCollection.Get<TrapManager>().UnlockStartingTraps(m_index);
                ManagerCollection.Get<SpellCardManager>().UnlockStartingSpellCards(m_index);
            }
        }

        #endregion
    }
}
