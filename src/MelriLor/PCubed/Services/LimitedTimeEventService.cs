using System;
using System.Collections.Generic;
using Core = MelriLor.Core;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Keeps the limited time events the user takes part in. Events are cached under
	/// c_offlineEventsKey, so the last known events are there before the server replies, and stay
	/// until they are purged after they end.
	/// </summary>
	public class LimitedTimeEventService : OnlineService
	{
		/// <summary>
		/// A user's final standing in an event and the reward for it.
		/// </summary>
		public class RankedRewardResult
		{
			/// <summary>
			/// Null when the leaderboard has no partitions.
			/// </summary>
			public int? Partition;
			public double Rank;
			public long Score;
			public Reward Reward;
		}

		private const string c_offlineEventsKey = "pcub:lte:e";

		private UserService m_userService;
		private TimeService m_timeService;
		private Dictionary<int, LimitedTimeEvent> m_currentEvents = new Dictionary<int, LimitedTimeEvent>();

		/// <summary>
		/// The known events by ID.
		/// </summary>
		public IDictionary<int, LimitedTimeEvent> CurrentEvents
		{
			get { return m_currentEvents; }
		}

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);

			m_userService = serviceManager.GetService<UserService>();
			m_timeService = serviceManager.GetService<TimeService>();

			LoadOfflineEvents();
		}

		/// <summary>
		/// Removes every event that ended more than daysGrace days ago by server time (with 0, as
		/// soon as it ends), calling onEventPurged for each. Returns false, purging nothing, when
		/// the server time is not reliable.
		/// </summary>
		public bool PurgeAllExpiredEvents(int daysGrace, Action<LimitedTimeEvent> onEventPurged)
		{
			if (m_timeService == null || m_timeService.ServerTimeReliability != TimeService.Reliability.TimeReliable)
			{
				return false;
			}

			DateTime cutoff = m_timeService.ComputedCurrentServerTime.AddDays(-daysGrace);
			List<LimitedTimeEvent> expired = new List<LimitedTimeEvent>();
			foreach (LimitedTimeEvent lte in m_currentEvents.Values)
			{
				if (lte.EndTime <= cutoff)
				{
					expired.Add(lte);
				}
			}

			for (int i = 0; i < expired.Count; ++i)
			{
				m_currentEvents.Remove(expired[i].ID);
				if (onEventPurged != null)
				{
					onEventPurged(expired[i]);
				}
			}

			if (expired.Count > 0)
			{
				SaveOfflineEvents();
			}

			return true;
		}

		/// <summary>
		/// Fetches the current user's events. Each event in the reply's "events" list is added or
		/// replaces the one with its ID; with clearExisting the events not in the reply are dropped
		/// too. A failed request leaves the events as they were.
		/// </summary>
		public AsyncPCubedOperation<bool> RefreshInboxEvents(bool clearExisting, Action<bool> onEventsRefreshed)
		{
			Request request = new Request("/lte/inbox/get", m_userService.CurrentUser);
			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>(request);
			request.SetCompleteCallback((r) => { OnEventsReceived(r, clearExisting, op, onEventsRefreshed); });

			m_requestManager.SendRequest(request);
			return op;
		}

		private void OnEventsReceived(Request request, bool clearExisting, AsyncPCubedOperation<bool> op, Action<bool> onEventsRefreshed)
		{
			bool success = false;
			IList<object> eventList;
			if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "events", out eventList))
			{
				success = true;
				if (clearExisting)
				{
					m_currentEvents.Clear();
				}

				for (int i = 0; i < eventList.Count; ++i)
				{
					LimitedTimeEvent lte = LimitedTimeEvent.CreateFromDataTree(eventList[i] as IDictionary<string, object>);
					if (lte != null)
					{
						m_currentEvents[lte.ID] = lte;
					}
				}

				SaveOfflineEvents();
			}

			op.Complete(success);
			if (onEventsRefreshed != null)
			{
				onEventsRefreshed(success);
			}
		}

		private void SaveOfflineEvents()
		{
			List<IDictionary<string, object>> eventTrees = new List<IDictionary<string, object>>();
			foreach (LimitedTimeEvent lte in m_currentEvents.Values)
			{
				eventTrees.Add(lte.GenerateDataTree());
			}

			Core.Storage.KeyValueStorage.SetValue(c_offlineEventsKey, (Core.Storage.Value)Core.JSON.Serialise(eventTrees, false, false));
			Core.Storage.KeyValueStorage.Flush();
		}

		private void LoadOfflineEvents()
		{
			m_currentEvents.Clear();

			string offlineEvents;
			if (Core.Storage.KeyValueStorage.TryGetValue(c_offlineEventsKey, out offlineEvents))
			{
				IList<object> eventList = Core.JSON.Deserialise(offlineEvents) as IList<object>;
				if (eventList != null)
				{
					for (int i = 0; i < eventList.Count; ++i)
					{
						LimitedTimeEvent lte = LimitedTimeEvent.CreateFromDataTree(eventList[i] as IDictionary<string, object>);
						if (lte != null)
						{
							m_currentEvents[lte.ID] = lte;
						}
					}
				}
			}
		}
	}
}
