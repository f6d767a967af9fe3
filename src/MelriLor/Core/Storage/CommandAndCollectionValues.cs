/*
 * Defines journaled list and dictionary values for a key-value store, plus the replay side that
 * turns journal records back into store changes. Most mutating calls on ListValue or
 * DictionaryValue send a record through m_journal.AddCommand and change the in-memory
 * m_collection. Each record holds a short code, the owning Key and the arguments from an
 * IArgumentWriter. Command parses such a record into Name, Key and Arguments, and SetupCommand
 * maps each code to a static handler that finds the stored value through KeyValueStorage and
 * repeats the change. The argument order each writer produces must match the indexes its handler
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

#region Command
namespace MelriLor.Core.Storage
{
    /// <summary>
    /// A parsed journal record. The nested classes hold the command codes and the static handlers
    /// that replay each code, and SetupCommand puts those handlers into a Journal's CommandHandlers
    /// table.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Commands that act on a stored key whatever kind of value it holds.
        /// </summary>
        public class Generic
        {
            public static readonly string Remove = "REM";
            public static readonly string Clear = "CLR";

            /// <summary>
            /// Replays removal of the whole key and uses only Key, with no arguments.
            /// </summary>
            public static void RemoveCommand(Command command)
            {
                KeyValueStorage.Remove(command.Key);
            }

            /// <summary>
            /// Replays a clear of the whole store, so the record's Key is not used.
            /// </summary>
            public static void ClearCommand(Command command)
            {
                KeyValueStorage.Clear();
            }
        }

        public class Single
        {
            public static readonly string Set = "SSET";

            /// <summary>
            /// Expects one argument, the new value, at index 0.
            /// </summary>
            public static void SetCommand(Command command)
            {
                KeyValueStorage.SetValue(command.Key, command.Arguments[0]);
            }
        }

        /// <summary>
        /// Codes and handlers for ListValue. Every handler except BulkSetCommand does nothing when
        /// TryGetKeyValue finds no ListValue under the key, so a record for a missing list is
        /// skipped instead of creating one.
        /// </summary>
        public class List
        {
            public static readonly string BulkSet = "LBLK";
            public static readonly string Insert = "LINS";
            public static readonly string Remove = "LREM";
            public static readonly string RemoveAt = "LRAT";
            public static readonly string Add = "LADD";
            public static readonly string Clear = "LCLR";

            /// <summary>
            /// Set the whole list
            /// </summary>
            /// <param name="command"></param>
            public static void BulkSetCommand(Command command)
            {
                // Arguments is the entire list in order, as written by Set, FinishBulk or
                // WriteArgumentsToJournal.
                KeyValueStorage.SetList(command.Key, command.Arguments);
            }

            public static void InsertCommand(Command command)
            {
                ListValue list;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out list))
                {
                    // InsertArgs writes the index first and the item second, so Arguments[0] is
                    // cast back to int and Arguments[1] is the item.
                    list.Insert((int)command.Arguments[0], command.Arguments[1]);
                }
            }

            public static void RemoveCommand(Command command)
            {
                ListValue list;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out list))
                {
                    // ListValue.Remove journals even when the item was absent, so on replay this
                    // may remove nothing, which leaves the list unchanged.
                    list.Remove(command.Arguments[0]);
                }
            }

            public static void RemoveAtCommand(Command command)
            {
                ListValue list;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out list))
                {
                    // The single argument is the index that RemoveAt journaled.
                    list.RemoveAt((int)command.Arguments[0]);
                }
            }

            public static void AddCommand(Command command)
            {
                ListValue list;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out list))
                {
                    list.Add(command.Arguments[0]);
                }
            }

            public static void ClearCommand(Command command)
            {
                ListValue list;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out list))
                {
                    list.Clear();
                }
            }
        }

        /// <summary>
        /// Codes and handlers for DictionaryValue. As with the list handlers, all but
        /// BulkSetCommand skip keys that hold no DictionaryValue.
        /// </summary>
        public class Dictionary
        {
            public static readonly string BulkSet = "DBLK";
            public static readonly string Add = "DADD";
            public static readonly string Remove = "DREM";
            public static readonly string Clear = "DCLR";

            public static void BulkSetCommand(Command command)
            {
                List<KeyValuePair<string, Value>> enumerable = new List<KeyValuePair<string, Value>>();

                // Arguments alternate key and value, and the i + 1 bound drops a trailing unpaired
                // key. For example, arguments a, 1, b, 2, c give the pairs (a, 1) and (b, 2).
                for (int i = 0; i + 1 < command.Arguments.Count; i += 2)
                {
                    enumerable.Add(new KeyValuePair<string, Value>(command.Arguments[i], command.Arguments[i + 1]));
                }

                KeyValueStorage.SetDictionary(command.Key, enumerable);
            }
            public static void AddCommand(Command command)
            {
                DictionaryValue dict;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out dict))
                {
                    // Uses the indexer, not Add, so replaying a record for a key that already
                    // exists overwrites it. KeyValuePairArg puts the key at index 0 and the value
                    // at index 1.
                    dict[command.Arguments[0]] = command.Arguments[1];
                }
            }
            public static void RemoveCommand(Command command)
            {
                DictionaryValue dict;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out dict))
                {
                    dict.Remove(command.Arguments[0]);
                }
            }

            public static void ClearCommand(Command command)
            {
                DictionaryValue dict;
                if (KeyValueStorage.TryGetKeyValue(command.Key, out dict))
                {
                    dict.Clear();
                }
            }
        }

        /// <summary>
        /// The command code, one of the strings declared in the nested classes.
        /// </summary>
        public string Name;
        public string Key;
        /// <summary>
        /// Everything after the code and the key, in the order the argument writer produced it.
        /// </summary>
        public List<Value> Arguments;

        /// <summary>
        /// Takes over the passed list. The first two entries become Name and Key and are removed
        /// from the list in place, and that same list object becomes Arguments. A list with fewer
        /// than two entries throws.
        /// </summary>
        public Command(List<Value> arguments)
        {
            this.Name = arguments[0];
            this.Key = arguments[1];

            arguments.RemoveRange(0, 2);

            Arguments = arguments;
        }

        /// <summary>
        /// Registers each of the thirteen codes with its handler on the given journal.
        /// </summary>
        public static void SetupCommand(Journal journal)
        {
            journal.CommandHandlers[Generic.Remove] = Generic.RemoveCommand;
            journal.CommandHandlers[Generic.Clear] = Generic.ClearCommand;

            journal.CommandHandlers[Single.Set] = Single.SetCommand;

            journal.CommandHandlers[List.BulkSet] = List.BulkSetCommand;
            journal.CommandHandlers[List.Add] = List.AddCommand;
            journal.CommandHandlers[List.Clear] = List.ClearCommand;
            journal.CommandHandlers[List.Insert] = List.InsertCommand;
            journal.CommandHandlers[List.Remove] = List.RemoveCommand;
            journal.CommandHandlers[List.RemoveAt] = List.RemoveAtCommand;

            journal.CommandHandlers[Dictionary.Add] = Dictionary.AddCommand;
            journal.CommandHandlers[Dictionary.BulkSet] = Dictionary.BulkSetCommand;
            journal.CommandHandlers[Dictionary.Clear] = Dictionary.ClearCommand;
            journal.CommandHandlers[Dictionary.Remove] = Dictionary.RemoveCommand;
        }
    }
}
#endregion

#region ListValue
namespace MelriLor.Core.Storage
{
    /// <summary>
    /// A list stored under Key that journals its changes. Journaled methods write a record and then
    /// change m_collection. BulkClear and BulkAdd change it silently until FinishBulk writes the
    /// whole list as one BulkSet.
    /// </summary>
    public sealed class ListValue : KeyValue, IList<Value>, IArgumentWriter
    {
        /// <summary>
        /// Public, so callers can reach the list directly, but writes made here skip the journal.
        /// </summary>
        public List<Value> m_collection = new List<Value>();

        public ListValue(string key, Journal journal) : base(key, journal)
        {
        }

        public ListValue(string key, Journal journal, IEnumerable<Value> values) : this(key, journal)
        {
            // Goes through Set, so building with values also journals a BulkSet when journal is
            // not null.
            Set(values);
        }

        public ListValue(string key, Journal journal, params Value[] values) : this(key, journal)
        {
            Set(values);
        }

        /// <summary>
        /// Writes every item in order. FinishBulk passes this object, so the BulkSet arguments are
        /// the list's current contents.
        /// </summary>
        public void WriteArgumentsToJournal(Action<Value> writer)
        {
            foreach (var value in m_collection)
                writer(value);
        }

        /// <summary>
        /// Journals first, then replaces the contents. The record carries values through
        /// EnumerableArgs, which keeps the enumerable itself and not a copy of its items.
        /// </summary>
        public void Set(IEnumerable<Value> values)
        {
            if (m_journal != null)
            {
                m_journal.AddCommand(Command.List.BulkSet, Key, new EnumerableArgs(values));
            }

            m_collection.Clear();
            m_collection.AddRange(values);
        }

        /// <summary>
        /// Same steps as the enumerable Set, but the array goes to the journal through
        /// ValueArrayArgs.
        /// </summary>
        public void Set(params Value[] values)
        {
            if (m_journal != null)
            {
                m_journal.AddCommand(Command.List.BulkSet, Key, new ValueArrayArgs(values));
            }

            m_collection.Clear();
            m_collection.AddRange(values);
        }

        //--------------------------------
        /* IList<T>
		--------------------------------*/
        public int IndexOf(Value item)
        {
            return m_collection.IndexOf(item);
        }

        /// <summary>
        /// Records the index and the item, in that order, through InsertArgs, and InsertCommand
        /// reads them back in that order.
        /// </summary>
        public void Insert(int index, Value item)
        {
            if (m_journal != null)
            {
                m_journal.AddCommand(Command.List.Insert, Key, new InsertArgs(index, item));
            }

            m_collection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            if (m_journal != null)
            {
                // The index is the only argument.
                m_journal.AddCommand(Command.List.RemoveAt, Key, index);
            }

            m_collection.RemoveAt(index);
        }

        public Value this[int index]
        {
            get { return m_collection[index]; }
            // Sends the write through RemoveAt and Insert, so the journal records both steps.
            set { RemoveAt(index); Insert(index, value); }
        }

        //--------------------------------
        /* IEnumerator
		--------------------------------*/
        public IEnumerator GetEnumerator()
        {
            return m_collection.GetEnumerator();
        }

        //--------------------------------
        /* ICollection<T> Methods
		--------------------------------*/
        public void Add(Value item)
        {
            // The item is the one argument, and replay appends it to the end, so the order of Add
            // records decides the final order.
            if (m_journal != null)
            {
                m_journal.AddCommand(Command.List.Add, Key, item);
            }

            m_collection.Add(item);
        }

        public void Clear()
        {
            if (m_journal != null)
            {
                // No arguments, so the record is just the code and Key.
                m_journal.AddCommand(Command.List.Clear, Key);
            }

            m_collection.Clear();
        }

        public bool Contains(Value item)
        {
            return m_collection.Contains(item);
        }

        public void CopyTo(Value[] array, int arrayIndex)
        {
            m_collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_collection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }
        public bool Remove(Value item)
        {
            // Journals even when item is not present, and the result of the in-memory Remove is
            // what gets returned.
            if (m_journal != null)
            {
                m_journal.AddCommand(Command.List.Remove, Key, item);
            }

            return m_collection.Remove(item);
        }

        //--------------------------------
        /* Generic IEnumerable<T> implementation.
		--------------------------------*/
        IEnumerator<Value> IEnumerable<Value>.GetEnumerator()
        {
            return m_collection.GetEnumerator();
        }

        //--------------------------------
        /* Public methods
		--------------------------------*/
        public void BulkClear()
        {
            // Clears without journaling. Call BulkAdd for each item and then FinishBulk, or the
            // journal never sees the change.
            m_collection.Clear();
        }

        public void BulkAdd(Value value)
        {
            // Also unjournaled, so items reach the journal only when FinishBulk writes the whole
            // list.
            m_collection.Add(value);
        }

        public void FinishBulk()
        {
            if (m_journal != null)
            {
                // Passes this as the writer, so the record holds every current item in order. For
                // example, BulkClear, BulkAdd(x), BulkAdd(y) and FinishBulk give the arguments x,
                // y.
                m_journal.AddCommand(Command.List.BulkSet, Key, this);
            }
        }

        /// <summary>
        /// Writes each item of Values in enumeration order.
        /// </summary>
        private struct EnumerableArgs : IArgumentWriter
        {
            public IEnumerable<Value> Values;

            public EnumerableArgs(IEnumerable<Value> values)
            {
                Values = values;
            }

            public void WriteArgumentsToJournal(Action<Value> writer)
            {
                foreach (var value in Values)
                    writer(value);
            }
        }

        /// <summary>
        /// Writes the index and then the value, the order InsertCommand expects.
        /// </summary>
        private struct InsertArgs : IArgumentWriter
        {
            public int Index;
            public Value Value;

            public InsertArgs(int index, Value value)
            {
                Index = index;
                Value = value;
            }

            public void WriteArgumentsToJournal(Action<Value> writer)
            {
                writer(Index);
                writer(Value);
            }
        }
    }
}
#endregion
#region DictionaryValue
namespace MelriLor.Core.Storage
{
    /// <summary>
    /// A string-keyed dictionary stored under Key that journals its changes and offers both generic
    /// and non-generic dictionary interfaces. Non-generic members check types and forward to the
    /// generic ones. Add and the indexer journal only when the new value differs from the stored
    /// one, and Remove journals only when a key was really removed.
    /// </summary>
    public sealed class DictionaryValue : KeyValue, IDictionary<string, Value>, IDictionary, IArgumentWriter
    {
        public Dictionary<string, Value> m_collection = new Dictionary<string, Value>();

        public DictionaryValue(string key, Journal journal) : base(key, journal)
        { }

        public DictionaryValue(string key, Journal journal, IEnumerable<KeyValuePair<string, Value>> values) : this(key, journal)
        {
            Set(values);
        }

        public DictionaryValue(string key, Journal journal, Value[] values) : this(key, journal)
        {
            Set(values);
        }

        /// <summary>
        /// Writes key and value for each entry in enumeration order. FinishBulk passes this object,
        /// which produces the alternating layout that Command.Dictionary.BulkSetCommand pairs up.
        /// </summary>
        public void WriteArgumentsToJournal(Action<Value> writer)
        {
            foreach (var kvp in m_collection)
            {
                writer(kvp.Key);
                writer(kvp.Value);
            }
        }

        /// <summary>
        /// Journals the pairs through EnumerableArgs, then rebuilds m_collection from the same
        /// enumerable.
        /// </summary>
        public void Set(IEnumerable<KeyValuePair<string, Value>> values)
        {
            if (m_journal != null)
            {
                m_journal.AddCommand(Command.Dictionary.BulkSet, Key, new EnumerableArgs(values));
            }

            m_collection.Clear();

            foreach (var kvp in values)
                m_collection.Add(kvp.Key, kvp.Value);
        }

        public void Set(Value[] values)
        {
            if (m_journal != null)
            {
                m_journal.AddCommand(Command.Dictionary.BulkSet, Key, new ValueArrayArgs(values));
            }

            m_collection.Clear();

            // values alternate key and value, and each even-index Value becomes the string key. A
            // trailing unpaired key is ignored, so a length-5 array gives two entries.
            for (int index = 0; index < values.Length && index + 1 < values.Length; index += 2)
                m_collection.Add(values[index], values[index + 1]);
        }
        /// <summary>
        /// Returns null for a missing key. A key stored with a null value also returns null, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        public Value Get(string key)
        {
            if (ContainsKey(key))
            {
                return m_collection[key];
            }

            return null;
        }
        /// <summary>
        /// Returns defaultValue when the key is absent. Otherwise it casts Data to T without
        /// converting it, so Data must already hold a T.
        /// </summary>
        public T Get<T>(string key, T defaultValue) where T : IConvertible
        {
            if (ContainsKey(key))
            {
                return (T)m_collection[key].Data;
            }

            return defaultValue;
        }

        /// <summary>
        /// Like the two-argument Get, but falls back to default(T), for example 0 for int.
        /// </summary>
        public T Get<T>(string key) where T : IConvertible
        {
            var value = Get(key);
            if (value != null)
                return (T)value.Data;

            return default(T);
        }

        //--------------------------------
        /* IDictionary<TKey, TValue> Methods
		--------------------------------*/
        public void Add(string key, Value value)
        {
            // When the stored value already equals value, nothing is added and nothing is
            // journaled.
            var previous = Get(key);

            if (previous == null || !previous.Equals(value))
            {
                m_collection.Add(key, value);

                if (m_journal != null)
                {
                    // Journals only after the in-memory Add has succeeded, sending the key and
                    // value as one pair.
                    m_journal.AddCommand(Command.Dictionary.Add, Key, new KeyValuePairArg(key, value));
                }
            }
        }

        public bool ContainsKey(string key)
        {
            return m_collection.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get { return m_collection.Keys; }
        }

        public bool Remove(string key)
        {
            // Journals only after a successful removal, so removing a missing key writes no
            // record.
            if (m_collection.Remove(key))
            {
                if (m_journal != null)
                {
                    m_journal.AddCommand(Command.Dictionary.Remove, Key, key);
                }

                return true;
            }

            return false;
        }

        public bool TryGetValue(string key, out Value value)
        {
            return m_collection.TryGetValue(key, out value);
        }

        /// <summary>
        /// On success casts Data to T the same way Get&lt;T&gt; does. On failure it returns false
        /// with default(T).
        /// </summary>
        public bool TryGetValue<T>(string key, out T value) where T : IConvertible
        {
            Value rawValue;
            if (m_collection.TryGetValue(key, out rawValue))
            {
                value = (T)rawValue.Data;
                return true;
            }

            value = default(T);
            return false;
        }

        public ICollection<Value> Values
        {
            get { return m_collection.Values; }
        }

        public Value this[string key]
        {
            get { return Get(key); }
            set
            {
                // Equals decides whether a record is written, so reassigning an equal value writes
                // none. The store on the last line happens in every case.
                var previous = Get(key);
                if (previous == null || !previous.Equals(value))
                {
                    if (m_journal != null)
                    {
                        m_journal.AddCommand(Command.Dictionary.Add, Key, new KeyValuePairArg(key, value));
                    }
                }

                m_collection[key] = value;
            }
        }
        public void Add(KeyValuePair<string, Value> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            if (m_journal != null)
            {
                // The record has no arguments, and replay calls Clear on the stored dictionary.
                m_journal.AddCommand(Command.Dictionary.Clear, Key);
            }

            m_collection.Clear();
        }

        public bool Contains(KeyValuePair<string, Value> item)
        {
            // Compares item's value with the stored one through Equals. A missing key or a stored
            // null gives false.
            var storedItem = Get(item.Key);

            if (storedItem != null)
                return item.Value.Equals(storedItem);

            return false;
        }
        public void CopyTo(KeyValuePair<string, Value>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, Value>>)m_collection).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_collection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<string, Value> item)
        {
            // Removes only when both key and value match, then goes through Remove(string), which
            // does the journaling.
            if (Contains(item))
                return Remove(item.Key);

            return false;
        }
        //--------------------------------
        /* IEnumerator<KeyValuePair<string, Value>>
		--------------------------------*/
        IEnumerator<KeyValuePair<string, Value>> IEnumerable<KeyValuePair<string, Value>>.GetEnumerator()
        {
            return m_collection.GetEnumerator();
        }

        //--------------------------------
        /* IDictionary and IEnumerator Methods
		--------------------------------*/
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_collection.GetEnumerator();
        }
        /// <summary>
        /// This non-generic IDictionary path goes through Add(string, Value), which journals the
        /// change. Remove(object) likewise goes through Remove(string).
        /// </summary>
        public void Add(object key, object value)
        {
            // Any other key or value type is ignored without a record.
            if (key is string && value is Value)
            {
                Add(key as string, value as Value);
            }
        }

        public bool Contains(object key)
        {
            if (key is string)
            {
                // Checks keys only, not values, as the non-generic IDictionary contract defines
                // Contains.
                return m_collection.ContainsKey(key as string);
            }

            return false;
        }
        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return ((IDictionary)m_collection).GetEnumerator();
        }
        public bool IsFixedSize
        {
            get { return false; }
        }

        ICollection IDictionary.Keys
        {
            get { return m_collection.Keys; }
        }
        public void Remove(object key)
        {
            // Non-string keys are ignored.
            if (key is string)
            {
                Remove(key as string);
            }
        }

        ICollection IDictionary.Values
        {
            get { return m_collection.Values; }
        }

        /// <summary>
        /// The setter goes through the string indexer, which journals the change.
        /// </summary>
        public object this[object key]
        {
            get
            {
                // Reads m_collection directly instead of going through Get, so a missing string
                // key throws KeyNotFoundException instead of returning null. A non-string key
                // returns null.
                if (key is string)
                {
                    return m_collection[key as string];
                }

                return null;
            }
            set
            {
                // Mismatched types are ignored and write no record.
                if (key is string && value is Value)
                {
                    this[key as string] = value as Value;
                }
            }
        }

        //--------------------------------
        /* ICollection methods
		--------------------------------*/
        public void CopyTo(Array array, int index)
        {
            ((ICollection)m_collection).CopyTo(array, index);
        }
        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get
            {
                return null;
            }
        }

        //--------------------------------
        /* Public methods
		--------------------------------*/
        public void BulkClear()
        {
            // Unjournaled. Follow it with BulkSet calls and then FinishBulk, so that one BulkSet
            // record captures the result.
            m_collection.Clear();
        }

        public void BulkSet(string key, Value value)
        {
            // Uses the indexer, so a repeated key overwrites the earlier value instead of
            // throwing, and nothing is journaled.
            m_collection[key] = value;
        }

        public void FinishBulk()
        {
            if (m_journal != null)
            {
                // This object writes the current contents as alternating keys and values, which
                // BulkSetCommand rebuilds into pairs on replay.
                m_journal.AddCommand(Command.Dictionary.BulkSet, Key, this);
            }
        }

        /// <summary>
        /// Writes each pair as key then value, the same flat layout that WriteArgumentsToJournal
        /// produces.
        /// </summary>
        private struct EnumerableArgs : IArgumentWriter
        {
            public IEnumerable<KeyValuePair<string, Value>> Values;

            public EnumerableArgs(IEnumerable<KeyValuePair<string, Value>> values)
            {
                Values = values;
            }

            public void WriteArgumentsToJournal(Action<Value> writer)
            {
                foreach (var kvp in Values)
                {
                    writer(kvp.Key);
                    writer(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Writes the key and then the value, which Command.Dictionary.AddCommand reads as
        /// Arguments[0] and Arguments[1].
        /// </summary>
        private struct KeyValuePairArg : IArgumentWriter
        {
            public string Key;
            public Value Value;

            public KeyValuePairArg(string key, Value value)
            {
                Key = key;
                this.Value = value;
            }

            public void WriteArgumentsToJournal(Action<Value> writer)
            {
                writer(Key);
                writer(Value);
            }
        }
    }
}
#endregion
