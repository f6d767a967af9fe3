/*
 * Tests the store's purchases, gem conversions, chest caps, monthly cards, limited-time offers and
 * the video-spun wheel by booting the game against a test server and pressing the same handlers
 * its buttons call. Each test opens the store through the top bar's gem counter, presses a
 * handler, runs game frames and then asserts on wallets, managers and popups. The BillingClient
 * keeps its state in statics, so the constructor and Dispose both clear them by reflection. The
 * static StoreManager.PurchaseFailed event is subscribed for the test's life and records the last
 * error in a field the tests read. The server is started on first use and kept, so restarts within
 * one test reuse its clock and its stored data.
 */
using System;
using System.Linq;
using System.Reflection;
using GooglePlayBilling;
using MelriLor.Store;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store and its purchases, offers and rewarded videos, driven from the started game through
    /// the handlers its buttons call.
    /// </summary>
    public class StoreTests : GameRun
    {
        /// <summary>
        /// Created by Server() on first use and kept for the test's life, so each Restart
        /// reconnects to the same server and its saved profile.
        /// </summary>
        Server.GameServer m_server;
        /// <summary>
        /// Last error reported by StoreManager.PurchaseFailed; it stays null until a failure fires.
        /// Tests clear it before each press so an earlier error can't satisfy a later assertion.
        /// </summary>
        string m_purchaseFailure;

        /// <summary>
        /// xUnit builds a new instance for each test, so the BillingClient is cleared before every
        /// test and no owned purchase or armed success carries in from another one.
        /// </summary>
        public StoreTests()
        {
            ResetBilling();
            StoreManager.PurchaseFailed += OnPurchaseFailed;
        }

        /// <summary>
        /// PurchaseFailed is static, so it is unsubscribed first; otherwise later tests would keep
        /// writing into this instance. Rewarded videos are made available again because the wheel
        /// test turns them off. Billing is cleared once more after the base teardown, leaving the
        /// statics empty for the next test.
        /// </summary>
        public override void Dispose()
        {
            StoreManager.PurchaseFailed -= OnPurchaseFailed;
            IronSource.Agent.RewardedVideoAvailable = true;
            base.Dispose();
            ResetBilling();
        }

        void OnPurchaseFailed(string error)
        {
            m_purchaseFailure = error;
        }

        /// <summary>
        /// With no success armed, the BillingClient answers USER_CANCELED and nothing is granted.
        /// After one success is armed, the pack is pressed twice, and the final total of start +
        /// 100 shows that only one of the two presses was granted.
        /// </summary>
        [Fact]
        public void AGemPackBoughtInTheStoreIsRefusedUnpaidAndGrantedOnceWhenTheBillingStandInIsToldToSucceed()
        {
            OpenStore();
            var gems = Wallet(Currency.PremiumCurrency);
            double start = gems.Value;
            var pack = Find<IAPGemStoreItemPopulator>("m_mainGemPackOfferSale");
            Assert.Equal("GemPack1", pack.Product.Identifier);

            // First press with no success armed, so the BillingClient refuses it.
            pack._Purchase();
            RunFor(1);

            Assert.Equal("USER_CANCELED", m_purchaseFailure);
            Assert.Equal(start, gems.Value);
            // The refusal must also end the transaction, not just leave the wallet untouched.
            Assert.False(ManagerCollection.Get<PurchaseManager>().IsProcessingTransaction);

            // Only one success is armed, ahead of two presses.
            BillingClient.SucceedNextPurchase();
            pack._Purchase();
            RunFor(1);
            pack._Purchase();
            RunFor(1);

            Assert.Equal(start + 100, gems.Value);
        }

        [Fact]
        public void TheStoreShowsFourGemPacksTheSubscriptionAndAnOfferAndTheBillingStandInRefusesEachUnpaid()
        {
            // The server's inbox gives every player a limited-time offer, the starter pack, for its three days.
            Server().AddMessage(0, (int)InboxMessageType.LimitedTimeOffer, new System.Collections.Generic.Dictionary<string, object> { { "EventID", "FirstTimeOffer" }, { "ProductID", "StarterPack" } },
                Server().Now + 3 * 24 * 3600);
            // The inbox message is queued before boot so the game reads it on its first sync.
            BootAfterTheTutorial(Server().Url);
            // Waits up to ten seconds for the offer manager to turn the inbox message into today's
            // one offer.
            Assert.True(RunUntil(() => ManagerCollection.Get<LimitedTimeOfferManager>().GetTodaysOffers().Count == 1, 10));
            // The top bar's icon shows the offer's time left; a tap on it opens the offer.
            var scenes = ManagerCollection.Get<SceneTransitionManager>();
            Func<LimitedTimeOfferPopup> popup = () => scenes.GetCurrentPopup<LimitedTimeOfferPopup>();
            RunFor(1.1f);                                                      // the timer's text changes each second
            Assert.Null(popup());
            var icon = UnityEngine.Object.FindObjectsOfType<LimitedTimeOfferDisplayVisuals>().Single();
            Assert.True(icon.m_timerParent.activeInHierarchy);
            // The offer ends at Now + 3 days. About 1.1 seconds later, 2d 23h 59m and some seconds
            // remain, which shows as "2d 23h" without minutes.
            Assert.Equal("2d 23h", icon.m_timerText.text);
            FrameLoop.Tap(icon.m_button.gameObject);
            // The popup can exist before its Offer is set, so the wait checks both.
            Assert.True(RunUntil(() => popup() != null && popup().Offer != null, 5));
            Assert.Equal("StarterPack", popup().Offer.ProductId);
            popup()._Close();
            // Gives the popup's close time to finish before the store is opened from the top bar.
            RunFor(0.3f);
            // The game is already booted, so the store is opened without a second boot.
            var store = OpenStore(boot: false);
            var gems = Wallet(Currency.PremiumCurrency);
            double start = gems.Value;

            // Slots GemPackSlot0 to GemPackSlot3 hold GemPack2 to GemPack5; GemPack1 sits on the
            // main sale tile used by the first test.
            var packs = Enumerable.Range(0, 4).Select(slot => Find<IAPGemStoreItemPopulator>("GemPackSlot" + slot)).ToList();
            Assert.Equal(new[] { "GemPack2", "GemPack3", "GemPack4", "GemPack5" }, packs.Select(pack => pack.Product.Identifier));
            var offer = store.GetComponentsInChildren<IAPChestStoreItemPopulator>().Single();   // the offer's section
            // Each button is priced from the billing stand-in's listing and enabled.
            var subscription = Find<SubscriptionPopulator>("m_subscription");
            // Packs are cast to MonoBehaviour so the subscription can be appended to the same
            // sequence. Single also asserts that each item has exactly one button.
            Assert.All(packs.Select(pack => (MonoBehaviour)pack).Append(subscription),
                item => Assert.NotEqual(DKCButton.ButtonStates.Disabled, item.GetComponentsInChildren<DKCButton>().Single().CurrentState));
            Assert.Contains("9.99 USD a week", subscription.GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text));
            Assert.Contains("2.99 USD", packs[0].GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text));   // gempack2's listing
            // The offer's section shows its title, price and time left.
            Assert.Superset(new System.Collections.Generic.HashSet<string> { "Starter pack", "1.99 USD", "2d 23h" },
                offer.GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text).ToHashSet());
            // Five purchase actions: the four packs, the subscription and the offer, each pressed
            // in turn with no success armed.
            var buttons = packs.Select(pack => (Action)pack._Purchase).Concat(new Action[] { subscription.Purchase, offer._Purchase });
            foreach (var buy in buttons)
            {
                // Cleared before each press so every button's own refusal is the one checked.
                m_purchaseFailure = null;
                buy();
                RunFor(1);
                Assert.Equal("USER_CANCELED", m_purchaseFailure);
            }
            Assert.Equal(start, gems.Value);
            // A refused press grants nothing: no subscription starts, and the store is still the
            // current popup.
            Assert.False(ManagerCollection.Get<SubscriptionManager>().IsActive("InvestmentScheme"));
            Assert.Same(store, ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<StorePopup>());   // no chest opened

            // Once bought, the offer has no bundle left: when the pet offer comes, the top bar shows only the pet's icon (no timer).
            BillingClient.SucceedNextPurchase();
            offer._Purchase();
            // The condition never holds, so the call is used only for the time it runs while the
            // offer's chests open; its result is ignored.
            RunOpeningChests(() => false, 3);
            ManagerCollection.Get<LimitedTimeOfferManager>().ActivatePetOffer();     // as the tutorial's pet step does
            // Closing the store lets the pet offer's popup come forward.
            store._Close();
            Assert.True(RunUntil(() => popup() != null && popup().Offer != null, 5));
            Assert.Equal("PetPigOffer", popup().Offer.ProductId);
            // The single icon now shows no timer.
            Assert.False(UnityEngine.Object.FindObjectsOfType<LimitedTimeOfferDisplayVisuals>().Single().m_timerParent.activeSelf);
        }

        [Fact]
        public void ConvertingGemsToGoldPaysAnHourOfTheDungeonsGoldAndIsRefusedWhenShortOfGems()
        {
            Boot(Server().Url);
            var rooms = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
            // Buying five of the first generator makes the gold output per second positive, and
            // the conversion pays out that output.
            rooms.GetGenerator(0, 0).Purchase(5);
            double perSecond = rooms.CalculateTotalMultipliedOutputPerSecond(Clicker.Core.MultiplierTypes.OnlineSpellOrTrophy);
            Assert.True(perSecond > 0);
            OpenStore(boot: false);
            var gems = Wallet(Currency.PremiumCurrency);
            var gold = Wallet(Currency.SoftCurrency);
            // Sets gems to exactly 15 by adding the difference, which is negative if the profile
            // starts above 15. One G2G_S conversion takes 10 and leaves 5, which is short for a
            // second one.
            gems.Add(15 - gems.Value, EconomyTracking.Context.Debug);
            double goldBefore = gold.Value;

            Convert("G2G_S");

            // G2G_S: 10 gems for 60 minutes of output; the rooms earn a little more meanwhile.
            Assert.Equal("10", GemPrice("G2G_S"));
            Assert.Equal(5, gems.Value);
            // One hour of output, perSecond × 3600, plus what the rooms earn during the popup's
            // frames, allowed up to ten seconds' worth.
            Assert.InRange(gold.Value - goldBefore, perSecond * 3600, perSecond * 3610);
            goldBefore = gold.Value;

            Assert.IsType<NotEnoughGemsPopup>(Convert("G2G_S"));

            Assert.Equal(5, gems.Value);
            // On a refusal, gold grows only by what the rooms earn during those frames.
            Assert.InRange(gold.Value - goldBefore, 0, perSecond * 10);
        }

        [Fact]
        public void AVideoSpinOfTheWheelGivesItsMultiplierAndWithNoVideoItIsRefused()
        {
            Boot(Server().Url);
            // With no video ready, watching must neither give a spin nor start a bonus.
            IronSource.Agent.RewardedVideoAvailable = false;
            var wheel = OpenWheel();
            var charger = ManagerCollection.Get<SuperChargerManager>();
            int rolled = 0;
            // Captures the rolled value when the event fires, so it can be compared with the
            // multiplier the bonus applies.
            charger.OnMultiplierRolled += () => rolled = charger.RolledMultiplierBonus;

            wheel.WatchVideo();
            RunQuickly(10, () => false);
            Assert.False(charger.HasFreeSpin());
            Assert.False(charger.IsMultiplierBonusActive);

            // A video is ready again; it plays to its end, then the wheel turns for up to half a
            // minute before the bonus it lands on starts.
            IronSource.Agent.RewardedVideoAvailable = true;
            RunFor(0.5f);
            wheel.WatchVideo();
            // Forty seconds in quarter-second steps allows at most 160 frames for the video, the
            // spin and the bonus to start.
            Assert.True(RunQuickly(40, () => charger.IsMultiplierBonusActive));
            Assert.InRange(rolled, 2, 4);
            Assert.Equal(rolled, charger.RawMultiplierBonus);
            Assert.False(charger.HasFreeSpin());

            // A spin that lands on the maximum shows the respin as maxed; once its bonus ends, the
            // wheel offers a new spin.
            charger.DebugSetShorterWheelTimer(1);
            Assert.True(RunUntil(() => !charger.IsMultiplierBonusActive, 5));
            // Forces 4, the top of the range checked above, so the respin shows as maxed.
            charger.ForceNextMultiplierValue(4);
            wheel.WatchVideo();
            Assert.True(RunQuickly(40, () => wheel.transform.Find("RespinMaxedButton").gameObject.activeSelf));
            charger.DebugSetShorterWheelTimer(1);
            Assert.True(RunUntil(() => !charger.IsMultiplierBonusActive, 5));
            Assert.True(wheel.transform.Find("WatchToSpinState").gameObject.activeSelf);
            Assert.False(wheel.transform.Find("RespinMaxedButton").gameObject.activeSelf);
        }

        [Fact]
        public void APaidPurchaseLeftUngrantedWhenTheGameStoppedIsGrantedOnceOnTheNextStart()
        {
            OpenStore();
            // The store took the payment for a gem pack, then the game stopped before granting it.
            BillingClient.SucceedNextPurchase();
            // The callback does nothing, so the game never learns of the payment and grants
            // nothing before the restart; that is why start is read after this call.
            BillingClient.LaunchBillingFlow("gempack1", (code, record) => { });
            var gems = Wallet(Currency.PremiumCurrency);
            double start = gems.Value;

            // On the first restart the ungranted payment is granted: start + 100.
            Restart(Server().Url);
            OpenStore(boot: false);
            Assert.Equal(start + 100, Wallet(Currency.PremiumCurrency).Value);

            // A second restart leaves the total at start + 100, so the same payment is not granted
            // again.
            Restart(Server().Url);
            OpenStore(boot: false);
            Assert.Equal(start + 100, Wallet(Currency.PremiumCurrency).Value);
        }

        [Fact]
        public void ConvertingGemsToKeysPaysTheRowsKeysAndIsRefusedWhenShortOfGems()
        {
            OpenStore();
            var gems = Wallet(Currency.PremiumCurrency);
            var keys = Wallet(Currency.RaidKeyCurrency);
            // Sets gems to 30. The first G2K_S conversion takes 20 and leaves 10, and the second,
            // needing 20, is refused.
            gems.Add(30 - gems.Value, EconomyTracking.Context.Debug);
            double keysBefore = keys.Value;

            // A conversion that succeeds leaves no popup open, so Convert returns null.
            Assert.Null(Convert("G2K_S"));
            Assert.IsType<NotEnoughGemsPopup>(Convert("G2K_S"));

            // G2K_S: 20 gems for 5 keys.
            Assert.Equal("20", GemPrice("G2K_S"));
            Assert.Equal(10, gems.Value);
            Assert.Equal(keysBefore + 5, keys.Value);
        }

        [Fact]
        public void TheChestCountSurvivesARestartAndTheCapLeavesOtherChestsOnSale()
        {
            OpenStore();
            var gems = Wallet(Currency.PremiumCurrency);
            // 300 gems are added for three MegaChests, plus a GoldenChest later.
            gems.Add(300, EconomyTracking.Context.Debug);
            for (int i = 0; i < 3; ++i)
            {
                BuyChest("MegaChest");
            }
            RunFor(1);

            // Restarting checks that the count of three bought today is kept by the server, not
            // only in memory.
            Restart(Server().Url);
            OpenStore(boot: false);
            gems = Wallet(Currency.PremiumCurrency);
            double before = gems.Value;
            // A fourth MegaChest is over the cap: an error popup opens and no gems are taken.
            Find<MonsterChest>("MegaChest").PurchaseChest();
            RunFor(0.2f);
            ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<GenericErrorPopup>().RetryClicked();   // capped: the error's continue
            Assert.Equal(before, gems.Value);

            // The chest's info shows how many of the day's cap were bought.
            Find<MonsterChest>("MegaChest").OnBuyButton();
            var scenes = ManagerCollection.Get<SceneTransitionManager>();
            Assert.True(RunUntil(() => scenes.GetCurrentPopup<ChestInfoPopup>() != null, 5));
            RunFor(0.2f);
            var info = scenes.GetCurrentPopup<ChestInfoPopup>();
            // After the restart the info still reads 3/3.
            Assert.Equal("Chests bought today: 3/3", info.transform.Find("m_chestPurchaseLimit/m_text").GetComponent<UnityEngine.UI.Text>().text);
            info._Close();
            RunFor(0.2f);

            // Another chest still sells at the cap. The GoldenChest costs 100 gems, so the wallet
            // ends at before - 100.
            BuyChest("GoldenChest");
            Assert.Equal(before - 100, gems.Value);
        }

        [Fact]
        public void AMonthlyCardKeepsItsDaysAcrossARestartAndASecondCardAddsAMonth()
        {
            OpenStore();
            BillingClient.SucceedNextPurchase();
            Find<MonthlyCardPopulator>("MonthlyCard").Purchase();
            RunFor(1);
            // Half a day more than a day gives the card's first daily chest.
            PassDays(1.5f);
            Assert.Equal(1, CardChests());

            Restart(Server().Url);
            OpenStore(boot: false);
            var cards = ManagerCollection.Get<MonthlyCardManager>();
            // After one chest, 29 rewards remain, so the card held 30.
            Assert.Equal(29, cards.GetMonthlyCard("MonthlyCard").DailyRewardsRemaining);
            RunFor(1);
            // The restart doesn't deliver the day's chest again.
            Assert.Equal(1, CardChests());
            PassDays(0.5f);
            // Another half day passes into the next day and its chest arrives. That leaves 28
            // rewards, and the second card's 30 brings the count to 58.
            Assert.Equal(2, CardChests());

            BillingClient.SucceedNextPurchase();
            Find<MonthlyCardPopulator>("MonthlyCard").Purchase();
            RunFor(1);
            Assert.Equal(58, cards.GetMonthlyCard("MonthlyCard").DailyRewardsRemaining);
        }

        // ---- helpers ----

        Server.GameServer Server()
        {
            // Starts the server on first call and reuses it afterwards.
            return m_server ?? (m_server = StartServer());
        }

        /// <summary>Boots online, waits for the catalogue and the store, and opens the store from the top bar's gem counter.</summary>
        StorePopup OpenStore(bool boot = true)
        {
            // Callers that have already booted, or restarted, pass false.
            if (boot) Boot(Server().Url);
            // Prices and identifiers come from the catalogue, so it must be Latest and the store
            // ready before the store is opened.
            Assert.True(RunUntil(() => StoreManager.Instance.Catalogue.State == ProductCatalogue.CatalogueState.Latest && StoreManager.Instance.StoreReady, 10));
            Find<TopBar>("m_topbar").OnHardCurrencyClicked();
            var scenes = ManagerCollection.Get<SceneTransitionManager>();
            Assert.True(RunUntil(() => scenes.GetCurrentPopup<StorePopup>() != null, 5));
            // Half a second lets the popup finish filling its items before the caller reads them.
            RunFor(0.5f);
            return scenes.GetCurrentPopup<StorePopup>();
        }

        SuperChargerPopup OpenWheel()
        {
            Find<IVIDisplay>("m_superChargerDisplay").OnSuperChargerClicked();
            var scenes = ManagerCollection.Get<SceneTransitionManager>();
            Assert.True(RunUntil(() => scenes.GetCurrentPopup<SuperChargerPopup>() != null, 5));
            RunFor(0.5f);
            return scenes.GetCurrentPopup<SuperChargerPopup>();
        }

        /// <summary>Runs frames of a quarter second until the condition holds or the game time runs out.</summary>
        static bool RunQuickly(float seconds, Func<bool> condition)
        {
            // The condition is checked before each quarter-second step, so at most seconds / 0.25
            // steps run. The final check after the loop still counts a condition that became true
            // on the last step.
            for (float t = 0; t < seconds && !condition(); t += 0.25f) FrameLoop.Step(0.25f);
            return condition();
        }

        /// <summary>Buys a chest of the store, tapping through its opening.</summary>
        static void BuyChest(string tile)
        {
            Find<MonsterChest>(tile).PurchaseChest();
            RunFor(0.2f);
            // The chest has finished opening once no popup is visible.
            Assert.True(RunOpeningChests(() => !ManagerCollection.Get<SceneTransitionManager>().IsPopupVisible, 5));
        }

        /// <summary>Presses a gem conversion tile, then the popup's convert button; answers the popup left open.</summary>
        static Popup Convert(string tile)
        {
            Find<GemConversionItemPopulator>(tile)._Purchase();
            var scenes = ManagerCollection.Get<SceneTransitionManager>();
            // Tiles open either a gold or a keys conversion popup; the wait accepts both.
            Assert.True(RunUntil(() => scenes.GetCurrentPopup<Popup>() is ConvertGemsToGoldPopup || scenes.GetCurrentPopup<Popup>() is ConvertGemsToKeysPopup, 5));
            RunFor(0.2f);
            var popup = scenes.CurrentPopup;
            // The popup's price must match the tile's label, for example "<img=premium/> 10" for
            // G2G_S.
            Assert.Equal("<img=premium/> " + GemPrice(tile), popup.transform.Find("m_premiumTexts0").GetComponent<MelriLor.UI.SmartText>().text);
            if (popup is ConvertGemsToGoldPopup) ((ConvertGemsToGoldPopup)popup)._ConvertPressed();
            else ((ConvertGemsToKeysPopup)popup)._ConvertPressed();
            // Waits until the conversion popup has been replaced and no load is running. The
            // result is then null after a successful conversion, or a NotEnoughGemsPopup when gems
            // are short.
            Assert.True(RunUntil(() => !ReferenceEquals(scenes.CurrentPopup, popup) && !scenes.IsLoadInProgress, 5));
            return scenes.CurrentPopup;
        }

        /// <summary>The gems a conversion tile's button shows on its label.</summary>
        static string GemPrice(string tile)
        {
            // The text of the tile's button, where the gem cost is written.
            return Find<GemConversionItemPopulator>(tile).GetComponentInChildren<DKCButton>().GetComponentInChildren<UnityEngine.UI.Text>().text;
        }

        /// <summary>Days pass on the server's clock and in the game, in frames of four hours.</summary>
        void PassDays(float days)
        {
            // Moves in four-hour steps, and the loop rounds up to whole steps: 1.5 days runs hours
            // 0 to 32, which is 9 steps, and 0.5 days runs 3. The server and the game advance by
            // the same amount, so their clocks stay in step.
            for (float hours = 0; hours < days * 24; hours += 4)
            {
                Server().AdvanceTime(4 * 3600);
                FrameLoop.Step(4 * 3600f);
            }
        }

        static int CardChests()
        {
            // Counts CustomerSupport inbox messages flagged as a monthly card reward; a message
            // without the flag counts as false.
            return ManagerCollection.Get<InboxManager>().GetMessages(InboxMessageType.CustomerSupport)
                .Count(m => m.IsBoolToggled(InboxManager.Fields.MonthlyCardReward, false));
        }

        /// <summary>Monsters collected, counting each copy.</summary>
        static int OwnedDefenders()
        {
            // Sums each owned defender's total duplicates acquired.
            return ManagerCollection.Get<CharacterManager>().GetOwnedDefenders().Sum(d => d.CalculateTotalDuplicatesAcquired());
        }

        static Wallet Wallet(Currency currency)
        {
            return SingletonInstance<Profile>.Instance.GetWallet(currency);
        }

        static T Find<T>(string name) where T : MonoBehaviour
        {
            // Matches on the GameObject's name. First throws if no object of that type has it.
            return UnityEngine.Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);
        }

        /// <summary>The billing stand-in keeps its state in statics: no purchase owned, none set to succeed.</summary>
        static void ResetBilling()
        {
            // The statics are private, so they are reached by reflection. Passing null as the
            // target fits their being static.
            var type = typeof(BillingClient);
            // Clears the armed success flag; the next line empties the dictionary of owned
            // purchases.
            type.GetField("s_succeedNextPurchase", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            ((System.Collections.IDictionary)type.GetField("s_owned", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }
    }
}
