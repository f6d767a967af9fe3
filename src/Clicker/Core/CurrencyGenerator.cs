using System;
using System.Collections.Generic;
using Clicker.Data;

namespace Clicker.Core
{
    /// <summary>
    /// One room of a location. Count is how many times it has been bought (its level on screen);
    /// every CurrentInterval seconds it pays its output. Prices grow by Inflation per count bought,
    /// and each count adds output that grows by InflationOutput, so with both at 1 the price stays
    /// at BasePrice and the output is BaseOutput times Count.
    /// </summary>
    public class CurrencyGenerator
    {
        private readonly CurrencyGeneratorManager m_manager;
        private readonly CurrencyGeneratorGroup m_group;
        private readonly CurrencyGeneratorDefinition m_definition;
        private readonly int m_index;

        private int m_count = 0;
        private CurrencyGeneratorLevelDefinition m_currentLevel;
        private double m_accumulatedTime = 0;
        private bool m_isActive = true;

        private MultiplierCollection m_valueMultipliers = new MultiplierCollection();
        private MultiplierCollection m_speedMultipliers = new MultiplierCollection();

        /// <summary>
        /// Reused by AddTime for the moments at which a multiplier starts or ends.
        /// </summary>
        private static readonly List<double> s_multiplierChanges = new List<double>();

        /// <summary>
        /// Old count, new count.
        /// </summary>
        public event Action<int, int> OnCountChanged = delegate {};

        /// <summary>
        /// Old level, new level. A room starts at the level of count 0, so loading a room of a
        /// higher level announces it as a change from that one.
        /// </summary>
        public event Action<CurrencyGeneratorLevelDefinition, CurrencyGeneratorLevelDefinition> OnLevelChanged = delegate {};

        public CurrencyGenerator(CurrencyGeneratorManager manager, CurrencyGeneratorGroup group, int index, CurrencyGeneratorDefinition definition)
        {
            m_manager = manager;
            m_group = group;
            m_index = index;
            m_definition = definition;
            m_currentLevel = manager.GetLevel(0);
        }

        /// <summary>
        /// Position of the room in its location.
        /// </summary>
        public int Index
        {
            get { return m_index; }
        }

        /// <summary>
        /// The location the room belongs to.
        /// </summary>
        public CurrencyGeneratorGroup List
        {
            get { return m_group; }
        }

        public int Count
        {
            get { return m_count; }
        }

        /// <summary>
        /// The level entry for Count.
        /// </summary>
        public CurrencyGeneratorLevelDefinition CurrentLevel
        {
            get { return m_currentLevel; }
        }

        public bool IsPurchased
        {
            get { return m_count > 0; }
        }

        /// <summary>
        /// An inactive room (one reached by raiders) neither earns nor advances its timer.
        /// </summary>
        public bool IsActive
        {
            get { return m_isActive; }
            set { m_isActive = value; }
        }

        /// <summary>
        /// Seconds gathered towards the next payout.
        /// </summary>
        public double AccumulatedTime
        {
            get { return m_accumulatedTime; }
        }

        public double CurrentPrice
        {
            get { return GetPrice(1); }
        }

        /// <summary>
        /// Seconds between payouts now, with the online speed multipliers.
        /// </summary>
        public double CurrentInterval
        {
            get { return CalculateInterval(VALVANIATime.UtcNowTimestamp, MultiplierTypes.AllOnline); }
        }

        public double ElapsedIntervalPercentage
        {
            get { return Math.Min(1.0, m_accumulatedTime / CurrentInterval); }
        }

        public MultiplierCollection ValueMultipliers
        {
            get { return m_valueMultipliers; }
        }

        public MultiplierCollection SpeedMultipliers
        {
            get { return m_speedMultipliers; }
        }

        private Wallet Wallet
        {
            get { return SingletonInstance<Profile>.Instance.GetWallet(m_definition.Currency); }
        }

        #region Purchasing

        /// <summary>
        /// Price of the next amount counts: BasePrice * Inflation^Count for the first, each one after
        /// Inflation times the one before.
        /// </summary>
        public double GetPrice(int amount)
        {
            double inflation = m_definition.Inflation;
            double firstPrice = m_definition.BasePrice * Math.Pow(inflation, m_count);

            if (inflation == 1.0)
            {
                return firstPrice * amount;
            }

            return firstPrice * (Math.Pow(inflation, amount) - 1.0) / (inflation - 1.0);
        }

        /// <summary>
        /// The most counts the wallet pays for at once, and their price. When not even one is
        /// affordable it gives 1 and the price of one, the amount a purchase would need.
        /// </summary>
        public int GetMaxAfford(out double price)
        {
            double funds = Wallet.Value;
            double inflation = m_definition.Inflation;
            double firstPrice = m_definition.BasePrice * Math.Pow(inflation, m_count);

            int amount;
            if (inflation == 1.0)
            {
                amount = (int)Math.Floor(funds / firstPrice);
            }
            else
            {
                // Inverts the geometric sum of GetPrice.
                amount = (int)Math.Floor(Math.Log(funds * (inflation - 1.0) / firstPrice + 1.0) / Math.Log(inflation));
            }

            // The logarithm can land one off either way through rounding.
            if (amount > 0 && GetPrice(amount) > funds)
            {
                amount--;
            }
            else if (GetPrice(amount + 1) <= funds)
            {
                amount++;
            }

            if (amount < 1)
            {
                amount = 1;
            }

            price = GetPrice(amount);
            return amount;
        }

        /// <summary>
        /// Rooms open in order: an unbought room can be bought once the room before it is bought, or,
        /// for the first room, once its location is bought. Then the wallet must cover the price.
        /// </summary>
        public bool CanPurchase(int amount)
        {
            bool isOpen = IsPurchased || (m_index == 0 ? m_group.IsPurchased : m_group.GetGenerator(m_index - 1).IsPurchased);

            return isOpen && amount > 0 && Wallet.CanAfford(GetPrice(amount));
        }

        /// <summary>
        /// Buys the amount chosen in the environment's multibuy setting (as many as affordable in Max
        /// mode), paying from the wallet.
        /// </summary>
        public void Multibuy()
        {
            EnvironmentContext context = EnvironmentManager.Context;

            int amount;
            double price;
            if (context.MultiBuyStage == EnvironmentContext.MultiBuyStages.Max)
            {
                amount = GetMaxAfford(out price);
            }
            else
            {
                amount = context.MultiBuyValue;
                price = GetPrice(amount);
            }

            if (!CanPurchase(amount))
            {
                return;
            }

            Wallet.Spend(price, IsPurchased ? EconomyTracking.Context.Room_Upgrade : EconomyTracking.Context.Room_Unlock);
            Purchase(amount);
        }

        /// <summary>
        /// Adds counts without paying; paying is the caller's part (Multibuy, a location purchase
        /// granting its first room, debug tools).
        /// </summary>
        public void Purchase(int amount = 1)
        {
            int oldCount = m_count;
            SetCount(m_count + amount);

            m_manager.GeneratorPurchased(this, amount, oldCount, m_count);
            SingletonInstance<Profile>.Instance.QueueSave(m_manager);
        }

        #endregion

        #region Output

        /// <summary>
        /// Output of one payout at the multipliers of this moment.
        /// </summary>
        public double CalculateMultipliedOutput(MultiplierTypes typesAllowed)
        {
            return CalculateMultipliedOutput(VALVANIATime.UtcNowTimestamp, typesAllowed);
        }

        public double CalculateMultipliedOutputPerSecond(MultiplierTypes typesAllowed)
        {
            return CalculateMultipliedOutputPerSecond(VALVANIATime.UtcNowTimestamp, typesAllowed);
        }

        internal double CalculateMultipliedOutput(double timestamp, MultiplierTypes typesAllowed)
        {
            return CalculateOutput() * CalculateValueMultiplier(timestamp, typesAllowed);
        }

        internal double CalculateMultipliedOutputPerSecond(double timestamp, MultiplierTypes typesAllowed)
        {
            return CalculateMultipliedOutput(timestamp, typesAllowed) / CalculateInterval(timestamp, typesAllowed);
        }

        /// <summary>
        /// Output per second with no multiplier.
        /// </summary>
        internal double OutputPerSecond()
        {
            return CalculateOutput() / m_definition.BaseTime;
        }

        /// <summary>
        /// Output of one payout with no multiplier: BaseOutput for the first count, each count after
        /// it adding InflationOutput times what the one before added.
        /// </summary>
        private double CalculateOutput()
        {
            double inflation = m_definition.InflationOutput;

            if (inflation == 1.0)
            {
                return m_definition.BaseOutput * m_count;
            }

            return m_definition.BaseOutput * (Math.Pow(inflation, m_count) - 1.0) / (inflation - 1.0);
        }

        /// <summary>
        /// Value multipliers of all rooms, of the location and of this room, and the location's
        /// trophy when the filter allows Trophy.
        /// </summary>
        private double CalculateValueMultiplier(double timestamp, MultiplierTypes typesAllowed)
        {
            double multiplier = m_manager.ValueMultipliers.GetMultiplier(timestamp, typesAllowed)
                                * m_group.ValueMultipliers.GetMultiplier(timestamp, typesAllowed)
                                * m_valueMultipliers.GetMultiplier(timestamp, typesAllowed);

            if ((typesAllowed & MultiplierTypes.Trophy) == MultiplierTypes.Trophy)
            {
                multiplier *= m_group.GetTrophyMultiplier();
            }

            return multiplier;
        }

        /// <summary>
        /// BaseTime divided by the speed multipliers of all rooms, of the location and of this room.
        /// </summary>
        private double CalculateInterval(double timestamp, MultiplierTypes typesAllowed)
        {
            double speed = m_manager.SpeedMultipliers.GetMultiplier(timestamp, typesAllowed)
                           * m_group.SpeedMultipliers.GetMultiplier(timestamp, typesAllowed)
                           * m_speedMultipliers.GetMultiplier(timestamp, typesAllowed);

            return m_definition.BaseTime / speed;
        }

        #endregion

        #region Time

        /// <summary>
        /// Runs the room for deltaTime seconds from startTimestamp and returns what it earned.
        /// </summary>
        internal double AddTime(double deltaTime, double startTimestamp, MultiplierTypes typesAllowed)
        {
            return Run(deltaTime, startTimestamp, typesAllowed, ref m_accumulatedTime);
        }

        /// <summary>
        /// What AddTime would earn, leaving the room as it is.
        /// </summary>
        internal double CalculateOutputOverTime(double deltaTime, double timestamp, MultiplierTypes typesAllowed)
        {
            double accumulatedTime = m_accumulatedTime;
            return Run(deltaTime, timestamp, typesAllowed, ref accumulatedTime);
        }

        /// <summary>
        /// The span is cut where a multiplier the filter allows starts or ends, so that speed and value
        /// are fixed within each piece. Time gathers across pieces; each whole interval gathered pays
        /// one output at that piece's value. Example: interval 5, 3 s gathered, 8 s more pays twice and
        /// leaves 1 s.
        /// </summary>
        private double Run(double deltaTime, double startTimestamp, MultiplierTypes typesAllowed, ref double accumulatedTime)
        {
            if (!IsPurchased || !m_isActive || deltaTime <= 0)
            {
                return 0;
            }

            double endTimestamp = startTimestamp + deltaTime;
            List<double> changes = s_multiplierChanges;
            changes.Clear();
            m_manager.ValueMultipliers.CollectChanges(startTimestamp, endTimestamp, typesAllowed, changes);
            m_manager.SpeedMultipliers.CollectChanges(startTimestamp, endTimestamp, typesAllowed, changes);
            m_group.ValueMultipliers.CollectChanges(startTimestamp, endTimestamp, typesAllowed, changes);
            m_group.SpeedMultipliers.CollectChanges(startTimestamp, endTimestamp, typesAllowed, changes);
            m_valueMultipliers.CollectChanges(startTimestamp, endTimestamp, typesAllowed, changes);
            m_speedMultipliers.CollectChanges(startTimestamp, endTimestamp, typesAllowed, changes);
            changes.Sort();

            double output = CalculateOutput();
            double earned = 0;
            // Pieces are measured from the start, so that the last one ends at deltaTime exactly.
            double elapsed = 0;
            for (int i = 0; i <= changes.Count; ++i)
            {
                double pieceEnd = i < changes.Count ? Math.Min(changes[i] - startTimestamp, deltaTime) : deltaTime;
                if (pieceEnd <= elapsed)
                {
                    continue;
                }

                // Multipliers are read in the middle of the piece, clear of its rounded edges.
                double moment = startTimestamp + (elapsed + pieceEnd) * 0.5;
                double interval = CalculateInterval(moment, typesAllowed);

                accumulatedTime += pieceEnd - elapsed;
                double payouts = Math.Floor(accumulatedTime / interval);
                if (payouts > 0)
                {
                    accumulatedTime -= payouts * interval;
                    earned += payouts * output * CalculateValueMultiplier(moment, typesAllowed);
                }

                elapsed = pieceEnd;
            }

            return earned;
        }

        #endregion

        #region Profile

        internal void Load(int count, double accumulatedTime)
        {
            m_accumulatedTime = accumulatedTime;
            SetCount(count);
        }

        internal void OnPrestige()
        {
            m_accumulatedTime = 0;
            SetCount(0);
        }

        internal void ClearFinishedMultipliers(double timestamp, MultiplierTypes multiplierFilter)
        {
            m_valueMultipliers.ClearFinishedMultipliers(timestamp, multiplierFilter);
            m_speedMultipliers.ClearFinishedMultipliers(timestamp, multiplierFilter);
        }

        #endregion

        /// <summary>
        /// Sets the count and the level that goes with it. The level is updated and announced before
        /// the count, so count listeners already see the new level.
        /// </summary>
        private void SetCount(int count)
        {
            int oldCount = m_count;
            m_count = count;

            CurrencyGeneratorLevelDefinition oldLevel = m_currentLevel;
            CurrencyGeneratorLevelDefinition newLevel = m_manager.GetLevel(count);
            if (oldLevel != newLevel)
            {
                m_currentLevel = newLevel;
                OnLevelChanged(oldLevel, newLevel);
                m_manager.NotifyRoomLevelChanged(this, oldLevel);
            }

            OnCountChanged(oldCount, count);
        }
    }
}
