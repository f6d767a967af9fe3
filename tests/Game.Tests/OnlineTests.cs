/*
 * Starts the game against a local game server opened for each test and checks what it does online.
 * The checks cover anonymous sign-in to PCubed and to the app server, the saved token, time sync,
 * how the refresher is spaced, a new login after a session expires, and a server that starts late.
 * SignedIn and Settled are polled through RunUntil while frames run. Most tests end by waiting for
 * Settled, so the refresh that follows a sign-in finishes before the run is torn down. Call
 * reaches a component's handler by reflection in the same way that a line of the host would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using Xunit;

namespace Game.Tests
{
    public class OnlineTests : GameRun
    {
        /// <summary>
        /// Set only by the test whose server starts after the game boots. Dispose stops it.
        /// </summary>
        Server.GameServer m_lateServer;

        static OnlineServiceManager Online { get { return App.Get<OnlineServiceManager>(); } }
        static PCubedManager PCubed { get { return App.Get<PCubedManager>(); } }

        /// <summary>Signed in to PCubed (a session) and to the app server.</summary>
        static bool SignedIn()
        {
            // Both connections are required: a PCubed session alone does not count as signed in.
            return PCubed.UserService.IsCurrentUserAuthenticated && Online.IsDedicatedServerConnected();
        }

        /// <summary>Signed in, and the refresh that follows the sign-in has run.</summary>
        static bool Settled()
        {
            // Also waits for the service refresher and the inbox to stop refreshing.
            return SignedIn() && !Online.Refresher.IsRefreshing && !App.Get<InboxManager>().IsRefreshing;
        }

        static string SavedToken()
        {
            DictionaryValue saved;
            // Returns the token of the saved PCubedUser entry, or null when nothing has been saved
            // yet, as in a fresh store.
            return KeyValueStorage.TryGetKeyValue("PCubedUser", out saved) ? (string)saved["token"] : null;
        }

        static string AddSupportMessage(Server.GameServer server, long userId, string title)
        {
            // Adds a customer-support message to the user's inbox on the server and returns the
            // GUID the server gives it.
            return server.AddMessage(userId, (int)InboxMessageType.CustomerSupport,
                new Dictionary<string, object> { { "title", title }, { "text", "Hello" } });
        }

        static bool InInbox(string guid)
        {
            // Polled to see whether a refresh has brought the server's message into the game's
            // inbox.
            return App.Get<InboxManager>().AllMessages.Any(m => m.GUID == guid);
        }

        public override void Dispose()
        {
            // The base run is disposed first, and only then is the late server stopped.
            base.Dispose();
            if (m_lateServer != null) m_lateServer.Stop();
        }

        [Fact]
        public void AFreshStoreCreatesAnAnonymousUserSignsInToBothServersSyncsTimeAndTheNextStartSignsInWithTheSavedUserEvenOnARestartedServer()
        {
            string state = System.IO.Path.Combine(SaveFolder, "server-state.json");
            var server = StartServer(state);
            // A fixed server clock, so that the time computed after the sync can be checked
            // against it.
            long serverTime = new DateTimeOffset(2031, 3, 1, 12, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
            server.SetTime(serverTime);
            // A fresh store holds no token before the first boot.
            Assert.Null(SavedToken());

            Boot(server.Url);
            Assert.True(RunUntil(SignedIn, 10), "not signed in");

            User user = PCubed.UserService.CurrentUser;
            Assert.True(user.IsAnonymous);
            Assert.True(user.PCubedID > 0);
            Assert.Equal(user.PCubedID, App.Get<ServerManager>().UserService.User.PCubedID);
            Assert.Equal(user.PrimaryAuthService.Token, SavedToken());
            Assert.Equal(user.PCubedID, App.LoadedPCubedID);
            var time = Online.GetPCubedService<TimeService>();
            Assert.Equal(TimeService.Reliability.TimeReliable, time.ServerTimeReliability);
            // Allows up to a minute of drift between the set server time and the computed time.
            Assert.InRange(time.ComputedCurrentServerTimeRaw, serverTime, serverTime + 60);
            Assert.True(PCubed.RemoteConfigService.ConfigLoadedFromServer);
            string session = user.SessionID;
            RunUntil(Settled, 10);

            Restart(server.Url);
            Assert.True(RunUntil(SignedIn, 10), "not signed in after the restart");

            User again = PCubed.UserService.CurrentUser;
            Assert.Equal(user.PCubedID, again.PCubedID);
            Assert.Equal(user.PrimaryAuthService.Token, again.PrimaryAuthService.Token);
            // The same user and token sign in again, but each start gets a new session.
            Assert.NotEqual(session, again.SessionID);
            Assert.Equal(user.PCubedID, App.Get<ServerManager>().UserService.User.PCubedID);
            RunUntil(Settled, 10);

            // The stand-in restarted over its state file, as its start line does each time.
            server.Stop();
            // Restarted over the same state file, so the saved token is still accepted.
            server = StartServer(state);
            Restart(server.Url);
            Assert.True(RunUntil(SignedIn, 10), "not signed in on the restarted server");
            Assert.Equal(user.PrimaryAuthService.Token, PCubed.UserService.CurrentUser.PrimaryAuthService.Token);
            RunUntil(Settled, 10);
        }

        [Fact]
        public void TheRefresherRefreshesAgainOnInputOnlyOnceItsDelayHasPassed()
        {
            var server = StartServer();
            Boot(server.Url);
            Assert.True(RunUntil(Settled, 10), "the first refresh did not end");
            // A scene that sets a one-second delay; a full pass (as after a login) starts it.
            var refresher = Online.Refresher;
            // Sets the refresher's delay field directly to one second.
            refresher.m_secsBetweenServicesRefresh = 1;
            Online.RefreshServicesImmediately();
            Assert.True(RunUntil(Settled, 10), "the pass did not end");
            // A full pass applies the delay that was set.
            Assert.Equal(TimeSpan.FromSeconds(1), refresher.RefreshDelay);
            string guid = AddSupportMessage(server, PCubed.UserService.CurrentUser.PCubedID, "Later");

            // Input arriving inside the delay starts no refresh.
            Call("Online", "OnlineServiceRefresher", "HandleInput");
            Assert.False(refresher.IsRefreshing);
            // Simulated frames alone do not bring the message in; only after a real 1.1-second
            // sleep does input start a refresh.
            RunFor(1);
            Assert.False(InInbox(guid));

            System.Threading.Thread.Sleep(1100);
            Call("Online", "OnlineServiceRefresher", "HandleInput");
            Assert.True(refresher.IsRefreshing);
            Assert.True(RunUntil(() => InInbox(guid), 10), "the second refresh did not fetch the inbox");
        }

        [Fact]
        public void AnExpiredSessionAnsweredByTheServerLeadsToANewLoginAndTheCallGoesThrough()
        {
            var server = StartServer();
            Boot(server.Url);
            Assert.True(RunUntil(Settled, 10), "the first refresh did not end");
            User user = PCubed.UserService.CurrentUser;
            string session = user.SessionID;
            string guid = AddSupportMessage(server, user.PCubedID, "After expiry");

            // Makes the server reject existing sessions, so the next call hits an expired session.
            server.ExpireSessions();
            Online.RefreshServicesImmediately();

            // Up to 20 seconds, to cover the rejected call, the new login and the retried call.
            Assert.True(RunUntil(() => InInbox(guid), 20), "the inbox call did not go through after the new login");
            User again = PCubed.UserService.CurrentUser;
            Assert.Equal(user.PCubedID, again.PCubedID);
            Assert.NotEqual(session, again.SessionID);
            RunUntil(Settled, 10);
        }

        [Fact]
        public void WithTheServerDownTheGameStartsOfflineAndSignsInWhenTheServerComesUp()
        {
            // A free port with nothing listening yet, so the boot finds no server.
            int port = Server.GameServer.FreePort();
            string url = "http://127.0.0.1:" + port;

            Boot(url);
            Assert.False(Online.IsPCubedConnected());
            Assert.False(Online.IsDedicatedServerConnected());
            // No token is saved, because no sign-in has succeeded.
            Assert.Null(SavedToken());

            m_lateServer = new Server.GameServer();
            // The server comes up on the same port after the game is already running.
            m_lateServer.Start(port);

            Assert.True(RunUntil(SignedIn, 20), "not signed in once the server came up");
            Assert.NotNull(SavedToken());
            Assert.Equal(TimeService.Reliability.TimeReliable, Online.GetPCubedService<TimeService>().ServerTimeReliability);
            RunUntil(Settled, 10);
        }

        /// <summary>Invokes a handler on a named object's component, as the host's `call` line does.</summary>
        static void Call(string objectName, string componentName, string methodName)
        {
            var target = UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>()
                .First(c => c.gameObject.name == objectName && c.GetType().Name == componentName);
            // First throws if no such component exists. The binding flags reach private handlers
            // too, and Invoke with null arguments means the method must take no parameters.
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
        }
    }
}
