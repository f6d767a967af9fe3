/*
 * Holds a user's PCubed id and cheat flag, read from a parsed JSON dictionary.
 */
using System.Collections;
using System.Collections.Generic;

using PCubed = MelriLor.PCubed;

namespace AppServer
{
	public sealed class OnlineServiceUser
	{
		public long PCubedID;
		public bool Cheater;
		
		public OnlineServiceUser()
		{}

		public static OnlineServiceUser Parse(IDictionary<string, object> json)
		{
			OnlineServiceUser result = new OnlineServiceUser();

			// The results of both lookups are ignored, so a dictionary missing "id" or "cheat"
			// still yields a user object.
			PCubed.Helpers.TryGetTypedValue(json, "id", out result.PCubedID);
			PCubed.Helpers.TryGetTypedValue(json, "cheat", out result.Cheater);	
			
			return result;
		}
		
		public override string ToString()
		{
			return string.Format("id={0}, cheat={1}", PCubedID, Cheater);
		}
	}
}
