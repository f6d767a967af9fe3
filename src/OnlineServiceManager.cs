/*
 * Coordinates the game's two online back ends, a PCubedManager and an app ServerManager, both
 * found among this object's children. Initialise wires them together, sets up the remote config,
 * raid and refresh helpers, and subscribes to PCubed readiness and network changes; Shutdown
 * undoes those subscriptions. ConnectToPCubed starts the connection. When PCubed reports ready,
 * PCubedStateChanged sets the online state, runs LogInCoroutine (PCubed login, then app-server
 * login and an immediate refresh), notifies listeners and synchronises time. Other members pass
 * chest, raid and dungeon requests on to the app server or the refresher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AppServer;

using MelriLor.Core;

using MelriLor.Core.Storage;

using MelriLor.PCubed;
using PCubed = MelriLor.PCubed;

using MelriLor.Notifications;

using UserService = AppServer.UserService;

using MelriLor.PCubed.Services;
using TimeService = MelriLor.PCubed.Services.TimeService;

using Core = MelriLor.Core;

using Localisation = MelriLor.Localisation;

/// <summary>
/// Every member that uses m_appServer or m_pcubedServer needs Initialise to have run first, because
/// both fields are null until then.
/// </summary>
public sealed class OnlineServiceManager : MonoBehaviour, IInitialised
    {
        [Serializable]
        public enum OnlineState : int
        {
            Offline         = 0,
            GoingOnline     = 1,
            Online          = 2
        }
        
        [Serializable]
        public enum PCubedNetwork : int
        {
            None        = 0,
            Test        = 1,
            Staging     = 2,
            Prod        = 3
        }
        
        /// <summary>
        /// Raised from InternetStateChanged with true when the status is Online. It is null-checked
        /// before each call, so it may be left unset.
        /// </summary>
        public Action<bool> OnInternetStateChanged;
        /// <summary>
        /// Raised from PCubedStateChanged with the readiness flag that PCubed reported.
        /// </summary>
        public Action<bool> OnPCubedNetworkStateChanged;
        
        [SerializeField] private OnlineServiceRefresher m_refresher; 
        [SerializeField] private LeaderboardEventManager m_leaderboardManager;
        [SerializeField] private PVPAttackRaidManager m_attackRaidManager;

        [SerializeField] private string m_requestFailedPopupScene;
    
        private PCubedManager m_pcubedServer;
        private ServerManager m_appServer;
        private OnlineState m_onlineState;

        private RemoteConfigManager m_remoteConfigManager;

        /// <summary>
        /// Each LogInCoroutine run sets this from whether the PCubed login failed with UserBanned;
        /// it is false until then.
        /// </summary>
        private bool m_banned;

        private static readonly string s_hasRegisteredForPushKey = "dojo:push:registered";
        /// <summary>
        /// Holds the latest chest state, taken from the app-server login or from a finished
        /// OpenChest operation. GetCurrentChestUnlockDate reads its UnlockTimestamp.
        /// </summary>
        private EventService.OpenChestResult m_mostRecentOpenChestResult;

        private bool m_isConnecting;

        public OnlineState State { get { return m_onlineState; } }

        public bool Banned { get { return m_banned; } }

        public RemoteConfigManager RemoteConfigManager { get {return m_remoteConfigManager; } }
        public PVPAttackRaidManager AttackRaidManager {get { return m_attackRaidManager; } }

        public LeaderboardEventManager LeaderboardManager { get { return m_leaderboardManager; } }

        public OnlineServiceRefresher Refresher { get { return m_refresher; } }

        public PCubedNetwork Network { get { return GetPCubedNetwork(); } }

        public bool DeviceRegisteredForPushNotifications
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// With useCachedValue false it asks NetworkState to refresh before reading CurrentState;
        /// otherwise it returns the last known status.
        /// </summary>
        public bool IsInternetConnected(bool useCachedValue = true)
        {
            if (!useCachedValue)
            {
                NetworkState.Instance.ForceRefreshNetworkState();
            }

            return NetworkState.CurrentState == NetworkState.Status.Online;
        }

        public bool IsPCubedConnected()
        {
            return m_onlineState == OnlineState.Online;
        }

        public bool IsDedicatedServerConnected()
        {
            return m_appServer.UserService.IsLoggedIn;
        }

        public EventService EventService
        {
            get
            {
                return m_appServer.EventService;
            }
        }


        /// <summary>
        /// Both servers are looked up among the children before anything uses them.
        /// RemoteConfigManager comes from this same GameObject, not a child, and the raid manager
        /// gets the app server's EventService. The popup scene named by m_requestFailedPopupScene
        /// is loaded additively and not awaited.
        /// </summary>
        public void Initialise()
        {
            // store a link to our PCubed Manager and App Server
            m_pcubedServer      = GetComponentInChildren<PCubedManager>();
            m_appServer         = GetComponentInChildren<ServerManager>();
            m_appServer.Initialise(this);
            m_appServer.InitialiseErrorHandler(m_pcubedServer, m_appServer);

            // init remote config manager
            {
                m_remoteConfigManager = this.gameObject.GetComponent<RemoteConfigManager>();
                m_remoteConfigManager.Initialise(m_pcubedServer);
            }

            // subscribe to PCubed changes
            m_pcubedServer.ReadyStateChanged    += PCubedStateChanged;
            
            // subscribe to network state changes
            NetworkState.NetworkStateChanged    += InternetStateChanged;
            
            m_attackRaidManager.Initialise(m_appServer.EventService);
            
            // Init service refreshing
            {
                m_refresher.InitialiseServiceRefreshing();
            }

            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(m_requestFailedPopupScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }

        /// <summary>
        /// Reverses Initialise for the raid manager, the remote config and both event
        /// subscriptions; the refresher and the additively loaded popup scene are left as they are.
        /// </summary>
        public void Shutdown()
        {  
            m_attackRaidManager.Shutdown();

            m_remoteConfigManager.Shutdown();

            // shutdown subscriptions
            m_pcubedServer.ReadyStateChanged        -= PCubedStateChanged;
            
            NetworkState.NetworkStateChanged        -= InternetStateChanged;
        }
        
        private void OnDeviceRegisteredForPushNotifications(string pushString)
        {
            KeyValueStorage.SetValue(s_hasRegisteredForPushKey, true);
        }

        public void ConnectToPCubed()
        {
            // Once a call has set m_isConnecting, later calls return here.
            if (m_isConnecting) return;

            // connect as necessary
            if (!m_pcubedServer.IsReady)
            {
                // Only a server that is not yet ready marks the state GoingOnline. If PCubed is
                // already ready, the state is left alone and only push registration runs.
                m_onlineState = OnlineState.GoingOnline;

                m_pcubedServer.Connect();
            }

            // Push registration is requested on every call that passes the guard, whether or not a
            // connection was started.
            PushNotifications.Instance.RegisterDevice();

            m_isConnecting = true;
        }

        /// <summary>
        /// True only when PCubed has a user service with a current user. This is separate from the
        /// app-server login that IsDedicatedServerConnected checks.
        /// </summary>
        public bool LoggedIntoPCubed()
        {
            return m_pcubedServer.UserService != null &&
                   m_pcubedServer.UserService.CurrentUser != null;
        }

        public void ForceNewLogin()
        {
            // The following function CLEARS the login.
            m_pcubedServer.UserService.Logout();

            if (m_onlineState == OnlineState.Online)
            {
                // PCubed is already online, so no readiness event will arrive; the login has to be
                // started directly.
                StartCoroutine(LogInCoroutine());
            }
            else
            {
                // If we're offline, connect to pcubed; the login follows once it is ready
                ConnectToPCubed();
            }
        }

        public void ConsiderRefreshingServices()
        {
            m_refresher.ConsiderRefreshingServices();
        }

        public void RefreshServicesImmediately()
        {
            m_refresher.RefreshServicesImmediately();
        }

        public void QueueSubmitDungeon()
        {
            m_refresher.QueueSubmitDungeon();
        }

        /// <summary>
        /// The operation goes back to the caller straight away. The coroutine started alongside it
        /// waits on the same operation and caches its Data for GetCurrentChestUnlockDate.
        /// </summary>
        public AsyncOperation<EventService.OpenChestResult>  AttemptToOpenChest(long eventId, int cooldownSeconds)
        {
            AsyncOperation<EventService.OpenChestResult> op = m_appServer.EventService.OpenChest(eventId, cooldownSeconds);
            StartCoroutine(ProcessOpenChestOperation(op));
            return op;
        }

        IEnumerator ProcessOpenChestOperation(AsyncOperation<EventService.OpenChestResult> operation)
        {
            // RetryableWait(true) runs as a nested coroutine, so the cache below is written only
            // after it finishes.
            yield return StartCoroutine(operation.RetryableWait(true));

            m_mostRecentOpenChestResult = operation.Data;
        }

        public DateTime GetCurrentChestUnlockDate()
        {
            // UnlockTimestamp is epoch time; the helper turns it into a UTC DateTime.
            long epoc = m_mostRecentOpenChestResult.UnlockTimestamp;
            DateTime utcTime = PCubed.Helpers.EpochTimeToUTCTime(epoc);
            return utcTime;
        }

        public void SubmitDungeonState(Faction faction = Faction.Null)
        {
            // Submission is skipped unless the player is in their own dungeon and the PvP raids
            // area is available; nothing is queued for later.
            if (EnvironmentManager.IsInOwnDungeon &&
                ManagerCollection.Get<GameAreaManager>().GetArea(GameAreas.PvPRaids).IsAvailable)
            {
                StartCoroutine(m_appServer.UserService.UpdateUserState(faction));
            }           
        }

        #region Attack Raid
        
        public Coroutine GoRaiding(List<Character> selectedDefenders , List<SpellCard> selectedSpellCards)
        {
            // The event id comes from the LeaderboardEventManager registered in ManagerCollection,
            // not from the serialized m_leaderboardManager field.
            var currentEvent = ManagerCollection.Get<LeaderboardEventManager>();
            long eventId = currentEvent.CurrentEventID;
            
            // Returning the Coroutine lets callers yield until the raid finishes.
            return StartCoroutine(m_attackRaidManager.GoRaiding(eventId,selectedDefenders, selectedSpellCards));
        }

        #endregion
        
        IEnumerator LogInCoroutine()
        {
            {
                PCubedLoginRequest request = new PCubedLoginRequest();
                // Passes 10f to the request's Run and waits for it to finish before any app-server
                // work.
                yield return StartCoroutine(request.Run(m_pcubedServer, 10f));

                
                // we're banned
                m_banned = (request.Error == PCubed.Error.UserBanned);
            }
            
            // App-server login is tried only when the user is not already logged in, so a repeat
            // run of this coroutine skips the chest update and the refresh.
            if (m_appServer.UserService.IsLoggedIn == false)
            {
                IEnumerator wait = m_appServer.UserService.Login();

                yield return StartCoroutine(wait);
                
                // The login seeds the cached chest result, so an unlock date is available before
                // any chest is opened in this session.
                m_mostRecentOpenChestResult = m_appServer.UserService.AttackChestStatusOnLogin;

                //Immediately refresh stuff, updates the server when you log in. 
                m_refresher.RefreshServicesImmediately();
            }
        }

        #region PCubed Events
        
        private void PCubedStateChanged(PCubedManager pcubed, bool isReady)
        {
            // The state follows m_pcubedServer.IsReady as read now, not the isReady argument.
            m_onlineState = m_pcubedServer.IsReady ? OnlineState.Online : OnlineState.Offline;
            
            DKCLog.Log("PCubedStateChanged: {0}", isReady);
            
            // check if logged in
            if (isReady)
            {
                StartCoroutine(LogInCoroutine());
            }
            if (OnPCubedNetworkStateChanged != null)
            {
                OnPCubedNetworkStateChanged(isReady);
            }

            if (isReady)
            {
                // Once ready, the PCubed TimeService is synchronised with false passed, if that
                // service exists.
                TimeService timeService = GetPCubedService<TimeService>();
                
                if (timeService != null)
                {
                    timeService.Synchronise(false);
                }
            }
        }
        
        #endregion
        
        #region Internet Events
        
        private void InternetStateChanged(MelriLor.Core.NetworkState.Status status)
        {
            DKCLog.Log("InternetStateChanged: {0}", status);
            
            if (OnInternetStateChanged != null)
            {
                // Listeners learn only whether the status is Online; every other status maps to
                // false.
                OnInternetStateChanged(status == Core.NetworkState.Status.Online);
            }
        }
        
        #endregion

        #region Utilities

        private PCubedNetwork GetPCubedNetwork()
        {
            System.Globalization.CultureInfo cultureInfo = Localisation.LocalisationCultureInfo.EnglishCultureInfo;
 
            // Checks the server URL for "test", "staging" and "prod" in that order. The match
            // ignores case and uses a fixed English culture, so the device locale does not change
            // the result. The first match wins: a URL holding both "test" and "prod" reports Test,
            // and a URL with none of them gives None.
            if (0 <= cultureInfo.CompareInfo.IndexOf(m_pcubedServer.ConnectionConfig.ServerURL, "test", System.Globalization.CompareOptions.IgnoreCase))
            {
                return PCubedNetwork.Test;
            }
            else if (0 <= cultureInfo.CompareInfo.IndexOf(m_pcubedServer.ConnectionConfig.ServerURL, "staging", System.Globalization.CompareOptions.IgnoreCase))
            {
                return PCubedNetwork.Staging;
            }
            else if (0 <= cultureInfo.CompareInfo.IndexOf(m_pcubedServer.ConnectionConfig.ServerURL, "prod", System.Globalization.CompareOptions.IgnoreCase))
            {
                return PCubedNetwork.Prod;
            }
            
            return PCubedNetwork.None;
        }

        #endregion

        #region Getters

        /// <summary>
        /// Passes the request to the app server. The constraint takes AppServer.OnlineService
        /// types, while GetPCubedService takes PCubed ones.
        /// </summary>
        public T GetService<T>() where T : AppServer.OnlineService
        {
            T onlineService = m_appServer.GetService<T>();
            return onlineService;
        }

        public T GetPCubedService<T>() where T : PCubed.OnlineService
        {
            T onlineService = m_pcubedServer.GetService<T>();
            return onlineService;
        }

        #endregion
    }
