/*
 * Plays a fresh game through the engine and checks what a new user sees. The long test walks the
 * whole tutorial. After each step, Reached checks which tutorial runs and which game areas are
 * open, and the areas list grows as the steps unlock them. Restarts in between check that finished
 * steps stay saved and that an unfinished one runs again. The other tests check the starting
 * collectables across a prestige and a restart, the French texts, and how the tutorial message
 * lays out its text. The helpers at the end drive the screens by calling their handlers directly
 * and stepping frames with RunFor and RunUntil.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A new game as a new user plays it: the tutorial that opens the game's areas, the first location's collectables, the texts of its screens.</summary>
    public class NewGameTests : GameRun
    {
        /// <summary>
        /// Looked up on each use rather than kept, so after Restart they reach the new engine's
        /// objects. Views is null while no TutorialViewReferences exists, which is why Tap checks
        /// it first.
        /// </summary>
        static TutorialManager Tutorials { get { return App.Get<TutorialManager>(); } }
        static TutorialViewReferences Views { get { return Object.FindObjectOfType<TutorialViewReferences>(); } }
        static SceneTransitionManager Scenes { get { return App.Get<SceneTransitionManager>(); } }

        [Fact]
        public void ANewGamePlayedOnUnlocksTheAreasInOrderWithTheirTutorialStepsAndAnUnfinishedStepRunsAgainAfterARestart()
        {
            Boot();
            // The areas expected to be open. Reached sorts them by enum value before comparing, so
            // the order they are added in does not matter. Assert.Equal compares sequences, so the
            // manager's available states must come in that same order.
            var areas = new List<GameAreas> { GameAreas.MusicOnBoot, GameAreas.SoftCurrency };   // no teaching needed
            Reached("NUF_FIRST_ROOM", areas);
            // Waits the same 0.7 s that Tap waits before it dismisses, so the back key acts on a
            // message that can already be taken on.
            RunFor(0.7f);
            Back();                                                      // the back key takes a message on, as a tap does
            Tap();
            Assert.True(Views.Finger.gameObject.activeSelf && Views.Darkenator.gameObject.activeSelf);   // on the first room's buy button
            Assert.True(RunUntil(() => !Views.Popup.gameObject.activeSelf, 5));                          // the message has played out
            Back();                                                      // otherwise, during the tutorial, it asks to exit
            Assert.Equal(PopupType.ExitConfirmation, Scenes.CurrentPopupType);
            // Pressed again while the exit confirmation is up, before the room is bought.
            Back();
            BuyRoom();
            // Once the room is bought, the finger and the darkened overlay are both gone.
            Assert.False(Views.Finger.gameObject.activeSelf || Views.Darkenator.gameObject.activeSelf);

            Reached("NUF_UPGRADE", areas);
            Tap();
            // Two upgrades leave the step unfinished. That is the state the restart below has to
            // bring back.
            Upgrade(2);
            RunFor(1);
            Restart();                                                   // the unfinished step runs again, from its message
            Reached("NUF_UPGRADE", areas);
            // The step that did finish before the quit was saved as done.
            Assert.True(Tutorials.IsTutorialFinished("NUF_FIRST_ROOM"));
            Tap();
            // Five more upgrades (seven in all across the restart) open Multibuy while NUF_UPGRADE
            // is still the active step. It still needs one more tap.
            Upgrade(5);
            areas.Add(GameAreas.Multibuy);
            Reached("NUF_UPGRADE", areas);
            Tap();

            BuyRoom();
            areas.Add(GameAreas.FreeChest);
            Reached("NUF_FREE_CHEST", areas);
            Tap();
            App.Get<FreeChestManager>().OpenChest();                     // the chest the step forces is due at once
            Assert.True(RunUntil(() => Scenes.IsPopupVisible, 5));
            // Taps the chest and its continue button until no popup is left.
            Assert.True(RunOpeningChests(() => !Scenes.IsPopupVisible, 10));
            Assert.True(App.Get<CharacterManager>().GetCollectableById("M000").IsOwned);   // it gives the first location's common monster

            BuyRoom();
            areas.Add(GameAreas.PvERaids);
            Reached("NUF_RAIDS", areas);
            Tap();                                                       // the step starts the first raid
            Assert.True(RaidManager.IsActive(App.Get<RaidManager>().GetCurrentRaid()));
            // Up to 60 real seconds. The helper presses OK on the raid summary and taps through
            // the chest it hands out.
            Assert.True(RunUntilTheRaidEnds(60));

            areas.Add(GameAreas.Inbox);
            Reached("NUF_INBOX", areas);
            // The inbox area is flagged as a call to action until the settings are opened from the
            // top bar.
            Assert.True(App.Get<GameAreaManager>().GetArea(GameAreas.Inbox).IsCTA);
            Tap();
            Find<TopBar>("m_topbar").OnSettingsClicked();
            RunFor(0.3f);
            Assert.False(App.Get<GameAreaManager>().GetArea(GameAreas.Inbox).IsCTA);

            areas.Add(GameAreas.IVIWheel);
            Reached("NUF_WHEEL", areas);
            Assert.True(App.Get<SuperChargerManager>().HasFreeSpin());
            Tap();
            FrameLoop.Tap(Find<IVIDisplay>("m_superChargerDisplay").transform.Find("m_button").gameObject);
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<SuperChargerPopup>() != null, 5));
            Scenes.GetCurrentPopup<SuperChargerPopup>().Spin();
            RunFor(0.3f);
            // The wheel popup is closed first, then the settings popup, which is still open from
            // the inbox step.
            Scenes.GetCurrentPopup<SuperChargerPopup>()._Close();
            Scenes.GetCurrentPopup<SettingsPopup>()._Close();
            RunFor(0.3f);

            Upgrade(12);                                                 // twenty rooms' worth of upgrades
            areas.AddRange(new[] { GameAreas.BasicPresents, GameAreas.IVIPresents });
            Reached("NUF_PRESENTS", areas);
            // Looked up by object name among all Buttons in the scene, so this is the bottom bar's
            // Store entry.
            Assert.False(Find<UnityEngine.UI.Button>("Store").interactable);   // the bottom bar's store button, locked: a tap opens nothing
            // Before NUF_STORE, tapping the locked button opens no store. The IAPStore area is not
            // yet in the list.
            TapBottomBar("Store");
            Assert.Null(Scenes.GetCurrentPopup<StorePopup>());
            Tap();

            areas.Add(GameAreas.IAPStore);
            Reached("NUF_STORE", areas);
            Assert.True(Find<UnityEngine.UI.Button>("Store").interactable);
            Tap();
            TapBottomBar("Store");
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<StorePopup>() != null, 5));
            TapBottomBar("Dungeon");                                     // the bar's way back closes it; then the first-time offer shows
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<LimitedTimeOfferPopup>() != null && Scenes.GetCurrentPopup<LimitedTimeOfferPopup>().Offer != null, 5));
            Assert.Equal("StarterPack", Scenes.GetCurrentPopup<LimitedTimeOfferPopup>().Offer.ProductId);
            Scenes.GetCurrentPopup<LimitedTimeOfferPopup>()._Close();
            RunFor(0.3f);

            // Gold is added ahead of the location step, which ends with BuyLocation.
            Gold(25000);
            areas.Add(GameAreas.LocationNavigation);
            Reached("NUF_LOCATION", areas);
            Tap();                                                       // the step takes the camera to the next location
            // Index 1 is the location after the starting one, counting from 0.
            Assert.True(RunUntil(() => EnvironmentManager.CurrentEnvironmentIndex == 1, 5));
            EnvironmentManager.UI.BuyLocation();
            RunFor(0.5f);

            areas.AddRange(new[] { GameAreas.Missions, GameAreas.DailyLogin });
            Reached("NUF_MISSIONS", areas);
            Tap();
            FrameLoop.Tap(Find<MissionButton>("MissionButton").transform.Find("m_button").gameObject);  // each screen's step waits for it to open, then to close
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<MissionsPopup>() != null, 5));
            Scenes.GetCurrentPopup<MissionsPopup>().OnCloseClicked();
            RunFor(0.3f);

            areas.AddRange(new[] { GameAreas.MonsterCollection, GameAreas.RoomDefenders });
            Reached("NUF_MONSTERS", areas);
            Tap();
            // The first tap opens the Monsters section. The second tap on the same button leaves
            // it before the next step.
            TapBottomBar("Monsters");
            Assert.Equal(PopupType.MonsterManagement, Scenes.CurrentSectionType);
            TapBottomBar("Monsters");

            areas.AddRange(new[] { GameAreas.PvPRaids, GameAreas.RaidedMessages });
            Reached("NUF_PVP", areas);
            Tap();                                                       // the step opens the faction choice
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<FactionSelectPopup>() != null, 5));
            Scenes.GetCurrentPopup<FactionSelectPopup>().ChooseFactionCrane();
            // The joined popup is found in the scene and closed directly, not looked up through
            // Scenes.
            Object.FindObjectOfType<FactionJoinedPopup>().Close();
            RunFor(0.3f);
            TapBottomBar("PVP");
            // Same pattern as Monsters: open the PVP hub, check the section, then tap again to
            // leave.
            Assert.Equal(PopupType.PvPHub, Scenes.CurrentSectionType);
            TapBottomBar("PVP");

            areas.Add(GameAreas.Prestige);
            Reached("NUF_PRESTIGE", areas);
            Tap();
            TapBottomBar("CEO");
            Assert.Equal(PopupType.Prestige, Scenes.CurrentSectionType);
            TapBottomBar("CEO");

            Reached("NUF_PET_OFFER", areas);                             // back on the game screen, the pet offer shows
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<LimitedTimeOfferPopup>() != null && Scenes.GetCurrentPopup<LimitedTimeOfferPopup>().Offer != null, 5));
            var offer = Scenes.GetCurrentPopup<LimitedTimeOfferPopup>();
            Assert.Equal("PetPigOffer", offer.Offer.ProductId);
            Assert.Contains("Lucky pig", offer.GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text));   // its visuals' title (offline: no price)
            // No purchase was primed, so this purchase is refused and the pet stays unowned. The
            // check after the last step confirms it.
            offer._Purchase();                                           // unpaid: refused
            RunFor(1);
            offer._Close();
            // The message at the fifth argument is shown if the step never ends.
            Assert.True(RunUntil(() => !Tutorials.IsTutorialActive(), 5), "the last step did not end");
            // Not one of the chain above: this step runs on opening the PvP hub and adds no area.
            TapBottomBar("PVP");                                         // the hub's step about keys
            Reached("PVP_ABOUT_KEYS", areas);
            Tap();
            TapBottomBar("PVP");
            Assert.False(App.Get<PetManager>().IsPetOwned());
            // By now every GameAreas value except Invalid has been added. Enum.GetValues returns
            // them sorted by value, which matches the sorted list.
            Assert.Equal(System.Enum.GetValues(typeof(GameAreas)).Cast<GameAreas>().Where(a => a != GameAreas.Invalid), areas.OrderBy(a => a));
            RunFor(1);
            Restart();                                                   // every step saved as done: none runs again
            RunFor(1);
            Assert.False(Tutorials.IsTutorialActive());
            // Every tutorial in the data is saved as finished, not only the ones this run stepped
            // through.
            Assert.All(Tutorials.TutorialData.AllTutorials, t => Assert.True(Tutorials.IsTutorialFinished(t.TutorialID)));
            // After the restart, the open areas are still exactly those unlocked before it.
            Assert.Equal(areas.OrderBy(a => a), App.Get<GameAreaManager>().GameAreaStates.Where(a => a.IsAvailable).Select(a => a.GameArea));
            offer = Scenes.GetCurrentPopup<LimitedTimeOfferPopup>();     // a running offer shows at the start
            Assert.Equal("StarterPack", offer.Offer.ProductId);
            offer._Close();
            RunFor(0.3f);
            // Single throws unless exactly one active offer icon has its timer hidden. That icon
            // is the pet offer's, since the starter pack's shows a timer.
            FrameLoop.Tap(Object.FindObjectsOfType<LimitedTimeOfferDisplayVisuals>().Single(icon => icon.gameObject.activeInHierarchy && !icon.m_timerParent.activeSelf).m_button.gameObject);
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<LimitedTimeOfferPopup>() != null && Scenes.GetCurrentPopup<LimitedTimeOfferPopup>().Offer != null, 5));
            Assert.Equal("PetPigOffer", Scenes.GetCurrentPopup<LimitedTimeOfferPopup>().Offer.ProductId);   // a tap on the pet offer's icon (no timer) opens it
            Scenes.GetCurrentPopup<LimitedTimeOfferPopup>()._Close();
            RunFor(0.3f);

            Find<TopBar>("m_topbar").OnHardCurrencyClicked();            // the pet offer stays in the store: bought, the pet shows in its location
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<StorePopup>() != null, 5));
            RunFor(0.5f);
            // Makes the next purchase succeed, unlike the unpaid attempt during the pet offer
            // step.
            GooglePlayBilling.BillingClient.SucceedNextPurchase();
            Scenes.GetCurrentPopup<StorePopup>().GetComponentsInChildren<IAPChestStoreItemPopulator>().Single(item => item.Product.Identifier == "PetPigOffer")._Purchase();
            // The bought offer hands out a chest. Tapping through it must leave the pet owned and
            // a BasePet in the scene.
            Assert.True(RunOpeningChests(() => App.Get<PetManager>().IsPetOwned() && Object.FindObjectOfType<BasePet>() != null, 10), "no pet in the dungeon");
        }

        [Fact]
        public void ANewGameHasItsFirstLocationsStartingCollectablesUnlockedAndStillAfterAPrestige()
        {
            Boot();
            AssertTheFirstLocationsCollectablesOnlyAreUnlocked();
            // A prestige must leave the starting unlocks in place, and so must a restart after it.
            App.Get<PrestigeManager>().Prestige();
            AssertTheFirstLocationsCollectablesOnlyAreUnlocked();
            RunFor(1);
            Restart();
            AssertTheFirstLocationsCollectablesOnlyAreUnlocked();
        }

        static void AssertTheFirstLocationsCollectablesOnlyAreUnlocked()
        {
            // Gathers monsters, traps and spell cards from their three managers. Only collectables
            // not yet maxed are seen, so a maxed one would drop out of this check.
            var collectables = App.Get<CharacterManager>().GetUnmaxedCollectables()
                .Concat(App.Get<TrapManager>().GetUnmaxedCollectables()).Concat(App.Get<SpellCardManager>().GetUnmaxedCollectables());
            // Two of each kind, compared as sorted ids.
            Assert.Equal(new[] { "M000", "M001", "SC000", "SC001", "T000", "T001" }, collectables.Where(c => c.IsUnlocked).Select(c => c.Id).OrderBy(id => id));
        }

        [Fact]
        public void InFrenchTheLanguageRowsAndTheStoresTextsShowNoRawKey()
        {
            Boot();
            Find<TopBar>("m_topbar").OnSettingsClicked();
            RunFor(0.2f);
            Find<SettingsTab>("SettingsContent").OnLanguage();
            RunFor(0.2f);
            Find<LanguageToggle>("LANGUAGE_FRENCH").OnClicked();
            // Both language rows are named in French, sorted.
            Assert.Equal(new[] { "Anglais", "Français" }, Object.FindObjectsOfType<LanguageToggle>().Select(row => row.GetComponentInChildren<UnityEngine.UI.Text>().text).OrderBy(name => name));
            Scenes.GetCurrentPopup<LanguageSelectionPopup>()._Close();
            Scenes.GetCurrentPopup<SettingsPopup>()._Close();
            RunFor(0.2f);

            Find<TopBar>("m_topbar").OnHardCurrencyClicked();
            Assert.True(RunUntil(() => Scenes.GetCurrentPopup<StorePopup>() != null, 5));
            RunFor(0.2f);
            // Includes inactive children (true), so texts on hidden parts of the store are checked
            // too.
            var texts = Scenes.GetCurrentPopup<StorePopup>().GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(text => text.text)
                .Concat(Scenes.GetCurrentPopup<StorePopup>().GetComponentsInChildren<MelriLor.UI.SmartText>(true).Select(text => text.text)).ToList();
            Assert.Contains("300 gemmes", texts);
            Assert.Contains("Club des investisseurs", texts);
            // Matches capitals and digits joined by at least one underscore. "STORE_TITLE"
            // matches, but a one-word key such as "GEMS" does not, so that kind of raw key would
            // pass.
            Assert.DoesNotContain(texts, text => System.Text.RegularExpressions.Regex.IsMatch(text, "^[A-Z0-9]+(_[A-Z0-9]+)+$"));
        }

        [Fact]
        public void TheTutorialMessagesSmartTextLaysOutItsTextWithTheGoldIcon()
        {
            Boot();
            // One tap takes the first message on, to the text checked below.
            Tap();
            var label = Views.Popup.GetComponentsInChildren<MelriLor.UI.SmartText>(true).First(text => text.name == "m_textField");
            RunFor(0.1f);                                                // the canvas update builds its mesh

            Assert.Equal("Buy your first room. Rooms earn <img=soft/> gold.", label.text);
            var generator = label.cachedSmartTextGenerator;
            // Each glyph is a quad of four vertices. Vertex 0 gives its left edge, and vertex 2
            // gives its right edge and the y used to group lines.
            var quads = Enumerable.Range(0, generator.Verts.Count / 4).Select(q => (Left: generator.Verts[q * 4].position.x, Right: generator.Verts[q * 4 + 2].position.x, Baseline: generator.Verts[q * 4 + 2].position.y)).ToList();
            // Trace: "Buy your first" has 12 letters and 2 spaces (14 quads), "room. Rooms" has 10
            // and 1 (11), "earn  gold." has 9 and 2 (11). That makes 36: spaces inside a line get
            // quads.
            Assert.Equal(36, quads.Count);                                // "Buy your first", "room. Rooms", "earn  gold.": no quad for the tag or the spaces at the breaks
            Assert.Equal(3, quads.Select(q => q.Baseline).Distinct().Count());
            // Each right edge must stay within ±50, the label's half-width.
            Assert.All(quads, q => Assert.InRange(q.Right, -50f, 50f));  // within the label's 100 units
            var icon = Assert.Single(generator.Images);
            Assert.Equal(label.fontSize, icon.MeshInfo.Size.x);           // the blank icon, as wide as the text is tall,
            // Quads 0 to 13 are the first line and 14 to 24 the second. Then e, a, r, n are 25 to
            // 28, and quad 29 is the space whose right edge is where the icon starts.
            Assert.Equal(quads[29].Right, icon.MeshInfo.Offset.x);        // after "earn "
            // Quad 30 is the space after the icon. It begins one icon width (fontSize) plus 2
            // after the icon's start.
            Assert.Equal(quads[29].Right + label.fontSize + 2, quads[30].Left);   // and before "gold", with its advance
        }

        /// <summary>Asserts the tutorial that runs and the areas available, in the order they were unlocked.</summary>
        static void Reached(string tutorial, List<GameAreas> areas)
        {
            // Waits up to 5 real seconds for the named step to become the active one.
            Assert.True(RunUntil(() => Tutorials.IsTutorialActive() && Tutorials.ActiveTutorialID == tutorial, 5), "not at " + tutorial);
            Assert.Equal(areas.OrderBy(a => a), App.Get<GameAreaManager>().GameAreaStates.Where(a => a.IsAvailable).Select(a => a.GameArea));
        }

        /// <summary>Taps the tutorial's message once it may be dismissed.</summary>
        static void Tap()
        {
            // Waits until the message is open, then 0.7 s before OnInteraction, the time this
            // helper allows before the message may be dismissed.
            Assert.True(RunUntil(() => Views != null && Views.Popup.Open, 5), "no message");
            RunFor(0.7f);
            Views.Popup.OnInteraction();
            RunFor(0.1f);
        }

        /// <summary>The device's back key, pressed for one frame, then a few frames for the scene loads.</summary>
        static void Back()
        {
            // Escape is the key the engine reports for the device's back button.
            FrameLoop.PressKey(KeyCode.Escape);
            RunFor(0.2f);
        }

        /// <summary>A bottom bar button tapped: pressed, released and clicked.</summary>
        static void TapBottomBar(string button)
        {
            // The bar's buttons are looked up by name under m_contentParent.
            FrameLoop.Tap(Object.FindObjectOfType<BottomBar>().transform.Find("m_contentParent/" + button).gameObject);
            RunFor(0.3f);
        }

        static void BuyRoom()
        {
            // Gold is added before every room purchase, so each buy is paid regardless of earlier
            // spending.
            Gold(1000);
            Find<RoomUIUnpurchasedState>("Unpurchased(Clone)").OnBuyButton();
            RunFor(0.2f);
        }

        static void Upgrade(int times)
        {
            // A single 100000 top-up covers every upgrade in this call, however many times is.
            Gold(100000);
            for (int i = 0; i < times; i++)
            {
                Find<RoomUIPurchasedState>("Purchased(Clone)").OnBuyButton();
                RunFor(0.1f);
            }
        }

        static void Gold(double amount)
        {
            // Added under the Debug economy-tracking context.
            SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(amount, EconomyTracking.Context.Debug);
        }

        static T Find<T>(string name) where T : Component
        {
            // First throws if no component of that type has the name, so a missing screen fails
            // the test here.
            return Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);
        }
    }
}
