/*
 * Wraps a SortedDictionary keyed by string, so keys enumerate in sorted order, and exposes it
 * through virtual IDictionary members that forward directly to it. Initialise runs from the
 * constructor to create the inner dictionary, and Flush does nothing here, so subclasses can
 * override both to change the backing store or to persist it.
 */
using System.Collections.Generic;

namespace MelriLor.Core.Storage
{
	public class KeyValueStorageCollection : IDictionary<string,KeyValue>
	{
		public KeyValueStorageCollection()
		{
			Initialise();
		}

		public virtual void Flush()
		{
		}

		/// <summary>
		/// Called from the base constructor, so an override runs before any subclass constructor
		/// body and must not rely on fields that body sets.
		/// </summary>
		protected virtual void	Initialise()
		{
			m_collection = new SortedDictionary<string, KeyValue>();
		}

		public virtual KeyValue this[string key]
		{
			get
			{
				return m_collection[key];
			}
			set
			{
				m_collection[key] = value;
			}
		}

		public virtual int Count
		{
			get
			{
				return m_collection.Count;
			}
		}

		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public virtual ICollection<string> Keys
		{
			get
			{
				return m_collection.Keys;
			}
		}

		public virtual ICollection<KeyValue> Values
		{
			get
			{
				return m_collection.Values;
			}
		}

		public virtual void	Add(KeyValuePair<string,KeyValue> kvpair)
		{
			Add(kvpair.Key,kvpair.Value);
		}

		public virtual void	Add(
			string		key,
			KeyValue	value)
		{
			m_collection.Add(key,value);
		}

		public virtual void	Clear()
		{
			m_collection.Clear();
		}

		/// <summary>
		/// Matches on the key alone, so a pair whose value differs from the stored one still counts
		/// as contained.
		/// </summary>
		public virtual bool	Contains(KeyValuePair<string,KeyValue> kvpair)
		{
			return m_collection.ContainsKey(kvpair.Key);
		}

		public virtual bool	ContainsKey(string key)
		{
			return m_collection.ContainsKey(key);
		}

		public virtual void	CopyTo(KeyValuePair<string,KeyValue>[] array,int arrayIndex)
		{
			m_collection.CopyTo(array,arrayIndex);
		}

		System.Collections.Generic.IEnumerator<KeyValuePair<string,KeyValue>>	System.Collections.Generic.IEnumerable<KeyValuePair<string,KeyValue>>.GetEnumerator()
		{
			return m_collection.GetEnumerator();
		}

		public virtual System.Collections.IEnumerator	GetEnumerator()
		{
			return m_collection.GetEnumerator();
		}

		public virtual bool	Remove(string key)
		{
			return m_collection.Remove(key);
		}

		/// <summary>
		/// Removes by key alone, whatever value is stored under it.
		/// </summary>
		public virtual bool	Remove(KeyValuePair<string,KeyValue> kvpair)
		{
			return m_collection.Remove(kvpair.Key);
		}

		public virtual bool	TryGetValue(string key,out KeyValue value)
		{
			return m_collection.TryGetValue(key,out value);
		}

		protected SortedDictionary<string,KeyValue>	m_collection;
	}
}
