/*
 * Base for objects identified by a string key and bound to a Journal, which subclasses reach
 * through m_journal.
 */
using UnityEngine;
using System.Security.Cryptography;


namespace MelriLor.Core.Storage
{
	public abstract class KeyValue
	{
		private string m_key;
		protected Journal m_journal;
		public KeyValue(string key, Journal journal)
		{
			m_key = key;
			m_journal = journal;
		}
		public string Key{
			get{ return m_key; }
		}
	}

}
