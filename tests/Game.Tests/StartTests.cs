using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameRun
    {
        [Fact]
        public void TheGameStartsOverTheShippedDataWithEveryManagerReachableAndKeepsWhatItSaved()
        {
            Boot();

            Assert.Equal(App.LoadStep.Done, App.CurrentLoadStep);
            Assert.NotNull(ManagerCollection.Get<Profile>());
            Assert.NotNull(ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>());
            Assert.NotNull(ManagerCollection.Get<CharacterManager>());
            Assert.NotNull(ManagerCollection.Get<OnlineServiceManager>());
            Assert.NotNull(ManagerCollection.Get<SceneTransitionManager>());
            Assert.NotNull(App.Get<RaidManager>());
            Assert.Equal(1, App.Get<SessionTracking>().SessionCount);   // the analytics' session values
            KeyValueStorage.SetValue("StartTests.Marker", 42);

            Restart();

            Assert.Equal(42, (int)KeyValueStorage.GetValue("StartTests.Marker", 0));
            Assert.Equal(2, App.Get<SessionTracking>().SessionCount);
        }
    }
}
