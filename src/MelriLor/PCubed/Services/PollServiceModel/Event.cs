using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services.PollServiceModel
{
	/// <summary>
	/// Represents an active event, which a corresponding poll will be
	/// associated with.
	/// </summary>
	public class Event
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Event()
		{
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		public int Id { get; private set; }


		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name { get; private set; }


		/// <summary>
		/// Gets the start time for the event.
		/// </summary>
		public DateTime StartTime { get; private set; }


		/// <summary>
		/// Gets the end time for the event.
		/// </summary>
		public DateTime EndTime { get; private set; }


		/// <summary>
		/// Gets the data block.
		/// </summary>
		public string Data { get; private set; }


		/// <summary>
		/// Gets the meta block.
		/// </summary>
		public string Meta { get; private set; }

		/// <summary>
		/// Create from a data tree from a network call.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>Event instance.</returns>
		public static Event CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			// Any missing or unconvertible field makes the whole event null, after the exception
			// and raw data are logged.
			try
			{
				Event poll = new Event();
				poll.Initialise(dataTree);			
				return poll;
				
			}catch (Exception e)
			{
				Log.Debug(e.ToString());
				Log.Debug(JSON.Serialise(dataTree, false, false));
				return null;
			}
		}

		public override string ToString()
		{
			return string.Format("[Event: Id={0}, Name={1}, StartTime={2}, EndTime={3}, Data={4}, Meta={5}]", Id, Name, StartTime, EndTime, Data, Meta);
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

			// Every key is required, because the indexer throws when one is absent.
			// Convert.ToString of a null value yields an empty string.
			Id = Convert.ToInt32(dataTree["id"]);
			Name = Convert.ToString(dataTree["name"]);
			// The times are parsed with the current culture's rules by Convert.ToDateTime.
			StartTime = Convert.ToDateTime(dataTree["start_time"]);
			EndTime = Convert.ToDateTime(dataTree["end_time"]);
			Data = Convert.ToString(dataTree["data"]);
			Meta = Convert.ToString(dataTree["meta"]);		
		}
	}
}
