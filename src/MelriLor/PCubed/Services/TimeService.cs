using System;
using UnityEngine;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Keeps the server's clock: Synchronise asks the server for its time, which then runs on from
	/// the engine's real-time clock, so changing the device clock does not move it. Until the first
	/// successful sync the device's UTC clock stands in.
	/// </summary>
	public class TimeService : OnlineService
	{
		public enum Reliability
		{
			/// <summary>
			/// Never synchronised and no request made yet.
			/// </summary>
			TimeUnreliable,
			/// <summary>
			/// Not yet synchronised; a request is on its way.
			/// </summary>
			TimeUnreliableSynchronising,
			/// <summary>
			/// Synchronised with the server; stays so even when a later sync fails.
			/// </summary>
			TimeReliable,
			/// <summary>
			/// Not synchronised, and the last request failed.
			/// </summary>
			TimeUnreliableDisconnected
		}

		private Request m_syncRequest;
		private bool m_hasServerTime;
		private double m_serverSecondsAtSync;
		private float m_realtimeAtSync;

		public Reliability ServerTimeReliability { get; private set; }

		/// <summary>
		/// The current server time in UTC.
		/// </summary>
		public DateTime ComputedCurrentServerTime
		{
			get { return Helpers.EpochTimeStamp.AddSeconds(ComputedCurrentServerSeconds); }
		}

		/// <summary>
		/// The current server time in whole seconds past the epoch.
		/// </summary>
		public long ComputedCurrentServerTimeRaw
		{
			get { return (long)ComputedCurrentServerSeconds; }
		}

		private double ComputedCurrentServerSeconds
		{
			get
			{
				if (m_hasServerTime)
				{
					return m_serverSecondsAtSync + (Time.realtimeSinceStartup - m_realtimeAtSync);
				}

				return (DateTime.UtcNow - Helpers.EpochTimeStamp).TotalSeconds;
			}
		}

		/// <summary>
		/// Requests the server time. While a request is on its way another is sent only with force;
		/// the reply to the newest request is the one used. Needs no session.
		/// </summary>
		public void Synchronise(bool force)
		{
			if (!force && m_syncRequest != null && !m_syncRequest.IsComplete)
			{
				return;
			}

			if (ServerTimeReliability != Reliability.TimeReliable)
			{
				ServerTimeReliability = Reliability.TimeUnreliableSynchronising;
			}

			Request request = new Request("/time/get") { RequiresSession = false };
			m_syncRequest = request;
			request.SetCompleteCallback(OnTimeReceived);
			m_requestManager.SendRequest(request);
		}

		private void OnTimeReceived(Request request)
		{
			if (request != m_syncRequest)
			{
				return;
			}

			double serverSeconds;
			if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "time", out serverSeconds))
			{
				// The reply left the server about half the round trip ago.
				m_serverSecondsAtSync = serverSeconds + request.RunTime / 2f;
				m_realtimeAtSync = Time.realtimeSinceStartup;
				m_hasServerTime = true;
				ServerTimeReliability = Reliability.TimeReliable;
			}
			else if (ServerTimeReliability != Reliability.TimeReliable)
			{
				ServerTimeReliability = Reliability.TimeUnreliableDisconnected;
			}
		}
	}
}
