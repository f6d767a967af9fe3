using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.PCubed;


namespace AppServer
{
	public class Request
	{
		public enum Type
		{
			GET,
			POST
		}

		#region Public Accessors
		/// <summary>
		/// Gets a value indicating whether this <see cref="AppServer.Request"/> should be verified.
		/// </summary>
		/// <value><c>true</c> if verify message; otherwise, <c>false</c>.</value>
		public bool VerifyMessage { get { return m_verifyMessage; } }

		/// <summary>
		/// Gets a value indicating whether this <see cref="AppServer.Request"/> requires a session.
		/// If this is set to false, the user must log in.
		/// </summary>
		/// <value><c>true</c> if requires session; otherwise, <c>false</c>.</value>
		public bool RequiresSession { get { return m_requiresSession; } }

		public bool IsComplete { get { return m_isCompleted; } }
		/// <summary>
		/// A null Status counts as success once the request is complete.
		/// </summary>
		public bool IsSuccessful { get { return IsComplete && (Status == null || Status.Error == Error.None); } }
		public bool HasCompleteCallback { get { return m_onCompleteCallback != null; } }
		public MelriLor.PCubed.User User { get { return m_user; } }
		public Type RequestType { get { return m_requestType; } }
		public RequestStatus Status { get { return m_status; } }
		public float StartTime { get { return m_startTime; } }
		public float EndTime { get { return m_endTime; } }
		public string URL { get { return m_url; } }
		public System.Collections.Generic.IDictionary<string, object> ResponseData { get { return m_responseData; } }
		public System.Collections.Generic.IDictionary<string, object> RequestData { get { return m_requestData; } }
		public float RunTime
		{
			get
			{
				// Once completed, this is the total duration. Before that, it is the elapsed time
				// since Begin, or 0 if Begin was never called, because the start time stays at
				// float.MinValue.
				if (EndTime > StartTime) { return EndTime - StartTime; }
				if (StartTime > 0) { return Time.realtimeSinceStartup - StartTime; }
				return 0f;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Sets a callback to be called when complete.
		/// </summary>
		/// <param name="onCompleteCallback">On complete callback.</param>
		public void SetCompleteCallback(System.Action<Request> onCompleteCallback)
		{
			// Replaces any earlier callback, so only one callback is kept.
			m_onCompleteCallback = onCompleteCallback;
		}

		/// <summary>
		/// Sets an argument to be passed in with this <see cref="AppServer.Request"/>.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void SetArgument(string key, object value)
		{
			m_requestData[key] = value;
		}

		/// <summary>
		/// Starts this <see cref="AppServer.Request"/>.
		/// </summary>
		public void Begin()
		{
			m_startTime = Time.realtimeSinceStartup;
			m_isCompleted = false;
		}

		/// <summary>
		/// Completes this <see cref="AppServer.Request"/> with the specified status and respond.
		/// </summary>
		/// <param name="status">Status.</param>
		/// <param name="response">Response.</param>
		public void Complete(RequestStatus status, System.Collections.Generic.IDictionary<string, object> response)
		{
			// Only the first Complete counts. Later calls cannot overwrite the status or run the
			// callback again.
			if (m_isCompleted == false)
			{
				m_endTime = Time.realtimeSinceStartup;
				m_status = status;
				m_isCompleted = true;
				m_responseData = response;
				// The callback runs after all fields are set, so it sees the final status, end
				// time and response.
				if (m_onCompleteCallback != null) { m_onCompleteCallback(this); }
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="AppServer.Request"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="AppServer.Request"/>.</returns>
		public override string ToString() { return string.Format ("[Request: VerifyMessage={0}, RequiresSession={1}, URL={2}, Status={3}, IsComplete={4}, IsSuccessful={5}, User={6}, StartTime={7}, EndTime={8}, RunTime={9}]", m_verifyMessage, m_requiresSession, m_url, m_status, m_isCompleted, IsSuccessful, User != null ? User.PCubedID : -1, m_startTime, m_endTime, RunTime); }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="AppServer.Request"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		public Request(string url)
		{
			m_url = url;
			m_isCompleted = false;
			m_status = null;
			// float.MinValue marks the request as not yet started, and RunTime checks for this.
			m_startTime = float.MinValue;
			m_endTime = float.MinValue;
			m_requestType = Type.POST;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AppServer.Request"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="user">User.</param>
		/// <param name="type">Type.</param>
		public Request(string url, MelriLor.PCubed.User user, Type type = Type.POST) :
			this(url)
		{
			m_user = user;
			m_requestType = type;
		}
		#endregion

		#region Private Members
		bool m_isCompleted;
		bool m_verifyMessage = true;
		bool m_requiresSession = true;
		MelriLor.PCubed.User m_user;
		Type m_requestType = Type.POST;
		RequestStatus m_status;
		float m_startTime;
		float m_endTime;
		string m_url = string.Empty;
		System.Action<Request> m_onCompleteCallback;
		System.Collections.Generic.IDictionary<string, object> m_requestData = new System.Collections.Generic.Dictionary<string, object>();
		System.Collections.Generic.IDictionary<string, object> m_responseData;
		#endregion
	}
}
