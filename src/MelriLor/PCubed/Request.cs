using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.PCubed
{
	/// <summary>
	/// One call to the back end: the endpoint URL, its arguments, and once complete the status
	/// and reply. A request manager sends it and completes it.
	/// </summary>
	public class Request
	{
		#region Public Accessors
		/// <summary>
		/// When true the request manager signs the message with the app secret.
		/// </summary>
		public bool VerifyMessage { get { return m_verifyMessage; } }

		/// <summary>
		/// When true the request must be sent with a logged-in user's session.
		/// </summary>
		public bool RequiresSession
		{
			get { return m_requiresSession; }
			set { m_requiresSession = value; }
		}

		public bool IsComplete { get { return m_isCompleted; } }

		/// <summary>
		/// A null Status counts as success once the request is complete.
		/// </summary>
		public bool IsSuccessful { get { return IsComplete && (Status == null || Status.PCubedError == Error.None); } }
		public User User { get { return m_user; } }
		public RequestStatus Status { get { return m_status; } }
		public float StartTime { get { return m_startTime; } }
		public float EndTime { get { return m_endTime; } }
		public string URL { get { return m_url; } }
		public IDictionary<string, object> ResponseData { get { return m_responseData; } }
		public IDictionary<string, object> RequestData { get { return m_requestData; } }

		/// <summary>
		/// The total duration once complete; before that the time since Begin, or 0 if Begin was
		/// never called.
		/// </summary>
		public float RunTime
		{
			get
			{
				if (EndTime > StartTime) { return EndTime - StartTime; }
				if (StartTime > float.MinValue) { return Time.realtimeSinceStartup - StartTime; }
				return 0f;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Replaces any earlier callback, so only one callback is kept.
		/// </summary>
		public void SetCompleteCallback(System.Action<Request> onCompleteCallback)
		{
			m_onCompleteCallback = onCompleteCallback;
		}

		public void SetArgument(string key, object value)
		{
			m_requestData[key] = value;
		}

		/// <summary>
		/// Marks the request as sent. A request can be sent again after it completed.
		/// </summary>
		public void Begin()
		{
			m_startTime = Time.realtimeSinceStartup;
			m_endTime = float.MinValue;
			m_isCompleted = false;
		}

		/// <summary>
		/// Only the first Complete after Begin counts; the callback runs after every field is set.
		/// With logErrors set, a failed request is logged.
		/// </summary>
		public void Complete(RequestStatus status, IDictionary<string, object> response, bool logErrors)
		{
			if (m_isCompleted == false)
			{
				m_endTime = Time.realtimeSinceStartup;
				m_status = status;
				m_isCompleted = true;
				m_responseData = response;

				if (logErrors && !IsSuccessful)
				{
					Core.Log.Warning("PCubed request {0} failed: {1}", m_url, m_status);
				}

				if (m_onCompleteCallback != null) { m_onCompleteCallback(this); }
			}
		}

		public override string ToString()
		{
			return string.Format("[Request: URL={0}, Status={1}, IsComplete={2}, IsSuccessful={3}, User={4}, RunTime={5}]", m_url, m_status, m_isCompleted, IsSuccessful, m_user != null ? m_user.PCubedID : -1, RunTime);
		}
		#endregion

		#region Constructors
		public Request(string url)
		{
			m_url = url;
		}

		public Request(string url, User user) : this(url)
		{
			m_user = user;
		}
		#endregion

		#region Private Members
		bool m_isCompleted = false;
		bool m_verifyMessage = true;
		bool m_requiresSession = true;
		User m_user;
		RequestStatus m_status;
		// float.MinValue marks the request as not yet started or not yet finished.
		float m_startTime = float.MinValue;
		float m_endTime = float.MinValue;
		string m_url = string.Empty;
		System.Action<Request> m_onCompleteCallback;
		IDictionary<string, object> m_requestData = new Dictionary<string, object>();
		IDictionary<string, object> m_responseData;
		#endregion
	}
}
