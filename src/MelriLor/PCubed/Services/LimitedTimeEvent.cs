using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Limited Time Event
	/// </summary>
	public class LimitedTimeEvent
	{
		/// <summary>
		/// Which types of limited time event exist
		/// </summary>
		public enum LTEType
		{
			// constants
			Unknown = 0,
			
			/// <summary>
			/// These values are sent by the server as numbers; the enum members map to them
			/// directly.
			/// </summary>
			AllianceEvent = 257,
			UserEvent = 258
		}

		/// <summary>
		/// Limeted Time Event leaderboard definition.
		/// </summary>
		public class LTELeaderboard
		{
			public LTELeaderboard()
			{
			}
			
			public int ID { get; private set; }
			

			public string Name { get; private set; }
			

			public static LTELeaderboard CreateFromDataTree(IDictionary<string, object> dataTree)
		    {
				int id;
				string name;
		        // A null tree or a missing id or name gives null, so callers can filter out bad
		        // entries.
		        if (dataTree != null && Helpers.TryGetTypedValue<int>(dataTree, "id", out id) && Helpers.TryGetTypedValue<string>(dataTree, "name", out name))
				{
					return new LTELeaderboard()
					{
						ID = id, 
						Name = name
					};
				}
		        return null;
		    }
			
			public Dictionary<string, object> ToDataTree()
			{
				return new Dictionary<string, object>()
				{
					{ "id", ID },
					{ "name", Name }
				};
			}

			public override string ToString()
			{
				return string.Format("[LTELeaderboard: ID={0}, Name={1}]", ID, Name);
			}
		}
			
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public LimitedTimeEvent()
		{	
		}
		
		/// <summary>
		/// ID of the event.
		/// </summary>
		public int ID { get; private set; }
		
		/// <summary>
		/// Type of event.
		/// </summary>
		public LTEType Type { get; private set; }
		
		/// <summary>
		/// Start time of event.  This is the time in SECONDS past the Epoch - Best used using
		/// whichever frameworks time conversion methods
		/// </summary>
		public long StartTimeRaw { get; private set; }
		public DateTime StartTime { get { return Helpers.EpochTimeToUTCTime(StartTimeRaw); } }

		/// <summary>
		/// End time of event.  This is the time in SECONDS past the Epoch - Best used using
		/// whichever frameworks time conversion methods
		/// </summary>
		public long EndTimeRaw { get; private set; }
		public DateTime EndTime { get { return Helpers.EpochTimeToUTCTime(EndTimeRaw); } }

		/// <summary>
		/// Text describing the event.
		/// </summary>
		public IDictionary<string, object> Data { get; private set; }
		
		/// <summary>
		/// An identifier string for the event.  Used to look up text/images locally.
		/// </summary>
		public string Hash { get; private set; }
		
		/// <summary>
		/// The leaderboards for you to post to for this LTE.
		/// </summary>
		public List<LTELeaderboard> Leaderboards { get; private set; }
		
		/// <summary>
		/// The rewards for your progression through the LTE.
		/// </summary>
		public List<Reward> Rewards { get; private set; }

		/// <summary>
		/// Create a LimitedTimeEvent from a data tree.
		/// </summary>
		/// <param name="dataTree">Data tree.</param>
		/// <returns>LimitedTimeEvent instance.</returns>
		public static LimitedTimeEvent CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			LimitedTimeEvent lte = new LimitedTimeEvent();
			// PopulateFromDataTree is not null-safe, so the null check has to come first.
			if (dataTree != null && lte.PopulateFromDataTree(dataTree))
			{
				return lte;
			}
			
			return null;
		}
		
		public bool PopulateFromDataTree(IDictionary<string, object> dataTree)
		{
			string hash;
			int id;
			IDictionary<string, object> data;
			int lteType;
			
			// id, hash, data and type are all required; on failure nothing is assigned and false
			// is returned.
			if (Helpers.TryGetTypedValue<int>(dataTree, "id", out id) &&
			    Helpers.TryGetTypedValue<string>(dataTree, "hash", out hash) && 
			    Helpers.TryGetTypedValue<IDictionary<string, object>>(dataTree, "data", out data) &&
			    Helpers.TryGetTypedValue<int>(dataTree, "type", out lteType))
			{
				
				ID = id;
				Hash = hash;
				Data = data;
				
				long startTime;
				long endTime;
				
				// Start and end times are optional epoch seconds. If they are absent they stay 0,
				// which converts to the epoch itself.
				if (Helpers.TryGetTypedValue<long>(dataTree, "start_time", out startTime)){
					StartTimeRaw = startTime;
				}
				
				if (Helpers.TryGetTypedValue<long>(dataTree, "end_time", out endTime)){
					EndTimeRaw = endTime;
				}
				
				// Type numbers the enum does not define, e.g. 300, become Unknown instead of an
				// undefined enum value.
				if (Enum.IsDefined(typeof(LTEType), lteType))
				{
					Type = (LTEType)lteType;
				}
				else
				{
					Type = LTEType.Unknown;
				}
				
				IList<object> lbArray;
				// Leaderboards and Rewards stay null unless their keys are present; malformed
				// entries are dropped.
				if (Helpers.TryGetTypedValue<IList<object>>(dataTree, "leaderboards", out lbArray))
				{
					Leaderboards = new List<LTELeaderboard>();
					foreach (var lb in lbArray)
					{
						var lbInfo = LimitedTimeEvent.LTELeaderboard.CreateFromDataTree(lb as IDictionary<string, object>);
						if (lbInfo != null)
						{
							Leaderboards.Add(lbInfo);
						}
					}
				}
				
				// check if we have any rewards
				IList<object> rewardArray;
				if (Helpers.TryGetTypedValue<IList<object>>(dataTree, "rewards", out rewardArray))
				{
					Rewards = new List<Reward>();
					foreach (var r in rewardArray)
					{
						var rInfo = Reward.CreateFromDataTree(r as IDictionary<string, object>);
						if (rInfo != null)
						{
							Rewards.Add(rInfo);
						}
					}
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Leaderboards and rewards are written only when non-empty, so an empty list does not
		/// round-trip and comes back null.
		/// </summary>
		public IDictionary<string, object> GenerateDataTree()
		{
			var dict = new Dictionary<string, object>()
			{
				{ "id", ID },
				{ "hash", Hash },
				{ "data", Data},
				{ "type", (int)Type },
				{ "start_time", StartTimeRaw },
				{ "end_time", EndTimeRaw }
			};
			
			if (Leaderboards != null && Leaderboards.Count > 0)
			{
				dict["leaderboards"] = Leaderboards.ConvertAll(lb=>lb.ToDataTree());
			}
			
			if (Rewards != null && Rewards.Count > 0)
			{
				dict["rewards"] = Rewards.ConvertAll(r=>r.ToDataTree());
			}
			
			return dict;
		}

		public override string ToString()
		{
			// Formats the UTC times converted from the epoch fields; "zzz" adds the offset.
			const string kDateFormat = "MMMM dd, yyyy H:mm:ss zzz";
			
			string result = string.Format("[LimitedTimeEvent: ID={0}, Type={1}, StartTime={2}, EndTime={3}, Data={4}, Hash={5}]", 
				ID, 
				Type, 
				StartTime.ToString(kDateFormat), 
				EndTime.ToString(kDateFormat),
				Data, 
				Hash);
			return result;
		}
	}
}
