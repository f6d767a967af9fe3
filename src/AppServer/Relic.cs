/*
 * Wraps a string-keyed dictionary so a relic's id and lvl are read and written through typed
 * properties. Reads go through JsonObjectDict helpers that return 0 or an empty string when the
 * key is absent.
 */
using System;
using System.Collections.Generic;


namespace AppServer
{
	public sealed class Relic : JsonObjectDict
	{
		public Relic() : base(2) {}

		public string id
		{
			get {return GetString("id"); }
			set {this["id"] = value; }
		}

		public int lvl
		{
			get {return GetInt("lvl"); }
			set {this["lvl"] = value; }
		}
	}


	public abstract class JsonObjectDict : Dictionary<string, object>
	{
		public JsonObjectDict( int initialCapacity) : base(initialCapacity)
		{}


		/// <summary>
		/// Convert.ToInt32 accepts any boxed number or numeric string, so a parsed long or double
		/// also works; a double is rounded, so 2.5 gives 2.
		/// </summary>
		protected int GetInt(string key)
		{
			int val = 0;

			object valAsObj;
			if (this.TryGetValue(key, out valAsObj))
			{val = Convert.ToInt32(valAsObj);}

			return val;
		}

		protected string GetString(string key)
		{
			string val = string.Empty;

			object valAsObj;
			if (this.TryGetValue(key, out valAsObj))
			{val = Convert.ToString(valAsObj);}

			return val;
		}
	}
}
