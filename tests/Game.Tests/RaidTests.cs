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
            Boot(server.Url);
            ReadyForPvP();
            var pvp = App.Get<PVPAttackRaidManager>();

            // The first opponent is the first bot of the data, with its defenders in three rooms of one location.
            StartAttack();
            Assert.Equal(new[] { "M000", "M000", "M001" }, OpponentDefenders());
            // The attackers broke through all three rooms: a win, three rooms scored and three keys.
            Assert.Equal("3 points, +3 keys", FightToTheEnd(pvp));
            long userId = App.LoadedPCubedID;
            Assert.Equal(1, App.Get<RaidManager>().PVPRaidsWonThisPrestige);
            Assert.Equal(3, App.Get<LeaderboardEventManager>().UserScore.score);
            Assert.True(RunUntil(() => server.Score(App.Get<LeaderboardEventManager>().CurrentEventID, userId) == 3, 10), "the score did not reach the server");
            Assert.Equal(3, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.True(App.Get<DefenseSetupManager>().SetupType == DefenseSetupType.OwnAuditDefense);
        }

        /// <summary>The defenders in the rooms of the location under attack.</summary>
        static List<string> OpponentDefenders()
        {
            var opponent = App.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
            int location = App.Get<RaidManager>().GetCurrentPvPRaid().Environment.Index;
            return Enumerable.Range(0, 3).Select(room => opponent.GetAssignedCharacterID(location, room) ?? "").ToList();
        }

        [Fact]
        public void RaidKeysStopAtTheCapAndResetAtTheServersTimeAndAKeyChestOpensOnlyOnceTheServerAllowsIt()
        {
            var server = StartServer();
            Boot(server.Url);
            OpenAreas(GameAreas.PvPRaids);
            var attackers = new List<Character> { Own("M002"), Own("M000") };
            WaitForTheEvent();
            var pvp = App.Get<OnlineServiceManager>().AttackRaidManager;
            StartAttack();
            FightToTheEnd(pvp);
            Assert.Equal(3, App.Get<EnergyManager>().KeysEarned);

            // The second bot's three rooms earn only the two keys left before the cap of five.
            StartAttack();
            FightToTheEnd(pvp);
            Assert.Equal(6, App.Get<LeaderboardEventManager>().UserScore.score);
            Assert.Equal(5, App.Get<EnergyManager>().KeysEarned);
            Assert.Equal(5, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.False(App.Get<EnergyManager>().CanEarnMoreKeys());

            // The first key chest of the event: the server allows it, the keys pay for it and its
            // monster joins the collection; the next one waits for the server's cooldown.
            var keys = Wallet(Currency.RaidKeyCurrency);
            keys.Add(10, EconomyTracking.Context.Debug);
            var brutes = App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates;
            OpenKeyChest();
            Assert.Equal(5, keys.Value);
            Assert.Equal(brutes + 1, App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates);
            Assert.InRange(App.Get<RaidChestManager>().TimeRemaining, 2 * 3600 - 60, 2 * 3600);

            keys.Add(10, EconomyTracking.Context.Debug);
            OpenKeyChest();
            Assert.Equal(15, keys.Value);
            Assert.Equal(brutes + 1, App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates);

            // The keys earned stay until the server's clock reaches the energy timer set with the raid.
            Restart(server.Url);
            WaitForTheEvent();
            RunFor(1);
            Assert.Equal(5, App.Get<EnergyManager>().KeysEarned);
            Assert.True(App.Get<RaidChestManager>().IsTimerActive);

            server.AdvanceTime(2 * 3600 + 1);
            Restart(server.Url);
            WaitForTheEvent();
            Assert.True(RunUntil(() => App.Get<EnergyManager>().KeysEarned == 0, 10), "the keys earned were not reset");
            Assert.False(App.Get<RaidChestManager>().IsTimerActive);
            OpenKeyChest();
            Assert.Equal(5, Wallet(Currency.RaidKeyCurrency).Value);
            Assert.Equal(brutes + 2, App.Get<CharacterManager>().GetDefenderByStringId("M002").Duplicates);
        }

        [Fact]
        public void ThePvPDefenceIsSavedAndSentWithTheUserStateForOpponentsToRaid()
        {
            var server = StartServer();
            Boot(server.Url);
            OpenAreas(GameAreas.PvPRaids);
            Own("M002");
            Own("M001");
            WaitForTheEvent();

            // The hub's defence button opens the setup over the dungeon; auto-choose fills the rooms
            // with the strongest monsters, and Done sends the dungeon.
            SingletonInstance<UserInterfaceManager>.Instance.EnterPvPDefenseSetup();
            var setupScreen = Object.FindObjectOfType<PVPDefenseSetupUI>();
            setupScreen.AutoChooseClicked();
            setupScreen.DoneClicked();
            long userId = App.LoadedPCubedID;
            Assert.True(RunUntil(() => server.SentDungeon(userId) != null && SentMonsters(server, userId).Count == 2, 10), "the defence was not sent");

            int location = EnvironmentManager.PvPDefenseLocationIndex;
            var sent = SentMonsters(server, userId);
            Assert.Equal(new[] { "M002:0", "M001:1" }, sent.Select(m => m["id"] + ":" + m["rm"]));
            Assert.All(sent, m => Assert.Equal((long)location, m["loc"]));

            Restart(server.Url);

            var defence = App.Get<DefenseSetupManager>().GetDefenseSetup(DefenseSetupType.OwnPvPDefense);
            Assert.Equal("M002", defence.GetAssignedCharacterID(location, 0));
            Assert.Equal("M001", defence.GetAssignedCharacterID(location, 1));
        }

        [Fact]
        public void JoiningAFactionIsSavedAndSentToTheServer()
        {
            var server = StartServer();
            Boot(server.Url);
            OpenAreas(GameAreas.PvPRaids);
            WaitForTheEvent();
            Assert.Equal(Faction.Null, App.Get<FactionsManager>().GetFaction());

            // The faction select popup commits the faction once the joined popup closes.
            App.Get<FactionsManager>().SetFaction(Faction.Crane);
            long userId = App.LoadedPCubedID;
            Assert.True(RunUntil(() => server.SentDungeon(userId) != null && System.Convert.ToInt32(server.SentDungeon(userId)["fac"]) == (int)Faction.Crane, 10),
                "the faction was not sent");

            Restart(server.Url);

            Assert.Equal(Faction.Crane, App.Get<FactionsManager>().GetFaction());
        }

        static List<Dictionary<string, object>> SentMonsters(Server.GameServer server, long userId)
        {
            return ((List<object>)server.SentDungeon(userId)["mon"]).Cast<Dictionary<string, object>>().ToList();
        }

        /// <summary>The key chest's buy button, as the hub's chest panel and its info popup pass it on.</summary>
        static void OpenKeyChest()
        {
            var chests = App.Get<RaidChestManager>();
            chests.CheckForEventChange();
            Assert.True(chests.CanAffordPurchase());
            bool done = false;
            chests.StartCoroutine(Then(chests.PurchaseChestRoutine(chests.CurrentChest), () => done = true));
            Assert.True(RunUntil(() => done, 10), "the chest purchase did not finish");
            RunFor(1);
        }

        static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, System.Action then)
        {
            yield return routine;
            then();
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

        /// <summary>The bottom bar's raids button, pressed and released: it opens the PvP hub, which settles on its main page.</summary>
        static PVPHubPopupNew OpenHub()
        {
            var bar = Object.FindObjectOfType<BottomBar>();
            bar.OnRaidsPressed(true);
            bar.OnRaidsPressed(false);
            bar.OnRaidsClicked();
            Assert.True(RunUntil(() => Hub != null && Hub.CurrentPage != null && Hub.CurrentPage.Type == PVPHubPopupNew.PageType.Main, 10), "the hub did not open");
            return Hub;
        }

        static PVPHubPopupNew Hub { get { return App.Get<SceneTransitionManager>().CurrentSection as PVPHubPopupNew; } }

        static PVPHubRaidingTab RaidingTab { get { return Hub.GetComponentInChildren<PVPHubRaidingTab>(); } }

        /// <summary>
        /// Starts a PvP attack as the player does: the hub's attack button, whose animation opens the
        /// attacker picker, auto-choose, ready, the faction to attack, and the matchmaking's OK; waits
        /// until the raid is on.
        /// </summary>
        static void StartAttack()
        {
            var hub = Hub ?? OpenHub();
            RaidingTab._StartRaidClicked();
            Assert.True(RunUntil(() => hub.CurrentPage.Type == PVPHubPopupNew.PageType.AttackerPicker, 5), "the picker did not open");
            RaidingTab.RaiderPicker.AutoChoose();
            RaidingTab._RaiderPickerReadyClicked();
            Object.FindObjectOfType<FactionToAttackSelection>().SelectFactionToAttack((int)Faction.Crane);
            var popups = App.Get<SceneTransitionManager>();
            Assert.True(RunUntil(() => popups.GetCurrentPopup<PVPMatchmakingPopup>() != null && popups.GetCurrentPopup<PVPMatchmakingPopup>().transform.Find("m_matchupPage").gameObject.activeSelf, 10), "no match was made");
            popups.GetCurrentPopup<PVPMatchmakingPopup>().OkayButtonPressed();
            Assert.True(RunUntil(() => App.Get<PVPAttackRaidManager>().CurrentState == PVPAttackRaidManager.State.Raiding, 10), "the raid did not start");
        }

        /// <summary>
        /// Sends in each attacker through its portrait on the attack screen, once the portraits'
        /// cooldown allows, and runs the raid until its result screen shows; closes it and waits
        /// until the attack is over. Returns what the result screen showed: the points, and the keys
        /// when keys could be earned ("3 points, +3 keys").
        /// </summary>
        static string FightToTheEnd(PVPAttackRaidManager pvp)
        {
            var screen = App.Get<UserInterfaceManager>().PvPRaidUI;
            var portraits = Enumerable.Range(0, 5).Select(i => screen.transform.Find("m_raiderQueue" + i).GetComponent<PVPMonsterPortrait>()).ToList();
            var popups = App.Get<SceneTransitionManager>();
            Assert.True(RunUntil(() =>
            {
                var ready = portraits.Find(p => p.Item != null && !p.HasBeenTriggered && p.SendCooldownRemainingSeconds <= 0);
                if (ready != null && pvp.CurrentState == PVPAttackRaidManager.State.Raiding) ready.OnClicked();
                return pvp.CurrentState == PVPAttackRaidManager.State.DisplayingRaidResults && popups.GetCurrentPopup<AttackResultsPopup>() != null && !popups.IsLoadInProgress;
            }, 30), "the result screen did not show");
            RunFor(Frame);
            var result = popups.GetCurrentPopup<AttackResultsPopup>();
            string shown = Shown(result, "m_pointsText") + (result.transform.Find("m_withKeysParent").gameObject.activeSelf ? ", " + Shown(result, "m_keysEarnedText") + " keys" : ", no keys");
            result.OkayButtonPressed();
            Assert.True(RunUntil(() => pvp.CurrentState == PVPAttackRaidManager.State.Nothing, 10), "the attack did not end");
            return shown;
        }

        /// <summary>The text of a screen's label.</summary>
        static string Shown(Component screen, string label)
        {
            return screen.transform.Find(label).GetComponent<UnityEngine.UI.Text>().text;
        }
    }
}
