using System;
using System.Linq;
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Chests and rewards, the free chest, the daily login, missions, the player level, couriers and
    /// the FOMO store, driven through the managers' methods that their screens and buttons call.
    /// Popup scenes load empty here, so a popup is closed the way its Close handler does it, through
    /// SceneTransitionManager.PopPopup.
    /// </summary>
    public class RewardsTests : GameRun
    {
        [Fact]
        public void OpeningAChestGrantsCurrenciesAndCollectablesWithinItsRanges()
        {
            Boot();
            BuyFirstLocation();
            double goldPerMinute = App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(ChestMultipliers) * 60;
            double gold = Wallet(Currency.SoftCurrency).Value;

            Chest chest = App.Get<ChestManager>().MakeChest("CH_GEM");
            App.Get<ChestRewardManager>().StartCoroutine(App.Get<ChestRewardManager>().ObtainChestRoutine(chest, EconomyTracking.Context.Collection_Chest_Purchase));
            Assert.True(RunUntil(() => Popups.CurrentPopupType == PopupType.ChestSummary, 5));

            // RW_GEM: 30 to 60 minutes of gold; 1-2 of a rare and 2-4 of a common monster, 1-2 of a common
            // trap and of a common spell card; only M000/M001, T000 and SC000 are unlocked by the first location.
            RewardContent content = chest.GetCombinedContent();
            Assert.InRange(content.SoftCurrency, 30 * goldPerMinute, 60 * goldPerMinute);
            Assert.True(goldPerMinute > 0);
            Assert.InRange(Wallet(Currency.SoftCurrency).Value - gold, content.SoftCurrency, content.SoftCurrency + 10);
            AssertCopies(App.Get<CharacterManager>().GetCollectableById("M000"), 2, 4);
            AssertCopies(App.Get<CharacterManager>().GetCollectableById("M001"), 1, 2);
            AssertCopies(App.Get<TrapManager>().GetCollectableById("T000"), 1, 2);
            AssertCopies(App.Get<SpellCardManager>().GetCollectableById("SC000"), 1, 2);
            Assert.False(App.Get<CharacterManager>().GetCollectableById("M002").IsOwned);
            int copies = Copies(App.Get<CharacterManager>().GetCollectableById("M000"));

            ClosePopup();
            Restart();

            Assert.Equal(copies, Copies(App.Get<CharacterManager>().GetCollectableById("M000")));
            Assert.True(Wallet(Currency.SoftCurrency).Value >= gold + content.SoftCurrency);
        }

        [Fact]
        public void TheFreeChestOpensWhenItsTimerIsPastAndNotBefore()
        {
            Boot();
            BuyFirstLocation();
            var freeChest = App.Get<FreeChestManager>();
            Assert.True(freeChest.SecondsRemaining > 239 * 60);

            freeChest.OpenChest();
            RunFor(1);
            Assert.Equal(PopupType.None, Popups.CurrentPopupType);
            Assert.False(App.Get<CharacterManager>().GetCollectableById("M000").IsOwned);

            // Five hours later (the timer is four).
            RestartAfter(() => SetSaved("dojo:fcm", "LastCollectedTimestamp", DateTime.UtcNow.AddHours(-5)));
            freeChest = App.Get<FreeChestManager>();
            Assert.Equal(0, freeChest.SecondsRemaining);
            double gold = Wallet(Currency.SoftCurrency).Value;

            freeChest.OpenChest();
            Assert.True(RunUntil(() => Popups.CurrentPopupType == PopupType.ChestSummary, 5));
            Assert.True(Wallet(Currency.SoftCurrency).Value > gold);
            AssertCopies(App.Get<CharacterManager>().GetCollectableById("M000"), 1, 2);
            Assert.True(freeChest.SecondsRemaining > 239 * 60);
            ClosePopup();
            int copies = Copies(App.Get<CharacterManager>().GetCollectableById("M000"));

            freeChest.OpenChest();
            RunFor(1);
            Assert.Equal(PopupType.None, Popups.CurrentPopupType);
            Assert.Equal(copies, Copies(App.Get<CharacterManager>().GetCollectableById("M000")));

            // Made available at once (as the tutorial and debug do), a chest is ready to open.
            freeChest.SetChestAvailable();
            RunFor(1);
            freeChest.OpenChest();
            Assert.True(RunUntil(() => Popups.CurrentPopupType == PopupType.ChestSummary, 5));
        }

        [Fact]
        public void ADailyLoginRewardIsClaimedOncePerDay()
        {
            var server = StartServer();
            Boot(server.Url);
            var daily = App.Get<DailyLoginManager>();
            int claimed = 0;
            daily.OnDailyLoginClaimed += () => claimed++;

            // The calendar is a tab of the missions popup; day 1 gives CH_DAILY, 5 gems.
            Assert.Equal(5, ClaimDailyReward());
            Assert.Equal(1, claimed);
            Assert.Equal(1, daily.NextRewardIndex);

            Assert.Equal(0, ClaimDailyReward());
            Assert.Equal(1, claimed);
            Assert.Equal(1, daily.NextRewardIndex);
            Assert.True(daily.NextRewardRemainingTime > 23 * 3600);

            // A day later.
            RestartAfter(() => SetSaved("dojo:dyln", "ts", DKCTime.UtcNowTimestamp - 1), server.Url);
            daily = App.Get<DailyLoginManager>();
            Assert.Equal(1, daily.NextRewardIndex);
            Assert.Equal(5, ClaimDailyReward());
            Assert.Equal(2, daily.NextRewardIndex);
        }

        [Fact]
        public void ADailyRewardClaimedFromTheDebugMenuIsSavedAndReported()
        {
            var server = StartServer();
            Boot(server.Url);
            var daily = App.Get<DailyLoginManager>();
            Assert.True(RunUntil(() => daily.EventIsActive, 10));
            bool claimed = false;
            daily.OnDailyLoginClaimed += () => claimed = true;

            // The debug tab claims and closes the menu; no missions popup is open.
            Popups.ShowPopup(PopupType.Debug);
            RunFor(0.3f);
            UnityEngine.Object.FindObjectOfType<DebugDailyLoginScreen>().ClaimReward();
            RunUntil(() => claimed || Popups.CurrentPopupType == PopupType.ChestSummary, 1);
            if (Popups.CurrentPopupType == PopupType.ChestSummary)
            {
                ClosePopup();
            }
            Assert.True(RunUntil(() => claimed, 5));
            Assert.Equal(1, daily.NextRewardIndex);
        }

        [Fact]
        public void AMissionAdvancesFromTheEventItTracksAndPaysItsRewardOnce()
        {
            Boot();
            var missions = App.Get<MissionManager>();
            Mission chests = missions.FindMission("M3");
            Assert.False(chests.CanClaimReward);

            // M3 counts chests opened: its first stage is one chest, paid with RW_MISSION_S (5 gems).
            OpenChest("CH_RAID");
            Assert.Equal(1, chests.CurrentStageIndex);
            Assert.True(chests.CanClaimReward);
            double gems = Wallet(Currency.PremiumCurrency).Value;

            Assert.True(missions.CollectReward(chests));
            Assert.Equal(gems + 5, Wallet(Currency.PremiumCurrency).Value);
            Assert.False(missions.CollectReward(chests));
            Assert.Equal(gems + 5, Wallet(Currency.PremiumCurrency).Value);

            Restart();

            chests = App.Get<MissionManager>().FindMission("M3");
            Assert.Equal(1, chests.CurrentStageIndex);
            Assert.False(App.Get<MissionManager>().CollectReward(chests));
            Assert.Equal(gems + 5, Wallet(Currency.PremiumCurrency).Value);
        }

        [Fact]
        public void XpRaisesThePlayerLevelAndAppliesItsPerk()
        {
            Boot();
            BuyFirstLocation();
            var level = App.Get<PlayerLevel>();
            double rate = GoldPerSecond();
            Assert.Equal(1, level.DetermineLevel());

            // Level 2 costs 10 XP and its perk, SP_PL_GOLD, doubles the rooms' gold speed.
            level.AddXP(9);
            RunFor(1);
            Assert.Equal(1, level.DetermineLevel());
            Assert.Equal(rate, GoldPerSecond());

            level.AddXP(1);
            RunFor(1);
            Assert.Equal(2, level.DetermineLevel());
            Assert.Equal(2 * rate, GoldPerSecond(), 6);

            Restart();

            Assert.Equal(2, App.Get<PlayerLevel>().DetermineLevel());
            Assert.Equal(2 * rate, GoldPerSecond(), 6);

            // Setting the level back (the inbox's SetPlayerLevel command) takes the perk away.
            App.Get<PlayerLevel>().SetLevel(1, 0.5);
            RunFor(1);
            Assert.Equal(1, App.Get<PlayerLevel>().DetermineLevel());
            Assert.Equal(rate, GoldPerSecond(), 6);
        }

        [Fact]
        public void ATappedCourierPaysItsRewardOnceAndLeaves()
        {
            Boot();
            BuyFirstLocation();
            // The tutorial opens the couriers' area; the first one comes 30 to 60 seconds later.
            App.Get<GameAreaManager>().UnlockArea(GameAreas.BasicPresents);
            var presents = App.Get<PresentManager>();
            RunFor(29);
            Assert.Empty(presents.AllPresents);
            Assert.True(RunForUntil(() => presents.AllPresents.Count > 0, 32));
            var courier = Assert.IsAssignableFrom<CourierPresent>(Assert.Single(presents.AllPresents));
            double goldPerMinute = App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.OnlineSpellOrTrophy) * 60;
            double gold = Wallet(Currency.SoftCurrency).Value;

            // The floor's tap handler hands the tap to the courier under it; the box drops, asks for
            // the reward and bursts, and the courier flies off.
            var floor = UnityEngine.Object.FindObjectsOfType<EnvironmentFloor>().Single();
            floor.OnRoomTapped();
            Assert.True(RunForUntil(() => courier.RewardGiven, 2));
            // RW_PRESENT: 2 to 5 minutes of gold (and the rooms' payouts over those two seconds).
            Assert.InRange(Wallet(Currency.SoftCurrency).Value - gold, 2 * goldPerMinute, 5 * goldPerMinute + goldPerMinute / 30);
            gold = Wallet(Currency.SoftCurrency).Value;
            Assert.True(RunForUntil(() => presents.AllPresents.Count == 0, 30));
            Assert.Equal(CourierPresent.BoxState.Finished, courier.CurrentBoxState);
            Assert.InRange(Wallet(Currency.SoftCurrency).Value - gold, 0, goldPerMinute / 2);
        }

        [Fact]
        public void AChestGivesItsNamedCollectableEvenLockedButPicksRandomOnesOnlyAmongTheUnlockedOfTheRarity()
        {
            Boot();
            var characters = App.Get<CharacterManager>();
            var traps = App.Get<TrapManager>();
            var spells = App.Get<SpellCardManager>();

            // RW_KEY: the epic M002 by name, and 1-2 of a rare trap and of an epic spell card at random;
            // a new game has the first location's T001 unlocked, the second location's M002 and SC002 not.
            Assert.False(characters.GetCollectableById("M002").IsUnlocked);
            OpenChest("CH_KEY");
            Assert.Equal(1, Copies(characters.GetCollectableById("M002")));
            AssertCopies(traps.GetCollectableById("T001"), 1, 2);
            Assert.False(traps.GetCollectableById("T000").IsOwned);
            Assert.False(spells.GetCollectableById("SC002").IsOwned);

            BuySecondLocation();
            OpenChest("CH_KEY");
            Assert.Equal(2, Copies(characters.GetCollectableById("M002")));
            AssertCopies(spells.GetCollectableById("SC002"), 1, 2);
            Assert.False(spells.GetCollectableById("SC001").IsOwned);
        }

        [Fact]
        public void AFinishedCalendarStartsAgainOnlyWhenTheServerSaysANewOneHasBegun()
        {
            var server = StartServer();
            // All seven days claimed, the last one yesterday.
            Action finished = () =>
            {
                SetSaved("dojo:dyln", "d", 7);
                SetSaved("dojo:dyln", "ts", DKCTime.UtcNowTimestamp - 1);
            };
            Boot(server.Url);

            // At the start the game asks the server; it has no calendar running for this player, so a
            // new one starts at day 1.
            RestartAfter(finished, server.Url);
            Assert.True(RunUntil(() => App.Get<DailyLoginManager>().EventIsActive, 10));
            Assert.Equal(0, App.Get<DailyLoginManager>().NextRewardIndex);
            Assert.Equal(5, ClaimDailyReward());
            Assert.Equal(1, App.Get<DailyLoginManager>().NextRewardIndex);

            // Finished again at once: the server's calendar runs for a week, so nothing is given and
            // the next claim waits for the server's time.
            RestartAfter(finished, server.Url);
            Assert.True(RunUntil(() => App.Get<DailyLoginManager>().NextRewardRemainingTime > 0, 10));
            Assert.InRange(App.Get<DailyLoginManager>().NextRewardRemainingTime, 7 * 86400 - 60, 7 * 86400);
            Assert.Equal(0, ClaimDailyReward());
            Assert.False(App.Get<DailyLoginManager>().EventIsActive);

            // A week later on both clocks the server starts a new calendar.
            server.AdvanceTime(7 * 86400);
            RestartAfter(() => SetSaved("dojo:dyln", "ts", DKCTime.UtcNowTimestamp - 1), server.Url);
            Assert.True(RunUntil(() => App.Get<DailyLoginManager>().EventIsActive, 10));
            Assert.Equal(5, ClaimDailyReward());
            Assert.Equal(1, App.Get<DailyLoginManager>().NextRewardIndex);
        }

        [Fact]
        public void GoldMinedMovesAMissionThroughSeveralStagesWhoseRewardsAreCollectedOnceEachInTurn()
        {
            Boot();
            var missions = App.Get<MissionManager>();
            Mission gold = missions.FindMission("M2");

            // M2 counts gold mined: 100, 1000 and 10000, paid 5, 5 and 10 gems.
            Wallet(Currency.SoftCurrency).Add(20000, EconomyTracking.Context.Debug);
            RunFor(3);
            Assert.True(gold.IsCompleted);
            double gems = Wallet(Currency.PremiumCurrency).Value;

            Assert.True(missions.CollectReward(gold));
            Assert.True(missions.CollectReward(gold));
            Assert.True(missions.CollectReward(gold));
            Assert.False(missions.CollectReward(gold));
            Assert.Equal(gems + 20, Wallet(Currency.PremiumCurrency).Value);
            Assert.False(missions.UpgradeMission(gold, 1));
        }

        [Fact]
        public void ACourierTappedWhileAPopupIsOpenIsLeftAlone()
        {
            Boot();
            BuyFirstLocation();
            App.Get<GameAreaManager>().UnlockArea(GameAreas.BasicPresents);
            var presents = App.Get<PresentManager>();
            Assert.True(RunForUntil(() => presents.AllPresents.Count > 0, 61));
            var courier = Assert.IsAssignableFrom<CourierPresent>(Assert.Single(presents.AllPresents));
            Popups.ShowOrHidePopup(PopupType.Mission);
            Assert.True(RunUntil(() => Popups.CurrentPopupType == PopupType.Mission, 5));

            presents.PresentAreaTapped(UnityEngine.Vector3.zero);
            RunFor(1);
            Assert.False(courier.Tapped);
            Assert.False(courier.RewardGiven);

            ClosePopup();
            Assert.True(presents.PresentAreaTapped(UnityEngine.Vector3.zero));
            Assert.True(RunForUntil(() => courier.RewardGiven, 2));
        }

        [Fact]
        public void FomoOffersAndTheirPurchasesLastUntilTheServerGivesANewSeed()
        {
            var server = StartServer();
            Boot(server.Url);
            var fomo = App.Get<FomoStoreManager>();
            Assert.True(RunUntil(() => fomo.Offers[0].Collectable != null, 10));
            string[] offered = fomo.Offers.Select(o => o.Id).ToArray();
            Wallet(Currency.RaidKeyCurrency).Add(10, EconomyTracking.Context.Debug);
            Assert.True(fomo.PurchaseOffer(fomo.Offers[0]));

            Restart(server.Url);
            fomo = App.Get<FomoStoreManager>();
            RunFor(1);
            Assert.Equal(offered, fomo.Offers.Select(o => o.Id).ToArray());
            Assert.Equal(1, fomo.Offers[0].PurchaseCount);
            Assert.Equal(20, FomoStoreManager.GetPriceForOffer(fomo.Offers[0]));

            // The seed runs until midnight, server time.
            server.AdvanceTime(86400);
            Restart(server.Url);
            fomo = App.Get<FomoStoreManager>();
            Assert.True(RunUntil(() => fomo.ResetTimestamp > server.Now, 10));
            Assert.Equal(0, fomo.Offers[0].PurchaseCount);
            Assert.Equal(10, FomoStoreManager.GetPriceForOffer(fomo.Offers[0]));
        }

        static readonly MultiplierTypes ChestMultipliers = MultiplierTypes.Spell | MultiplierTypes.Trophy | MultiplierTypes.Wheel | MultiplierTypes.OnlyOnline;

        static SceneTransitionManager Popups { get { return App.Get<SceneTransitionManager>(); } }

        static Wallet Wallet(Currency currency)
        {
            return SingletonInstance<Profile>.Instance.GetWallet(currency);
        }

        static double GoldPerSecond()
        {
            return App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.AllOnline);
        }

        /// <summary>The first location is free: buying it unlocks its collectables and its first room.</summary>
        /// <summary>Buys the second location with its buy button, once there with gold enough.</summary>
        static void BuySecondLocation()
        {
            Wallet(Currency.SoftCurrency).Add(25000, EconomyTracking.Context.Debug);
            EnvironmentManager.Instance.ChangeEnvironment(1);
            UnityEngine.Object.FindObjectOfType<EnvironmentUI>().BuyLocation();
            RunFor(0.1f);
        }

        static void BuyFirstLocation()
        {
            UnityEngine.Object.FindObjectOfType<EnvironmentUI>().BuyLocation();
            RunFor(0.1f);
        }

        /// <summary>The popup's Close handler: pops it off the stack.</summary>
        static void ClosePopup()
        {
            Assert.True(Popups.PopPopup());
            RunFor(0.1f);
        }

        /// <summary>Runs frames until the condition holds, for at most the given game seconds.</summary>
        static bool RunForUntil(Func<bool> condition, float seconds)
        {
            for (float t = 0; t < seconds && !condition(); t += Frame)
            {
                UnityEngine.FrameLoop.Step(Frame);
            }
            return condition();
        }

        static void OpenChest(string chestId)
        {
            var rewards = App.Get<ChestRewardManager>();
            rewards.StartCoroutine(rewards.ObtainChestRoutine(App.Get<ChestManager>().MakeChest(chestId), EconomyTracking.Context.Debug));
            Assert.True(RunUntil(() => Popups.CurrentPopupType == PopupType.ChestSummary, 5));
            ClosePopup();
        }

        /// <summary>
        /// Opens the missions popup, presses the calendar's claim button, closes the chest popup if one
        /// comes, and closes the missions popup once the claim is over (or a second has passed with
        /// nothing to claim). Returns the gems gained.
        /// </summary>
        static int ClaimDailyReward()
        {
            var daily = App.Get<DailyLoginManager>();
            double gems = Wallet(Currency.PremiumCurrency).Value;
            Popups.ShowOrHidePopup(PopupType.Mission);
            Assert.True(RunUntil(() => Popups.CurrentPopupType == PopupType.Mission, 5));

            bool done = false;
            daily.OnDailyLoginClaimed += () => done = true;
            Popups.GetCurrentPopup<MissionsPopup>().ShowTab(0);               // the calendar's tab
            UnityEngine.Object.FindObjectOfType<DailyLoginScreen>().ClaimButtonPressed();
            RunUntil(() => done || Popups.CurrentPopupType == PopupType.ChestSummary, 1);
            if (Popups.CurrentPopupType == PopupType.ChestSummary)
            {
                ClosePopup();
                Assert.True(RunUntil(() => done, 5));
            }
            ClosePopup();
            return (int)(Wallet(Currency.PremiumCurrency).Value - gems);
        }

        static int Copies(ICollectable collectable)
        {
            return collectable.IsOwned ? collectable.Duplicates + 1 : 0;
        }

        static void AssertCopies(ICollectable collectable, int min, int max)
        {
            Assert.InRange(Copies(collectable), min, max);
        }

        /// <summary>Quits, changes a saved value as the time away would, and starts again.</summary>
        void RestartAfter(Action changeSave, string serverUrl = null)
        {
            UnityEngine.Application.Quit();
            CloseStorage();
            UnityEngine.FrameLoop.Reset();
            changeSave();
            KeyValueStorage.Flush();
            CloseStorage();
            Boot(serverUrl);
        }

        static void SetSaved(string key, string field, Value value)
        {
            DictionaryValue saved = KeyValueStorage.GrabDictionary(key);
            saved.BulkSet(field, value);
            saved.FinishBulk();
        }
    }
}
