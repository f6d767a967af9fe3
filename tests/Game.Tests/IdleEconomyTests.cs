/*
 * Drives the idle economy through the handlers the game's own buttons and managers call, then
 * checks the wallets, generator counts, top-bar labels and button prices that result. Each test
 * boots a fresh run through GameRun's Boot and advances simulated time with RunFor or RunUntil.
 * Some tests restart, or restart an hour later, to check what the saved profile carries into the
 * next start. The static helpers look up the profile's wallets and the generator manager again on
 * every access, so after a restart they reach the new run's objects. PressBuy and Price choose a
 * room's purchased or unpurchased state by the same rule, so a test reads and presses the same
 * button a player sees.
 */
using System;
using System.Linq;
using Clicker.Core;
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
        /// <summary>
        /// Fetched on every read rather than cached, so after Restart it returns the wallet of the
        /// new profile instance.
        /// </summary>
        static Wallet Gold { get { return SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency); } }
        static Wallet PrestigeCurrency { get { return SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency); } }
        /// <summary>
        /// Looked up on every access for the same reason: the manager collection is rebuilt when
        /// the game restarts.
        /// </summary>
        static CurrencyGeneratorManager Generators { get { return ManagerCollection.Get<CurrencyGeneratorManager>(); } }

        static RoomUI Room(App app, int index)
        {
            // Inactive rooms are searched too. Single throws if no room, or more than one room, is
            // named "Room_" plus the index, so a wrong index fails the test here.
            return app.GetComponentsInChildren<RoomUI>(true).Single(room => room.name == "Room_" + index);
        }

        /// <summary>The purchase button of the room's state on screen: unbought or bought.</summary>
        static void PressBuy(App app, int index)
        {
            RoomUI room = Room(app, index);
            // A bought room uses its PurchasedState. Otherwise the unpurchased state is found
            // among the room's children, inactive ones included. The cast gives both branches the
            // common RoomUIState type.
            RoomUIState state = room.IsPurchased ? (RoomUIState)room.PurchasedState : room.GetComponentInChildren<RoomUIUnpurchasedState>(true);
            // Refuses to press a state that is hidden, so no test can buy through a button a
            // player could not reach.
            Assert.True(state.gameObject.activeInHierarchy, "the button pressed is on screen");
            state.OnBuyButton();
        }

        /// <summary>The price that the purchase button of the room's state on screen shows on its label.</summary>
        static string Price(App app, int index)
        {
            RoomUI room = Room(app, index);
            RoomUIState state = room.IsPurchased ? (RoomUIState)room.PurchasedState : room.GetComponentInChildren<RoomUIUnpurchasedState>(true);
            // Reads the text under the chosen state's m_purchaseButton/Label path. The same
            // visibility rule as PressBuy means this is the price on the button PressBuy would
            // press.
            return state.transform.Find("m_purchaseButton/Label").GetComponent<UnityEngine.UI.Text>().text;
        }

        /// <summary>The top bar's label of a currency: of the wallets, or of the gold earned a second.</summary>
        static string Label(App app, string display, Currency currency)
        {
            // The path is the display's name followed by the currency enum's name, for example
            // m_currentDisplay/SoftCurrency. Single fails the test unless exactly one active
            // WalletWatcher exists.
            return app.GetComponentsInChildren<WalletWatcher>().Single().transform.Find(display + "/" + currency).GetComponent<UnityEngine.UI.Text>().text;
        }

        static void GiveGold(double amount)
        {
            // Credited under the Debug economy context, so these grants are tracked apart from
            // earnings.
            Gold.Add(amount, EconomyTracking.Context.Debug);
        }

        /// <summary>
        /// A fresh start holds exactly 1 gold, which is the first room's price.
        /// </summary>
        [Fact]
        public void ABoughtRoomEarnsGoldOverFramesAndOverTheTimeBetweenAQuitAndTheNextStart()
        {
            App app = Boot();
            Assert.Equal(1, Gold.Value);

            // The first room of the first location costs the starting gold and pays 1 a second.
            // The top bar shows the gold as it is spent and earned, and what the rooms earn a second.
            Assert.Equal("1", Label(app, "m_currentDisplay", Currency.SoftCurrency));
            PressBuy(app, 0);
            Assert.Equal(0, Gold.Value);
            // One frame lets the top bar refresh after the spend, before its label is read.
            RunFor(Frame);
            Assert.Equal("0", Label(app, "m_currentDisplay", Currency.SoftCurrency));
            // 10.5 seconds holds ten whole one-second payouts of 1, so gold is exactly 10. The
            // extra half second keeps the check clear of a payout boundary.
            RunFor(10.5f);
            Assert.Equal(10, Gold.Value);
            Assert.Equal("10", Label(app, "m_currentDisplay", Currency.SoftCurrency));
            Assert.Equal("1", Label(app, "m_goldPerSecondDisplay", Currency.SoftCurrency));

            // An hour passes between the quit and the next start.
            RestartAnHourLater();

            // The bought room's count survives the restart.
            Assert.Equal(1, Generators.GetGenerator(0, 0).Count);
            Profile.AwayEarnings away = SingletonInstance<Profile>.Instance.LastAwayEarnings;
            // The range leaves up to two seconds for the restart itself on top of the hour of 3600
            // seconds.
            Assert.InRange(away.timeAway, 3600, 3602);
            Assert.InRange(away.earnings, 3600, 3602);
            Assert.Equal(10, away.beforeCurrency);
            // The 10 gold held before the quit, plus about 3600 earned while away.
            Assert.InRange(Gold.Value, 3610, 3613);
        }

        [Fact]
        public void TheRoomButtonsBuyAndUpgradeRoomsForTheirPriceAndRefuseWhenGoldIsShort()
        {
            App app = Boot();
            // Prices are shown with three decimals, so the first room's price of 1 reads "1.000".
            Assert.Equal("1.000", Price(app, 0));

            PressBuy(app, 0);
            Assert.Equal(1, Generators.GetGenerator(0, 0).Count);
            Assert.Equal(0, Gold.Value);
            // After one count the upgrade costs 1 × 1.07^1, and buying the first room reveals the
            // second room's price of 60.
            Assert.Equal("1.070", Price(app, 0));
            Assert.Equal("60.000", Price(app, 1));

            // Short of the upgrade's price: nothing is spent or bought.
            GiveGold(1);
            // 1 gold is short of the 1.07 upgrade, so the press changes neither the count nor the
            // wallet.
            PressBuy(app, 0);
            Assert.Equal(1, Generators.GetGenerator(0, 0).Count);
            Assert.Equal(1, Gold.Value);

            // The upgrade costs the base price times the inflation per count bought: 1 * 1.07.
            GiveGold(0.07);
            PressBuy(app, 0);
            Assert.Equal(2, Generators.GetGenerator(0, 0).Count);
            // Compared to six decimals because 1 + 0.07 − 1.07 need not come out as exactly zero
            // in floating point.
            Assert.Equal(0, Gold.Value, 6);

            // The next room costs 60.
            GiveGold(59);
            // 59 is one short of the second room's price of 60, so it stays unbought.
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
            // The starting gold buys room 0, 60 buys room 1, and the 700 left over is room 2's
            // price, bought later.
            GiveGold(60 + 700);
            PressBuy(app, 0);
            PressBuy(app, 1);
            EnvironmentManager.Instance.ChangeEnvironment(1);
            EnvironmentUnlockableUI forSale = app.GetComponentsInChildren<EnvironmentUnlockableUI>(true).Single();
            // Location 1's offer stays hidden while room 2 of location 0 is unbought.
            Assert.False(forSale.gameObject.activeInHierarchy, "not offered before every room of the location before is bought");

            EnvironmentManager.Instance.ChangeEnvironment(0);
            PressBuy(app, 2);
            Assert.Equal(0, Gold.Value, 6);
            EnvironmentManager.Instance.ChangeEnvironment(1);
            Assert.True(forSale.gameObject.activeInHierarchy, "offered once the location before is fully bought");

            // 24999 is one short of the location's price of 25000, so the purchase is refused and
            // nothing is spent.
            GiveGold(24999);
            EnvironmentManager.UI.BuyLocation();
            Assert.False(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            Assert.Equal(24999, Gold.Value, 6);

            GiveGold(1);
            EnvironmentManager.UI.BuyLocation();
            Assert.True(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            Assert.Equal(0, Gold.Value, 6);
            // Buying a location also buys its first room at a count of 1.
            Assert.Equal(1, Generators.GetGenerator(1, 0).Count);
            Assert.True(Room(app, 0).PurchasedState.gameObject.activeInHierarchy);
            Assert.False(forSale.gameObject.activeInHierarchy);

            Restart();

            Assert.True(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            Assert.Equal(1, Generators.GetGenerator(1, 0).Count);
            // Two generator groups, locations 0 and 1, are now unlocked and saved.
            Assert.Equal(2, Generators.GeneratorGroupsUnlocked);
        }

        [Fact]
        public void RoomsOpenInOrderAndTheMultibuySettingChoosesHowManyCountsAButtonBuys()
        {
            App app = Boot();
            // With the starting 1, this makes 1000.
            GiveGold(999);

            // The second room opens only once the first is bought.
            PressBuy(app, 1);
            Assert.False(Generators.GetGenerator(0, 1).IsPurchased);
            // The refused press leaves all 1000 gold in place.
            Assert.Equal(1000, Gold.Value);

            // Ten at once cost the ten prices in turn: 1 + 1.07 + ... + 1.07^9.
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.X10);
            PressBuy(app, 0);
            Assert.Equal(10, Generators.GetGenerator(0, 0).Count);
            // The ten prices form a geometric series whose sum is (1.07^10 − 1) / 0.07, about
            // 13.82, which leaves about 986.18.
            Assert.Equal(1000 - (Math.Pow(1.07, 10) - 1) / 0.07, Gold.Value, 6);

            // Max buys as many as the gold covers: here three more, and then none.
            Gold.Set(Math.Pow(1.07, 10) * (Math.Pow(1.07, 3) - 1) / 0.07 + 0.5);
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.Max);
            PressBuy(app, 0);
            Assert.Equal(13, Generators.GetGenerator(0, 0).Count);
            Assert.Equal(0.5, Gold.Value, 6);
            // With 0.5 left, a second Max press finds nothing affordable and buys zero counts.
            PressBuy(app, 0);
            Assert.Equal(13, Generators.GetGenerator(0, 0).Count);
            Assert.Equal(0.5, Gold.Value, 6);
        }

        [Fact]
        public void TimeInTheBackgroundIsCreditedOnResumeAndNothingIsCreditedWhenTheClockWentBack()
        {
            App app = Boot();
            PressBuy(app, 0);
            Profile profile = SingletonInstance<Profile>.Instance;

            // No frame earns while the app is in the background; the time away is credited on resume.
            UnityEngine.FrameLoop.SendApplicationPause(true);
            // While the app is paused, frames run but no gold is earned.
            RunFor(5);
            Assert.Equal(0, Gold.Value);
            // Moves the last save back ten minutes, so resuming credits 600 seconds at 1 gold a
            // second.
            profile.LastSaveTime = DateTime.UtcNow.AddMinutes(-10);
            UnityEngine.FrameLoop.SendApplicationPause(false);
            Assert.InRange(Gold.Value, 600, 601);
            Assert.InRange(profile.LastAwayEarnings.timeAway, 600, 601);

            double before = Gold.Value;
            UnityEngine.FrameLoop.SendApplicationPause(true);
            // A save time in the future looks like a clock set back, so the resume credits zero
            // and leaves gold untouched.
            profile.LastSaveTime = DateTime.UtcNow.AddHours(1);
            UnityEngine.FrameLoop.SendApplicationPause(false);
            Assert.Equal(before, Gold.Value);
            Assert.Equal(0, profile.LastAwayEarnings.earnings);
        }

        [Fact]
        public void AWheelSpinThatRunsOutWhileTheAppIsInTheBackgroundMultipliesTheTimeAwayThatItRan()
        {
            App app = Boot();
            PressBuy(app, 0);
            Profile profile = SingletonInstance<Profile>.Instance;
            SuperChargerManager wheel = ManagerCollection.Get<SuperChargerManager>();
            // Forces the next roll to ×10 and then rolls and activates it, as a spin would, with a
            // known bonus.
            wheel.ForceNextMultiplierValue(10);
            wheel.RollNewMultiplierBonus();
            wheel.ActivateMultiplerBonus();
            // Shortens the running wheel timer to two seconds of real time.
            wheel.DebugSetShorterWheelTimer(2);

            // Three seconds of the clock in the background; the x10 wheel runs for the first one or
            // two (its start is kept in whole seconds).
            UnityEngine.FrameLoop.SendApplicationPause(true);
            double before = Gold.Value;
            // Real time has to pass, because the away time is measured on the wall clock, not by
            // simulated frames.
            System.Threading.Thread.Sleep(3000);
            UnityEngine.FrameLoop.SendApplicationPause(false);
            Assert.InRange(profile.LastAwayEarnings.timeAway, 3, 3.5);
            // One second at ×10 plus two at ×1 gives 12, and two at ×10 plus one at ×1 gives 21.
            // The range leaves slack around both cases.
            Assert.InRange(Gold.Value - before, 11, 23);
        }

        [Fact]
        public void ALocationWhoseRoomsAllReachSilverEarnsItsTrophyMultiplierUntilPrestigeTakesItAway()
        {
            App app = Boot();
            TrophyManager trophies = ManagerCollection.Get<TrophyManager>();
            GiveGold(20000);
            // At ×10 each press buys ten counts. Rooms 0 and 1 give Bronze, and room 2 then lifts
            // the location to Silver.
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.X10);
            PressBuy(app, 0);
            PressBuy(app, 1);
            Assert.Equal(CurrencyGeneratorRarity.Bronze, trophies.GetCurrentTrophyForEnvironment(0));
            PressBuy(app, 2);
            Assert.Equal(CurrencyGeneratorRarity.Silver, trophies.GetCurrentTrophyForEnvironment(0));

            // In 10.5 s: 10 payouts of 10, 3 of 80 and 1 of 600, at the Silver trophy's 1.5.
            double before = Gold.Value;
            RunFor(10.5f);
            // The payouts fall on whole seconds inside the 10.5-second window, so the total can be
            // checked to six decimals.
            Assert.Equal(before + (100 + 240 + 600) * 1.5, Gold.Value, 6);

            Restart();
            // The trophy is saved and is still Silver after the restart.
            Assert.Equal(CurrencyGeneratorRarity.Silver, ManagerCollection.Get<TrophyManager>().GetCurrentTrophyForEnvironment(0));

            // Three rooms at 0.1 (1.8) and three levels at 0.2 (3.6), each floored: 1 + 3.
            ManagerCollection.Get<PrestigeManager>().Prestige();
            Assert.Equal(4, PrestigeCurrency.Value);
            Assert.Equal(CurrencyGeneratorRarity.Bronze, ManagerCollection.Get<TrophyManager>().GetCurrentTrophyForEnvironment(0));
            // A multiplier of 1 means the location no longer earns any trophy bonus.
            Assert.Equal(1, Generators.GetCurrencyGeneratorGroup(0).GetTrophyMultiplier());
        }

        [Fact]
        public void ATapOnARoomWithARaiderInItDealsTheTapDamageOfTheRoomsLevel()
        {
            App app = Boot();
            // Ten counts take the first room to its second level, whose tap damage is 2.
            GiveGold(1000);
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.X10);
            PressBuy(app, 0);
            // The setting is set back to single counts, so rooms 1 and 2 are bought once each.
            EnvironmentManager.Context.SetMultiBuyStage(EnvironmentContext.MultiBuyStages.X1);
            PressBuy(app, 1);
            PressBuy(app, 2);
            // Level 1 is the second level, so levels count from zero.
            Assert.Equal(1, Generators.GetGenerator(0, 0).CurrentLevel.Level);

            // Starting an audit sends raiders into the dungeon. RunUntil then waits up to 10
            // seconds for one to reach room 0.
            ManagerCollection.Get<AuditManager>().StartAudit();
            RoomUI room = Room(app, 0);
            // The locator is searched again on every call, because the raider only appears after
            // some frames have run.
            Func<RaidAttacker> raiderInRoom = () => room.RaidLocators.AttackerLocator.GetComponentsInChildren<RaidAttacker>().FirstOrDefault();
            Assert.True(RunUntil(() => raiderInRoom() != null, 10), "a raider reaches the first room");
            Character raider = (Character)raiderInRoom().Character;
            int health = raider.Health;

            room.OnRoomTapped();

            // A tap deals exactly the level's tap damage of 2.
            Assert.Equal(health - 2, raider.Health);
        }

        [Fact]
        public void TapsWaitOutTheTapIntervalAndReachOnlyTheRaidersOfTheTappedRoom()
        {
            App app = Boot();
            GiveGold(1000);
            for (int room = 0; room < 3; room++)
            {
                // With the multibuy setting left at its default, each press buys one count of a
                // room.
                PressBuy(app, room);
            }
            ManagerCollection.Get<AuditManager>().StartAudit();
            RoomUI first = Room(app, 0);
            Func<RaidAttacker> raiderInRoom = () => first.RaidLocators.AttackerLocator.GetComponentsInChildren<RaidAttacker>().FirstOrDefault();
            Assert.True(RunUntil(() => raiderInRoom() != null, 10), "a raider reaches the first room");
            Character raider = (Character)raiderInRoom().Character;
            int health = raider.Health;

            Room(app, 2).OnRoomTapped();
            // A tap on another room leaves room 0's raider untouched.
            Assert.Equal(health, raider.Health);

            first.OnRoomTapped();
            first.OnRoomTapped();
            // Two taps in a row deal damage only once: the second falls inside the tap interval
            // and is ignored.
            Assert.Equal(health - 1, raider.Health);

            // 0.15 seconds is enough to clear the tap interval.
            RunFor(0.15f);
            // Confirms it is still the same raider, so comparing its health is valid.
            Assert.Same(raider, raiderInRoom().Character);
            first.OnRoomTapped();
            Assert.Equal(health - 2, raider.Health);
        }

        [Fact]
        public void AnExtendedWheelTimerOutlastsTheNextSpinAndTheMultiplierComesBackAfterARestart()
        {
            App app = Boot();
            PressBuy(app, 0);
            SuperChargerManager wheel = ManagerCollection.Get<SuperChargerManager>();
            wheel.RollNewMultiplierBonus();
            wheel.ActivateMultiplerBonus();

            // A watched video extends the timer by another 30 minutes; the next spin changes only the bonus.
            wheel.ExtendDuration();
            // Thirty minutes from the spin plus thirty from the video gives an hour, with five
            // seconds of slack.
            Assert.InRange(wheel.MultiplierTimeRemaining, 60 * 60 - 5, 60 * 60);
            wheel.RollNewMultiplierBonus();
            int bonus = wheel.RolledMultiplierBonus;
            wheel.ActivateMultiplerBonus();
            // Activating a second spin keeps the extended time remaining.
            Assert.InRange(wheel.MultiplierTimeRemaining, 60 * 60 - 5, 60 * 60);
            // The new bonus replaces the existing timed multiplier rather than adding a second
            // one.
            Assert.Single(Generators.ValueMultipliers.TimedMultipliers);
            // The multiplier that applies now to online earnings is exactly the rolled bonus.
            Assert.Equal(bonus, Generators.ValueMultipliers.GetMultiplier(VALVANIATime.UtcNowTimestamp, MultiplierTypes.AllOnline));

            Restart();
            wheel = ManagerCollection.Get<SuperChargerManager>();
            // The rolled bonus and its timer are restored from the save.
            Assert.Equal(bonus, wheel.MultiplierBonus);
            // Ten seconds of slack covers the time the restart takes.
            Assert.InRange(wheel.MultiplierTimeRemaining, 60 * 60 - 10, 60 * 60);
            double before = Gold.Value;
            RunFor(10.5f);
            // At 1 gold a second times the bonus, 10.5 seconds pays 10 or 11 times the bonus.
            Assert.InRange(Gold.Value, before + 10 * bonus, before + 11 * bonus);
        }

        [Fact]
        public void PrestigePaysPrestigeCurrencyForTheRoomsBoughtAndResetsGoldAndRooms()
        {
            App app = Boot();
            // 60 and 700 buy rooms 1 and 2, and 25000 buys location 1 together with its first
            // room. Room 0 uses the starting gold.
            GiveGold(60 + 700 + 25000);
            for (int room = 0; room < 3; room++)
            {
                PressBuy(app, room);
            }
            EnvironmentManager.Instance.ChangeEnvironment(1);
            EnvironmentManager.UI.BuyLocation();
            EnvironmentManager.Instance.ChangeEnvironment(0);
            // Three rooms in location 0 plus the first room of location 1.
            Assert.Equal(4, Generators.GeneratorsUnlocked);

            // Four rooms unlocked at 0.1 each: 4 * 5 / 2 * 4 * 0.1 = 4.
            Assert.Equal(4, ManagerCollection.Get<PrestigeManager>().GetCurrentPrestigeReward().Total);
            ManagerCollection.Get<PrestigeManager>().Prestige();
            // Half a second lets the reset reach the screens.
            RunFor(0.5f);

            Assert.Equal(4, PrestigeCurrency.Value);
            // Gold goes back to the profile's default amount.
            Assert.Equal(Profile.DefaultSoftCurrency, Gold.Value);
            Assert.Equal(0, Generators.GeneratorsUnlocked);
            Assert.False(Generators.GetCurrencyGeneratorGroup(1).IsPurchased);
            // Room 0 shows its unpurchased state again.
            Assert.True(Room(app, 0).GetComponentInChildren<RoomUIUnpurchasedState>(true).gameObject.activeInHierarchy);

            Restart();

            // The prestige currency survives a restart, while the reset of gold and rooms does
            // too.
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
            // The rolled value lies within the wheel's minimum and maximum bonus.
            Assert.InRange(bonus, wheel.MinimumBonus, wheel.MaximumBonus);
            wheel.ActivateMultiplerBonus();
            Assert.Equal(bonus, wheel.MultiplierBonus);
            // A spin runs for thirty minutes, with five seconds of slack.
            Assert.InRange(wheel.MultiplierTimeRemaining, 30 * 60 - 5, 30 * 60);

            double before = Gold.Value;
            RunFor(10.5f);
            // Ten payouts of 1 gold, each multiplied by the bonus.
            Assert.Equal(before + 10 * bonus, Gold.Value);

            // The game's debug control shortens the running timer to two seconds of the clock.
            wheel.DebugSetShorterWheelTimer(2);
            // The timer ends within two seconds of real time, and RunUntil allows up to five.
            Assert.True(RunUntil(() => !wheel.IsMultiplierBonusActive, 5), "the multiplier ends");
            Assert.Equal(0, wheel.MultiplierTimeRemaining);
            // When the timer ends, the timed multiplier is removed from the generators.
            Assert.Empty(Generators.ValueMultipliers.TimedMultipliers);

            before = Gold.Value;
            RunFor(10.5f);
            // Back to 1 gold a second, which gives 10 or 11 in 10.5 seconds.
            Assert.InRange(Gold.Value, before + 10, before + 11);
        }
    }
}
