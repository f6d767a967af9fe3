/*
 * Turns an event payload dictionary into an EventData. "id" is required, and each other key is
 * optional and fills the field of the same name when present. Every parsed entry is stamped with
 * the event id. The "fs" key is not stored; it is passed to SchoolRankManager.SetFactionScores as
 * a side effect. "cm" becomes a list of lists of ConsideredMatch, and oversized or empty results
 * are only logged, not rejected.
 */
using System.Collections.Generic;	
using System;
public class EventData
{
	public long id;
	public List<LeaderboardEntry> lb;
	public LeaderboardEntry us;
	public List<LeaderboardEntry> m;
	public List<long> lm;
	public List<List<ConsideredMatch>> cm;
	public long cms;
	public UnityEngine.Vector2 cmr = UnityEngine.Vector2.zero;
	public Dictionary<string, object> mp;

	/// <summary>
	/// A LeaderboardEntry plus an optional "message_count", which stays 0 when the key is absent.
	/// </summary>
	public class ConsideredMatch : LeaderboardEntry
	{
		public long MessageCount;

		public static ConsideredMatch Parse( IDictionary<string, object> data )
		{
			var match = LeaderboardEntry.Parse<ConsideredMatch>(data);
			object temp_obj;
			if (data.TryGetValue("message_count", out temp_obj))
			{
				// Convert.ToInt64 accepts any boxed numeric type, unlike the direct (long)
				// unboxing used in EventData.Parse.
				match.MessageCount = Convert.ToInt64(temp_obj);
			}
			return match;
		}
	}

	public EventData()
	{
	}

	public static EventData Parse( IDictionary<string, object> data )
	{
		var r = new EventData();
		// A direct (long) unbox needs the value boxed exactly as long: an int or double throws
		// InvalidCastException, and a missing key throws KeyNotFoundException. The same holds for
		// "lm" items, "cms", "min_rank" and "max_rank".
		r.id = (long)data["id"];

		object temp_obj;
		if (data.TryGetValue("lb", out temp_obj))
		{
			// A present key must hold a List<object>; any other type makes list null, and reading
			// Count then throws.
			var list = temp_obj as List<object>;
			r.lb = new List<LeaderboardEntry>(list.Count);

			for (int i = 0; i < list.Count; ++i)
			{
				var lb_data = list[i] as IDictionary<string, object>;
				var entry = LeaderboardEntry.Parse<LeaderboardEntry>(lb_data);
				entry.EventID = r.id;
				r.lb.Add(entry);
			}
		}
		if (data.TryGetValue("m", out temp_obj))
		{
			var list = temp_obj as List<object>;
			r.m = new List<LeaderboardEntry>(list.Count);

			for (int i = 0; i < list.Count; ++i)
			{
				var lb_data = list[i] as IDictionary<string, object>;
				var entry = LeaderboardEntry.Parse<LeaderboardEntry>(lb_data);
				entry.EventID = r.id;
				r.m.Add(entry);
			}
		}
		if (data.TryGetValue("us", out temp_obj))
		{
			var ret = temp_obj as IDictionary<string, object>;
			// A null or non-dictionary "us" value is tolerated and leaves us null.
			if (ret != null)
			{
				r.us = LeaderboardEntry.Parse<LeaderboardEntry>(ret);
				r.us.EventID = r.id;
			}
		}
		if (data.TryGetValue("fs", out temp_obj))
		{
			var factionData = temp_obj as IDictionary<string, object>;
			ManagerCollection.Get<SchoolRankManager>().SetFactionScores(factionData);
		}
		if (data.TryGetValue("lm", out temp_obj))
		{
			var lb_matches = temp_obj as List<object>;
			r.lm = new List<long>(lb_matches.Count);
			for (int i = 0; i < lb_matches.Count; ++i)
			{
				r.lm.Add((long)lb_matches[i]);
			}
		}

		if (data.TryGetValue("cm", out temp_obj))
		{
			// Both levels must be Dictionary<string, object>. The outer list follows the
			// dictionary's enumeration order, and the keys themselves are discarded.
			var cm_dictionary = temp_obj as Dictionary<string, object>;
			r.cm = new List<List<ConsideredMatch>>(cm_dictionary.Count);
			foreach (var kvp in cm_dictionary)
			{
				var rankDictionary = kvp.Value as Dictionary<string, object>;

				var matches = new List<ConsideredMatch>();

				foreach (var rankKvp in rankDictionary)
				{
					var cm_data = rankKvp.Value as IDictionary<string, object>;

					var consideredMatch = ConsideredMatch.Parse(cm_data);
					consideredMatch.EventID = r.id;
					matches.Add(consideredMatch);
				}

				r.cm.Add(matches);

			}

			// HACK for identifying when matchmaking logic is broken again...
			// server should not ever send us this much data!  But who knows, they might.
			if (r.cm.Count > 4)
			{

				DKCLog.Error("Matchmaking got {0} passes!", r.cm.Count.ToString() );

			}
			if (r.cm.Count > 1 && r.cm[1].Count == 0 )
			{
				DKCLog.Error("Matchmaking First pass is empty? oops! Send picture of matchmaking results to Morgan plox =]");
			}
		}
		if (data.TryGetValue("cms", out temp_obj))
		{
			r.cms = (long)temp_obj;
		}
		if (data.TryGetValue("cmr", out temp_obj))
		{
			var cm_range = temp_obj as Dictionary<string, object>;
			var min_rank = (long)cm_range["min_rank"];
			var max_rank = (long)cm_range["max_rank"];
			// For example, min_rank 10 and max_rank 50 give (10, 50) as x and y; without "cmr" the
			// value stays (0, 0).
			r.cmr = new UnityEngine.Vector2((float)min_rank, (float)max_rank);
		}
		if (data.TryGetValue("mp", out temp_obj))
		{
			// Stored as is; a value that is not a Dictionary<string, object> leaves mp null.
			r.mp = temp_obj as Dictionary<string, object>;
		}
		return r;
	}


}
