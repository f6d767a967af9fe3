using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Core.Collections
{
	/// <summary>
	/// This is a simple collection with a RuntimePlatform type and a list of any user defined object.
	/// It is built so that very simply object type can have different collections for specific platforms.
	/// </summary>
	[System.Serializable]
	public class SinglePlatformCollection <EntryType>
	{
		/// <summary>
		/// Matched exactly against Application.platform. One entry per platform is expected.
		/// </summary>
		public RuntimePlatform TargetPlatform;
		/// <summary>
		/// Starts empty rather than null, so callers can iterate without a check.
		/// </summary>
		public List <EntryType> CollectionElements = new List<EntryType> ();
	}
}
