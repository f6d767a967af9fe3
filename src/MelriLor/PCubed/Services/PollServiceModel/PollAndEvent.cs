using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services.PollServiceModel
{
	/// <summary>
	/// Combines together a poll and event into a single object - which typically
	/// represents the current active poll and event.
	/// </summary>
	public class PollAndEvent
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public PollAndEvent()
		{
		}

		/// <summary>
		/// Create from a data tree from a network call.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>PollAndEvent instance.</returns>
		public static PollAndEvent CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			// Any failure, such as a missing key, a wrong type or a failed child parse, is logged
			// with the raw data and turned into null.
			try
			{
				PollAndEvent poll = new PollAndEvent();
				poll.Initialise(dataTree);			
				return poll;
				
			}catch (Exception e)
			{
				Log.Debug(e.ToString());
				Log.Debug(JSON.Serialise(dataTree, false, false));
				return null;
			}
		}


		/// <summary>
		/// Gets the event for the poll.
		/// </summary>
		public Event Event { get; private set; }


		/// <summary>
		/// Gets the poll.
		/// </summary>
		public Poll Poll { get; private set; }

		public override string ToString()
		{
			return string.Format("[PollAndEvent: Event={0}, Poll={1}]", Event, Poll);
		}


		/// <summary>
		/// Initialise from the given data tree.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		protected void Initialise(IDictionary<string, object> dataTree)
		{
			if (dataTree == null)
			{
				throw new Exception("Data not given.");
			}

			// The indexer throws when the key is missing, and the cast gives null for a map that
			// is not a Dictionary; the child factory then returns null and this throws.
			Event = Event.CreateFromDataTree(dataTree["event"] as Dictionary<string, object>);
			if (Event == null)
			{
				throw new Exception("Event initiation failed.");
			}


			Poll = Poll.CreateFromDataTree(dataTree["poll"] as Dictionary<string, object>);
			if (Poll == null)
			{
				throw new Exception("Poll initiation failed.");
			}
		}
	}
}
