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

            GrantDefender("M000", 1);
            Assert.True(defender.IsOwned);
            Assert.Equal(0, defender.Duplicates);
            Assert.False(defender.CanLevelUp());

            GrantDefender("M000", 4);
            int healthBefore = defender.MaxHealth;
            Assert.True(defender.CanLevelUp());
            defender.LevelUp();                                  // the info screen's level-up button
            Assert.Equal(2, defender.Level);
            Assert.Equal(0, defender.Duplicates);
            Assert.True(defender.MaxHealth > healthBefore);

            // The room's defender picker assigns through the current defence setup.
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignCharacter(defender, 0, 1);
            defender.AssignedUpdate(0);
            RunFor(1);

            Restart();

            defender = ManagerCollection.Get<CharacterManager>().GetDefenderByStringId("M000");
            Assert.True(defender.IsOwned);
            Assert.Equal(2, defender.Level);
            Assert.Same(defender, ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().GetAssignedCharacter(0, 1));
            Assert.Equal(0, defender.EnvironmentIndex);
            Assert.Equal(1, defender.RoomIndex);
        }

        [Fact]
        public void ATrapFiresOnARaiderSpendsAChargeAndRechargesOnTime()
        {
            Boot();
            BuyRooms(0, 3);
            GrantTrap("T000", 1);
            var trap = ManagerCollection.Get<TrapManager>().GetTrapByStringId("T000");
            ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup().AssignTrap(trap.Definition.ID, 0, 1);
            RunFor(0.5f);
            Assert.Equal(0, trap.EnvironmentIndex);
            Assert.Equal(1, trap.RoomIndex);
            int maxCharges = trap.MaxCharges;
            Assert.Equal(maxCharges, trap.Charges);

            ManagerCollection.Get<AuditManager>().StartAudit();
            var raid = ManagerCollection.Get<RaidManager>().GetCurrentRaid();
            var raiders = new List<Raider>(raid.RaidingParty.AliveRaiders);
            Assert.True(RunUntil(() => trap.Charges < maxCharges, 10), "the trap never fired");
            var firedAt = System.DateTime.UtcNow;
            Assert.Equal(trap.RechargeTimePerCharge, trap.CalculateRemainingSecondsToFullyRecharge(), 1.0);
            var target = raiders.Find(r => r.RoomIndex == 1);
            Assert.NotNull(target);
            int health = target.Health;
            trap.HandleAnimDealDamage();                         // the trap animation's damage event
            Assert.True(target.Health < health, "the trap's spell did not hurt the raider");

            Assert.True(RunUntil(() => !RaidManager.IsActive(ManagerCollection.Get<RaidManager>().GetCurrentRaid()), 15), "the raid did not end");
            int spent = maxCharges - trap.Charges;
            Assert.True(RunUntil(() => trap.Charges == maxCharges, trap.RechargeTimePerCharge * spent + 3), "the trap did not recharge");
            Assert.True((System.DateTime.UtcNow - firedAt).TotalSeconds >= trap.RechargeTimePerCharge * spent - 0.5, "the trap recharged early");
        }

        [Fact]
        public void ASpellCardUnlocksLevelsAndItsSpellHurtsTheDefenderItIsCastAt()
        {
            Boot();
            var card = ManagerCollection.Get<SpellCardManager>().GetSpellCardByStringId("SC000");
            GrantSpellCard("SC000", 1);
            Assert.True(card.IsOwned);
            GrantSpellCard("SC000", 4);
            Assert.True(card.CanLevelUp());
            card.LevelUp();                                      // the spell info screen's level-up button
            Assert.Equal(2, card.Level);

            var opponent = LoadOpponentDungeon("M002", 0, 0);
            int health = opponent.Health;
            card.CastSpell();                                    // the raid screen's card effect
            Assert.True(opponent.Health <= health - 12, "expected at least a level 2 fireball, lost " + (health - opponent.Health));
        }

        [Fact]
        public void APetUnlocksAndSpeedsUpGoldInItsLocationDuringARaid()
        {
            Boot();
            BuyRooms(0, 2);
            var generators = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(0);
            var room = generators.GetGenerator(1);
            double before = room.CalculateMultipliedOutputPerSecond(MultiplierTypes.All);

            GrantPet("PET000");
            RunFor(1);
            Assert.True(ManagerCollection.Get<PetManager>().IsPetOwned());
            ManagerCollection.Get<AuditManager>().StartAudit();
            RunFor(0.5f);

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
            float tapBefore = effects.GlobalTapDamageMultiplier(true);

            int cost = relics.NextArtifactCost;
            Assert.True(cost > 0);
            var relic = relics.PurchaseNewArtifact();           // the prestige screen's conjure button
            Assert.NotNull(relic);
            Assert.Equal(1, relic.Level);
            Assert.Equal(100 - cost, prestige.Value);
            float tapLevel1 = effects.GlobalTapDamageMultiplier(true);
            Assert.True(tapLevel1 > tapBefore);

            int upgrade = relic.NextUpgradeCost;
            Assert.True(relics.UpgradeArtifact(relic));          // the relic view's upgrade button
            Assert.Equal(2, relic.Level);
            Assert.Equal(100 - cost - upgrade, prestige.Value);
            Assert.True(effects.GlobalTapDamageMultiplier(true) > tapLevel1);

            Restart();
            Assert.Equal(2, ManagerCollection.Get<ArtifactManager>().GetArtifactByID(relic.Definition.ID).Level);
        }

        // ---- helpers ----

        static void BuyRooms(int location, int count)
        {
            var group = ManagerCollection.Get<CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(location);
            for (int i = 0; i < count; i++) group.GetGenerator(i).Purchase(1);
        }

        static void Grant(RewardContent content)
        {
            ManagerCollection.Get<RewardManager>().ApplyRewardContents(content, EconomyTracking.Context.Chest_Open);
        }

        static List<CharacterReward> One(string id, int duplicates)
        {
            return new List<CharacterReward> { new CharacterReward(id, RewardDefinition.RewardOrigin.Chest, duplicates) };
        }

        static void GrantDefender(string id, int duplicates) { Grant(new RewardContent(characters: One(id, duplicates))); }
        static void GrantTrap(string id, int duplicates) { Grant(new RewardContent(traps: One(id, duplicates))); }
        static void GrantSpellCard(string id, int duplicates) { Grant(new RewardContent(spells: One(id, duplicates))); }
        static void GrantPet(string id) { Grant(new RewardContent(pets: One(id, 1))); }

        /// <summary>Loads an opponent's dungeon as the PvP attack does with the opponent the server sends.</summary>
        static Defender LoadOpponentDungeon(string monster, int location, int room)
        {
            var state = new AppServer.UserState
            {
                dloc = location,
                level = 5,
                mon = new List<AppServer.Monster> { new AppServer.Monster { id = monster, lvl = 1, loc = location, rm = room } },
                rel = new List<AppServer.Relic>(),
                tra = new List<AppServer.Trap>(),
            };
            var setups = ManagerCollection.Get<DefenseSetupManager>();
            setups.ChangeActiveSetupType(DefenseSetupType.OpponentPvPDefense);
            ManagerCollection.Get<CharacterManager>().LoadRemoteDungeon(state);
            var setup = setups.GetDefenseSetup(DefenseSetupType.OpponentPvPDefense);
            setup.LoadRemoteDungeon(state);
            return setup.GetAssignedCharacter(location, room);
        }
    }
}
