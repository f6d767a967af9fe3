/*
 * Routes request failures to registered callbacks and keeps the latest error as an ErrorContext
 * for display. Initialise stores the PCubed and server managers and subscribes OnPCubedError to a
 * fixed set of PCubed errors. OnPCubedError builds a default context from inspector strings and
 * logs the error unless PCubed suppresses errors. For app-server requests, HandleErrors looks up
 * callbacks first by the status's Error value and then by its HTTP status code, so a single
 * request can trigger both lists. The Add and Remove overloads maintain those two dictionaries,
 * and subclasses may override the virtual context and logging methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PCubed = MelriLor.PCubed;

namespace AppServer
{
	public abstract class BaseRequestErrorHandler : MonoBehaviour, IRequestErrorHandler
	{
		/// <summary>
		/// This holds the inspector-edited text for a default error popup: its title, message and
		/// button labels.
		/// </summary>
		[Serializable]
		public class DefaultErrorStrings
		{
			[SerializeField]private string m_title;
			[SerializeField]private string m_message;
			[SerializeField]private string m_confirm;
			[SerializeField]private string m_cancel;
			
			public string Title { get { return m_title; } }
			public string Message { get { return m_message; } }
			public string Confirm { get { return m_confirm; } }
			public string Cancel { get { return m_cancel; } }
		}
		
		private const string PCUBED_ERROR_PREFIX = "[PCubed Request Error] ";
		private const string SERVER_ERROR_PREFIX = "[Server Request Error] ";
		[SerializeField]protected DefaultErrorStrings m_defaultServerErrorStrings;
		[SerializeField]protected DefaultErrorStrings m_defaultPCubedErrorStrings;

		protected PCubed.PCubedManager m_pcubed;
		protected BaseAppServerManager m_server;
		
		/// <summary>
		/// Each list keeps registration order, and Add does not check for duplicates, so the same
		/// delegate can be stored and invoked twice.
		/// </summary>
		protected Dictionary<Error, List<HandleRequestError>>	m_appErrorHandlers = new Dictionary<Error, List<HandleRequestError>>();
		protected Dictionary<int, List<HandleRequestError>> 	m_httpErrorHandlers = new Dictionary<int, List<HandleRequestError>>();
		
		protected ErrorContext m_recentError;
		public ErrorContext MostRecentErrorContext { get { return m_recentError; } }
		
		public virtual void Initialise(PCubed.PCubedManager pcubedManager, BaseAppServerManager serverManager)
		{
			m_pcubed = pcubedManager;
			m_server = serverManager;
					
			// The PCubed manager is used as its own error registry here, and every listed PCubed
			// error is routed to the same OnPCubedError callback.
			PCubed.IRequestErrorHandler handler = m_pcubed;
			handler.AddErrorHandler(PCubed.Error.ServiceUnavailable, OnPCubedError);
			handler.AddErrorHandler(PCubed.Error.InvalidSession, OnPCubedError);
			handler.AddErrorHandler(PCubed.Error.ExpiredSession, OnPCubedError);
			handler.AddErrorHandler(PCubed.Error.UserBanned, OnPCubedError);
			handler.AddErrorHandler(PCubed.Error.LoginFailed, OnPCubedError);
			handler.AddErrorHandler(PCubed.Error.BindFailed, OnPCubedError);
			handler.AddErrorHandler(PCubed.Error.CreateAccountFailed, OnPCubedError);
			handler.AddErrorHandler(PCubed.Error.UpgradeAccountFailed, OnPCubedError);
			
			handler.AddErrorHandler(PCubed.Error.InvalidFacebookToken, OnPCubedError);
		}
		
		protected virtual void SetDefaultPCubedErrorContext(PCubed.Error errorCode)
		{
			// A PCubed context uses the error's enum name as its message and its integer value as
			// its code. It gets a single Confirm button with no action.
			m_recentError = new ErrorContext(
				m_defaultPCubedErrorStrings.Title,
				errorCode.ToString(),
				((int)errorCode).ToString(),
				new ErrorContext.ErrorButton(m_defaultPCubedErrorStrings.Confirm, null));
		}
		
		protected virtual void LogPCubedError(PCubed.Error errorCode)
		{
			if (!m_pcubed.SuppressErrors)
				MelriLor.Core.Log.Error(String.Format("{0} {1} {2}", PCUBED_ERROR_PREFIX, (int)errorCode, errorCode.ToString()));
		}
		
		protected virtual void SetDefaultServerErrorContext(string errorMessage, int? errorCode)
		{
			// A null code is shown as "-". The title and message always come from the inspector
			// strings rather than from the errorMessage argument.
			string code = (errorCode.HasValue) ? errorCode.Value.ToString() : "-";
			
			m_recentError = new ErrorContext(
				m_defaultServerErrorStrings.Title,
				m_defaultServerErrorStrings.Message,
				code,
				new ErrorContext.ErrorButton(m_defaultServerErrorStrings.Confirm, null));
		}
		
		protected virtual void LogServerError(string error, int? errorCode = null)
		{
			// The inner if/else has no braces and sits entirely under the suppression check, so
			// neither log line runs when the server suppresses errors.
			if (!m_server.SuppressErrors)
				if(errorCode.HasValue)
					MelriLor.Core.Log.Error(String.Format("{0} {1} {2}", SERVER_ERROR_PREFIX, errorCode.Value, error));
				else
					MelriLor.Core.Log.Error(String.Format("{0} {1}", SERVER_ERROR_PREFIX, error));
		}
		
		private void OnPCubedError(PCubed.Request request)
		{
			SetDefaultPCubedErrorContext(request.Status.PCubedError);
			LogPCubedError(request.Status.PCubedError);
		}
		             
		public void HandleErrors(Request request)
		{
			// A request that has no status is ignored here.
			if (request.Status == null)
				return;
			
			List<HandleRequestError> handlers;
				
			// App-error handlers run before HTTP-code handlers. A status whose Error is None still
			// runs any handlers registered under None.
			if (m_appErrorHandlers.TryGetValue(request.Status.Error, out handlers))
			{
				for (int i = 0; i < handlers.Count; i++)
				{
					handlers[i](request);
				}
			}
			
			if (m_httpErrorHandlers.TryGetValue(request.Status.HttpStatusCode, out handlers))
			{
				for (int i = 0; i < handlers.Count; i++)
				{
					handlers[i](request);
				}
			}
		}
		
		public void AddErrorHandler(Error error, HandleRequestError handler)
		{
			List<HandleRequestError> handlers;
						
			// The list for a key is created on that key's first registration.
			if (!m_appErrorHandlers.TryGetValue(error, out handlers))
			{
				handlers = new List<HandleRequestError>();
				m_appErrorHandlers[error] = handlers;
			}
			
			handlers.Add(handler);
		}
		
		public void RemoveErrorHandler(Error error, HandleRequestError handler)
		{
			List<HandleRequestError> handlers;
			
			// Removing an unknown key or handler does nothing, and an emptied list stays in the
			// dictionary.
			if (m_appErrorHandlers.TryGetValue(error, out handlers))
			{
				handlers.Remove(handler);
			}
		}
		
		public void AddErrorHandler(int errorCode, HandleRequestError handler)
		{
			List<HandleRequestError> handlers;
						
			if (!m_httpErrorHandlers.TryGetValue(errorCode, out handlers))
			{
				handlers = new List<HandleRequestError>();
				m_httpErrorHandlers[errorCode] = handlers;
			}
			
			handlers.Add(handler);
		}
		
		public void RemoveErrorHandler(int errorCode, HandleRequestError handler)
		{
			List<HandleRequestError> handlers;
			
			if (m_httpErrorHandlers.TryGetValue(errorCode, out handlers))
			{
				handlers.Remove(handler);
			}
		}
	}
}
