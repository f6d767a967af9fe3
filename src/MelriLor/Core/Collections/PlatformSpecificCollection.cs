using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Core.Collections
{
	/// <summary>
	/// Use this collection when you need to provide object type defined data to a class that will be different across platforms.
	/// It is built so that when GetCurrentPlatformEntries() is called, you can grant access to ONLY the platform specific data.
	/// </summary>
	[System.Serializable]
	public class PlatformSpecificCollection <SinglePlatformCollection_Type, EntryType>
	where SinglePlatformCollection_Type : SinglePlatformCollection<EntryType>
	{
		public List <SinglePlatformCollection_Type> AllPlatformCollections = new List<SinglePlatformCollection_Type>();

		/// <summary>
		/// Returns the first collection whose platform matches. Later duplicates are ignored.
		/// </summary>
		public List <EntryType> GetCurrentPlatformEntries()
		{
			// Find the platform collection that has the current application target platform as its own target platform
			for( int entryIndex = 0; entryIndex < AllPlatformCollections.Count; ++entryIndex )
			{
				if(
				AllPlatformCollections [ entryIndex ].TargetPlatform 
				==
				Application.platform )
				{
					// This is the stored list itself, not a copy, so changes made by the caller
					// persist.
					return AllPlatformCollections [ entryIndex ].CollectionElements;
				}
			}
			// When no platform matches, a fresh empty list comes back, never null.
			return new List<EntryType> ();
		}
	}
}
