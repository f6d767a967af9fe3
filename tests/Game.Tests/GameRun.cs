using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>The game started as the host starts it, over the shipped data and a fresh save folder.</summary>
    public abstract class GameRun : Fresh
    {
        protected const float Frame = 1f / 30f;

        Server.GameServer m_server;

        /// <summary>The back-end stand-in on a free loopback port (in memory, or over a state file), stopped with the test.</summary>
        protected Server.GameServer StartServer(string statePath = null)
        {
            m_server = new Server.GameServer(statePath);
            m_server.Start();
            return m_server;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (m_server != null) m_server.Stop();
        }

        /// <summary>Puts App on a GameObject and runs frames until the start is done.</summary>
        protected App Boot(string serverUrl = null)
        {
            if (serverUrl != null)
            {
                var configs = MelriLor.Core.ConfigManager.Instance;
                configs.GetConfig<MelriLor.PCubed.ConnectionConfig>().ServerURL = serverUrl;
                configs.GetConfig<AppServer.ConnectionConfig>().ServerURL = serverUrl;
            }
            var app = new GameObject("App").AddComponent<App>();
            RunUntil(() => App.HasInitialized, 30);
            Assert(App.HasInitialized, "the start did not reach Done");
            return app;
        }

        /// <summary>
        /// Starts over the save of a player who has finished the tutorial (each one saved as done, as the
        /// tutorial saves it): the back key works as it does outside the tutorial.
        /// </summary>
        protected App BootAfterTheTutorial(string serverUrl = null)
        {
            foreach (var tutorial in Resources.Load<TutorialDataSO>("Data/TutorialData").AllTutorials)
            {
                MelriLor.Core.Storage.KeyValueStorage.SetValue("NUF." + tutorial.TutorialID, true);
            }
            MelriLor.Core.Storage.KeyValueStorage.Flush();
            CloseStorage();
            return Boot(serverUrl);
        }

        /// <summary>Quits as the player would, then starts a fresh engine over the same save folder.</summary>
        protected App Restart(string serverUrl = null)
        {
            UnityEngine.Application.Quit();
            CloseStorage();
            FrameLoop.Reset();
            ForgetTutorialListeners();
            return Boot(serverUrl);
        }

        /// <summary>Quits as the player would, then starts again as if an hour had passed since the game last saved.</summary>
        protected App RestartAnHourLater()
        {
            UnityEngine.Application.Quit();
            CloseStorage();
            DateTime saved;
            Assert(MelriLor.Core.Storage.KeyValueStorage.TryGetValue("LastSaveTime", out saved), "the game saved no time");
            MelriLor.Core.Storage.KeyValueStorage.SetValue("LastSaveTime", saved.AddHours(-1));
            MelriLor.Core.Storage.KeyValueStorage.Flush();
            CloseStorage();
            FrameLoop.Reset();
            return Boot();
        }

        /// <summary>Runs frames until the condition holds or the real time runs out (replies from a server take real time).</summary>
        protected static bool RunUntil(Func<bool> condition, double seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                FrameLoop.Step(Frame);
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Runs frames until the AI raid under way is over: it ends with its summary, and the player's
        /// OK on the summary (pressed once the summary shows) hands out the raid's chest and ends it.
        /// </summary>
        protected static bool RunUntilTheRaidEnds(double seconds)
        {
            var raids = ManagerCollection.Get<RaidManager>();
            var scenes = ManagerCollection.Get<SceneTransitionManager>();
            RaidSummaryScreen shown = null;
            return RunUntil(() =>
            {
                var summary = scenes.GetCurrentPopup<RaidSummaryScreen>();
                if (summary != null && summary == shown && summary.IsOpen) summary.OkayButtonPressed();
                shown = summary;
                TapThroughTheChest();
                return !RaidManager.IsActive(raids.GetCurrentRaid());
            }, seconds);
        }

        /// <summary>
        /// On the chest screen, taps the chest once it has landed and the continue button once the rewards show.
        /// </summary>
        protected static void TapThroughTheChest()
        {
            var screen = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<ChestOpenScreen>();
            if (screen == null || !screen.IsOpen) return;
            screen._ChestPressed();
            if (screen.transform.Find("m_continueButton").gameObject.activeSelf) screen._Close();
        }

        /// <summary>Runs frames, tapping through each chest screen that opens, until the condition holds.</summary>
        protected static bool RunOpeningChests(Func<bool> condition, double seconds)
        {
            return RunUntil(() => { TapThroughTheChest(); return condition(); }, seconds);
        }

        protected static void RunFor(float seconds)
        {
            for (float t = 0; t < seconds; t += Frame) FrameLoop.Step(Frame);
        }

        static void Assert(bool condition, string message)
        {
            if (!condition) throw new Xunit.Sdk.XunitException(message);
        }
    }
}
