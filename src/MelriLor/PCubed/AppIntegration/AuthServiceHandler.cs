using System;
using UnityEngine;

namespace MelriLor.PCubed.AppIntegration
{
	
	/// <summary>
	/// Base class that is implemented by all Auth services (FB, Game Center, e.t.c.).
	/// </summary>
	public abstract class AuthServiceHandler : MonoBehaviour
	{
		/// <summary>
		/// Called when [auth invalidated] such as Facebook refreshing it's login.
		/// </summary>
		public event Action<string> AuthTokenInvalidated;

		/// <summary>
		/// Gets the name of the auth service this handles.
		/// </summary>
		/// <value>
		/// The name of the auth service.
		/// </value>
		public abstract string AuthServiceName { get; }

		/// <summary>
		/// Authenticates the user.
		/// </summary>
		/// <param name="presentUi">if set to <c>true</c> [present user interface].</param>
		/// <param name="onAuth">The on authentication (can be null).</param>
		public abstract void AuthenticateUser(bool presentUi, Authenticated onAuth);

		/// <summary>
		/// Delegate called once authentication is complete.
		/// </summary>
		/// <param name="successful">if set to <c>true</c> [successful].</param>
		/// <param name="token">The authentication token.</param>
		public delegate void Authenticated(bool successful, string token);

		/// <summary>Invokes the authentication invalidated.</summary>
		/// <param name="token">The token.</param>
		protected void InvokeAuthInvalidated(string token)
		{
			// With no subscribers the event is null, so it is checked before raising.
			if (AuthTokenInvalidated != null)
			{
				AuthTokenInvalidated(token);
			}
		}
	}
}
