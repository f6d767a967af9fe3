using System.Collections.Generic;

namespace MelriLor.Core.Collections
{
	/// <summary>
	/// A read-only view over a dictionary; changes to the wrapped dictionary show through.
	/// </summary>
	public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
	{
		public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
		{
		}
	}
}
