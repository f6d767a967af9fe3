/*
 * Starts the whole game against a local test server, checks the loading screen while it loads,
 * checks that the managers are reachable once it is done, and checks that a stored value and the
 * session count carry over a restart. Both connection configs are pointed at the same server
 * before the App component is added, so the start uses them from its first step.
 */
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameRun
    {
        [Fact]
        public void TheGameStartsOverTheShippedDataBehindALoadingScreenWithEveryManagerReachableAndKeepsWhatItSaved()
        {
            var server = StartServer();
            MelriLor.Core.ConfigManager.Instance.GetConfig<MelriLor.PCubed.ConnectionConfig>().ServerURL = server.Url;
            MelriLor.Core.ConfigManager.Instance.GetConfig<AppServer.ConnectionConfig>().ServerURL = server.Url;
            new GameObject("App").AddComponent<App>();
            LoadingScreen loading = null;
            // Looks up a named child of the loading screen and reads its Text. It captures the
            // loading variable, so it only works once the condition on the next line has assigned
            // the screen.
            System.Func<string, string> shown = text => loading.transform.Find(text).GetComponent<Text>().text;
            // The assignment inside the condition keeps the found screen. Requiring the text to
            // end in "%" means the wait only ends once the screen shows its progress.
            Assert.True(RunUntil(() => (loading = Object.FindObjectOfType<LoadingScreen>()) != null && shown("m_text").EndsWith("%"), 30));
            Assert.False(App.HasInitialized);                                   // during the load: its percent, the version, the player's id
            Assert.StartsWith("v" + UnityEngine.Application.version + " (", shown("m_appVersionText"));
            Assert.True(App.LoadedPCubedID > 0);
            Assert.Equal("MelriLorPlus ID: " + App.LoadedPCubedID, shown("m_pCubeIDText"));
            Assert.True(RunUntil(() => App.HasInitialized, 30));
            RunFor(Frame);
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // checks that the screen was destroyed, not that the variable was cleared.
            Assert.True(loading == null);                                       // gone once the start is done
            Assert.Equal(MusicKey.Dungeon, Object.FindObjectOfType<MusicController>().CurrentTrackType);   // in the dungeon: its music plays

            Assert.Equal(App.LoadStep.Done, App.CurrentLoadStep);
            Assert.NotNull(ManagerCollection.Get<Profile>());
            Assert.NotNull(ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>());
            Assert.NotNull(ManagerCollection.Get<CharacterManager>());
            Assert.NotNull(ManagerCollection.Get<OnlineServiceManager>());
            Assert.NotNull(ManagerCollection.Get<SceneTransitionManager>());
            Assert.NotNull(App.Get<RaidManager>());
            Assert.Equal(1, App.Get<SessionTracking>().SessionCount);   // the analytics' session values
            // The marker is written after the first session is counted, so the restart must both
            // keep the stored value and count a second session.
            KeyValueStorage.SetValue("StartTests.Marker", 42);

            Restart();

            Assert.Equal(42, (int)KeyValueStorage.GetValue("StartTests.Marker", 0));
            Assert.Equal(2, App.Get<SessionTracking>().SessionCount);
        }
    }
}
