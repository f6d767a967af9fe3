/*
 * Drives defenders, traps, spell cards, pets and relics through the same manager calls and taps
 * the game's screens use, then checks levels, duplicates, charges, wallet balances, room
 * assignments and gold rates. Each test starts with Boot from GameRun, buys rooms with BuyRooms
 * where it needs them, and hands out content through the Grant helpers, which all apply a chest
 * reward through RewardManager. Raids are started with AuditManager.StartAudit and advanced with
 * RunFor, RunUntil and RunUntilTheRaidEnds, each bounded by a number of seconds. Restart checks
 * that state comes back the same after a reload.
 */
using System.Collections.Generic;
using Clicker.Core;
using Xunit;

namespace Game.Tests
{
    /// <summary>Defenders, traps, spell cards, pets and relics, driven as the screens drive them.</summary>
    public class DefenseTests : GameRun
    {
        [Fact]
        public void ADefenderAdoptedFromAChestLevelsWithDuplicatesAndStaysInItsRoomAfterAReload()
        {
            Boot();
            BuyRooms(0, 2);
            var defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M000");

            // A single copy only marks the defender owned: the first copy is not counted as a
            // duplicate, so Duplicates stays 0 and there is nothing to level with.
            GrantDefender("M000", 1);
            Assert.True(defender.IsOwned);
            Assert.Equal(0, defender.Duplicates);
            Assert.False(defender.CanLevelUp());

            // Four more copies give 4 duplicates; the level-up below spends all of them (4 to 0)
            // to reach level 2, which is the cost this defender is expected to need.
            GrantDefender("M000", 4);
            int healthBefore = defender.MaxHealth;
            Assert.True(defender.CanLevelUp());
            defender.LevelUp();                                  // the info screen's level-up button
            Assert.Equal(2, defender.Level);
            Assert.Equal(0, defender.Duplicates);
            Assert.True(defender.MaxHealth > healthBefore);

            // The room's defender picker assigns through the current defence setup.
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignCharacter(defender, 0, 1);
            // Called directly after AssignCharacter, with the same environment index 0 that the
            // assignment used.
            defender.AssignedUpdate(0);
            RunFor(1);

            // Everything checked after this line has to come back from storage, not from the
            // objects held before the restart.
            Restart();

            defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M000");
            Assert.True(defender.IsOwned);
            Assert.Equal(2, defender.Level);
            // Same, not Equal: the setup must hand back the very instance CharacterManager holds,
            // not a copy with matching fields.
            Assert.Same(defender, ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().GetAssignedCharacter(0, 1));
            Assert.Equal(0, defender.EnvironmentIndex);
            Assert.Equal(1, defender.RoomIndex);
        }

        [Fact]
        public void PrestigeClearsARoomWhoseSavedDefenderIsNoLongerInTheData()
        {
            Boot();
            BuyRooms(0, 2);
            GrantDefender("M000", 1);
            var defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M000");
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignCharacter(defender, 0, 1);
            RunFor(1);

            // A save whose room holds a defender id that the data no longer has.
            UnityEngine.Application.Quit();
            CloseStorage();
            // Every stored entry in the list under this key is rewritten with M000 replaced by
            // M999, an id the game data has no defender for.
            var saved = MelriLor.Core.Storage.KeyValueStorage.GrabList("dojo:ownds");
            var items = new List<string>();
            for (int i = 0; i < saved.Count; i++) items.Add(saved[i].ToString().Replace("M000", "M999"));
            // The list is cleared and refilled in one bulk pass; FinishBulk ends it and Flush
            // writes it out before storage is closed again.
            saved.BulkClear();
            foreach (var item in items) saved.BulkAdd(item);
            saved.FinishBulk();
            MelriLor.Core.Storage.KeyValueStorage.Flush();
            CloseStorage();
            UnityEngine.FrameLoop.Reset();
            Boot();

            var setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
            // Loading keeps the unknown id in the room as it is, so the stale assignment is still
            // there when the test prestiges.
            Assert.Equal("M999", setup.GetAssignedCharacterID(0, 1));
            ManagerCollection.Get<PrestigeManager>().Prestige();
            // After Prestige the room reports an empty id rather than the one with no defender
            // behind it.
            Assert.Equal(string.Empty, setup.GetAssignedCharacterID(0, 1));
        }

        [Fact]
        public void ATrapFiresOnARaiderSpendsAChargeAndRechargesOnTime()
        {
            Boot();
            BuyRooms(0, 3);
            GrantTrap("T000", 1);
            var trap = ManagerCollection.Get<TrapManager>().GetTrapByStringId("T000");
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignTrap(trap.Definition.ID, 0, 1);
            // The frost trap sits in room 0, ahead of T000 in room 1, so raiders should be stunned
            // before they reach the trap under test.
            GrantTrap("T002", 1);                                // the frost trap, in the first room
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignTrap("T002", 0, 0);
            RunFor(0.5f);
            Assert.Equal(0, trap.EnvironmentIndex);
            Assert.Equal(1, trap.RoomIndex);
            int maxCharges = trap.MaxCharges;
            // Freshly placed, the trap starts with every charge it can hold.
            Assert.Equal(maxCharges, trap.Charges);

            ManagerCollection.Get<AuditManager>().StartAudit();
            var raid = ManagerCollection.Get<RaidManager>().GetCurrentRaid();
            // A snapshot copy of the party, so raiders that later leave AliveRaiders can still be
            // looked up by the checks below.
            var raiders = new List<Raider>(raid.RaidingParty.AliveRaiders);
            Assert.True(RunUntil(() => raiders.Exists(r => r.RoomIndex == 0 && r.CurrentState == Raider.State.Stunned), 10), "the frost trap did not stun a raider");
            Assert.True(RunUntil(() => trap.Charges < maxCharges, 10), "the trap never fired");
            // The firing moment is taken from the wall clock, because the recharge check at the
            // end compares real elapsed seconds.
            var firedAt = System.DateTime.UtcNow;
            // Right after the first firing, the time to a full recharge should be one charge's
            // recharge time, within one second, meaning a single charge has been spent.
            Assert.Equal(trap.RechargeTimePerCharge, trap.CalculateRemainingSecondsToFullyRecharge(), 1.0);
            var target = raiders.Find(r => r.RoomIndex == 1);
            Assert.NotNull(target);
            int health = target.Health;
            // Damage is watched on a raider standing in the trap's room, and for at most two
            // seconds after the firing.
            Assert.True(RunUntil(() => target.Health < health, 2), "the trap's spell did not hurt the raider");  // its clip's damage event

            Assert.True(RunUntilTheRaidEnds(15), "the raid did not end");
            // The trap may fire more than once during the raid, so the wait below scales with the
            // charges actually spent.
            int spent = maxCharges - trap.Charges;
            // The wait allows the recharge time of every spent charge plus 3 seconds of slack:
            // with 2 charges spent at 5 seconds each, the test waits up to 13 seconds.
            Assert.True(RunUntil(() => trap.Charges == maxCharges, trap.RechargeTimePerCharge * spent + 3), "the trap did not recharge");
            // Measured from the first firing, the full recharge must take at least the summed
            // recharge time, less half a second of slack.
            Assert.True((System.DateTime.UtcNow - firedAt).TotalSeconds >= trap.RechargeTimePerCharge * spent - 0.5, "the trap recharged early");

            // Moved to another room, the trap's old object is destroyed and hears no more raids.
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignTrap(trap.Definition.ID, 0, 2);
            RunFor(0.5f);
            var raidManager = ManagerCollection.Get<RaidManager>();
            // The `is` pattern only matches a non-null reference, so `== null` can only be true if
            // RaidTrap's equality reports a destroyed object as null; no such leftover handler may
            // stay subscribed to OnRaidEnded.
            Assert.DoesNotContain(raidManager.OnRaidEnded.GetInvocationList(), handler => handler.Target is RaidTrap raidTrap && raidTrap == null);
        }

        [Fact]
        public void ARoomsSpellButtonCastsItsDefendersSpellInARaidAndATapWhileItRechargesDoesNothingAndAHealRestoresAPart()
        {
            var app = Boot();
            BuyRooms(0, 2);
            GrantDefender("M002", 1);                            // the brute, whose spell is its rage
            var brute = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M002");
            var setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
            setup.AssignCharacter(brute, 0, 0);
            ManagerCollection.Get<AuditManager>().StartAudit();
            RunFor(0.5f);
            // Finds a room's UI by its object name, also searching inactive children, then follows
            // a fixed child path down to the spell icon; the path and names must match the room
            // prefab.
            System.Func<string, UnityEngine.GameObject> spellIcon = room => System.Array.Find(app.GetComponentsInChildren<RoomUI>(true), r => r.name == room)
                .GetComponentInChildren<RoomUIPurchasedState>().DefenderUI.transform.Find("m_spellButton/m_spellIconContainer").gameObject;
            var icon = spellIcon("Room_0");
            Assert.True(icon.activeInHierarchy, "the charged spell's icon does not show");
            int casts = 0;
            // Counts casts through the defender's event, so a tap that casts nothing leaves the
            // count unchanged.
            brute.SpecialAttack += () => casts++;                // the defender's cast, as its raid visual hears it
            // Damage for a base of 10 before the spell, used as the baseline for the rage
            // multiplier.
            float damage = brute.ModifyAttackDamage(10f);

            UnityEngine.FrameLoop.Tap(icon);
            // While the rage lasts, the same base of 10 is expected to hit 1.5 times as hard: 10
            // before gives 15 after, compared to three decimal places.
            Assert.Equal(damage * 1.5f, brute.ModifyAttackDamage(10f), 3);
            Assert.True(casts > 0);
            int cast = casts;
            UnityEngine.FrameLoop.Tap(icon);                     // recharging: nothing is cast
            Assert.Equal(cast, casts);
            // One frame lets the UI catch up, after which the icon itself is inactive while the
            // spell recharges.
            RunFor(Frame);
            Assert.False(icon.activeSelf);

            GrantDefender("M001", 1);                            // the shaman, whose spell heals it by a part of its health
            var shaman = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M001");
            setup.AssignCharacter(shaman, 0, 1);
            RunFor(0.5f);
            // Damage of MaxHealth - 5 leaves the shaman on exactly 5 health.
            shaman.Damage(new DamageInfo(shaman.MaxHealth - 5, DamageType.None));
            UnityEngine.FrameLoop.Tap(spellIcon("Room_1"));
            // From 5 health, the heal must add at least one point but stop short of full: with 40
            // max health, the result must lie in 6 to 39.
            Assert.InRange(shaman.Health, 6, shaman.MaxHealth - 1);
        }

        [Fact]
        public void APetUnlocksAndSpeedsUpGoldInItsLocationDuringARaid()
        {
            Boot();
            BuyRooms(0, 2);
            var generators = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(0);
            var room = generators.GetGenerator(1);
            // Gold rate of the second room with every multiplier applied, taken before the pet
            // exists.
            double before = room.CalculateMultipliedOutputPerSecond(MultiplierTypes.All);

            GrantPet("PET000");
            RunFor(1);
            // One second after the grant, the pet must count as owned.
            Assert.True(ManagerCollection.Get<PetManager>().IsPetOwned());
            ManagerCollection.Get<AuditManager>().StartAudit();
            RunFor(0.5f);

            // Half a second into the raid, the pet's effect must lift the rate to more than 1.5
            // times what it was before.
            Assert.True(room.CalculateMultipliedOutputPerSecond(MultiplierTypes.All) > before * 1.5, "the pet's spell did not speed up gold");
        }

        [Fact]
        public void ARelicIsConjuredForPrestigeCurrencyAndUpgraded()
        {
            Boot();
            var relics = ManagerCollection.Get<ArtifactManager>();
            var prestige = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
            ManagerCollection.Get<RewardManager>().ApplyRewardContents(new RewardContent(prestige: 100), EconomyTracking.Context.Chest_Open);
            var effects = ManagerCollection.Get<CharacterEffectManager>();
            // Tap damage multiplier before any relic, the baseline that each relic level must
            // raise.
            float tapBefore = effects.GlobalTapDamageMultiplier(true);

            int cost = relics.NextArtifactCost;
            Assert.True(cost > 0);
            var relic = relics.PurchaseNewArtifact();           // the prestige screen's conjure button
            Assert.NotNull(relic);
            Assert.Equal(1, relic.Level);
            // The 100 granted prestige currency is reduced by exactly the conjure price.
            Assert.Equal(100 - cost, prestige.Value);
            float tapLevel1 = effects.GlobalTapDamageMultiplier(true);
            Assert.True(tapLevel1 > tapBefore);

            int upgrade = relic.NextUpgradeCost;
            Assert.True(relics.UpgradeArtifact(relic));          // the relic view's upgrade button
            Assert.Equal(2, relic.Level);
            // Both prices come out of the same 100: with a cost of 10 and an upgrade of 15, the
            // wallet holds 75.
            Assert.Equal(100 - cost - upgrade, prestige.Value);
            Assert.True(effects.GlobalTapDamageMultiplier(true) > tapLevel1);

            Restart();
            // After the reload the relic is looked up by its definition id and must still be at
            // level 2.
            Assert.Equal(2, ManagerCollection.Get<ArtifactManager>().GetArtifactByID(relic.Definition.ID).Level);
        }

        [Fact]
        public void DefendersLevelOnlyWithEnoughDuplicatesBelowMaxAndARoomHoldsOneDefender()
        {
            Boot();
            BuyRooms(0, 2);
            var defenders = ManagerCollection.Get<CharacterManager>();
            var shaman = defenders.GetDefenderByStringId("M001");   // rare: 2 duplicates, then 4
            var grunt = defenders.GetDefenderByStringId("M000");
            // Two copies: one owns the shaman, one becomes its single duplicate, too few for the
            // first level-up.
            GrantDefender("M001", 2);
            Assert.Equal(1, shaman.Duplicates);
            shaman.LevelUp();
            Assert.Equal(1, shaman.Level);
            Assert.Equal(1, shaman.Duplicates);

            // 1 + 5 gives 6 duplicates; the two level-ups cost 2 and then 4, leaving 0 at level 3,
            // as asserted below.
            GrantDefender("M001", 5);
            shaman.LevelUp();
            shaman.LevelUp();
            Assert.Equal(3, shaman.Level);
            Assert.Equal(0, shaman.Duplicates);
            // With 10 duplicates in hand, level 3 still refuses to level, and the refused LevelUp
            // spends none of them.
            GrantDefender("M001", 10);
            Assert.False(shaman.CanLevelUp());
            shaman.LevelUp();
            Assert.Equal(3, shaman.Level);
            Assert.Equal(10, shaman.Duplicates);

            var setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
            GrantDefender("M000", 1);
            setup.AssignCharacter(grunt, 0, 0);
            // A room holds one defender: assigning the shaman to room 0 pushes the grunt out,
            // leaving it unassigned.
            setup.AssignCharacter(shaman, 0, 0);                 // takes the room: the grunt leaves it
            Assert.False(grunt.IsAssigned());
            // Reassigning an assigned defender moves it, so room 0 is emptied and the setup counts
            // one defender, not two.
            setup.AssignCharacter(shaman, 0, 1);                 // moves: the first room is empty again
            Assert.Null(setup.GetAssignedCharacter(0, 0));
            Assert.Equal(1, setup.CharactersCount());

            Restart();

            shaman = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M001");
            Assert.Equal(3, shaman.Level);
            Assert.Equal(10, shaman.Duplicates);
            setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
            Assert.Null(setup.GetAssignedCharacter(0, 0));
            Assert.Same(shaman, setup.GetAssignedCharacter(0, 1));
            // The grunt's unassigned state, not just the shaman's room, must survive the reload.
            Assert.False(ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M000").IsAssigned());
        }

        [Fact]
        public void AnEmptyTrapRechargesForGemsOnlyWhenPaidAndLevellingAddsACharge()
        {
            Boot();
            BuyRooms(0, 3);
            GrantTrap("T000", 1);
            var traps = ManagerCollection.Get<TrapManager>();
            var trap = traps.GetTrapByStringId("T000");
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignTrap(trap.Definition.ID, 0, 1);
            ManagerCollection.Get<AuditManager>().StartAudit();
            // The raid is only run until one charge is spent, so the trap is left part-empty for
            // the recharge checks.
            Assert.True(RunUntil(() => trap.Charges < trap.MaxCharges, 10), "the trap never fired");
            var gems = Profile.Instance.GetWallet(Currency.PremiumCurrency);
            // The gem price for refilling every missing charge; it must be positive once a charge
            // is gone.
            int price = trap.CalculateTotalRechargePrice();
            Assert.True(price > 0);

            int charges = trap.Charges;
            // With an empty gem wallet the recharge is refused: charges stay as they were and the
            // wallet stays at 0.
            traps.RechargeTrap(trap);                            // the charge display's recharge button, no gems
            Assert.Equal(charges, trap.Charges);
            Assert.Equal(0, gems.Value);

            Grant(new RewardContent(premium: 100));
            traps.RechargeTrap(trap);
            Assert.Equal(trap.MaxCharges, trap.Charges);
            // After a paid refill the wallet must hold 100 minus the price, with one gem of slack
            // allowed.
            Assert.InRange(gems.Value, 100 - price, 100 - price + 1);

            // Four more copies pay for the level-up below, which is expected to add one charge and
            // refill the trap.
            GrantTrap("T000", 4);
            int maxCharges = trap.MaxCharges;
            trap.LevelUp();                                      // the trap info screen's level-up button
            Assert.Equal(2, trap.Level);
            Assert.Equal(maxCharges + 1, trap.MaxCharges);
            Assert.Equal(trap.MaxCharges, trap.Charges);

            Restart();

            trap = ManagerCollection.Get<TrapManager>().GetTrapByStringId("T000");
            Assert.Equal(2, trap.Level);
            // The refilled charge count of max + 1 and the trap's room 1 both come back from the
            // reload.
            Assert.Equal(maxCharges + 1, trap.Charges);
            Assert.Equal(1, trap.RoomIndex);
        }

        [Fact]
        public void ASpellCardLevelsOnlyWithEnoughDuplicatesAndKeepsItsLevelAfterAReload()
        {
            Boot();
            var card = ManagerCollection.Get<SpellCardManager>().GetSpellCardByStringId("SC001");  // rare: 2, then 4
            // Two copies give one duplicate, not enough for the first level-up, so level 1 here is
            // the card's starting level.
            GrantSpellCard("SC001", 2);
            card.LevelUp();
            Assert.Equal(1, card.Level);
            // 1 + 5 gives 6 duplicates; levels 2 and 3 cost 2 and 4, leaving none.
            GrantSpellCard("SC001", 5);
            card.LevelUp();
            card.LevelUp();
            Assert.Equal(3, card.Level);
            // Nine duplicates are kept, unspent, because level 3 refuses a further level-up.
            GrantSpellCard("SC001", 9);
            card.LevelUp();
            Assert.Equal(3, card.Level);
            Assert.Equal(9, card.Duplicates);

            Restart();

            card = ManagerCollection.Get<SpellCardManager>().GetSpellCardByStringId("SC001");
            Assert.True(card.IsOwned);
            Assert.Equal(3, card.Level);
            Assert.Equal(9, card.Duplicates);
        }

        [Fact]
        public void APetBuffsOnlyItsOwnLocationAndOnlyWhileTheRaidLasts()
        {
            Boot();
            var generators = ManagerCollection.Get<CurrencyGeneratorManager>();
            // Buys the second location itself, so its rooms can be purchased and compared against
            // the first.
            generators.GetCurrencyGeneratorGroup(1).Purchase();
            BuyRooms(0, 2);
            BuyRooms(1, 2);
            GrantPet("PET000");

            Restart();                                           // the pet is still owned after a reload

            generators = ManagerCollection.Get<CurrencyGeneratorManager>();
            var home = generators.GetCurrencyGeneratorGroup(0).GetGenerator(1);
            var away = generators.GetCurrencyGeneratorGroup(1).GetGenerator(1);
            double homeRate = home.CalculateMultipliedOutputPerSecond(MultiplierTypes.All);
            double awayRate = away.CalculateMultipliedOutputPerSecond(MultiplierTypes.All);
            var audits = ManagerCollection.Get<AuditManager>();
            var raids = ManagerCollection.Get<RaidManager>();
            // Forces the raid into location 1, where the pet's buff must not apply.
            audits.ForceSetNextAuditEnvironment(1);
            audits.StartAudit();
            RunFor(0.5f);
            Assert.Equal(1, raids.GetCurrentRaid().Environment.Index);
            // During a raid in the other location neither rate moves, compared to six decimal
            // places.
            Assert.Equal(homeRate, home.CalculateMultipliedOutputPerSecond(MultiplierTypes.All), 6);
            Assert.Equal(awayRate, away.CalculateMultipliedOutputPerSecond(MultiplierTypes.All), 6);
            Assert.True(RunUntilTheRaidEnds(15), "the raid did not end");

            audits.ForceSetNextAuditEnvironment(0);
            audits.StartAudit();
            RunFor(0.5f);
            // Only a raid in location 0 lifts that location's rate above 1.5 times, while location
            // 1's rate stays unchanged.
            Assert.True(home.CalculateMultipliedOutputPerSecond(MultiplierTypes.All) > homeRate * 1.5, "the pet did not buff its location");
            Assert.Equal(awayRate, away.CalculateMultipliedOutputPerSecond(MultiplierTypes.All), 6);
            Assert.True(RunUntilTheRaidEnds(15), "the raid did not end");
            // Half a second after the raid ends, the buff is gone and the home rate is back where
            // it started.
            RunFor(0.5f);
            Assert.Equal(homeRate, home.CalculateMultipliedOutputPerSecond(MultiplierTypes.All), 6);
        }

        [Fact]
        public void RelicsAreRefusedWhenShortOfPrestigeCurrencyOrMaxedAndTheirBonusReturnsAfterAReload()
        {
            Boot();
            var relics = ManagerCollection.Get<ArtifactManager>();
            var prestige = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
            var effects = ManagerCollection.Get<CharacterEffectManager>();
            float tapBefore = effects.GlobalTapDamageMultiplier(true);

            // With no prestige currency the purchase returns null and adds nothing to
            // OwnedArtifacts.
            Assert.Null(relics.PurchaseNewArtifact());           // no prestige currency yet
            Assert.Empty(relics.OwnedArtifacts);

            // Exactly the conjure price, so the wallet is empty afterwards and the upgrade below
            // cannot be paid for.
            Grant(new RewardContent(prestige: relics.NextArtifactCost));
            var relic = relics.PurchaseNewArtifact();
            Assert.Equal(0, prestige.Value);
            Assert.False(relics.UpgradeArtifact(relic));
            Assert.Equal(1, relic.Level);

            Grant(new RewardContent(prestige: 1000));
            // After one purchase every relic is expected to be owned, so the purchase returns null
            // and the wallet keeps all 1000.
            Assert.Null(relics.PurchaseNewArtifact());           // every relic is owned: nothing is spent
            Assert.Equal(1000, prestige.Value);
            // Upgrades until refused; the assertion below expects the refusal to come from
            // reaching MaxLevel, not from running out of the 1000.
            while (relics.UpgradeArtifact(relic)) { }
            Assert.Equal(relic.Definition.MaxLevel, relic.Level);
            double left = prestige.Value;
            // At MaxLevel a further upgrade is refused and charges nothing.
            Assert.False(relics.UpgradeArtifact(relic));
            Assert.Equal(left, prestige.Value);
            float tapMaxed = effects.GlobalTapDamageMultiplier(true);
            Assert.True(tapMaxed > tapBefore);

            Restart();

            Assert.Equal(relic.Definition.MaxLevel, ManagerCollection.Get<ArtifactManager>().GetArtifactByID(relic.Definition.ID).Level);
            // Relic bonuses are rebuilt on load, so the maxed multiplier must match to four
            // decimal places.
            Assert.Equal(tapMaxed, ManagerCollection.Get<CharacterEffectManager>().GlobalTapDamageMultiplier(true), 4);
        }

        // ---- helpers ----

        static void BuyRooms(int location, int count)
        {
            // Purchases one level in each of the first count rooms of the location, starting at
            // room 0.
            var group = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(location);
            for (int i = 0; i < count; i++) group.GetGenerator(i).Purchase(1);
        }

        static void Grant(RewardContent content)
        {
            // Every grant in these tests is applied as if it came from opening a chest.
            ManagerCollection.Get<RewardManager>().ApplyRewardContents(content, EconomyTracking.Context.Chest_Open);
        }

        static List<CharacterReward> One(string id, int duplicates)
        {
            // A one-entry reward list; the count given is the number of copies, and the first copy
            // of an unowned item only marks it owned.
            return new List<CharacterReward> { new CharacterReward(id, RewardDefinition.RewardOrigin.Chest, duplicates) };
        }

        /// <summary>
        /// Traps, spell cards and pets reuse the same CharacterReward wrapper, each passed into its
        /// own RewardContent argument.
        /// </summary>
        static void GrantDefender(string id, int duplicates) { Grant(new RewardContent(characters: One(id, duplicates))); }
        static void GrantTrap(string id, int duplicates) { Grant(new RewardContent(traps: One(id, duplicates))); }
        static void GrantSpellCard(string id, int duplicates) { Grant(new RewardContent(spells: One(id, duplicates))); }
        /// <summary>
        /// A pet is always granted as a single copy.
        /// </summary>
        static void GrantPet(string id) { Grant(new RewardContent(pets: One(id, 1))); }
    }
}
