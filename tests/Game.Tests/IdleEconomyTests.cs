using System;
using System.Linq;
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The idle economy as the dungeon's screens drive it: rooms bought through their purchase
    /// buttons earn gold, locations bought through the location screen, taps on raiders, prestige
    /// and the wheel's timed multiplier.
    /// </summary>
    public class IdleEconomyTests : GameRun
    {
        static Wallet Gold { get { return SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency); } }
        static Wallet PrestigeCurrency { get { return SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency); } }
        static CurrencyGeneratorManager Generators { get { return ManagerCollection.Get<CurrencyGeneratorManager>(); } }

        static RoomUI Room(App app, int index)
        {
            return app.GetComponentsInChildren<RoomUI>(true).Single(room => room.name == "Room_" + index);
        }

        /// <summary>The purchase button of the room's state on screen: unbought or bought.</summary>
        static void PressBuy(App app, int index)
        {
            RoomUI room = Room(app, index);
            RoomUIState state = room.IsPurchased ? (RoomUIState)room.PurchasedState : room.GetComponentInChildren<RoomUIUnpurchasedState>(true);
            Assert.True(state.gameObject.activeInHierarchy, "the button pressed is on screen");
            state.OnBuyButton();
        }

        static void GiveGold(double amount)
        {
            Gold.Add(amount, EconomyTracking.Context.Debug);
        }

        [Fact]
        public void ABoughtRoomEarnsGoldOverFramesAndOverTheTimeBetweenAQuitAndTheNextStart()
        {
            App app = Boot();
            Assert.Equal(1, Gold.Value);

            // The first room of the first location costs the starting gold and pays 1 a second.
            PressBuy(app, 0);
            Assert.Equal(0, Gold.Value);
            RunFor(10.5f);
            Assert.Equal(10, Gold.Value);

            // An hour passes between the quit and the next start.
            UnityEngine.Application.Quit();
            CloseStorage();
            DateTime saved;
            Assert.True(KeyValueStorage.TryGetValue("LastSaveTime", out saved));
            KeyValueStorage.SetValue("LastSaveTime", saved.AddHours(-1));
            KeyValueStorage.Flush();
            CloseStorage();
            UnityEngine.FrameLoop.Reset();
            Boot();

            Assert.Equal(1, Generators.GetGenerator(0, 0).Count);
            Profile.AwayEarnings away = SingletonInstance<Profile>.Instance.LastAwayEarnings;
            Assert.InRange(away.timeAway, 3600, 3602);
            Assert.InRange(away.earnings, 3600, 3602);
            Assert.Equal(10, away.beforeCurrency);
            Assert.InRange(Gold.Value, 3610, 3613);
        }

        [Fact]
        public void TheRoomButtonsBuyAndUpgradeRoomsForTheirPriceAndRefuseWhenGoldIsShort()
        {
            App app = Boot();

            PressBuy(app, 0);
            Assert.Equal(1, Generators.GetGenerator(0, 0).Count);
            Assert.Equal(0, Gold.Value);

            // Short of the upgrade's price: nothing is spent or bought.
            GiveGold(1);
            PressBuy(app, 0);
            Assert.Equal(1, Generators.GetGenerator(0, 0).Count);
            Assert.Equal(1, Gold.Value);

            // The upgrade costs the base price times the inflation per count bought: 1 * 1.07.
            GiveGold(0.07);
            PressBuy(app, 0);
            Assert.Equal(2, Generators.GetGenerator(0, 0).Count);
            Assert.Equal(0, Gold.Value, 6);

            // The next room costs 60.
            GiveGold(59);
            PressBuy(app, 1);
            Assert.False(Generators.GetGenerator(0, 1).IsPurchased);
            GiveGold(1);
            PressBuy(app, 1);
            Assert.True(Generators.GetGenerator(0, 1).IsPurchased);
            Assert.True(Room(app, 1).PurchasedState.gameObject.activeInHierarchy);
            Assert.Equal(0, Gold.Value, 6);
        }

        [Fact]
        public void TheLocationScreenSellsTheNextLocationForItsPriceWithItsFirstRoomAndRefusesWhenGoldIsShort()
        {
            App app = Boot();
            GiveGold(60 + 700);
            for (int room = 0; room < 3; room++)
            {
                PressBuy(app, room);
            }
            Assert.Equal(0, Gold.Value, 6);

            EnvironmentManager.Instance.ChangeEnvironment(1);
            EnvironmentUnlockableUI forSale = app.GetComponentsInChildren<EnvironmentUnlockableUI>(true).Single();
            Assert.True(forSale.gameObject.activeInHierarchy, "the next location is offered once the one before is fully bought");

            GiveGold(24999);
            EnvironmentManager.UI.BuyLocation();
            Assert.False(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            Assert.Equal(24999, Gold.Value, 6);

            GiveGold(1);
            EnvironmentManager.UI.BuyLocation();
            Assert.True(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            Assert.Equal(0, Gold.Value, 6);
            Assert.Equal(1, Generators.GetGenerator(1, 0).Count);
            Assert.True(Room(app, 0).PurchasedState.gameObject.activeInHierarchy);
            Assert.False(forSale.gameObject.activeInHierarchy);

            Restart();

            Assert.True(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            Assert.Equal(1, Generators.GetGenerator(1, 0).Count);
            Assert.Equal(2, Generators.GeneratorGroupsUnlocked);
        }

        [Fact]
        public void ATapOnARoomWithARaiderInItDealsTheTapDamageOfTheRoomsLevel()
        {
            App app = Boot();
            // Ten counts take the first room to its second level, whose tap damage is 2.
            GiveGold(1000);
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.X10);
            PressBuy(app, 0);
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.X1);
            PressBuy(app, 1);
            PressBuy(app, 2);
            Assert.Equal(1, Generators.GetGenerator(0, 0).CurrentLevel.Level);

            ManagerCollection.Get<AuditManager>().StartAudit();
            RoomUI room = Room(app, 0);
            Func<RaidAttacker> raiderInRoom = () => room.RaidLocators.AttackerLocator.GetComponentsInChildren<RaidAttacker>().FirstOrDefault();
            Assert.True(RunUntil(() => raiderInRoom() != null, 10), "a raider reaches the first room");
            Character raider = (Character)raiderInRoom().Character;
            int health = raider.Health;

            room.OnRoomTapped();

            Assert.Equal(health - 2, raider.Health);
        }

        [Fact]
        public void PrestigePaysPrestigeCurrencyForTheRoomsBoughtAndResetsGoldAndRooms()
        {
            App app = Boot();
            GiveGold(60 + 700 + 25000);
            for (int room = 0; room < 3; room++)
            {
                PressBuy(app, room);
            }
            EnvironmentManager.Instance.ChangeEnvironment(1);
            EnvironmentManager.UI.BuyLocation();
            EnvironmentManager.Instance.ChangeEnvironment(0);
            Assert.Equal(4, Generators.GeneratorsUnlocked);

            // Four rooms unlocked at 0.1 each: 4 * 5 / 2 * 4 * 0.1 = 4.
            Assert.Equal(4, ManagerCollection.Get<PrestigeManager>().GetCurrentPrestigeReward().Total);
            ManagerCollection.Get<PrestigeManager>().Prestige();
            RunFor(0.5f);

            Assert.Equal(4, PrestigeCurrency.Value);
            Assert.Equal(Profile.DefaultSoftCurrency, Gold.Value);
            Assert.Equal(0, Generators.GeneratorsUnlocked);
            Assert.False(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            Assert.True(Room(app, 0).GetComponentInChildren<RoomUIUnpurchasedState>(true).gameObject.activeInHierarchy);

            Restart();

            Assert.Equal(4, PrestigeCurrency.Value);
            Assert.Equal(Profile.DefaultSoftCurrency, Gold.Value);
            Assert.Equal(0, Generators.GeneratorsUnlocked);
            Assert.False(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
        }

        [Fact]
        public void AWheelSpinMultipliesTheGoldEarnedUntilItsTimerEnds()
        {
            App app = Boot();
            PressBuy(app, 0);
            SuperChargerManager wheel = ManagerCollection.Get<SuperChargerManager>();

            // What the wheel's spin does: roll, then activate the rolled bonus once the wheel stops.
            wheel.RollNewMultiplierBonus();
            int bonus = wheel.RolledMultiplierBonus;
            Assert.InRange(bonus, wheel.MinimumBonus, wheel.MaximumBonus);
            wheel.ActivateMultiplerBonus();
            Assert.Equal(bonus, wheel.MultiplierBonus);
            Assert.InRange(wheel.MultiplierTimeRemaining, 30 * 60 - 5, 30 * 60);

            double before = Gold.Value;
            RunFor(10.5f);
            Assert.Equal(before + 10 * bonus, Gold.Value);

            // The game's debug control shortens the running timer to two seconds of the clock.
            wheel.DebugSetShorterWheelTimer(2);
            Assert.True(RunUntil(() => !wheel.IsMultiplierBonusActive, 5), "the multiplier ends");
            Assert.Equal(0, wheel.MultiplierTimeRemaining);
            Assert.Empty(Generators.ValueMultipliers.TimedMultipliers);

            before = Gold.Value;
            RunFor(10.5f);
            Assert.InRange(Gold.Value, before + 10, before + 11);
        }
    }
}
