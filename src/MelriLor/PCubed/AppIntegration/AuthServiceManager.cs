using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.PCubed.Services;

namespace MelriLor.PCubed.AppIntegration
{
	
	/// <summary>
	/// Class responsible for keeping track of available auth services.
	/// Once a handler has been found the process of actually authenticating a user is delegated to the AuthServiceHandler.
	/// For P3 games the expectation is that <b>every</b> possible auth service will be hooked up here, even if they are not initially being used for authentication (e.g. Google+, GameCenter, e.t.c.).
	/// </summary>
	public class AuthServiceManager : MonoBehaviour
	{
		/// <summary>
		/// Called when on of the auth services invalidates their auth token (such as Facebook automatically refreshing it's token).
		/// </summary>
		public event AuthServiceTokenInvalidated AuthTokenInvalidated;

		/// <summary>
		/// Instance of the singleton.
		/// </summary>
		static AuthServiceManager s_authServiceManager = null;

		/// <summary>
		/// List of available auth service handlers.
		/// </summary>
		[SerializeField]
		AuthServiceHandler[] m_authServiceHandlers = new AuthServiceHandler[0];

		/// <summary>
		/// Delegate called when an auth service token is invalidated.
		/// </summary>
		/// <param name="serviceName">The name of the service that has expired.</param>
		/// <param name="token">The token that has expired.</param>
		public delegate void AuthServiceTokenInvalidated(string serviceName, string token);

		/// <summary>
		/// Globally accessible Instance of AuthServiceManager
		/// </summary>
		public static AuthServiceManager Instance
		{
			// Looks first for an existing manager in the scene so serialized handlers are kept;
			// only when none exists is a bare one created, and that one has an empty handler list.
			get
			{
				if (s_authServiceManager == null)
				{
					s_authServiceManager = FindObjectOfType<AuthServiceManager>();
					if (s_authServiceManager == null)
					{
						GameObject authServiceManagerGO = new GameObject("PCubed Auth Service Manager");
						s_authServiceManager = authServiceManagerGO.AddComponent<AuthServiceManager>();
					}
				}
				return s_authServiceManager;
			}
		}

		/// <summary>
		/// Registers handler for AuthInvalidated events.
		/// </summary>
		public void Start()
		{
			// Subscriptions are made once in Start, so handlers added to the array later are never
			// relayed. The lambda captures each handler to pass its service name with the token.
			foreach (AuthServiceHandler handler in m_authServiceHandlers)
			{
				handler.AuthTokenInvalidated += (authToken) => { OnAuthInvalidated(handler.AuthServiceName, authToken); };
			}
		}

		/// <summary>
		/// Gets a specific auth service.
		/// </summary>
		/// <param name="serviceName">Name of the service.</param>
		/// <returns></returns>
		public AuthServiceHandler GetAuthService(string serviceName)
		{
			// Returns the first handler whose name matches, or null when none does.
			return Array.Find(m_authServiceHandlers, (authService) => { return authService.AuthServiceName == serviceName; });
		}

		/// <summary>
		/// Called when an auth service token is invalidated.
		/// </summary>
		/// <param name="authServiceName">Name of the auth service.</param>
		/// <param name="authToken">The authentication token that no longer synchronises with P3.</param>
		void OnAuthInvalidated(string authServiceName, string authToken)
		{
			// relay call
			if (AuthTokenInvalidated != null)
			{
				// Listeners are told of the invalidation before any logout happens.
				AuthTokenInvalidated(authServiceName, authToken);
			}

			// if this invalidation is for the main auth service then log out the user
			UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
			// Only an invalidation for the current user's primary service logs them out; secondary
			// attached services do not.
			if (userService != null && userService.CurrentUser != null)
			{
				// PrimaryAuthService is non-null for any user loaded by Load, since Load fails
				// without a primary service.
				if (userService.CurrentUser.PrimaryAuthService.Type == authServiceName)
				{
					userService.Logout();
				}
			}
		}
	}
}
