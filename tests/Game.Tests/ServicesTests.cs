/*
 * Runs the game against a local test server and checks the services that cross a boundary: inbox
 * gifts fetched from the server, notifications handed to the phone, cloud save conflicts and
 * currency tracking. Calls into the phone's Java notification side show up as log messages; OnLog
 * keeps them and Scheduled rebuilds the phone's queue from them. NewProcess imitates a fresh
 * process: it quits, closes storage, resets the frame loop and clears static singletons and caches
 * through reflection, then boots again. The constructor clears the same statics, so each test
 * starts as a new process would. Call and reflection reach handlers by name, the same way outside
 * senders do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MelriLor.CloudSave;
using MelriLor.Notifications;
using MelriLor.PCubed;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The inbox, notifications, cloud save and analytics jobs.</summary>
    public class ServicesTests : GameRun
    {
        /// <summary>
        /// Static and instance non-public members: used for private static fields, and combined
        /// with Public to find handler methods in Call.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>
        /// Kept for the whole test and never cleared; Scheduled looks for the last cancel-all
        /// instead, so earlier calls drop out.
        /// </summary>
        readonly List<string> m_deviceCalls = new List<string>();

        public ServicesTests()
        {
            // Statics outlive a test inside one process, so they are cleared before this test's
            // log handler is attached.
            ForgetProcessStatics();
            // logMessageReceived is a static event, so Dispose must remove the handler, or later
            // tests' logs would keep filling this instance's list.
            UnityEngine.Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            UnityEngine.Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        void OnLog(string message, string stack, LogType type)
        {
            // Only calls on the local notifications class are kept; everything else in the log is
            // ignored.
            if (message.StartsWith("AndroidJava: com.melrilor.notifications.LocalNotifications.")) m_deviceCalls.Add(message);
        }

        static InboxManager Inbox { get { return App.Get<InboxManager>(); } }
        static OnlineServiceManager Online { get { return App.Get<OnlineServiceManager>(); } }
        /// <summary>
        /// The profile is resolved on every read, so after NewProcess this reads the new profile's
        /// wallet.
        /// </summary>
        static Wallet Gems { get { return SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency); } }

        static bool Owned(string characterId)
        {
            return App.Get<CharacterManager>().GetCollectableById(characterId).IsOwned;
        }

        /// <summary>Signed in to both servers and the refresh that follows has ended.</summary>
        static bool Settled()
        {
            // Waiting until nothing is refreshing means later assertions do not race a refresh
            // that could still add or remove inbox messages.
            return App.Get<PCubedManager>().UserService.IsCurrentUserAuthenticated && Online.IsDedicatedServerConnected()
                && !Online.Refresher.IsRefreshing && !Inbox.IsRefreshing;
        }

        /// <summary>Listed on the inbox tab.</summary>
        static IInboxMessage Shown(string guid)
        {
            // The shown list leaves out claimed messages, which stay in AllMessages, so null here
            // means a message was claimed or never arrived.
            return Inbox.GetInboxMessages().FirstOrDefault(m => m.GUID == guid);
        }

        static string AddGift(Server.GameServer server, long userId, string chestId, int gems)
        {
            // Returns the GUID the server gives the new message. The dictionary is the message
            // payload: gems under PremiumCurrency and the chest under ChestId.
            return server.AddMessage(userId, (int)InboxMessageType.GlobalGift, new Dictionary<string, object>
            {
                { "title", "A gift" }, { "text", "From the team" }, { "PremiumCurrency", gems }, { "ChestId", chestId },
            });
        }

        /// <summary>Refreshes as a login does and runs until the message is shown.</summary>
        static void RefreshUntilShown(string guid)
        {
            Online.RefreshServicesImmediately();
            // RunUntil returns false at the 10 timeout, so a message that never arrives fails here
            // with this text.
            Assert.True(RunUntil(() => Shown(guid) != null, 10), "the message was not fetched");
            // It then waits for the refresh to finish, so the next step does not overlap it.
            RunUntil(Settled, 10);
        }

        /// <summary>Invokes a handler on a named object's component, as the host's `call` line does.</summary>
        static void Call(string objectName, string componentName, string methodName, params object[] args)
        {
            var target = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .First(c => c.gameObject.name == objectName && c.GetType().Name == componentName);
            // The method is found by name alone, and Invoke passes args as given, so their number
            // and types must match the handler's parameters.
            target.GetType().GetMethod(methodName, Private | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>The push token arrives as the OS plugin sends it to the component's object.</summary>
        static void DeviceRegistersForPush()
        {
            // The token string is arbitrary. Until this runs, leaving the game schedules nothing,
            // as the test at the end of the notification pair checks.
            Call("PushNotificationsComponent", "PushNotificationsComponent", "OnPushNotificationsDeviceRegistered", "push-token");
        }

        /// <summary>
        /// What the phone's scheduler holds: the notifications handed to its Java side since it was
        /// last told to cancel them all (id, the time in ms since 1970, the notification as JSON).
        /// </summary>
        List<(int Identifier, DateTime ScheduledTime, string Title)> Scheduled()
        {
            // FindLastIndex gives -1 when there was no cancel, so Skip(0) then keeps every call.
            int cleared = m_deviceCalls.FindLastIndex(call => call.Contains(".CancelAllNotifications("));
            return m_deviceCalls.Skip(cleared + 1)
                .Select(call => Regex.Match(call, @"\.ScheduleNotification\((\d+), -?\d+, (\d+), (.*)\)$"))
                .Where(match => match.Success)
                .Select(match => (int.Parse(match.Groups[1].Value),
                    DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(match.Groups[2].Value)).LocalDateTime,
                    (string)Newtonsoft.Json.Linq.JObject.Parse(match.Groups[3].Value)["title"]))
                .ToList();
        }

        /// <summary>The game's process-wide singletons and caches start empty in a new process.</summary>
        static void ForgetProcessStatics()
        {
            // The type is looked up by its full name in the game's assembly; nulling s_instance
            // makes the next use build a new singleton.
            typeof(App).Assembly.GetType("MelriLor.Notifications.PushNotifications").GetField("s_instance", Private).SetValue(null, null);
            typeof(LocalNotifications).GetField("s_instance", Private).SetValue(null, null);
            // Every static field starting m_cached is taken to be a dictionary. Emptying them
            // makes later reads go back to storage, which is how the tracking test proves the
            // counts were saved.
            foreach (var field in typeof(TrackingStorage).GetFields(Private).Where(f => f.Name.StartsWith("m_cached")))
            {
                ((System.Collections.IDictionary)field.GetValue(null)).Clear();
            }
        }

        /// <summary>Quits, and starts the game again in a new process over the same save folder (on another phone: over the cloud's saved games only).</summary>
        void NewProcess(string serverUrl = null, bool newDevice = false, bool waitForTheStart = true)
        {
            // Quitting comes first, while storage is still open, and CloseStorage then releases
            // the files before any are deleted.
            UnityEngine.Application.Quit();
            CloseStorage();
            if (newDevice)
            {
                // Another phone: only what the cloud keeps (the saved games) is there.
                foreach (var file in Directory.GetFiles(SaveFolder)) File.Delete(file);
            }
            FrameLoop.Reset();
            ForgetProcessStatics();
            // Without waiting, only the App object is made, so a start held by the conflict popup
            // can be finished by Choose.
            if (waitForTheStart) Boot(serverUrl);
            else new GameObject("App").AddComponent<App>();
        }

        /// <summary>The first room's buy button, with the gold it needs.</summary>
        static void BuyRooms(int times)
        {
            var room = App.Get<Clicker.Core.CurrencyGeneratorManager>().GetCurrencyGeneratorGroup(0).GetGenerator(0);
            for (int i = 0; i < times; i++)
            {
                // A billion gold before each buy means Multibuy never lacks funds; the tests count
                // one room upgrade per pass.
                SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Add(1e9, EconomyTracking.Context.Debug);
                room.Multibuy();
            }
        }

        static int RoomUpgrades()
        {
            return (int)App.Get<LifetimeStats>().LifetimeRoomUpgrades;
        }

        /// <summary>The app goes to the background and comes back.</summary>
        static void PauseAndResume()
        {
            FrameLoop.SendApplicationPause(true);
            // Pause and resume in the same frame: pausing schedules notifications, and coming back
            // writes the cloud save and cancels them.
            FrameLoop.SendApplicationPause(false);
            RunFor(0.1f);
        }

        /// <summary>On the conflict screen shown at the start, the copy picked and confirmed; the start then goes on.</summary>
        static void Choose(bool cloudCopy)
        {
            var scenes = App.Get<SceneTransitionManager>();
            Assert.True(RunUntil(() => scenes.GetCurrentPopup<CloudConflictPopup>() != null, 10), "no conflict offered");
            // The popup appears before App.HasInitialized: the start waits on the player's choice.
            Assert.False(App.HasInitialized);
            var popup = scenes.GetCurrentPopup<CloudConflictPopup>();
            if (cloudCopy) popup.SelectCloudSave(); else popup.SelectLocalSave();
            popup.ConfirmSelection();
            Assert.True(RunUntil(() => App.HasInitialized, 30), "the start did not go on");
            RunFor(1);
            // No popup left after another second means it was closed and not built again when the
            // start went on.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<CloudConflictPopup>());   // the conflict screen is gone, not built again
        }

        static double Counted(Currency currency, TrackingStorage.CurrencyChange change)
        {
            // The key is built from the currency and the kind of change, so gains and spends are
            // counted apart.
            return TrackingStorage.GetDouble(TrackingStorage.GetOverallCurrencyKey(currency, change));
        }

        [Fact]
        public void AGiftFromTheServerIsShownClaimedOnceAndPaysItsGemsAndChest()
        {
            var server = StartServer();
            Boot(server.Url);
            Assert.True(RunUntil(Settled, 10), "not signed in");
            string guid = AddGift(server, 0, "CH_KEY", 25);
            RefreshUntilShown(guid);
            // The gem balance before the claim, so the payout is checked as a difference.
            double gems = Gems.Value;
            Assert.False(Owned("M002"));

            // The gift's own row on the settings' inbox tab: its collect button.
            Call("m_topbar", "TopBar", "OnSettingsClicked");
            RunFor(1);
            Call("SettingsPopup", "SettingsPopup", "ShowTab", 1);
            UnityEngine.Object.FindObjectsOfType<InboxItem>()
                .First(row => row.transform.Find("m_nameText").GetComponent<UnityEngine.UI.Text>().text == "A gift").OnCollectButtonPressed();
            RunFor(1);

            Assert.Equal(gems + 25, Gems.Value);
            // The test expects the CH_KEY chest to make M002 owned.
            Assert.True(Owned("M002"));
            Assert.Null(Shown(guid));
            // A second claim returns false and pays nothing; the message is still in AllMessages,
            // only no longer listed.
            Assert.False(Inbox.ClaimMessage(Inbox.AllMessages.First(m => m.GUID == guid)));
            Assert.Equal(gems + 25, Gems.Value);

            NewProcess(server.Url);
            Assert.True(RunUntil(Settled, 10), "not signed in after the restart");
            // A fresh gift with chest "0" and 1 gem marks the end of a refresh after the restart.
            // Only then is the old gift checked, to show its claim was kept server-side or
            // locally.
            RefreshUntilShown(AddGift(server, 0, "0", 1));
            Assert.Null(Shown(guid));
            Assert.Equal(gems + 25, Gems.Value);
            Assert.True(Owned("M002"));
        }

        [Fact]
        public void ClientOnlyGiftsStayBesideTheServersAcrossRefreshesAndRestartsAndAGiftWithAnUnknownChestPaysNothing()
        {
            var server = StartServer();
            Boot(server.Url);
            Assert.True(RunUntil(Settled, 10), "not signed in");
            long user = App.Get<PCubedManager>().UserService.CurrentUser.PCubedID;

            // Opening player raids (as the tutorial does) gives the client-only key chest gift.
            App.Get<GameAreaManager>().UnlockArea(GameAreas.PvPRaids);
            // Listed at once without any refresh, so this gift comes from the client, not the
            // server.
            Assert.NotNull(Shown("CM_PVP_GIFT"));
            string broken = AddGift(server, user, "CH_NONE", 10);
            RefreshUntilShown(broken);
            // A server refresh must not drop the client-only gift.
            Assert.NotNull(Shown("CM_PVP_GIFT"));

            double gems = Gems.Value;
            Inbox.ClaimMessage(Shown(broken));
            RunFor(1);
            // A gift naming an unknown chest pays nothing, not even its gems, and stays listed.
            Assert.Equal(gems, Gems.Value);
            Assert.NotNull(Shown(broken));

            NewProcess();
            Assert.NotNull(Shown(broken));
            Assert.NotNull(Shown("CM_PVP_GIFT"));
            // The count of 1 shows a restart does not add the client-only gift a second time.
            Assert.Equal(1, Inbox.AllMessages.Count(m => m.GUID == "CM_PVP_GIFT"));

            Inbox.ClaimMessage(Shown("CM_PVP_GIFT"));
            RunFor(1);
            Assert.True(Owned("M002"));
            NewProcess();
            // Once claimed, the client-only gift stays gone after a restart, and its chest is
            // kept.
            Assert.Null(Shown("CM_PVP_GIFT"));
            Assert.True(Owned("M002"));
        }

        [Fact]
        public void ClaimingAllSkipsAGiftThatCannotBeClaimedAndPaysTheNext()
        {
            var server = StartServer();
            Boot(server.Url);
            Assert.True(RunUntil(Settled, 10), "not signed in");
            long user = App.Get<PCubedManager>().UserService.CurrentUser.PCubedID;
            string broken = AddGift(server, user, "CH_NONE", 10);
            string good = AddGift(server, user, "0", 25);
            RefreshUntilShown(good);
            Assert.NotNull(Shown(broken));
            double gems = Gems.Value;

            // The broken gift is first in the inbox; the good one must still be paid, so claiming
            // all goes on past a failed claim.
            Inbox.ClaimAllRewardMessages();
            RunFor(1);

            Assert.NotNull(Shown(broken));
            Assert.Null(Shown(good));
            Assert.Equal(gems + 25, Gems.Value);
        }

        [Fact]
        public void LeavingTheGameSchedulesTheExpectedNotificationsOnThePhoneAndComingBackClearsThem()
        {
            Boot();
            DeviceRegistersForPush();
            // Taken just before the pause, so the scheduled times can be compared with offsets
            // measured from here.
            DateTime left = DateTime.Now;
            double chestSeconds = App.Get<FreeChestManager>().SecondsRemaining;
            // A chest still counting down is needed for the chest reminder to be scheduled.
            Assert.True(chestSeconds > 0);

            FrameLoop.SendApplicationPause(true);

            var scheduled = Scheduled().OrderBy(n => n.Identifier).ToList();
            // Ids 1, 3 and 10: the chest reminder due when the countdown ends (within 5 s), one at
            // seven o'clock within the next day, and one three days on (within 0.01 day, about 14
            // minutes).
            Assert.Equal(new[] { 1, 3, 10 }, scheduled.Select(n => n.Identifier));
            Assert.Equal("Free chest!", scheduled[0].Title);
            Assert.InRange((scheduled[0].ScheduledTime - left).TotalSeconds, chestSeconds - 5, chestSeconds + 5);
            Assert.Equal(7, scheduled[1].ScheduledTime.Hour);
            Assert.InRange((scheduled[1].ScheduledTime - left).TotalHours, 0, 24);
            Assert.Equal("Your dungeon misses you", scheduled[2].Title);
            Assert.InRange((scheduled[2].ScheduledTime - left).TotalDays, 2.99, 3.01);

            FrameLoop.SendApplicationPause(false);

            // Coming back sends a cancel-all, after which nothing has been scheduled.
            Assert.Empty(Scheduled());
        }

        [Fact]
        public void NothingIsScheduledBeforeTheDeviceRegistersNorForAChestAlreadyWaiting()
        {
            Boot();
            FrameLoop.SendApplicationPause(true);
            // Before the push registration, a pause hands nothing to the phone.
            Assert.Empty(Scheduled());
            FrameLoop.SendApplicationPause(false);

            DeviceRegistersForPush();
            App.Get<FreeChestManager>().SetChestAvailable();
            FrameLoop.SendApplicationPause(true);
            // The chest is already available, so no chest reminder (id 1) is scheduled.
            Assert.Equal(new[] { 3, 10 }, Scheduled().Select(n => n.Identifier).OrderBy(id => id));
            // Leaving twice replaces the reminders rather than adding more.
            FrameLoop.SendApplicationPause(true);
            // Scheduled only counts calls after the last cancel, so 2 means the second pause
            // cancelled everything before scheduling again.
            Assert.Equal(2, Scheduled().Count);
        }

        [Fact]
        public void CloudSaveIsWrittenWhenTheGameComesBackAndACloudCopyAheadIsOfferedOnTheNextStartWithTheChoiceApplied()
        {
            Boot();
            BuyRooms(3);
            var saved = new FileInfo(Path.Combine(SaveFolder, "SavedGames", "profile.save"));
            // At the start the cloud copy file exists but is empty.
            Assert.Equal(0, saved.Length);
            PauseAndResume();
            saved.Refresh();
            // The file is written when the game comes back.
            Assert.True(saved.Length > 0);

            // The same phone: the cloud copy is not ahead of its own, so the start offers nothing.
            NewProcess();
            Assert.Null(DKCCloudSaveHelper.Instance.CurrentConflict);

            // Another phone starts a fresh game: the cloud copy is offered, and picking it loads it.
            NewProcess(newDevice: true, waitForTheStart: false);
            Choose(cloudCopy: true);
            // The three rooms bought before the save are the cloud copy's, loaded in place of the
            // fresh game.
            Assert.Equal(3, RoomUpgrades());
            Assert.False(CloudSaveManager.Platform.IsResolvingConflict);
        }

        [Fact]
        public void KeepingTheDevicesCopyInAConflictReplacesTheCloudOne()
        {
            Boot();
            BuyRooms(2);
            PauseAndResume();

            NewProcess(newDevice: true, waitForTheStart: false);
            Choose(cloudCopy: false);
            // The fresh game kept on the new device has no upgrades.
            Assert.Equal(0, RoomUpgrades());

            // The cloud now holds this phone's copy, so the next start offers nothing.
            NewProcess();
            Assert.Null(DKCCloudSaveHelper.Instance.CurrentConflict);
            // The cloud copy now matches, so the device's empty game loads with no conflict.
            Assert.Equal(0, RoomUpgrades());
        }

        [Fact]
        public void ACurrencyGainIsCountedInTrackingStorageAndTheCountSurvivesARestart()
        {
            Boot();
            // The starting gain total, since booting may already have counted gems.
            double gained = Counted(Currency.PremiumCurrency, TrackingStorage.CurrencyChange.Gain);

            Gems.Add(25, EconomyTracking.Context.Inbox);
            Gems.Add(15, EconomyTracking.Context.Missions);
            // Spend returns true only when the wallet can cover the amount.
            Assert.True(Gems.Spend(10, EconomyTracking.Context.Collection_Chest_Purchase));

            // 25 plus 15 gained is 40 over the starting total. Spends are expected to start from
            // zero.
            Assert.Equal(gained + 40, Counted(Currency.PremiumCurrency, TrackingStorage.CurrencyChange.Gain));
            Assert.Equal(10, Counted(Currency.PremiumCurrency, TrackingStorage.CurrencyChange.Spend));

            // NewProcess empties the m_cached dictionaries, so the counts below are read back from
            // storage.
            NewProcess();

            Assert.Equal(gained + 40, Counted(Currency.PremiumCurrency, TrackingStorage.CurrencyChange.Gain));
            Assert.Equal(10, Counted(Currency.PremiumCurrency, TrackingStorage.CurrencyChange.Spend));
        }
    }
}
