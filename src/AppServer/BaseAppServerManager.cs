/*
 * A Unity component that sets up app-server networking for a subclass. Initialise runs once: it
 * lets the subclass register its services, then falls back to an error handler component on the
 * same GameObject if none was assigned. The subclass then calls CreateRequestManager, which builds
 * a RequestManager from a connection config and two HMAC-SHA1 signers derived from that config's
 * secret bytes. From then on, Update polls the manager every frame so that finished or timed-out
 * requests get processed. GetService returns the first registered service of the requested type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Cryptography;

using MelriLor.PCubed;

namespace AppServer
{
	public abstract class BaseAppServerManager : MonoBehaviour
	{
		#region Fields
		/// <summary>
		/// GetHasher combines these byte by byte with the config's POST or GET secret to form that
		/// request type's signing key.
		/// </summary>
		protected static readonly byte[] c_postControlBytes = new byte[16];
		protected static readonly byte[] c_getControlBytes = new byte[16];
		
		[SerializeField] private ConnectionConfig m_connectionConfig;

		[SerializeField]private float m_requestTimeout = 15.0f;
		[SerializeField]private NetworkLogLevel m_logLevel;
		[SerializeField]private bool m_suppressErrors;
		
		[SerializeField]private BaseResponseHandler m_requestHandler;
		[SerializeField]private BaseRequestErrorHandler m_errorHandler;
		
		protected List<OnlineService> m_services = new List<OnlineService>();
		
		protected RequestManager		m_requestManager;
		protected bool m_isReady = false;
		
		private bool m_isInitialised = false;
		protected string m_languageAcceptHeader;
		#endregion
		#region Accessors
		public NetworkLogLevel LogLevel { get { return m_logLevel; } }
		public bool SuppressErrors { get { return m_suppressErrors; } }
		public bool IsReady { get { return m_isReady; } }
		public float RequestTimeout { get { return m_requestTimeout; } }
		#endregion
		#region Interface
		public void Initialise(OnlineServiceManager onlineServiceManager)
		{
			// The flag is set before InitialiseServices runs, so repeated calls are no-ops and
			// services are registered only once.
			if(m_isInitialised == false)
			{
				m_isInitialised = true;
				InitialiseServices(onlineServiceManager);
				
				// The fallback lookup runs only when nothing was assigned in the inspector, and a
				// result may still be null if the GameObject has no such component.
				if(m_errorHandler == null)
				{
					m_errorHandler = gameObject.GetComponent<BaseRequestErrorHandler>();
				}
			}
		}
		/// <summary>
		/// This relies on m_errorHandler already being set, either in the inspector or by the
		/// fallback in Initialise.
		/// </summary>
		public virtual void InitialiseErrorHandler(PCubedManager pcubed, BaseAppServerManager server)
		{
			m_errorHandler.Initialise(pcubed, server);
		}
		
		/// <summary>
		/// This is a linear scan with an as-cast, so a subclass of T also matches and the first
		/// match in registration order wins. It returns null when nothing matches.
		/// </summary>
		public T GetService<T>() where T : OnlineService
		{
			for(int i = 0; i < m_services.Count; i++)
			{
				T service = m_services[i] as T;
				if(service != null)
				{
					return service;
				}
			}
			
			return null;
		}

		
		#endregion
		
		protected void CreateRequestManager()
		{
			// A config from the global config manager takes priority, and the inspector-assigned
			// config is used only when that lookup returns null.
			ConnectionConfig connectionConfig = MelriLor.Core.ConfigManager.Instance.GetConfig<ConnectionConfig>();
			ConnectionConfig config = (connectionConfig != null) ? connectionConfig : m_connectionConfig;		
			m_requestManager = new RequestManager(config, 
													GetHasher(config.PSecretBytes.Bytes, c_postControlBytes), 
													GetHasher(config.GSecretBytes.Bytes, c_getControlBytes), 
													m_errorHandler, 
													m_logLevel, 
													m_requestTimeout, 
													m_requestHandler)
			{
				RequestTimeout = m_requestTimeout
			};

			// The language header is pushed only if the subclass set m_languageAcceptHeader before
			// calling this method.
			if (!string.IsNullOrEmpty(m_languageAcceptHeader))
			{
				m_requestManager.SetLanguageAcceptHeader(m_languageAcceptHeader);
			}
		}

		
		private System.Security.Cryptography.HashAlgorithm GetHasher(byte[] byteArray, byte[] controlBytes)
		{
			// Each index is combined only while both arrays have a byte, so the loop stops at the
			// shorter of the two lengths.
			byte[] result = new byte[byteArray.Length];
			
			for(int i = 0; i < byteArray.Length && i < controlBytes.Length; i++)
			{
				result[i] = (byte)(byteArray[i] ^ controlBytes[i]);
			}
			
			string hashAlgorithmSecret = string.Empty;
			// Each byte becomes two lowercase hex digits; for example, 0x0A becomes "0a". The HMAC
			// key is therefore the encoded bytes of this hex text, not the raw combined bytes.
			for (int i = 0; i < result.Length; i++)
			{
				hashAlgorithmSecret += string.Format("{0}", result[i].ToString("x2"));
			}
			
			return new HMACSHA1(Encoding.Default.GetBytes(hashAlgorithmSecret));
		}
		
		private void Update()
		{
			// m_requestManager stays null until a subclass calls CreateRequestManager, so nothing
			// is polled before then.
			if (m_requestManager != null)
			{
				m_requestManager.UpdateRequests();
			}
		}
		
		protected abstract void InitialiseServices(OnlineServiceManager onlineServiceManager);
	}
}
