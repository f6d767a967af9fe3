/*
 * Turns a loosely typed server dictionary into a player's dungeon snapshot and answers
 * raid-eligibility questions about it. Parse fills every field with a default first, then
 * overwrites each one whose key is present, and builds room states, monsters, traps and relics
 * from nested lists of boxed values. The level decides where each monster's location comes from.
 * RoomsUnlockedCount, IsValidRaidLocation and HasMonstersInRaidLocation read the parsed loc and
 * mon, so an instance built with the bare constructor leaves them null and all three throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using MelriLor;
using MelriLor.PCubed;

namespace AppServer
{
	public class UserState
	{
		/// <summary>
		/// Outer index is the environment and inner index is the room. A state above 0 counts as
		/// unlocked; 0 or a negative value does not.
		/// </summary>
		public int[][]              loc;	// Array of room types
		/// <summary>
		/// -1 means no dungeon location. Parse copies this value onto every trap, and onto every
		/// monster when the level is nonzero.
		/// </summary>
		public int                  dloc;  	// Dungeon location
		public int                  level;	// Overall player level
		/// <summary>
		/// Each monster's loc is compared with environment indices in HasMonstersInRaidLocation.
		/// </summary>
		public List<Monster>        mon;	// Monsters
		public List<Relic>          rel;	// Artifacts / Relics
		public List<Trap>			tra;	// Placed traps locations
		public bool                 sub;    // Subscription Status
		public int 					fac;	// Faction

		/// <summary>
		/// IsValidRaidLocation needs at least this many unlocked rooms in one environment.
		/// </summary>
		private const int MIN_ROOMS_FOR_VALID_PVP_RAID_LOCATION = 5;

		public UserState()
		{
			
		}

		/// <summary>
		/// Counts the rooms in one environment with a state above 0. For example, loc[1] = {0, 2,
		/// 1, 0} gives 2.
		/// </summary>
		public int RoomsUnlockedCount(int environmentIndex)
		{
			int roomsUnlocked = 0;
			// An index outside loc returns 0 rather than throwing.
			if (environmentIndex >= 0 && environmentIndex < loc.Length)
			{
				foreach(int state in loc[environmentIndex])
				{
					if (state > 0)
					{
						roomsUnlocked++;
					}
				}
			}
			return roomsUnlocked;
		}

		/// <summary>
		/// Linear scan that returns on the first monster whose loc equals the index. An empty list
		/// returns false.
		/// </summary>
		public bool HasMonstersInRaidLocation(int environmentIndex)
		{
			for (int i = 0; i < mon.Count; ++i)
			{
				Monster monster = mon[i];
				if (monster.loc == environmentIndex)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Counts the same way as RoomsUnlockedCount but stops at the threshold of 5. For
		/// {1,1,0,1,1,1,1} the loop breaks at the seventh entry with a count of 5, which returns
		/// true. Four unlocked rooms, or an index outside loc, return false.
		/// </summary>
		public bool IsValidRaidLocation(int environmentIndex)
		{
			int roomsUnlocked = 0;
			if (environmentIndex >= 0 && environmentIndex < loc.Length)
			{
				foreach(int state in loc[environmentIndex])
				{
					if (state > 0)
					{
						roomsUnlocked++;
						if (roomsUnlocked >= MIN_ROOMS_FOR_VALID_PVP_RAID_LOCATION)
						{
							break;
						}
					}
				}
			}

			return roomsUnlocked >= MIN_ROOMS_FOR_VALID_PVP_RAID_LOCATION;
		}

		public int CalculatePowerLevel()
		{
			int powerLevel = 0;

			return powerLevel;
		}

		/// <summary>
		/// Each top-level key is optional. A nested entry that lacks a required field is skipped
		/// without any error.
		/// </summary>
		public static UserState Parse (IDictionary<string, System.Object> data)
		{
			UserState parsed = new UserState ();

			// Defaults are set before the lookups, so a missing key leaves a usable value and
			// never leaves a null collection.
			parsed.loc			= new int[0][];
			parsed.dloc 		= -1;
			parsed.level 		= 1;
			parsed.mon 			= new List<Monster>();
			parsed.rel 			= new List<Relic>();
			parsed.tra 			= new List<Trap>();
			parsed.sub			= false;
			parsed.fac			= 0;
		
			Helpers.TryGetTypedValue <bool>		(data, "sub", 	false,		out parsed.sub );
			// The level is read before the level-0 check below, because that check overrides dloc.
			Helpers.TryGetTypedValue <int> 		(data, "dloc",	-1,			out parsed.dloc);
			Helpers.TryGetTypedValue <int> 		(data, "lvl",	1,			out parsed.level);
			Helpers.TryGetTypedValue <int> 		(data, "fac",	0,			out parsed.fac);

			// A nonzero level marks a player dungeon. Level 0 forces dloc to -1.
			bool playerDungeon = (parsed.level != 0);
			if( parsed.level == 0 )
				parsed.dloc = -1;

			List<System.Object> loc_list;
			// Without a "loc" key loc stays an empty array, so RoomsUnlockedCount returns 0 and
			// IsValidRaidLocation returns false for every index.
			if( Helpers.TryGetTypedValue <List<System.Object>> (data, "loc", out loc_list) )
			{
				// Every element of the "loc" list must itself be a list of boxed Int64 values.
				// Unboxing requires exactly Int64, so any other boxed numeric type throws
				// InvalidCastException.
				parsed.loc = new int[loc_list.Count][];

				for (int environmentIndex = 0; environmentIndex < loc_list.Count; ++environmentIndex) 
				{
					List<System.Object> room_list = loc_list [environmentIndex] as List<System.Object>;

					parsed.loc [environmentIndex] = new int[room_list.Count];

					for (int environmentRoomIndex = 0; environmentRoomIndex < room_list.Count; ++environmentRoomIndex) 
					{
						int roomState = (int)((Int64)room_list [environmentRoomIndex]);

						parsed.loc [environmentIndex] [environmentRoomIndex] = roomState;
					}
				}
			}

			List<System.Object> mon_list;
			if( Helpers.TryGetTypedValue <List<System.Object>> (data, "mon", out mon_list) )
			{
				parsed.mon = new List<Monster>(mon_list.Count);

				for (int i = 0; i < mon_list.Count; ++i) 
				{
					// An entry that is not a Dictionary<string, object> becomes null here and is
					// passed on to the lookups.
					IDictionary<string, System.Object> map = mon_list [i] as Dictionary<string, System.Object>;

					// An empty id and -1 act as "missing" markers, which the add conditions below
					// check.
					string id = string.Empty;
					int roomState = -1;
					int monsterLevel = -1;
					int monsterRoom = -1;

					System.Object obj;
					if( Helpers.TryGetTypedValue <System.Object>(map, "id", out obj))
					{
						id = (string)obj;
					}
					
					if( Helpers.TryGetTypedValue <System.Object>(map, "loc", out obj))
					{
						roomState = (int)((Int64)obj);
					}
					
					if( Helpers.TryGetTypedValue <System.Object>(map, "lvl", out obj))
					{
						monsterLevel = (int)((Int64)obj);
					}
					
					if( Helpers.TryGetTypedValue <System.Object>(map, "rm", out obj))
					{
						monsterRoom = (int)((Int64)obj);
					}
					
					// In a player dungeon the monster's own "loc" is ignored and need not be
					// present. With lvl 3 and dloc 2, every kept monster gets loc 2.
					if (playerDungeon)
					{
						if (String.IsNullOrEmpty(id) == false && monsterLevel != -1 && monsterRoom != -1)
						{
							parsed.mon.Add(new Monster
							{
								id = id,
								loc = parsed.dloc,
								lvl = monsterLevel,
								rm = monsterRoom,
							});
						}
					}
					else
					{
						// With level 0 the monster keeps its own "loc", so that key becomes
						// required as well.
						if (String.IsNullOrEmpty(id) == false && roomState != -1 && monsterLevel != -1 && monsterRoom != -1)
						{
							parsed.mon.Add(new Monster
							{
								id = id,
								loc = roomState,
								lvl = monsterLevel,
								rm = monsterRoom,
							});
						}
					}
				}
			}

			List<System.Object> tra_list;
			if( Helpers.TryGetTypedValue <List<System.Object>> (data, "tra", out tra_list) )
			{
				// Traps always take dloc, whatever the level, and are kept only when id, lvl and
				// rm are all present.
				parsed.tra = new List<Trap>(tra_list.Count);
				
				for (int i = 0; i < tra_list.Count; ++i) 
				{
					IDictionary<string, System.Object> map = tra_list [i] as Dictionary<string, System.Object>;

					string id = string.Empty;
					int trapLevel = -1;
					int trapRoom = -1;
					
					System.Object obj;
					if( Helpers.TryGetTypedValue <System.Object>(map, "id", out obj))
					{
						id = (string)obj;
					}
					
					if( Helpers.TryGetTypedValue <System.Object>(map, "lvl", out obj))
					{
						trapLevel = (int)((Int64)obj);
					}
					
					if( Helpers.TryGetTypedValue <System.Object>(map, "rm", out obj))
					{
						trapRoom = (int)((Int64)obj);
					}
					
					if(	String.IsNullOrEmpty(id) == false && trapLevel != -1 && trapRoom != -1)
					{
						parsed.tra.Add(new Trap
							{ 	
								id = id,
								loc = parsed.dloc,
								lvl = trapLevel,
								rm = trapRoom,
							});
					}
				}
			}

			List<System.Object> rel_list;
			if( Helpers.TryGetTypedValue <List<System.Object>> (data, "rel", out rel_list) )
			{
				// Relics carry no location. They need only an id and a level.
				parsed.rel = new List<Relic>(rel_list.Count);
				
				for (int i = 0; i < rel_list.Count; ++i) 
				{
					IDictionary<string, System.Object> map = rel_list [i] as Dictionary<string, System.Object>;
					string id = string.Empty;
					int relicLevel = -1;
					
					System.Object obj;
					if( Helpers.TryGetTypedValue <System.Object>(map, "id", out obj))
					{
						id = (string)obj;
					}
					
					if( Helpers.TryGetTypedValue <System.Object>(map, "lvl", out obj))
					{
						relicLevel = (int)((Int64)obj);
					}
					
					if(	String.IsNullOrEmpty(id) == false && relicLevel != -1 )
					{
						parsed.rel.Add(new Relic
							{
								id = id,
								lvl = relicLevel
							});
					}
				}
			}
			
			return parsed;
		}
	}

	/// <summary>
	/// Stores each property in the underlying dictionary under the same key the server data uses
	/// ("id", "loc", "rm", "lvl"). Getters read back through GetString and GetInt.
	/// </summary>
	public sealed class Monster : JsonObjectDict
	{
		public Monster() : base(4) { }

		public string id { 
			get {	return GetString("id");	} 
			set {	this["id"] = value;	} 
		}

		public int loc{ 
			get {	return GetInt("loc"); 	} 
			set {	this["loc"] = value;	} 
		}

		public int rm{ 
			get {	return GetInt("rm");	} 
			set {	this["rm"] = value;	} 
		}

		public int lvl{ 
			get {	return GetInt("lvl"); 	} 
			set {	this["lvl"] = value;	} 
		}
	}
}
