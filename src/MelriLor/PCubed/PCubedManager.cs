/*
 * Manages the connection to an online backend and the services that talk to it. On enable,
 * Initialise registers this object as the request manager and error handler, builds services from
 * a version config, caches them, and starts them. Update notices loss of network, retries the
 * handshake when not ready, and pumps the WWWRequestManager each frame. The handshake returns an
 * API address that is stored on the ConnectionConfig and sets IsReady; until then, SendRequest
 * fails requests locally. WWWDownloader runs UnityWebRequests as coroutines and reports completion
 * through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed.AppIntegration;
using MelriLor.PCubed.Services;
using UnityEngine;
using UnityEngine.Networking;

namespace MelriLor.PCubed
{
    /// <summary>
    /// Runs downloads on this MonoBehaviour's coroutines, so it must sit on an active GameObject
    /// for the callback to ever fire.
    /// </summary>
    public class WWWDownloader : MonoBehaviour
    {
        /// <summary>
        /// Returns the request at once, before it is sent; the coroutine sends it and invokes the
        /// callback later. A URL ending in ".unity3d", in any letter case, is fetched as an asset
        /// bundle with the description's version and CRC; any other URL is a plain GET.
        /// </summary>
        public UnityWebRequest DownloadPayload(Services.PayloadDescription payloadDescription, object context, Action<object, UnityWebRequest> onDownloadFinished)
        {
            UnityWebRequest www = null;

            if (payloadDescription.URL.EndsWith(".unity3d", System.StringComparison.OrdinalIgnoreCase))
            {
                www = UnityWebRequest.GetAssetBundle(payloadDescription.URL, payloadDescription.Version, payloadDescription.CRC);
            }
            else
            {
                www = UnityWebRequest.Get(payloadDescription.URL);
            }

            StartCoroutine(DoOnCompleteCoroutine(www, context, onDownloadFinished));
            return www;
            
        }

        /// <summary>
        /// Lets a caller build its own UnityWebRequest and still get the same send-then-callback
        /// handling; this method is what sends it.
        /// </summary>
        public void DoOnComplete(UnityWebRequest www, object context, Action<object, UnityWebRequest> onDownloadFinished)
        {
            StartCoroutine(DoOnCompleteCoroutine(www, context, onDownloadFinished));
        }

        public IEnumerator DoOnCompleteCoroutine(UnityWebRequest www, object context, Action<object, UnityWebRequest> onDownloadFinished)
        {
            // The callback runs once the request finishes, whether it succeeded or failed, so the
            // callback must check the request's result itself.
            yield return www.SendWebRequest();

            if (onDownloadFinished != null)
            {
                // The context object is passed back unchanged so that one callback can serve
                // several downloads.
                onDownloadFinished(context, www);
            }
        }
    }

    public class PCubedManager :  MonoBehaviour, IRequestManager, IRequestErrorHandler, IOnlineServiceManager
    {
        public event Action<PCubedManager, bool> ReadyStateChanged;
        public event Action<PCubedManager> Initialised;

        /// <summary>
        /// XORed position by position with the app secret in GetHasher; only as many leading secret
        /// bytes as this array holds are combined.
        /// </summary>
        private static readonly byte[] c_controlBytes = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Seconds to wait after a failed handshake before Update tries again.
        /// </summary>
        [SerializeField]
        private float m_reconnectRetryWait = 10f;

        /// <summary>
        /// Copied into the request manager when it is created and again on every Update, so changes
        /// made at runtime take effect on the next frame.
        /// </summary>
        [SerializeField]
        private float m_requestTimeout = 15f;

        [SerializeField]
        [Tooltip("Only for local play - overridden in builds")]
        private ConnectionConfig m_connectionConfig = null;

        /// <summary>
        /// When true, Update keeps retrying the handshake while the network is reachable;
        /// ForceDisconnect clears it and Connect sets it.
        /// </summary>
        [SerializeField]
        private bool m_connectAutomatically = true;

        [SerializeField]
        private NetworkLogLevel m_logLevel = default(NetworkLogLevel);

        [SerializeField]
        private bool m_suppressErrors = false;

        [SerializeField]
        private ForceUpgradeHandler m_upgradeHandler = null;

        /// <summary>
        /// Falls back to ServiceVersionConfig.DefaultConfig in Initialise when left unassigned.
        /// </summary>
        [SerializeField]
        private ServiceVersionConfig m_servicesUsed = null;
        private List<OnlineService> m_services = new List<OnlineService>();

        private WWWRequestManager m_requestManager = null;

        private bool m_isReady = false;
        /// <summary>
        /// Network state seen on the previous Update, used to detect the frame on which the network
        /// goes offline.
        /// </summary>
        private NetworkState.Status m_networkReachability;
        /// <summary>
        /// Non-null while a handshake is in flight; OnHandshakeCompleted sets it back to null.
        /// </summary>
        private Request m_handshakeRequest = null;

        // Language
        private string m_languageAcceptHeader;

        /// <summary>
        /// Handlers keyed by backend error code; HandleErrors runs these before the HTTP-status
        /// handlers below.
        /// </summary>
        private Dictionary<Error, List<HandleRequestError>> m_pCubedErrorHandlers = new Dictionary<Error, List<HandleRequestError>>();
        private Dictionary<int, List<HandleRequestError>> m_httpErrorHandlers = new Dictionary<int, List<HandleRequestError>>();

        #region Accessors
        /// <summary>
        /// The service fields are filled by Initialise from m_services and stay null for any
        /// service the config did not select or the factory could not build.
        /// </summary>
        private Services.UserService m_userService = null;
        public Services.UserService UserService
        {
            get
            {
                return m_userService;
            }
        }

        private Services.TimeService m_timeService = null;
        public Services.TimeService TimeService
        {
            get
            {
                return m_timeService;
            }
        }

        private Services.LeaderboardService m_leaderboardService = null;
        public Services.LeaderboardService LeaderboardService
        {
            get
            {
                return m_leaderboardService;
            }
        }

        private Services.RewardService m_rewardService = null;
        public Services.RewardService RewardService
        {
            get
            {
                return m_rewardService;
            }
        }

        private Services.RemoteConfigService m_remoteConfigService = null;
        public Services.RemoteConfigService RemoteConfigService
        {
            get
            {
                return m_remoteConfigService;
            }
        }

        private Services.PublicUserStateService m_publicUserStateService = null;
        public Services.PublicUserStateService PublicUserStateService
        {
            get
            {
                return m_publicUserStateService;
            }
        }

        private Services.PrivateUserStateService m_privateUserStateService = null;
        public Services.PrivateUserStateService PrivateUserStateService
        {
            get
            {
                return m_privateUserStateService;
            }
        }

        private Services.BlobService m_blobService = null;
        public Services.BlobService BlobService
        {
            get
            {
                return m_blobService;
            }
        }

        private Services.AWSServicesService m_aWSServicesService = null;
        public Services.AWSServicesService AWSServicesService
        {
            get
            {
                return m_aWSServicesService;
            }
        }

        private Services.MessagingService m_messagingService = null;
        public Services.MessagingService MessagingService
        {
            get
            {
                return m_messagingService;
            }
        }

		private Services.LimitedTimeEventService m_limitedTimeEventService = null;
        public Services.LimitedTimeEventService LimitedTimeEventService
        {
            get
            {
                return m_limitedTimeEventService;
            }
        }

        private Services.DeviceService m_deviceService = null;
		public Services.DeviceService DeviceService
		{
			get
			{
				return m_deviceService;
			}
		}

        public NetworkLogLevel LogLevel
        {
            get { return m_logLevel; }
        }

        public bool SuppressErrors
        {
            get { return m_suppressErrors; }
        }

        public ConnectionConfig ConnectionConfig
        {
            get { return m_connectionConfig; }
        }

        public bool IsReady
        {
            get { return m_isReady; }
            // ReadyStateChanged fires only on a real change, so setting false twice raises it
            // once.
            set
            {
                bool stateChanged = (value != m_isReady);
                m_isReady = value;
                if (stateChanged)
                {
                    if(ReadyStateChanged != null)
                        ReadyStateChanged(this, m_isReady);
                }
            }
        }

        public float RequestTimeout
        {
            get { return m_requestTimeout; }
            set { m_requestTimeout = value; }
        }
        #endregion

        #region Monobehaviour
        private void Update()
        {
            // Marks the manager not ready only on the frame the state changes from reachable to
            // offline, not on every offline frame.
            if(m_networkReachability != NetworkState.Status.Offline && NetworkState.CurrentState == NetworkState.Status.Offline)
            {
                IsReady = false;
            }

            m_networkReachability = NetworkState.CurrentState;

            // A reconnect needs all of: auto-connect on, not ready, network reachable, no
            // handshake in flight, and the retry time passed. m_nextReConnectTime starts at
            // float.MinValue, so the first attempt is immediate.
            if (m_connectAutomatically && !IsReady && m_networkReachability != NetworkState.Status.Offline)
            {
                if (m_handshakeRequest == null || m_handshakeRequest.IsComplete)
                {
                    if (Time.realtimeSinceStartup > m_nextReConnectTime)
                    {
                        Connect();
                    }
                }
            }

            // m_requestManager is created in OnEnable through Initialise, before any Update can
            // run.
            m_requestManager.LogLevel = m_logLevel;
            m_requestManager.RequestTimeout = m_requestTimeout;
            m_requestManager.UpdateRequests();
        }

        private void OnEnable()
        {
            Initialise();
            Localisation.Localisation.OnLanguageChangedEvent += SetLanguageAcceptHeader;
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Stops automatic reconnection until Connect is called again. Presetting reachability to
        /// Offline means the next Update does not treat the current state as a new drop.
        /// </summary>
        public void ForceDisconnect()
        {
            m_connectAutomatically = false;
            m_networkReachability = NetworkState.Status.Offline;
            IsReady = false;
        }

        public void Connect()
        {
            // A ConnectionConfig from ConfigManager takes priority over the one assigned in the
            // inspector.
            var connect_config = ConfigManager.Instance.GetConfig<ConnectionConfig>();
            Connect(connect_config != null ? connect_config : m_connectionConfig);
        }

        public void Connect(ConnectionConfig newConfig)
        {
            if(newConfig == null)
            {
                Log.Error("Attempting to connect with ConnectionConfig of null");
                return;
            }

            MelriLor.Core.Debug.Assert(IsReady == false);
            UnityEngine.Debug.Log(string.Format("Connecting with ConnectionConfig:{0}", newConfig.name));

            if (!IsReady)
            {
                m_connectAutomatically = true;
                // The request manager is rebuilt only for a different config or when none exists,
                // because its HMAC key comes from the config's app secret.
                if (m_connectionConfig != newConfig || m_requestManager == null)
                {
                    m_connectionConfig = newConfig;
                    CreateRequestManager();
                }

                DoHandshake();
            }
        }

        public void SendRequest(Request r)
        {
            if (IsReady)
            {
                m_requestManager.SendRequest(r);
            }
            else
            {
                // Fails the request locally with ServiceUnavailable instead of queueing it, so
                // callers get a result while the manager is not ready.
                r.Complete(new RequestStatus(Error.ServiceUnavailable, "SERVER NOT READY!"), null, false);
            }
        }

        void IRequestManager.UpdateRequests()
        {
            //no actions needed here since i'm intercepting all requests and services won't be processing them.
        }

        public void SetLanguageAcceptHeader(string content)
        {
            // The header is cached so that a request manager built later by CreateRequestManager
            // picks it up.
            m_languageAcceptHeader = content;
            if(m_requestManager != null)
            {
                m_requestManager.SetLanguageAcceptHeader(content);
            }
        }

        /// <summary>
        /// Maps the current Localisation language to a header code and applies it; this overload is
        /// the one subscribed to language changes in OnEnable.
        /// </summary>
        public void SetLanguageAcceptHeader()
        {
            var currentLanguage = Singleton<Localisation.Localisation>.Instance.CurrentLanguage;
            SetLanguageAcceptHeader(SystemLanguageHeaderMappings.GetCodeFromString(currentLanguage));
        }

        /// <summary>
        /// Returns the first registered service assignable to T. A subclass instance therefore also
        /// answers a request for its base type. Returns null when none matches.
        /// </summary>
        public T GetService<T>() where T : OnlineService
        {
            for (int i = 0; i < m_services.Count; ++i)
            {
                T service = m_services[i] as T;
                if(service != null)
                {
                    return service;
                }
            }

            return default(T);
        }

        public void AddService<T>(T service) where T : OnlineService
        {
            // A new service is started at once only if services were already registered; otherwise
            // it waits for the start loop at the end of Initialise.
            bool shouldStartService = m_services.Count > 0;
            m_services.Add(service);
            if (shouldStartService)
            {
                service.Start(this, this);
            }
        }
        #endregion


        void IRequestErrorHandler.HandleErrors(Request request)
        {
            if (request.Status == null)
                return;

            List<HandleRequestError> handlers;
            // Both tables are consulted, so one request can trigger a backend-error handler and an
            // HTTP-status handler, each list running in registration order.
            if (m_pCubedErrorHandlers.TryGetValue(request.Status.PCubedError, out handlers))
            {
                for (var i = 0; i < handlers.Count; ++i)
                {
                    handlers[i](request);
                }
            }

            if (m_httpErrorHandlers.TryGetValue(request.Status.HttpStatusCode, out handlers))
            {
                for (var i = 0; i < handlers.Count; ++i)
                {
                    handlers[i](request);
                }
            }
        }

        void IRequestErrorHandler.AddErrorHandler(Error errorCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            // The list for a code is created on first use. Duplicates are not checked, so a
            // handler added twice runs twice.
            if (!m_pCubedErrorHandlers.TryGetValue(errorCode, out handlers))
            {
                handlers = new List<HandleRequestError>();
                m_pCubedErrorHandlers[errorCode] = handlers;
            }

            handlers.Add(handler);
        }

        void IRequestErrorHandler.AddErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            if (!m_httpErrorHandlers.TryGetValue(httpStatusCode, out handlers))
            {
                handlers = new List<HandleRequestError>();
                m_httpErrorHandlers[httpStatusCode] = handlers;
            }

            handlers.Add(handler);
        }

        void IRequestErrorHandler.RemoveErrorHandler(Error errorCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            if (m_pCubedErrorHandlers.TryGetValue(errorCode, out handlers))
            {
                // Removes only the first matching entry. An unknown code is ignored, and an
                // emptied list stays in the table.
                handlers.Remove(handler);
            }
        }

        void IRequestErrorHandler.RemoveErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            if (m_httpErrorHandlers.TryGetValue(httpStatusCode, out handlers))
            {
                handlers.Remove(handler);
            }
        }

        /// <summary>
        /// Order matters here: the request manager exists before services are built, the service
        /// fields are cached before Initialised fires, and services are started only after
        /// subscribers have been notified.
        /// </summary>
        private void Initialise()
        {
            CoreObjectManager.ServiceManager = this;
            CoreObjectManager.ServerConnection = this;
            // Reuses an existing WWWDownloader on this GameObject and adds one only when none is
            // present.
            CoreObjectManager.Downloader = GetComponent<WWWDownloader>() ?? gameObject.AddComponent<WWWDownloader>();

            CreateRequestManager();
            
            if(m_servicesUsed == null)
            {
                m_servicesUsed = ServiceVersionConfig.DefaultConfig;
            }

            var servicesToStart = m_servicesUsed.SelectedServices;
            
            foreach(var selectedService in servicesToStart)
            {
                var serviceInstance = ServiceFactory.Instance.ConstructService(selectedService.Service, selectedService.Version);
                // A null result from the factory is skipped, so the matching service field and
                // GetService both yield null for that service.
                if(serviceInstance != null)
                {
                    m_services.Add(serviceInstance);
                }
            }

            m_userService = this.GetService<Services.UserService>();
            m_timeService = this.GetService<Services.TimeService>();
            m_leaderboardService = this.GetService<Services.LeaderboardService>();
            m_rewardService = this.GetService<Services.RewardService>();
            m_remoteConfigService = this.GetService<Services.RemoteConfigService>();
            m_publicUserStateService = this.GetService<Services.PublicUserStateService>();
            m_privateUserStateService = this.GetService<Services.PrivateUserStateService>();
            m_blobService = this.GetService<Services.BlobService>();
            m_aWSServicesService = this.GetService<Services.AWSServicesService>();
            m_messagingService = this.GetService<Services.MessagingService>();
            m_limitedTimeEventService = this.GetService<Services.LimitedTimeEventService>();
            m_deviceService = this.GetService<Services.DeviceService>();

            // Without an assigned upgrade handler, one is added with placeholder text that the app
            // is expected to replace.
            if(m_upgradeHandler == null)
            {
                m_upgradeHandler = gameObject.AddComponent<ForceUpgradeHandler>();
                m_upgradeHandler.Title = "APP MUST SET";
                m_upgradeHandler.Body = "APP MUST SET";
                m_upgradeHandler.Button = "APP MUST SET";
                m_upgradeHandler.URL = "http://studio.example";
            }
            ((IRequestErrorHandler)this).AddErrorHandler(Error.OldAppVersion, new HandleRequestError(m_upgradeHandler.HandleUpgradeError));


            if (Initialised != null)
            {
                Initialised(this);
            }

            foreach(var service in m_services)
            {
                service.Start(this, this);
            }
        }

        /// <summary>
        /// Needs m_connectionConfig to be set, since GetHasher reads its app secret.
        /// </summary>
        private void CreateRequestManager()
        {
            m_requestManager = new WWWRequestManager(m_connectionConfig, GetHasher(), this, m_logLevel)
            {
                RequestTimeout = m_requestTimeout
            };

            if (!string.IsNullOrEmpty(m_languageAcceptHeader))
            {
                m_requestManager.SetLanguageAcceptHeader(m_languageAcceptHeader);
            }
        }

        /// <summary>
        /// Builds the HMAC-SHA1 used to sign requests. The key is the hex text of the combined
        /// bytes, not the raw bytes, and positions past the control array's length keep their
        /// default value.
        /// </summary>
        private HashAlgorithm GetHasher()
        {
            // Decrypt the control bytes to get access to the appsecret.
            byte[] hashKey = new byte[m_connectionConfig.AppSecretBytes.Bytes.Length];
            for(int i = 0; i < m_connectionConfig.AppSecretBytes.Bytes.Length && i < c_controlBytes.Length; ++i)
            {
                hashKey[i] = (byte)(m_connectionConfig.AppSecretBytes.Bytes[i] ^ c_controlBytes[i]);
            }

            string key = string.Empty;

            for (int i = 0; i < hashKey.Length; ++i )
            {
                // Each byte becomes two lowercase hex digits, for example 10 becomes "0a", so a
                // 3-byte secret yields a 6-character key.
                key += string.Format("{0}", hashKey[i].ToString("x2"));
            }

            // Now use that appsecret to construct an hmacsha1
            return new HMACSHA1(Encoding.Default.GetBytes(key));
        }

        private float m_nextReConnectTime = float.MinValue;
        /// <summary>
        /// Sends at most one handshake at a time and none once ready; calling it while a handshake
        /// is in flight does nothing.
        /// </summary>
        private void DoHandshake()
        {
            bool isHandshakeRequestComplete = (m_handshakeRequest == null);
            if(m_handshakeRequest != null)
            {
                isHandshakeRequestComplete = m_handshakeRequest.IsComplete;
            }

            if (IsReady == false && isHandshakeRequestComplete)
            {
                m_handshakeRequest = new Request("/handshake");
                // No session exists before the handshake, so this request must not wait for one.
                m_handshakeRequest.RequiresSession = false;
                m_handshakeRequest.SetCompleteCallback(this.OnHandshakeCompleted);
                m_requestManager.SendRequest(m_handshakeRequest);
            }
        }

        private void OnHandshakeCompleted(Request r)
        {
            string apiServer = null;
            // Success requires a response that contains a string "address"; any other outcome
            // counts as a failure and schedules a retry.
            if (r.IsSuccessful && r.ResponseData != null && Helpers.TryGetTypedValue<string>(r.ResponseData, "address", out apiServer))
            {
                IsReady = true;
                // The address is written onto the shared ConnectionConfig object, and later
                // requests use it as the server URL.
                m_connectionConfig.ServerURL = apiServer;
            }
            else
            {
                // For example, a failure at 42 s of real time with a 10 s wait blocks Update from
                // reconnecting until after 52 s.
                m_nextReConnectTime = Time.realtimeSinceStartup + m_reconnectRetryWait;
            }

            // Clearing the reference lets Update and DoHandshake start a fresh handshake.
            m_handshakeRequest = null;
        }
    }
}
