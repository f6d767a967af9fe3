/*
 * Plays the game's popups and screens through the handlers their buttons call, then checks the
 * popups, wallets and managers that result. Objects are found in the scene by name, and RunFor
 * gives popups time to open and close between steps. Rewards are granted through the reward
 * manager, as a chest would grant them, so defenders and traps enter the collection in the normal
 * way. Some steps use the frame loop's simulated touches, swipes, keys and log callback, where no
 * button handler exists to call. Tests cover the welcome-back message, the defender picker, the
 * collection, the prestige screen, the chest store, missions, location navigation and the debug
 * menu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's popups and screens, each job played through the handler its button calls.</summary>
    public class PopupJobsTests : GameRun
    {
        /// <summary>
        /// Looked up on every access rather than cached.
        /// </summary>
        static SceneTransitionManager Scenes { get { return App.Get<SceneTransitionManager>(); } }

        static T Find<T>(string name) where T : Component
        {
            // Only active objects are searched. First throws if none has the name, and when
            // several share it, returns whichever the search lists first.
            return Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);
        }

        static void Grant(RewardContent content)
        {
            // Granted under the chest-opening context, as if the contents came from a chest.
            ManagerCollection.Get<RewardManager>().ApplyRewardContents(content, EconomyTracking.Context.Chest_Open);
        }

        static List<CharacterReward> One(string id, int duplicates)
        {
            // A single character or trap reward of the given id and duplicate count. Lists are
            // concatenated to grant several at once.
            return new List<CharacterReward> { new CharacterReward(id, RewardDefinition.RewardOrigin.Chest, duplicates) };
        }

        [Fact]
        public void TheWelcomeBackMessageShowsTheGoldEarnedAwayAndAVideoDoublesIt()
        {
            BootAfterTheTutorial();
            // Buys the first room, so the hour away earns gold.
            Find<RoomUIUnpurchasedState>("Unpurchased(Clone)").OnBuyButton();
            RunFor(1);

            // An hour passes between the quit and the next start.
            RestartAnHourLater();
            // Waits until the popup is open and no scene load is still in progress.
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<WelcomeBackMessagePopup>() != null && !Scenes.IsLoadInProgress, 5));
            var gold = SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency);
            double earned = SingletonInstance<Profile>.Instance.LastAwayEarnings.earnings, before = gold.Value;
            Assert.InRange(earned, 3600, 3602);

            var popup = Scenes.GetCurrentPopup<WelcomeBackMessagePopup>();
            popup.DoubleEarnings();
            RunFor(0.5f);
            // Doubling pays the away earnings a second time, allowing up to 1 gold of rounding.
            Assert.InRange(gold.Value - before, earned, earned + 1);
            // The amount is matched as 3,60 followed by one digit, because the earnings lie
            // between 3600 and 3602.
            Assert.Matches(@"^Welcome back! In 1h 0m away, your rooms earned 3,60\d gold\.$", popup.transform.Find("m_messageText").GetComponent<MelriLor.UI.SmartText>().text);
            popup._Close();
            Assert.True(RunUntil(() => !Scenes.IsPopupVisible, 5));
        }

        [Fact]
        public void TheRoomsPickerPlacesADefenderAndATrapOneOfEachPerRoom()
        {
            Boot();
            SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(1000, EconomyTracking.Context.Debug);
            Find<RoomUIUnpurchasedState>("Unpurchased(Clone)").OnBuyButton();
            RunFor(0.2f);
            // Two defenders and two traps, so the picker has a second of each to swap in.
            Grant(new RewardContent(characters: One("M000", 1).Concat(One("M001", 1)).ToList(), traps: One("T000", 1).Concat(One("T001", 1)).ToList()));
            var setup = App.Get<DefenseSetupManager>().GetCurrentDefenseSetup();

            Find<RoomUIPurchasedState>("Purchased(Clone)").StartDefenderSelection();
            RunFor(0.3f);
            Assert.NotNull(Scenes.GetCurrentPopup<DefenderSelection>());
            var items = Object.FindObjectsOfType<DefenderSelectItem>().Where(i => i.name == "m_staffTemplate(Clone)").ToList();
            Assert.Equal(2, items.Count);
            // Selecting an item opens its info popup. The select button there is what assigns it
            // to the room.
            items[0].Select();
            RunFor(0.3f);
            Assert.NotNull(Scenes.GetCurrentPopup<CollectableInfoPopup>());
            Find<MonsterInfo>("MonsterInfo")._SelectPressed();
            RunFor(0.3f);
            var picker = Scenes.GetCurrentPopup<DefenderSelection>();
            // Location 0, room 0.
            var first = setup.GetAssignedCharacter(0, 0);
            Assert.NotNull(first);

            items[1].Select();                                                 // another defender into the same room
            RunFor(0.3f);
            Find<MonsterInfo>("MonsterInfo")._SelectPressed();
            RunFor(0.3f);
            var second = setup.GetAssignedCharacter(0, 0);
            Assert.NotSame(first, second);
            Assert.False(first.IsAssigned());                                  // one defender a room: the first left it

            picker.TrapsTabClicked();
            var traps = Object.FindObjectsOfType<DefenderSelectTrap>().Where(i => i.name == "m_trapTemplate(Clone)").ToList();
            Assert.Equal(2, traps.Count);
            traps[0].Select();
            RunFor(0.3f);
            Find<TrapInfo>("TrapInfo")._SelectPressed();
            RunFor(0.3f);
            traps[1].Select();
            RunFor(0.3f);
            Find<TrapInfo>("TrapInfo")._SelectPressed();
            RunFor(0.3f);
            // Only the traps placed in location 0, room 0.
            var placed = App.Get<TrapManager>().Traps.Where(t => t.EnvironmentIndex == 0 && t.RoomIndex == 0).ToList();
            Assert.Single(placed);                                             // one trap a room: the second replaced the first
            // The replaced trap is still owned; it has only left the room.
            Assert.Equal(2, App.Get<TrapManager>().Traps.Count(t => t.IsOwned));

            picker._Close();
            RunFor(0.3f);
            Assert.False(Scenes.IsPopupVisible);
            // Closing the picker keeps the last assignment.
            Assert.Same(second, setup.GetAssignedCharacter(0, 0));
            Find<RoomUIPurchasedState>("Purchased(Clone)").StartDefenderSelection();   // opened again: its tabs leave the dungeon on
            RunFor(0.3f);
            Assert.NotNull(Scenes.GetCurrentPopup<DefenderSelection>());
            Assert.True(App.Get<EnvironmentManager>().ScrollRect.gameObject.activeInHierarchy);
        }
    

        [Fact]
        public void TheCollectionShowsEachLocationsCardsAndAnOwnedDefenderLevelsUpOnItsInfoPanelAndIsSharedToThePhone()
        {
            Boot();
            App.Get<GameAreaManager>().UnlockArea(GameAreas.MonsterCollection);   // as its tutorial step unlocks it
            Grant(new RewardContent(characters: One("M000", 5)));
            var defender = App.Get<CharacterManager>().GetDefenderByStringId("M000");

            var bar = Object.FindObjectOfType<BottomBar>();
            // Reads whether the named badge under the Monsters button is switched on.
            System.Func<string, bool> badgeShown = badge => bar.transform.Find("m_contentParent/Monsters/" + badge).gameObject.activeSelf;
            Assert.True(badgeShown("m_newBadge"));                            // the Monsters button's badge: a new defender
            bar.OnMonstersPressed(true);                                       // the button's press, release and click
            bar.OnMonstersPressed(false);
            bar.OnMonstersClicked();
            RunFor(0.5f);
            var collection = Scenes.GetCurrentPopup<MonsterCollectionPopup>();
            Assert.True(badgeShown("m_countBadge"));                          // seen, it is one to level, as its tab's badge shows
            Assert.True(collection.transform.Find("m_monsterTabBadges0/m_countBadge").gameObject.activeSelf);
            // The collection opens as the monster-management section.
            Assert.Equal(PopupType.MonsterManagement, Scenes.CurrentSectionType);
            // Only cells showing a defender count as cards.
            var cards = Object.FindObjectsOfType<MonsterCollectionCell>().Where(c => c.Defender != null).ToList();
            Assert.NotEmpty(cards);
            cards.First(c => c.Defender == defender).OnClicked();
            RunFor(0.3f);
            Assert.NotNull(Scenes.GetCurrentPopup<CollectableInfoPopup>());
            int health = defender.MaxHealth;
            Find<MonsterInfo>("MonsterInfo").OnLevelupClicked();
            // Five copies of the reward cover the level-up from 1 to 2.
            Assert.Equal(2, defender.Level);
            Assert.True(defender.MaxHealth > health);

            // Shared: the card goes to the phone's share sheet.
            var phone = new List<string>();
            // Captures every log line while sharing, since the share reaches the platform as a
            // logged call.
            Application.LogCallback log = (message, stack, type) => phone.Add(message);
            Application.logMessageReceived += log;
            Find<MonsterInfo>("MonsterInfo")._Share();
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<SocialSharePopup>() != null && !Scenes.IsLoadInProgress, 5));
            // Shares to one named platform from the share popup.
            Scenes.GetCurrentPopup<SocialSharePopup>().ShareToPlatform("twitter");
            Application.logMessageReceived -= log;
            // The share ends in an activity start call on the current activity.
            Assert.Contains(phone, line => line.StartsWith("AndroidJava: com.unity3d.player.UnityPlayer.currentActivity.startActivity("));
        }
    

        static void TapBottomBar(string button)
        {
            var bar = Object.FindObjectOfType<BottomBar>();
            // SendMessage calls the handlers by name, so any bottom-bar button works this way. A
            // method named "On" plus the button plus "Pressed" or "Clicked" must exist.
            bar.SendMessage("On" + button + "Pressed", true);                // the button's press, release and click
            bar.SendMessage("On" + button + "Pressed", false);
            bar.SendMessage("On" + button + "Clicked");
            RunFor(0.3f);
        }

        [Fact]
        public void ThePrestigeScreenPrestigesOnceThereIsARewardAndConjuresARelic()
        {
            Boot();
            var prestige = App.Get<PrestigeManager>();
            var currency = SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency);
            TapBottomBar("Prestige");
            var screen = Scenes.GetCurrentPopup<PrestigeMenuScreen>();
            Assert.Equal(PopupType.Prestige, Scenes.CurrentSectionType);
            RunFor(1);
            // With nothing bought, the screen opens in its Start state.
            Assert.Equal(PrestigeMenuScreen.State.Start, screen.CurrentState);
            Assert.Equal(0, prestige.GetCurrentPrestigeReward().Total);
            Assert.Equal(DKCButton.ButtonStates.Disabled, Find<DKCButton>("m_prestigeButton").CurrentState);   // nothing to earn: refused

            TapBottomBar("Prestige");                                          // the same button closes it
            Assert.Equal(PopupType.None, Scenes.CurrentSectionType);
            SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(100000, EconomyTracking.Context.Debug);
            // Each pass presses whichever active unpurchased state is found first. Once a room is
            // bought, its unpurchased state is hidden, so the next pass reaches the next room.
            for (int i = 0; i < 3; i++) { Find<RoomUIUnpurchasedState>("Unpurchased(Clone)").OnBuyButton(); RunFor(0.1f); }
            double reward = prestige.GetCurrentPrestigeReward().Total;
            Assert.True(reward >= 1);
            TapBottomBar("Prestige");
            screen = Scenes.GetCurrentPopup<PrestigeMenuScreen>();
            RunFor(1);
            Assert.Equal(DKCButton.ButtonStates.Normal, Find<DKCButton>("m_prestigeButton").CurrentState);
            // The first press only moves the screen to its confirmation state.
            screen.Prestige();
            RunFor(1);
            Assert.Equal(PrestigeMenuScreen.State.Confirm, screen.CurrentState);
            Assert.Equal("Fire sale", Find<MelriLor.Localisation.LocaliseText>("m_contractTitleText").GetComponent<UnityEngine.UI.Text>().text);
            screen.ConfirmPrestige();
            RunFor(1);
            // The currency paid is exactly the reward read before prestiging.
            Assert.Equal(reward, currency.Value);
            Assert.Equal(0, App.Get<Clicker.Core.CurrencyGeneratorManager>().GeneratorsUnlocked);
            Assert.Equal(PrestigeMenuScreen.State.Start, screen.CurrentState);

            // Enough prestige currency to conjure a relic.
            currency.Add(1000, EconomyTracking.Context.Debug);
            screen.OpenConjure();
            screen.OpenConjureNewArtifact();
            RunFor(0.5f);
            Assert.Single(App.Get<ArtifactManager>().OwnedArtifacts);
            Assert.NotNull(Scenes.GetCurrentPopup<ArtifactConjuredPopup>());
            // After conjuring, the screen goes back to Start.
            Assert.Equal(PrestigeMenuScreen.State.Start, screen.CurrentState);   // prestige is open again
        }
    

        [Fact]
        public void AChestIsBoughtWithGemsThroughItsInfoPopupAndRefusedWhenGemsAreShort()
        {
            Boot();
            var gems = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);
            // Empties the gems so the chest cannot be afforded.
            gems.Spend(gems.Value, EconomyTracking.Context.Debug);
            // The gem button on the top bar opens the store.
            Find<TopBar>("m_topbar").OnHardCurrencyClicked();
            RunFor(0.5f);
            Assert.Equal("100", Find<MonsterChest>("GoldenChest").GetComponentInChildren<DKCButton>().GetComponentInChildren<UnityEngine.UI.Text>().text);
            Find<MonsterChest>("GoldenChest").OnBuyButton();
            RunFor(0.3f);
            var info = Scenes.GetCurrentPopup<ChestInfoPopup>();
            Assert.Equal(DKCButton.ButtonStates.Normal, Find<DKCButton>("m_gemBuyButton").CurrentState);
            Assert.Equal("<img=premium/> 100", Find<DKCButton>("m_gemBuyButton").GetComponentInChildren<UnityEngine.UI.Text>().text);
            // With no gems, buying opens the not-enough-gems popup instead.
            info._PurchasedPressed();
            RunFor(0.3f);
            Assert.Equal(PopupType.NotEnoughGems, Scenes.CurrentPopupType);   // short of gems: nothing bought
            Assert.Equal(0, gems.Value);
            // Closes that popup before trying again.
            Scenes.PopPopup();
            RunFor(0.3f);

            gems.Add(150, EconomyTracking.Context.Debug);
            var shown = new List<PopupType>();
            // Records every popup shown from now on, to catch the chest summary.
            Scenes.OnPopupShown += shown.Add;
            Find<MonsterChest>("GoldenChest").OnBuyButton();
            RunFor(0.3f);
            // With enough gems the buy button becomes a call to action.
            Assert.Equal(DKCButton.ButtonStates.CTA, Find<DKCButton>("m_gemBuyButton").CurrentState);
            Scenes.GetCurrentPopup<ChestInfoPopup>()._PurchasedPressed();
            RunFor(0.3f);
            // 150 less the price of 100 leaves 50.
            Assert.Equal(50, gems.Value);
            // Opens chests until the store is showing again with no popup over it.
            Assert.True(RunOpeningChests(() => Scenes.CurrentSection is StorePopup && !Scenes.IsPopupVisible, 10));
            Assert.Contains(PopupType.ChestSummary, shown);                    // the bought chest opened
        }
    

        [Fact]
        public void AMissionStageIsCollectedOnTheMissionsPopupThatTheMissionButtonOpens()
        {
            Boot();
            var mission = App.Get<MissionManager>().FindMission("M3");
            var gems = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);
            App.Get<MissionManager>().Tracker.OnChestOpened();                 // M3's first stage: a chest opened
            // The stage can be claimed before the popup opens.
            Assert.True(mission.CanClaimReward);
            double before = gems.Value;

            Find<MissionButton>("MissionButton").OnMissionButtonClicked();
            RunFor(0.5f);
            var popup = Scenes.GetCurrentPopup<MissionsPopup>();
            popup.ShowTab(0);                                                  // the calendar's tab, then the missions' again
            popup.ShowTab(1);
            RunFor(0.1f);
            var row = Object.FindObjectsOfType<MissionSelectItem>().Single(item => item.mission == mission);
            row.CollectButtonPressed();
            // The stage pays 5 gems.
            Assert.Equal(before + 5, gems.Value);
            Assert.False(mission.CanClaimReward);
            row.CollectButtonPressed();                                        // a stage pays once
            Assert.Equal(before + 5, gems.Value);
            popup.OnCloseClicked();
            RunFor(0.2f);
            Assert.False(Scenes.IsPopupVisible);
        }

        [Fact]
        public void TheTopBarsArrowMovesToTheNextLocationWhichIsBoughtWithGoldAndAsksForARatingAndASwipeMovesAsTheArrowsAndTheBarsRaidButtonLeadsToTheRaid()
        {
            BootAfterTheTutorial();
            var gold = SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency);
            Find<TopBar>("m_topbar").NavigationRightPressed();
            RunFor(1.2f);                                                      // both halves of the slide
            Assert.Equal(1, EnvironmentManager.CurrentEnvironmentIndex);
            Assert.False(EnvironmentTransitionAnimator.Instance.IsTransitioning);
            Assert.False(EnvironmentTransitionAnimator.Instance.gameObject.activeSelf);

            gold.Spend(gold.Value, EconomyTracking.Context.Debug);
            // With no gold, buying the location opens the not-enough-gold popup.
            Find<EnvironmentUI>("m_ui").BuyLocation();
            RunFor(0.2f);
            Assert.Equal(PopupType.NotEnoughGold, Scenes.CurrentPopupType);    // short of gold: refused
            Scenes.CurrentPopup._Close();
            RunFor(0.2f);
            var location = App.Get<Clicker.Core.CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(1);
            Assert.False(location.IsPurchased);

            // Exactly the location's base price, so the purchase leaves no gold.
            gold.Add(location.Definition.BasePrice, EconomyTracking.Context.Debug);
            Find<EnvironmentUI>("m_ui").BuyLocation();
            RunFor(0.2f);
            Assert.True(location.IsPurchased);
            Assert.Equal(PopupType.RateGame, Scenes.CurrentPopupType);         // the rate trigger's point: the first location bought

            FrameLoop.PressKey(KeyCode.Escape);                                // back closes it, as its close button does
            RunFor(0.2f);
            Assert.False(Scenes.IsPopupVisible);
            Find<TopBar>("m_topbar").NavigationLeftPressed();
            RunFor(1.2f);
            Assert.Equal(0, EnvironmentManager.CurrentEnvironmentIndex);

            var dungeon = Find<SwipeGesture>("Dungeon").gameObject;             // a finger swiped left across the dungeon: the next location
            // A swipe from three quarters to one quarter of the screen's width, across its middle.
            FrameLoop.Swipe(dungeon, new Vector2(Screen.width * 0.75f, Screen.height / 2f), new Vector2(Screen.width * 0.25f, Screen.height / 2f));
            RunFor(1.5f);
            Assert.Equal(1, EnvironmentManager.CurrentEnvironmentIndex);
            App.Get<GameAreaManager>().LockArea(GameAreas.LocationNavigation);   // with the navigation locked, a swipe right does nothing
            FrameLoop.Swipe(dungeon, new Vector2(Screen.width * 0.25f, Screen.height / 2f), new Vector2(Screen.width * 0.75f, Screen.height / 2f));
            RunFor(1.5f);
            Assert.Equal(1, EnvironmentManager.CurrentEnvironmentIndex);

            App.Get<AuditManager>().ForceSetNextAuditEnvironment(0);          // an AI raid in the first location: the bar's raid button leads there
            App.Get<AuditManager>().StartAudit();
            RunFor(0.5f);
            // A simulated tap on the raid button of the bottom bar.
            FrameLoop.Tap(Object.FindObjectOfType<BottomBar>().transform.Find("m_contentParent/GoToRaid").gameObject);
            RunFor(1.5f);
            Assert.Equal(0, EnvironmentManager.CurrentEnvironmentIndex);
        }
    

        /// <summary>Four fingers held on the screen for a moment, then lifted.</summary>
        static void FourFingerTouch()
        {
            // Holds four fingers for 0.3 seconds, then lifts them all. The second wait lets the
            // release register.
            FrameLoop.HoldFingers(4);
            RunFor(0.3f);
            FrameLoop.HoldFingers(0);
            RunFor(0.3f);
        }

        [Fact]
        public void AFourFingerTouchOpensTheDebugMenuWhoseWalletTabAddsGemsWhoseTutorialTabStepsOnAndAnotherClosesIt()
        {
            Boot();
            var gems = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);
            double before = gems.Value;
            FourFingerTouch();
            var wallet = Object.FindObjectOfType<DebugWalletScreen>();
            Assert.NotNull(wallet);
            // The debug menu is drawn over the game and does not count as a popup.
            Assert.False(Scenes.IsPopupVisible);                               // over the game, outside the popups

            // Both sliders at 1 give an amount of 1,000.
            Find<UnityEngine.UI.Slider>("m_amountSlider").value = 1;
            Find<UnityEngine.UI.Slider>("m_exponentSlider").value = 1;
            Assert.Equal("1,000", wallet.transform.Find("m_amountText").GetComponent<UnityEngine.UI.Text>().text);   // the amount its buttons use
            // The currency enum is passed as an int, as the menu's buttons pass it.
            wallet.DebugAddMoney((int)Currency.PremiumCurrency);
            Assert.Equal(before + 1000, gems.Value);

            // The tutorial tab's next button shows the second tutorial.
            var tutorials = Object.FindObjectOfType<DebugNufScreen>();
            // Steps the tutorial tab forward once, to the second tutorial.
            tutorials.IncreaseTutorialIndex(true);
            Assert.Equal(App.Get<TutorialManager>().TutorialData.AllTutorials[1].TutorialID, tutorials.transform.Find("m_idText").GetComponent<UnityEngine.UI.Text>().text);

            FourFingerTouch();
            Assert.Null(Object.FindObjectOfType<DebugWalletScreen>());
            // A second four-finger touch closes the menu and leaves the game screen showing.
            Assert.Equal(SceneTransitionManager.ScreenType.Game, Scenes.CurrentScreenType);
        }
    }
}
