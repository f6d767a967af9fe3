using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's popups and screens, each job played through the handler its button calls.</summary>
    public class PopupJobsTests : GameRun
    {
        static SceneTransitionManager Scenes { get { return App.Get<SceneTransitionManager>(); } }

        static T Find<T>(string name) where T : Component
        {
            return Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);
        }

        static void Grant(RewardContent content)
        {
            ManagerCollection.Get<RewardManager>().ApplyRewardContents(content, EconomyTracking.Context.Chest_Open);
        }

        static List<CharacterReward> One(string id, int duplicates)
        {
            return new List<CharacterReward> { new CharacterReward(id, RewardDefinition.RewardOrigin.Chest, duplicates) };
        }

        [Fact]
        public void TheRoomsPickerPlacesADefenderAndATrapOneOfEachPerRoom()
        {
            Boot();
            SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(1000, EconomyTracking.Context.Debug);
            Find<RoomUIUnpurchasedState>("Unpurchased(Clone)").OnBuyButton();
            RunFor(0.2f);
            Grant(new RewardContent(characters: One("M000", 1).Concat(One("M001", 1)).ToList(), traps: One("T000", 1).Concat(One("T001", 1)).ToList()));
            var setup = App.Get<DefenseSetupManager>().GetCurrentDefenseSetup();

            Find<RoomUIPurchasedState>("Purchased(Clone)").StartDefenderSelection();
            RunFor(0.3f);
            Assert.NotNull(Scenes.GetCurrentPopup<DefenderSelection>());
            var items = Object.FindObjectsOfType<DefenderSelectItem>().Where(i => i.name == "m_staffTemplate(Clone)").ToList();
            Assert.Equal(2, items.Count);
            items[0].Select();
            RunFor(0.3f);
            Assert.NotNull(Scenes.GetCurrentPopup<CollectableInfoPopup>());
            Find<MonsterInfo>("MonsterInfo")._SelectPressed();
            RunFor(0.3f);
            var picker = Scenes.GetCurrentPopup<DefenderSelection>();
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
            var placed = App.Get<TrapManager>().Traps.Where(t => t.EnvironmentIndex == 0 && t.RoomIndex == 0).ToList();
            Assert.Single(placed);                                             // one trap a room: the second replaced the first
            Assert.Equal(2, App.Get<TrapManager>().Traps.Count(t => t.IsOwned));

            picker._Close();
            RunFor(0.3f);
            Assert.False(Scenes.IsPopupVisible);
            Assert.Same(second, setup.GetAssignedCharacter(0, 0));
        }
    }
}
