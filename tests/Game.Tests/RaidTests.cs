using System.Collections.Generic;
using System.Linq;
using Clicker.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>AI raids (audits), PvP attacks and defence, raid keys, key chests and factions.</summary>
    public class RaidTests : GameRun
    {
        [Fact]
        public void AnAIRaidStartedByTheRaidTimerIsFoughtOverFramesAndItsOutcomeIsRecorded()
        {
            Boot();
            OpenAreas(GameAreas.PvERaids);
            BuyRooms(3);
            Place(Own("M002"), 0);
            var audits = App.Get<AuditManager>();
            var raids = App.Get<RaidManager>();

            StartRaidWhenTheTimerRunsOut();
            Assert.True(raids.IsInRaid());
            Assert.Equal("L000_RAID000", raids.GetCurrentAudit().Definition.ID);

            // The defender held the first room: the raiders fell, the chest of the raid's summary gives a
            // key and gems, and the next raid of the location comes next.
            Assert.True(RunUntilTheRaidEnds(20), "the raid did not end");
            Assert.Equal(1, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.InRange(Wallet(Currency.PremiumCurrency).Value, 1, 2);
            Assert.Equal(1, raids.AuditRaidsWonThisPrestige);
            Assert.Equal("L000_RAID001", audits.NextAuditDefinition().Definition.ID);
            Assert.InRange(audits.SecondsRemainingBeforeNextAudit, 590, 600);

            Restart();

            Assert.Equal(1, App.Get<RaidManager>().AuditRaidsWonThisPrestige);
            Assert.Equal("L000_RAID001", App.Get<AuditManager>().NextAuditDefinition().Definition.ID);
            Assert.InRange(App.Get<AuditManager>().SecondsRemainingBeforeNextAudit, 590, 600);
        }

        [Fact]
        public void ARaidNobodyStopsStealsGoldAndComesBackSoonerAndAPrestigeStartsTheRaidsOver()
        {
            Boot();
            OpenAreas(GameAreas.PvERaids, GameAreas.IAPStore);
            BuyRooms(3);
            Wallet(Currency.SoftCurrency).Add(1000, EconomyTracking.Context.Debug);
            var audits = App.Get<AuditManager>();
            var raids = App.Get<RaidManager>();

            StartRaidWhenTheTimerRunsOut();
            double goldBefore = Wallet(Currency.SoftCurrency).Value;
            Assert.True(RunUntilTheRaidEnds(20), "the raid did not end");

            // Each of the two raiders took a tenth of the gold when it got through the three rooms; no
            // chest, and the same raid comes back after the failed raid delay.
            Assert.InRange(raids.GetCurrentAudit().CurrencyLost, 0.19 * 1000, 0.19 * 1100);
            Assert.True(Wallet(Currency.SoftCurrency).Value < goldBefore - 100, "the gold was not taken");
            Assert.Equal(0, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.Equal(0, raids.AuditRaidsWonThisPrestige);
            Assert.Equal("L000_RAID000", audits.NextAuditDefinition().Definition.ID);
            Assert.InRange(audits.SecondsRemainingBeforeNextAudit, 50, 60);

            // Held the second time, the location moves on; a prestige starts the raids over. Less
            // than a gem's worth of seconds left makes skipping the timer free.
            Place(Own("M002"), 0);
            RunFor(Frame);
            EnvironmentManager.RaidTimer._OnRaidTimerTapped();
            Assert.True(raids.IsInRaid());
            Assert.True(RunUntilTheRaidEnds(20), "the second raid did not end");
            Assert.Equal("L000_RAID001", audits.NextAuditDefinition().Definition.ID);

            App.Get<PrestigeManager>().Prestige();

            Assert.Equal(0, raids.AuditRaidsWonThisPrestige);
            Assert.Equal("L000_RAID000", audits.NextAuditDefinition().Definition.ID);
            Assert.InRange(audits.SecondsRemainingBeforeNextAudit, 4, 5);
        }

        [Fact]
        public void SkippingTheRaidTimerCostsGemsForTheSecondsLeftAndIsRefusedWhenShort()
        {
            Boot();
            OpenAreas(GameAreas.PvERaids, GameAreas.IAPStore);
            BuyRooms(3);
            Place(Own("M002"), 0);
            var audits = App.Get<AuditManager>();
            var raids = App.Get<RaidManager>();
            StartRaidWhenTheTimerRunsOut();
            Assert.True(RunUntilTheRaidEnds(20), "the first raid did not end");
            RunFor(1);
            var gems = Wallet(Currency.PremiumCurrency);
            gems.Spend(gems.Value, EconomyTracking.Context.Debug);

            // About 598 seconds are left: 5 gems at 0.01 a second, which the player does not have.
            double secondsLeft = audits.SecondsRemainingBeforeNextAudit;
            EnvironmentManager.RaidTimer._OnRaidTimerTapped();
            Assert.False(raids.IsInRaid());
            Assert.Equal(0, gems.Value);

            gems.Add(8, EconomyTracking.Context.Debug);
            EnvironmentManager.RaidTimer._OnRaidTimerTapped();

            Assert.True(raids.IsInRaid());
            Assert.Equal("L000_RAID001", raids.GetCurrentAudit().Definition.ID);
            Assert.Equal(8 - Mathf.FloorToInt((float)secondsLeft * 0.01f), gems.Value);
            Assert.Equal(3, gems.Value);
        }

        [Fact]
        public void AttacksFromTheHubMeetTheIntroBotsThenTheServersOpponentsAndTheResultShowsTheScoreAndTheKeys()
        {
            var server = StartServer();
            BootAfterTheTutorial(server.Url);
            ReadyForPvP();
            var pvp = App.Get<PVPAttackRaidManager>();
            var events = App.Get<LeaderboardEventManager>();

            // The hub's raiding tab counts down the event and, before any score (the server's entry
            // for the player holds none), asks for an attack.
            Assert.True(RunUntil(() => events.UserScore.id == App.LoadedPCubedID, 10), "the player's entry did not come");
            OpenHub();
            RunFor(Frame);
            Assert.Equal(TimeFormatter.TimeToString(events.RemainingSecondsInCurrentEvent), Shown(RaidingTab, "Content/PaydayTimer/m_timerText"));
            Assert.Equal("Attack to compete", Shown(RaidingTab, "Content/PlayerRank/m_rankNameAndRangeText"));

            // The first opponent is the first bot of the data, with its defenders in the rooms of one location.
            StartAttack();
            Assert.Equal(new[] { "M000", "", "M001" }, OpponentDefenders());
            Assert.Equal("Goblin King", pvp.GetOpponentName());
            // The bottom bar hides in the attack with its buttons; a defender made ready to level meanwhile
            // (no event tells the Monsters badge) shows on the badge once the bar is back.
            var bar = Object.FindObjectOfType<BottomBar>().transform.Find("m_contentParent");
            Assert.False(bar.Find("Store").gameObject.activeInHierarchy);
            App.Get<CharacterManager>().GetDefenderByStringId("M000").AddDuplicates(5);
            // The attackers broke through all three rooms: a win, three rooms scored and three keys.
            Assert.Equal("3 points, +3 keys", FightToTheEnd(pvp));
            Assert.Equal("3", Shown(App.Get<UserInterfaceManager>().PvPRaidUI, "m_scoreText"));
            long userId = App.LoadedPCubedID;
            int eventId = App.Get<LeaderboardEventManager>().CurrentEventID;
            Assert.Equal(1, App.Get<RaidManager>().PVPRaidsWonThisPrestige);
            Assert.Equal(3, App.Get<LeaderboardEventManager>().UserScore.score);
            Assert.True(RunUntil(() => server.Score(eventId, userId) == 3, 10), "the score did not reach the server");
            Assert.Equal(3, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.True(App.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnAuditDefense);
            OpenHub();                                                         // back on the hub, the bar and its badge
            Assert.True(bar.Find("Store").gameObject.activeInHierarchy);
            Assert.True(bar.Find("Monsters/m_countBadge").gameObject.activeSelf);

            // The second bot's three rooms earn only the two keys left before the cap of five (the
            // result shows the three rooms as keys).
            StartAttack();
            Assert.Equal("3 points, +3 keys", FightToTheEnd(pvp));
            Assert.Equal(5, App.Get<EnergyManager>().KeysEarned);
            Assert.Equal(5, Wallet(Currency.RaidKeyCurrency).Value);

            // The hub shows the player's rank and its tier's band; its level display opens the perks
            // list, whose first row is the first perk's.
            OpenHub();
            Assert.Equal("#1", Shown(RaidingTab, "Content/PlayerRank/m_rankNumberText"));
            Assert.Equal("Silver #1 - #1", Shown(RaidingTab, "Content/PlayerRank/m_rankNameAndRangeText"));
            Hub.GetComponentInChildren<PlayerLevelDetailsPopulator>().OpenPopup();
            var perk = Shows<PlayerLevelPopup>().GetComponentInChildren<PlayerLevelPerkListItem>();
            Assert.Contains("Gold speed", perk.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(text => text.text));
            FrameLoop.PressKey(KeyCode.Escape);
            RunFor(1);

            // With no keys left to find, the attack button asks to buy a refill; going back refuses
            // the attack, and continuing attacks for points only. After the intro bots, the
            // server's matchmaking finds the opponent (here one of its bots, whose dungeon the game
            // builds from the monsters it knows) and starts the energy timer.
            OpenHub();
            RaidingTab._StartRaidClicked();
            Shows<EnergyPurchasePopup>();
            FrameLoop.PressKey(KeyCode.Escape);
            RunFor(2);
            Assert.Equal(PVPHubPopupNew.PageType.Main, Hub.CurrentPage.Type);
            Assert.False(pvp.IsRaiding());
            StartAttack(withoutKeys: true);
            Assert.Equal("Bot", pvp.GetOpponentName());
            Assert.InRange(App.Get<EnergyManager>().TimeRemaining, 1700, 1801);
            Assert.EndsWith(", no keys", FightToTheEnd(pvp));
            Assert.Equal(5, Wallet(Currency.RaidKeyCurrency).Value);
        }

        [Fact]
        public void AnAttackForfeitedOnThePauseScreenScoresNothingAndTheSameBotIsMetAgain()
        {
            var server = StartServer();
            Boot(server.Url);
            ReadyForPvP();
            var pvp = App.Get<PVPAttackRaidManager>();
            int eventId = App.Get<LeaderboardEventManager>().CurrentEventID;

            for (int attempt = 0; attempt < 2; attempt++)
            {
                StartAttack();
                Assert.Equal(new[] { "M000", "", "M001" }, OpponentDefenders());
                Forfeit(pvp);
                Assert.Null(Popups.GetCurrentPopup<AttackResultsPopup>());
                Assert.Equal(0, server.Score(eventId, App.LoadedPCubedID));
                Assert.Equal(0, Wallet(Currency.RaidKeyCurrency).Value);
                Assert.Equal(0, App.Get<RaidManager>().PVPRaidsWonThisPrestige);
            }
        }

        [Fact]
        public void ASpellCardOfThePartyIsCastFromItsSlotOnTheAttackScreenAndHurtsTheRaidedRoomsDefender()
        {
            var server = StartServer();
            Boot(server.Url);
            ReadyForPvP();
            var card = App.Get<SpellCardManager>().GetSpellCardByStringId("SC000");
            card.Unlock();
            card.Adopt();

            // The raiders are sent in until one reaches the third room, which the first bot's M001 holds.
            StartAttack();
            var raid = App.Get<RaidManager>().GetCurrentPvPRaid();
            Assert.True(SendRaidersUntil(() => raid.RaidingParty.AliveRaiders.Exists(r => r.RoomIndex == 2)), "no raider reached the third room");
            var slot = App.Get<UserInterfaceManager>().PvPRaidUI.transform.Find("m_spellCardQueue0").GetComponent<PVPSpellCardPortrait>();
            Assert.Same(card, slot.Item);
            var defender = App.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OpponentPvPDefense).GetAssignedCharacter(raid.Environment.Index, 2);
            int health = defender.Health;
            slot.OnClicked();

            // The fireball hits the opponent's dungeon: it burns the defender of the raided room, and
            // the party's only card is used up. No defender holds two rooms, so none is burnt twice.
            Assert.True(defender.Health < health, "the spell did not hurt the raided room's defender");
            Assert.Equal(3, OpponentDefenders().Distinct().Count());
            Assert.Null(slot.Item);
        }

        [Fact]
        public void AFomoOfferOfTheHubIsBoughtWithRaidKeysThroughItsConfirmationAndRefusedWhenShort()
        {
            var server = StartServer();
            Boot(server.Url);
            OpenAreas(GameAreas.PvPRaids);                                     // the hub's button refuses while PvP is locked
            WaitForTheEvent();
            var fomo = App.Get<FomoStoreManager>();
            // The offers are made from the seed in the app server's login reply.
            Assert.True(RunUntil(() => fomo.Offers[0].Collectable != null, 10));
            FomoOffer common = fomo.Offers[0];
            ICollectable collectable = common.Collectable;
            Assert.Equal(Rarity.Common, collectable.Rarity);
            var keys = Wallet(Currency.RaidKeyCurrency);
            keys.Add(15, EconomyTracking.Context.Debug);
            Assert.False(fomo.HasSeenNewOffers);
            App.Get<TutorialManager>().MarkAndSaveCompleted("PVP_ABOUT_KEYS");  // after the hub's step about keys, the hub shows its new offers
            OpenHub();
            Assert.True(RunUntil(() => fomo.HasSeenNewOffers, 5), "the new offers were not seen");

            // A common offer costs 10 keys, then 20 for the second.
            var offer = OpenHub().transform.Find("PVPHubRaidingTab/Content/FomoStore/FomoItem0").GetComponent<FomoItemPopulator>();
            offer._Pressed();
            Shows<ConfirmCollectablePurchasePopup>()._ConfirmPressed();
            Assert.Equal(5, keys.Value);
            Assert.True(collectable.IsOwned);
            Assert.Equal(1, common.PurchaseCount);

            offer._Pressed();
            Shows<ConfirmCollectablePurchasePopup>()._ConfirmPressed();
            Shows<NotEnoughRaidKeysPopup>();
            Assert.Equal(5, keys.Value);
            Assert.Equal(1, common.PurchaseCount);
            Assert.Equal(0, collectable.Duplicates);
        }

        /// <summary>The defenders in the rooms of the location under attack.</summary>
        static List<string> OpponentDefenders()
        {
            var opponent = App.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
            int location = App.Get<RaidManager>().GetCurrentPvPRaid().Environment.Index;
            return Enumerable.Range(0, 3).Select(room => opponent.GetAssignedCharacterID(location, room) ?? "").ToList();
        }

        [Fact]
        public void RaidKeysResetAtTheServersTimeAndTheHubsKeyChestOpensOnceTheServerAllowsItAndIsRefusedWhenKeysAreShort()
        {
            var server = StartServer();
            BootAfterTheTutorial(server.Url);
            ReadyForPvP();
            var pvp = App.Get<PVPAttackRaidManager>();
            StartAttack();
            FightToTheEnd(pvp);
            Assert.Equal(3, App.Get<EnergyManager>().KeysEarned);

            // The key chest costs ten keys: short of them, its buy button shows the not-enough-keys popup.
            var keys = Wallet(Currency.RaidKeyCurrency);
            var brutes = App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates;
            BuyKeyChest();
            Shows<NotEnoughRaidKeysPopup>();
            Assert.Equal(3, keys.Value);
            FrameLoop.PressKey(KeyCode.Escape);
            RunFor(Frame);

            // The first key chest of the event: the server allows it, the keys pay for it and its
            // monster joins the collection; the next one waits for the server's cooldown.
            keys.Add(10, EconomyTracking.Context.Debug);
            BuyKeyChest();
            Assert.Equal(3, keys.Value);
            Assert.Equal(brutes + 1, App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates);
            Assert.InRange(App.Get<RaidChestManager>().TimeRemaining, 2 * 3600 - 60, 2 * 3600);

            keys.Add(10, EconomyTracking.Context.Debug);
            BuyKeyChest();
            Assert.Equal(13, keys.Value);
            Assert.Equal(brutes + 1, App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates);

            // The keys earned stay until the server's clock reaches the energy timer set with the raid.
            Restart(server.Url);
            WaitForTheEvent();
            RunFor(1);
            Assert.Equal(3, App.Get<EnergyManager>().KeysEarned);
            Assert.True(App.Get<RaidChestManager>().IsTimerActive);

            server.AdvanceTime(2 * 3600 + 1);
            Restart(server.Url);
            WaitForTheEvent();
            Assert.True(RunUntil(() => App.Get<EnergyManager>().KeysEarned == 0, 10), "the keys earned were not reset");
            Assert.False(App.Get<RaidChestManager>().IsTimerActive);
            BuyKeyChest();
            Assert.Equal(3, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.Equal(brutes + 2, App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates);
        }

        [Fact]
        public void TheHubsDefenceSetupSendsTheDefenceAndTheHubCollectsTheKeysOfTheRaidsItHeld()
        {
            var server = StartServer();
            Boot(server.Url);
            OpenAreas(GameAreas.PvPRaids, GameAreas.RaidedMessages);
            Own("M002");
            Own("M001");
            WaitForTheEvent();

            // The hub's defence button opens the setup over the dungeon; auto-choose fills the rooms
            // with the strongest monsters, and Done sends the dungeon and goes back to the hub.
            OpenHub();
            RaidingTab._DefenceButtonClicked();
            var setupScreen = App.Get<UserInterfaceManager>().PVPDefenseSetupUI;
            Assert.True(setupScreen.gameObject.activeSelf);
            setupScreen.AutoChooseClicked();
            setupScreen.DoneClicked();
            long userId = App.LoadedPCubedID;
            Assert.True(RunUntil(() => server.SentDungeon(userId) != null && SentMonsters(server, userId).Count == 2, 10), "the defence was not sent");
            int location = EnvironmentManager.PvPDefenseLocationIndex;
            var sent = SentMonsters(server, userId);
            Assert.Equal(new[] { "M002:0", "M001:1" }, sent.Select(m => m["id"] + ":" + m["rm"]));
            Assert.All(sent, m => Assert.Equal((long)location, m["loc"]));
            Assert.True(RunUntil(() => Hub != null, 5), "the hub did not come back");

            // Another player raided the defence and reached one room of three: the defence holds two
            // keys, which the hub's collect button hands over through the defence results.
            server.AddMessage(userId, 100, new Dictionary<string, object> { { "score", 2L }, { "alias", "RIVAL" }, { "raid_location", (long)location } });
            Restart(server.Url);
            WaitForTheEvent();
            Assert.True(RunUntil(() => App.Get<LeaderboardEventManager>().HasDefenseResultsWithKeys, 10), "the raid was not reported");
            OpenHub();
            RaidingTab._CollectDefenseResultsClicked();
            var results = Shows<DefenseResultsPopup>();
            // Its row shows both players and their scores: the two rooms the defence held, the one the rival took.
            var row = results.transform.Find("Scroll/List/PVPResultPopulator0");
            Assert.Equal(new[] { "You", "2", "RIVAL", "1" },
                new[] { "m_localPlayer/m_nameText", "m_localPlayer/m_scoreText", "m_remotePlayer/m_nameText", "m_remotePlayer/m_scoreText" }.Select(label => Shown(row, label)));
            Assert.Equal("Collect 2", Shown(results, "m_collectButton/Label"));
            results.CollectClicked();
            Assert.Equal(2, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.False(App.Get<LeaderboardEventManager>().HasDefenseResultsWithKeys);

            var defence = App.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnPvPDefense);
            Assert.Equal("M002", defence.GetAssignedCharacterID(location, 0));
            Assert.Equal("M001", defence.GetAssignedCharacterID(location, 1));
        }

        [Fact]
        public void AFactionJoinedThroughItsPopupIsSavedAndSentToTheServer()
        {
            var server = StartServer();
            Boot(server.Url);
            OpenAreas(GameAreas.PvPRaids);
            WaitForTheEvent();
            Assert.Equal(Faction.Null, App.Get<FactionsManager>().GetFaction());

            // The PvP intro opens the faction choice; the faction is committed once the joined popup closes.
            Popups.ShowPopup(PopupType.FactionSelect);
            Shows<FactionSelectPopup>().ChooseFactionCrane();
            Assert.Equal(Faction.Null, App.Get<FactionsManager>().GetFaction());
            Object.FindObjectOfType<FactionJoinedPopup>().Close();
            Assert.Equal(Faction.Crane, App.Get<FactionsManager>().GetFaction());
            Assert.True(RunUntil(() => Popups.CurrentPopupType == PopupType.None, 5), "the faction choice did not close");
            long userId = App.LoadedPCubedID;
            Assert.True(RunUntil(() => server.SentDungeon(userId) != null && System.Convert.ToInt32(server.SentDungeon(userId)["fac"]) == (int)Faction.Crane, 10),
                "the faction was not sent");

            Restart(server.Url);

            Assert.Equal(Faction.Crane, App.Get<FactionsManager>().GetFaction());

            // Of two factions over a buff's range, the one with more members gets it, whatever their order.
            var ranges = new List<FactionsManager.ModifierRange> { new FactionsManager.ModifierRange { range = 2, modifier = 1.2f } };
            var counts = new Dictionary<Faction, int> { { Faction.Tiger, 3 }, { Faction.Crane, 2 } };
            Assert.Equal(Faction.Tiger, App.Get<FactionsManager>().IdentifyDominantFaction(counts, ranges).dominantFaction);
        }

        [Fact]
        public void AnEventThePlayerScoredInShowsItsResultInTheHubOnceItEndsAndItsChestsAreGiven()
        {
            var server = StartServer();
            server.RemoveEvent(1);
            int ending = server.AddEvent(server.Now - 60, server.Now + 600);
            server.AddEvent(server.Now - 60, server.Now + 7 * 24 * 3600);
            server.FactionRewardItem = "CH_KEY";
            Boot(server.Url);
            ReadyForPvP();
            var pvp = App.Get<PVPAttackRaidManager>();
            StartAttack();
            FightToTheEnd(pvp);
            Assert.Equal(ending, App.Get<LeaderboardEventManager>().CurrentEventID);
            var brutes = App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates;

            // The event ends; the next refresh of the online services fetches its final standing.
            server.AdvanceTime(601);
            FrameLoop.Step(601);
            App.Get<OnlineServiceManager>().RefreshServicesImmediately();
            Assert.True(RunUntil(() => App.Get<LeaderboardEventManager>().HasUndisplayedEventResults, 10), "no result came");

            // The hub shows the result: the schools' standing and the player's school's chest, then
            // the player's rank, whose claim gives the rank's gems and chest (for the first, 50 gems
            // and a mega chest, which holds copies of the common monster the player owns).
            OpenHub();
            var result = Shows<TopEmployeeEventResultPopup>();
            Assert.True(RunUntil(() => !result.transform.Find("Results").gameObject.activeSelf, 5), "the schools' standing did not show");
            result.ContinueClickedFromSchoolRank();
            result.ClaimClickedFromSchoolRank();
            Assert.True(RunOpeningChests(() => result.transform.Find("Results").gameObject.activeSelf, 10), "the player's rank did not show");
            Assert.Equal(brutes + 1, App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates);
            Assert.Equal("#1", Shown(result, "m_localEntry/m_rankText"));
            var grunts = App.Get<CharacterManager>().GetDefenderByStringId("M000").Duplicates;
            double gems = Wallet(Currency.PremiumCurrency).Value;
            result.ContinueClicked();
            result.ClaimClicked();
            Assert.True(RunOpeningChests(() => App.Get<CharacterManager>().GetDefenderByStringId("M000").Duplicates > grunts && Popups.CurrentPopup == null, 10), "the first rank's chest was not given");
            Assert.Equal(gems + 50, Wallet(Currency.PremiumCurrency).Value);
            Assert.False(App.Get<LeaderboardEventManager>().HasEventResult);
        }

        static List<Dictionary<string, object>> SentMonsters(Server.GameServer server, long userId)
        {
            return ((List<object>)server.SentDungeon(userId)["mon"]).Cast<Dictionary<string, object>>().ToList();
        }

        /// <summary>
        /// The hub's key chest: its buy button opens the chest's info, whose buy button buys it with
        /// keys when the server's cooldown allows; a chest bought opens and is tapped through.
        /// </summary>
        static void BuyKeyChest()
        {
            var hub = OpenHub();
            var chests = App.Get<RaidChestManager>();
            bool waiting = chests.IsTimerActive;
            hub.GetComponentInChildren<RaidChestPopulator>()._PurchaseButtonPressed();
            Shows<ChestInfoPopup>()._PurchasedPressed();
            if (waiting)
            {
                FrameLoop.PressKey(KeyCode.Escape);
            }
            else if (chests.CanAffordPurchase())
            {
                Assert.True(RunOpeningChests(() => chests.IsTimerActive && Popups.CurrentPopup == null, 10), "the chest purchase did not finish");
            }
            RunFor(1);
        }

        /// <summary>Owns the monsters, as a chest gives them.</summary>
        static Defender Own(string id)
        {
            var defender = App.Get<CharacterManager>().GetDefenderByStringId(id);
            defender.Unlock();
            defender.Adopt();
            return defender;
        }

        /// <summary>Places a defender in a room of the first location, as the room's defender picker does.</summary>
        static void Place(Defender defender, int room)
        {
            App.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignCharacter(defender, 0, room);
        }

        /// <summary>Opens parts of the game, as the tutorial's unlock steps do.</summary>
        static void OpenAreas(params GameAreas[] areas)
        {
            foreach (var area in areas) App.Get<GameAreaManager>().UnlockArea(area);
        }

        /// <summary>The first rooms of the first location, bought.</summary>
        static void BuyRooms(int count)
        {
            var location = App.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(0);
            for (int i = 0; i < count; i++)
            {
                if (!location.GetGenerator(i).IsPurchased) location.GetGenerator(i).Purchase();
            }
        }

        static Wallet Wallet(Currency currency)
        {
            return SingletonInstance<Profile>.Instance.GetWallet(currency);
        }

        /// <summary>Waits out the countdown, then taps the raid timer, which starts the raid for free.</summary>
        static void StartRaidWhenTheTimerRunsOut()
        {
            Assert.True(RunUntil(() => App.Get<AuditManager>().SecondsRemainingBeforeNextAudit < 0, 20), "the raid timer did not run out");
            RunFor(Frame);
            EnvironmentManager.RaidTimer._OnRaidTimerTapped();
        }

        static void WaitForTheEvent()
        {
            var events = App.Get<LeaderboardEventManager>();
            Assert.True(RunUntil(() => events.HasEvent && App.Get<OnlineServiceManager>().IsDedicatedServerConnected(), 10), "no event from the server");
        }

        /// <summary>
        /// What a player has before PvP: the PvP area open, two monsters for the party and a faction
        /// (joined at the PvP intro), with the server's event loaded.
        /// </summary>
        static void ReadyForPvP()
        {
            OpenAreas(GameAreas.PvPRaids);
            Own("M002");
            Own("M000");
            App.Get<FactionsManager>().SetFaction(Faction.Tiger);
            WaitForTheEvent();
        }

        /// <summary>
        /// The PvP hub on its main page: unless it is open, a tap on the bottom bar's raids button opens it.
        /// </summary>
        static PVPHubPopupNew OpenHub()
        {
            if (Hub == null)
            {
                FrameLoop.Tap(Object.FindObjectOfType<BottomBar>().transform.Find("m_contentParent/PVP").gameObject);
            }
            Assert.True(RunUntil(() => Hub != null && Hub.CurrentPage != null && Hub.CurrentPage.Type == PVPHubPopupNew.PageType.Main, 10), "the hub did not open");
            return Hub;
        }

        static PVPHubPopupNew Hub { get { return Popups.CurrentSection as PVPHubPopupNew; } }

        static SceneTransitionManager Popups { get { return App.Get<SceneTransitionManager>(); } }

        /// <summary>Waits until the popup has loaded on top, and a frame more, as a player would before tapping it.</summary>
        static T Shows<T>() where T : Popup
        {
            Assert.True(RunUntil(() => Popups.GetCurrentPopup<T>() != null && !Popups.IsLoadInProgress, 10), typeof(T).Name + " did not show");
            RunFor(Frame);
            return Popups.GetCurrentPopup<T>();
        }

        static PVPHubRaidingTab RaidingTab { get { return Hub.GetComponentInChildren<PVPHubRaidingTab>(); } }

        /// <summary>
        /// Starts a PvP attack as the player does: the hub's attack button, whose animation opens the
        /// attacker picker, auto-choose, ready, the faction to attack, and the matchmaking's OK; waits
        /// until the raid is on.
        /// </summary>
        static void StartAttack(bool withoutKeys = false)
        {
            var hub = OpenHub();
            RaidingTab._StartRaidClicked();
            if (withoutKeys)
            {
                Shows<EnergyPurchasePopup>()._ContinueButtonPressed();
            }
            Assert.True(RunUntil(() => hub.CurrentPage.Type == PVPHubPopupNew.PageType.AttackerPicker, 5), "the picker did not open");
            RaidingTab.RaiderPicker.AutoChoose();
            RaidingTab._RaiderPickerReadyClicked();
            Object.FindObjectOfType<FactionToAttackSelection>().SelectFactionToAttack((int)Faction.Crane);
            Assert.True(RunUntil(() => Popups.GetCurrentPopup<PVPMatchmakingPopup>() != null && Popups.GetCurrentPopup<PVPMatchmakingPopup>().transform.Find("m_matchupPage").gameObject.activeSelf, 10), "no match was made");
            Popups.GetCurrentPopup<PVPMatchmakingPopup>().OkayButtonPressed();
            Assert.True(RunUntil(() => App.Get<PVPAttackRaidManager>().CurrentState == PVPAttackRaidManager.State.Raiding, 10), "the raid did not start");
        }

        /// <summary>
        /// Sends in each attacker through its portrait on the attack screen, once the portraits'
        /// cooldown allows, running the raid until the condition holds.
        /// </summary>
        static bool SendRaidersUntil(System.Func<bool> condition)
        {
            var screen = App.Get<UserInterfaceManager>().PvPRaidUI;
            var portraits = Enumerable.Range(0, 5).Select(i => screen.transform.Find("m_raiderQueue" + i).GetComponent<PVPMonsterPortrait>()).ToList();
            return RunUntil(() =>
            {
                var ready = portraits.Find(p => p.Item != null && !p.HasBeenTriggered && p.SendCooldownRemainingSeconds <= 0);
                if (ready != null && App.Get<PVPAttackRaidManager>().CurrentState == PVPAttackRaidManager.State.Raiding) ready.OnClicked();
                return condition();
            }, 30);
        }

        /// <summary>
        /// Sends in the attackers and runs the raid until its result screen shows; closes it and waits
        /// until the attack is over. Returns what the result screen showed: the points, and the keys
        /// when keys could be earned ("3 points, +3 keys").
        /// </summary>
        static string FightToTheEnd(PVPAttackRaidManager pvp)
        {
            Assert.True(SendRaidersUntil(() => pvp.CurrentState == PVPAttackRaidManager.State.DisplayingRaidResults && Popups.GetCurrentPopup<AttackResultsPopup>() != null && !Popups.IsLoadInProgress), "the result screen did not show");
            RunFor(Frame);
            var result = Popups.GetCurrentPopup<AttackResultsPopup>();
            string shown = Shown(result, "m_pointsText") + (result.transform.Find("m_withKeysParent").gameObject.activeSelf ? ", " + Shown(result, "m_keysEarnedText") + " keys" : ", no keys");
            result.OkayButtonPressed();
            // The experience gained shows next while the day's experience allows; its OK closes it.
            ExpGainedPopup seen = null;
            Assert.True(RunUntil(() =>
            {
                var exp = Popups.GetCurrentPopup<ExpGainedPopup>();
                if (exp != null && exp == seen && exp.IsOpen) exp._Close();
                seen = exp;
                return pvp.CurrentState == PVPAttackRaidManager.State.Nothing;
            }, 10), "the attack did not end");
            return shown;
        }

        /// <summary>The attack screen's pause button, then the pause screen's forfeit; waits until the attack is over.</summary>
        static void Forfeit(PVPAttackRaidManager pvp)
        {
            App.Get<UserInterfaceManager>().PvPRaidUI.Pause();
            Shows<PVPBattlePausePopup>().ForfeitClicked();
            Assert.True(RunUntil(() => pvp.CurrentState == PVPAttackRaidManager.State.Nothing, 10), "the raid did not end");
        }

        /// <summary>The text of a screen's label.</summary>
        static string Shown(Component screen, string label)
        {
            return screen.transform.Find(label).GetComponent<UnityEngine.UI.Text>().text;
        }
    }
}
