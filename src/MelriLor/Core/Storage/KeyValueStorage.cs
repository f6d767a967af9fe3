#define ENABLE_ALOGS

using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;

using Debug = UnityEngine.Debug;

namespace MelriLor.Core.Storage
{
    /// <summary>
    /// Key Value Storage
    /// Encapsulates player prefs,
    /// allows the concept of URLs which will be partitioned by technique
    /// ie toplevel = game
    /// top\stats = some stats
    /// etc
    /// </summary>
    public class KeyValueStorage : IDisposable
    {
        public delegate void BeforeFlushDelegate();
        /// <summary>
        /// Added to call before saving to disk, so that objects can update their values if needed
        /// </summary>
        public static event BeforeFlushDelegate OnBeforeFlushed;
        public Action Compacted;

        public const string STORAGE_FILE_NAME = "Shared.storage";
        private const string Backup = "backup";
        private const string Previous = "previous";
        public static string JournalFinishedCompaction = "JournalWasCompactedKey";
        


        /// <summary>
        /// Singleton
        /// </summary>
        private static KeyValueStorage s_instance;

        /// <summary>
        /// Has data been access in the current context
        /// This is useful for cloud save who can then say what contexts have been used in save data
        /// so that they can invalidate cloud save data of peeps who didn't play the extension.
        /// </summary>
        private List<Context> m_context = new List<Context>();

        private string m_journalPath;
        private string m_externalPath;
        private Journal m_journal;
        private Journal.Writer m_journalWriter;   // Can keep open for share operations        
        private KeyValueStorageCollection m_collection;
        private int m_fileVersion = 0;
        public const string PLAYER_PREFS_FILE_VERSION_KEY = "kvp:fv";
        public const string PLAYER_PREFS_VERSION_KEY_CUTOFF = "kvp:cfv";

        private int m_saveVersionMinCutoff = -1;
        private int m_previousCommandNumber = -1;

        private byte[] m_key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public KeyValueStorage()
        {
            m_journalPath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, STORAGE_FILE_NAME);
            m_journal = new Journal(m_journalPath, m_key);
            m_collection = new KeyValueStorageCollection();
            Application.ApplicationPaused += OnApplicationPaused;
        }

        void OnApplicationPaused(bool paused)
        {
            if (paused)
            {
                KeyValueStorage.Flush();
                if (m_journalWriter != null)
                {
                    CloseWriter();
                }
                if (!Compact()) m_previousCommandNumber = -1; // If Compact fails, had open file before for appending, need to reset the link                
                if (m_journalWriter == null && m_journal != null) m_journalWriter = m_journal.OpenWrite(false, m_previousCommandNumber);
            }
        }

        /// <summary>
        /// Gets the instance
        /// </summary>
        public static KeyValueStorage Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new KeyValueStorage();
                    s_instance.MediateFilePathForAndroidPermissions();
                    s_instance.CheckForPreviousOrBackupIfMissing();
                    s_instance.Initialise();
                }
                return s_instance;
            }
        }

        private void Initialise()
        {
            if (m_journal != null)
            {
                m_fileVersion = UnityEngine.PlayerPrefs.GetInt(PLAYER_PREFS_FILE_VERSION_KEY, 0);
                m_saveVersionMinCutoff = UnityEngine.PlayerPrefs.GetInt(PLAYER_PREFS_VERSION_KEY_CUTOFF, -1);
                using (var reader = m_journal.OpenRead())
                {
                    reader.ExecuteCommands();
                }

                // Detect partially compacted journal

                var JournalKVS = GetValue(JournalFinishedCompaction, false);

                bool finishedStorageCompactingLastTime = JournalKVS;
                bool containsJournalCompactedFlag = Contains(JournalFinishedCompaction);

                if (containsJournalCompactedFlag)
                {
                    DebugJournal.ContainsFinishedCompacting = true;

                    if (!finishedStorageCompactingLastTime)
                    {                        
                        DebugJournal.LogJournalLoadedCompactingFailed("Profile contains starting compaction marker, but not ending", new StackTrace(true));
                        DebugJournal.SawTotalCompactedData = false;
                    }
                    else
                    {
                        DebugJournal.SawTotalCompactedData = true;
                    }
                }

                DebugJournal.FinishedLoadingJournal();
                m_journal.FinishedReadingCommands();
                if (!Compact(true)) m_previousCommandNumber = -1; // If Compact fails, had open file before for appending, need to reset the link
                m_journalWriter = m_journal.OpenWrite(false, m_previousCommandNumber); // Fails gracefully if cannot be written to

            }
        }     

        bool Compact(bool duringInit = false)
        {
            if (m_journal == null) return false;
          
            string journalBackup = m_journalPath + Backup;
            string journalPrevious = m_journalPath + Previous;

			string context = "During Init";
			if (!duringInit) context = "Not Init";

            // Write the file
            var newJournal = new Journal(journalBackup, m_key);    // Write to a new journal for the time being

            System.Exception exceptionFromSave = null;
            int valuesWritten = -1;
            int valuesWanted = -1;

            System.Exception exception = null;

            if (WriteToJournal(newJournal, out exceptionFromSave, out valuesWanted, out valuesWritten))
            {
                DebugJournal.PostCompacted();

                // If successful then do a file move
                var didFileMove = false;
                try
                {
                    if (System.IO.File.Exists(m_journalPath))
                    {
                        if (System.IO.File.Exists(journalPrevious))
                        {
                            System.IO.File.Delete(journalPrevious);
                        }
                        System.IO.File.Move(m_journalPath, journalPrevious);
                    }
                    System.IO.File.Move(journalBackup, m_journalPath);                    
                    didFileMove = true; // If here, then we can now stop any exceptions, any thrown after this point are irreleavnt
                }
                catch (System.Exception ex)
                {
                    exception = ex;
                    didFileMove = false;
                }
                finally
                {
                    if (didFileMove)
                    {
                        m_previousCommandNumber = newJournal.CommandNumber;
                    }
                    else
                    {
                        // Note catch will log exception, this is just try/finally
                        if (exception != null || !didFileMove)
                        {
                            string logString = context + " Moving backup failed, potential total profile loss. " + valuesWritten + "/" + valuesWanted + "values";
                            if (exception != null) logString += "Has exception: " + exception.Message + " " + exception.StackTrace;
                            DebugJournal.LogJournalSavingCompactingBackupMoveFailure(logString, new StackTrace(true));
                        }
                    }
                }                

                if (didFileMove)
                {
                    DebugJournal.PostFileMoved();

                    try
                    {
                        if (Compacted != null) Compacted();
                    }
                    catch(System.Exception ex)
                    {
                        UnityEngine.Debug.LogException(ex);
                    }
                }
                return didFileMove;
            }
            else
            {
                if (System.IO.File.Exists(journalBackup))
                {
                    System.IO.File.Delete(journalBackup);
                }

                string logString = context + " Writing to backup failed, compaction did not occur" + valuesWritten + "/" + valuesWanted + "values";

                if (exceptionFromSave != null) logString += "Has exception: " + exceptionFromSave.Message + " " + exceptionFromSave.StackTrace;
                DebugJournal.LogJournalSavingCompactingFailed(logString, new StackTrace(true));
                return false;
            }
        }

        public void CompactJournal()
        {
            if (m_journal == null) return;
            if (m_journalWriter != null)
            {
                m_journalWriter.Dispose();                
            }
            m_journalWriter = null;
            if (!Compact(false)) m_previousCommandNumber = -1; // If Compact fails, had open file before for appending, need to reset the link                
            m_journalWriter = m_journal.OpenWrite(false, m_previousCommandNumber);
        }

        bool WriteToJournal(Journal journal, out System.Exception outException, out int valuesToWrite, out int valuesThatWereWritten)
        {
            Journal.Writer writer = null;

            m_collection.Remove(JournalFinishedCompaction);

            int valuesOfInterest = m_collection.Values.Count;            
            valuesToWrite = valuesOfInterest;            
            int valuesWritten = 0;            
            Exception valueBasedWriteException = null;
            valuesThatWereWritten = 0;
            try
            {
                writer = journal.OpenWrite(true, -1);

                journal.AddCommand(Command.Single.Set, JournalFinishedCompaction, false);

                foreach (var item in m_collection.Values)
                {                    
                    if (item is DictionaryValue)
                    {
                        journal.AddCommand(Command.Dictionary.BulkSet, item.Key, item as DictionaryValue);
                    }
                    else if (item is ListValue)
                    {
                        journal.AddCommand(Command.List.BulkSet, item.Key, item as ListValue);
                    }
                    else if (item is SingleValue)
                    {
                        journal.AddCommand(Command.Single.Set, item.Key, (item as SingleValue).Get());
                    }
                    valuesWritten++;
                }

                journal.AddCommand(Command.Single.Set, JournalFinishedCompaction, true);                
            }
            catch (System.Exception e)
            {
                valueBasedWriteException = e;
                outException = valueBasedWriteException;
            }
            finally
            {
                valuesThatWereWritten = valuesWritten;
                // Allow for close via flag                
                if (writer != null) writer.Dispose();
            }

            valuesThatWereWritten = valuesWritten;

            if (valueBasedWriteException != null || valuesWritten != valuesOfInterest)
            {
                outException = valueBasedWriteException;
                return false;
            }
            else
            {
                valuesThatWereWritten = valuesWritten;       
                outException = null;
                return true;
            }
        }

        /// <summary>
        /// Pushes the context to write into the key value storage
        /// </summary>
        /// <param name="context">Identifier.</param>
        public static void PushContext(string context)
        {
            Instance.m_context.Add(new Context() { ID = context, DataAccessed = false });
        }

        /// <summary>
        /// Pops a context off the stack
        /// </summary>
        public static void PopContext()
        {
            Instance.m_context.RemoveAt(Instance.m_context.Count - 1);
        }

        /// <summary>
        /// True if data touched in current context
        /// </summary> 
        public static bool DataAccessedInContext()
        {
            var result = false;

            if (Instance.m_context.Count > 0)
            {
                result = Instance.m_context[Instance.m_context.Count - 1].DataAccessed;
            }

            return result;
        }

        /// <summary>
        /// List of keys wanted in current context, that didn't download
        /// </summary>        
        public static List<string> MissingKeysInContext()
        {
            List<string> result = null;

            if (Instance.m_context.Count > 0)
            {
                result = Instance.m_context[Instance.m_context.Count - 1].MissingKeys;
            }

            return result;
        }

        /// <summary>
        /// When keys are touched
        /// </summary>        
        private void OnDataAccessed(string key, bool wasPresent)
        {
            if (m_context.Count > 0)
            {
                var context = m_context[m_context.Count - 1];
                context.DataAccessed = true;

                if (!wasPresent)
                {
                    var currentV = UnityEngine.PlayerPrefs.GetInt(PLAYER_PREFS_FILE_VERSION_KEY);
                    var versionInWhichKeyWasUpdated = UnityEngine.PlayerPrefs.GetInt(context.PlayerPrefsKey(key), currentV + 1); // If not present(ie missing), set the version to current+1, so it will never be read as safe to use

                    if (versionInWhichKeyWasUpdated <= currentV && versionInWhichKeyWasUpdated > m_saveVersionMinCutoff)
                    {
                        context.MissingKeys.Add(key);
                    }                    
                }                
            }
        }

        private void OnDataModified(string key)
        {
            if (m_context.Count > 0)
            {                
                var context = m_context[m_context.Count - 1];
                
                UnityEngine.PlayerPrefs.SetInt(context.PlayerPrefsKey(key), m_fileVersion);
            }
        }

        /// <summary>
        /// Remove the specified item.
        /// </summary>
        /// <param name="item">Item.</param>		
        public void Remove(KeyValue item)
        {
            RemoveKey(item.Key);
        }

        private bool RemoveKey(string key)
        {
            if (m_context.Count > 0)
            {
                var context = m_context[m_context.Count - 1];
                UnityEngine.PlayerPrefs.DeleteKey(context.PlayerPrefsKey(key));
                KeyValueStorage.Instance.OnDataAccessed(key, wasPresent: true);
            }

            if (m_collection.Remove(key))
            {
                if (m_journal != null)
                    m_journal.AddCommand(Command.Generic.Remove, key);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the key exists
        /// </summary>
        /// <returns><c>true</c>, if key exists, <c>false</c> otherwise.</returns>
        public static bool Contains(string key)
        {
            var result = Instance.m_collection.ContainsKey(key);
            Instance.OnDataAccessed(key, result);
            return result;
        }

        /// <summary>
        /// Gets the key value of the specified type.
        /// </summary>
        /// <returns><c>true</c>, if key value was gotten, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
		public static bool TryGetKeyValue<T>(string key, out T value) where T : KeyValue
        {			
			KeyValue kv = null;
			var result = Instance.m_collection.TryGetValue(key, out kv);
			value = kv as T;
            Instance.OnDataAccessed(key, result);
            return (value != null);
        }

        /// <summary>
        /// Sets the dictionary with exisiting data.
        /// </summary>
        /// <returns>The dictionary.</returns>
        /// <param name="key">Key.</param>
        /// <param name="items">Items.</param>
        /// <typeparam name="V">The 1st type parameter.</typeparam>
		public static DictionaryValue SetDictionary<V>(string key, Dictionary<string, V> items) where V : IConvertible
        {
            var result = SetDictionary(key);

            foreach (var p in items)
            {
                var v = p.Value as Value;
                if (v != null)
                {
                    result.BulkSet(p.Key, v);
                }
                else
                {
                    result.BulkSet(p.Key, Value.Create(p.Value));
                }
            }
            result.FinishBulk();
            
            return result;
        }

        /// <summary>
        /// Sets the dictionary.
        /// </summary>
        /// <returns>The dictionary.</returns>
        /// <param name="key">Key.</param>
        public static DictionaryValue SetDictionary(string key)
        {
            var result = Instance.UpdateEntry<DictionaryValue, Value>(key, null, (k, j, v) => { return new DictionaryValue(k, j); }, (e, v) => { e.Clear(); });
            return result;
        }

        public static DictionaryValue GrabDictionary(string key)
        {
            var result = Instance.UpdateEntry<DictionaryValue, Value>(key, null, (k, j, v) => { return new DictionaryValue(k, j); }, (e, v) => { });
            return result;
        }


        /// <summary>
        /// Sets the dictionary.
        /// </summary>
        /// <returns>The dictionary.</returns>
        /// <param name="key">Key.</param>
        /// <param name="items">Items.</param>
        public static DictionaryValue SetDictionary(string key, params Value[] items)
        {
            var result = Instance.UpdateEntry(key, items, (k, j, v) => { return new DictionaryValue(k, j, v); }, (e, v) => { e.Set(v); });
            return result;
        }

        public static DictionaryValue SetDictionary(string key, IEnumerable<KeyValuePair<string, Value>> items)
        {
            var result = Instance.UpdateEntry(key, items, (k, j, v) => { return new DictionaryValue(k, j, v); }, (e, v) => { e.Set(v); });
            return result;
        }

        /// <summary>
        /// Sets the list.
        /// </summary>
        /// <returns>The list.</returns>
        /// <param name="key">Key.</param>
        /// <param name="values">Values.</param>
        public static ListValue SetList(string key, IEnumerable<Value> values)
        {
            var result = Instance.UpdateEntry(key, values, (k, j, v) => { return new ListValue(k, j, v); }, (e, v) => { e.Set(v); });
            return result;
        }

        /// <summary>
        /// Sets the list.
        /// </summary>
        /// <returns>The list.</returns>
        /// <param name="key">Key.</param>
        /// <param name="values">Values.</param>
        public static ListValue SetList(string key, params Value[] values)
        {
            var result = Instance.UpdateEntry(key, values, (k, j, v) => { return new ListValue(k, j, v); }, (e, v) => { e.Set(v); });
            return result;
        }

        /// <summary>
        /// Grabs a list, or creates a new one if it doesn't already exist
        /// </summary>
        /// <returns>The list.</returns>
        /// <param name="key">Key.</param>
        public static ListValue GrabList(string key)
        {
            var result = Instance.UpdateEntry<ListValue, Value>(key, null, (k, j, v) => { return new ListValue(k, j); }, (e, v) => { });
            return result;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public static SingleValue SetValue(string key, Value value)
        {
            var result = Instance.UpdateEntry(key, value, (k, j, v) => { return new SingleValue(k, j, v); }, (e, v) => { e.Set(v); });
            return result;
        }        
        
        /// <summary>
        /// Creates or updates an entry.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        EntryT UpdateEntry<EntryT, ValueT>(string key, ValueT value, Func<string, Journal, ValueT, EntryT> newFunc, Action<EntryT, ValueT> setFunc) where EntryT : KeyValue
        {
            EntryT finalEntry = null;
            KeyValue entry = null;
            if (m_collection.TryGetValue(key, out entry))
            {
                finalEntry = entry as EntryT;
            }

            if (finalEntry == null)
            {
                finalEntry = newFunc(key, m_journal, value);
                m_collection[key] = finalEntry;
            }
            else
            {
                setFunc(finalEntry, value);
            }

            OnDataModified(key);   

            return finalEntry;
        }

        /// <summary>
        /// Gets a value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        public static Value GetValue(string key, Value defaultValue)
        {
            SingleValue singleValue = null;

            if (TryGetKeyValue(key, out singleValue))
            {
                return singleValue.Get();
            }

            return defaultValue;
        }

        /// <summary>
        /// Tries to get a value.
        /// </summary>
        /// <returns><c>true</c>, if get value was tryed, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool TryGetValue<T>(string key, out T value) where T : IConvertible
        {
            SingleValue singleValue = null;
            if (TryGetKeyValue(key, out singleValue))
            {
                value = singleValue.Get().ToType<T>();
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Remove the specified key.
        /// </summary>		
        public static void Remove(string key)
        {
            Instance.RemoveKey(key);
        }

        public static void BumpSaveVersionVerificationMinCutoff()
        {
            Instance.m_saveVersionMinCutoff = Instance.m_fileVersion;
            UnityEngine.PlayerPrefs.SetInt(PLAYER_PREFS_VERSION_KEY_CUTOFF, Instance.m_saveVersionMinCutoff);
            UnityEngine.PlayerPrefs.Save();
        }   

        public static void Flush()
        {
      
            UnityEngine.PlayerPrefs.SetInt(PLAYER_PREFS_FILE_VERSION_KEY, Instance.m_fileVersion);
            UnityEngine.PlayerPrefs.Save();

            Instance.m_fileVersion++;

            try
            {
                if (OnBeforeFlushed != null)
                {
                    OnBeforeFlushed();
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            // Save the collection out
            Instance.m_collection.Flush();
            if (Instance.m_journal != null)
                Instance.m_journal.Flush();
        }

        public static void Clear()
        {
            if (Instance.m_journal != null) Instance.m_journal.AddCommand(Command.Generic.Clear, string.Empty);
            Instance.m_collection.Clear();
        }

        /// <summary>
        /// Returns a read only collection of the keys in the key space as they are currently in memory
        /// </summary>
        /// <returns>The key space.</returns>
        public static Core.Collections.ReadOnlyDictionary<string, KeyValue> GetKeySpace()
        {
            return (new Core.Collections.ReadOnlyDictionary<string, KeyValue>(Instance.m_collection));
        }       

        public void Dispose()
        {
            Application.ApplicationPaused -= OnApplicationPaused;
            if (m_journalWriter != null)
            {
                m_journalWriter.Dispose();
            }
            s_instance = null;
        }

        private void MediateFilePathForAndroidPermissions()
        {
            m_externalPath = UnityEngine.Application.dataPath;


#if UNITY_ANDROID && !UNITY_EDITOR
        try
        {
            // Check if there are pre-existing save files on external storage already
            string externalStoragePath = string.Empty;
            string internalStoragePath = string.Empty;  
            bool externalSaveFileExists = false;
            bool internalSaveFileExists = false;
            using (var unityPlayer = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                using (var currentActivity = unityPlayer.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity"))
                {
                    using (var storageHelper = new UnityEngine.AndroidJavaClass("com.melrilor.Utilities"))
                    {
                        externalStoragePath = storageHelper.CallStatic<string>("GetExternalStoragePath", currentActivity);                                      
                        if (!string.IsNullOrEmpty(externalStoragePath))
                        {
                            m_externalPath = externalStoragePath;

                            externalStoragePath = System.IO.Path.Combine(externalStoragePath, KeyValueStorage.STORAGE_FILE_NAME);
                            externalSaveFileExists = System.IO.File.Exists(externalStoragePath);
                                    
                            externalSaveFileExists |= System.IO.File.Exists(externalStoragePath + Backup);
                            externalSaveFileExists |= System.IO.File.Exists(externalStoragePath + Previous);                                    

                            Debug.Log(string.Format("KVS External [{0}] found: {1}", externalStoragePath, externalSaveFileExists));
                        }
     
                        internalStoragePath = storageHelper.CallStatic<string>("GetInternalStoragePath", currentActivity);
                        if (!string.IsNullOrEmpty(internalStoragePath))
                        {
                            internalStoragePath = System.IO.Path.Combine(internalStoragePath, KeyValueStorage.STORAGE_FILE_NAME);
                            internalSaveFileExists = System.IO.File.Exists(internalStoragePath);

                            internalSaveFileExists |= System.IO.File.Exists(internalStoragePath + Backup);
                            internalSaveFileExists |= System.IO.File.Exists(internalStoragePath + Previous);                    

                            Debug.Log(string.Format("KVS Internal [{0}] found: {1}", internalStoragePath, internalSaveFileExists));
                        }
                    }
                }
            }

            if (internalSaveFileExists && externalSaveFileExists)
            {
                // If we have multiple extant save files, let's always prefer the one in our safe directory 
                Debug.Log(string.Format("KVS External and Internal found. Always prefer Internal."));
                if (!string.IsNullOrEmpty(internalStoragePath))
                    m_journalPath = internalStoragePath;
            }
            else if (externalSaveFileExists)
            {
                // We have an external file, so continue using it
                Debug.Log(string.Format("KVS external found. Continue using it."));
                if (!string.IsNullOrEmpty(externalStoragePath))
                    m_journalPath = externalStoragePath;
            }
            else
            {
                // The user never asked to use the external storage before, or has revoked it. Either way attempt to save to internal storage
                Debug.Log(string.Format("KVS no save file found. Create one in internal."));                
                if (!string.IsNullOrEmpty(internalStoragePath))
                    m_journalPath = internalStoragePath;
            }
        }
        catch(Exception ex)
        {
            Debug.LogException(ex);
            // If things go terribly wrong, let's try to keep the game running outside of our control
            m_journalPath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, STORAGE_FILE_NAME);
        }               
        m_journal = new Journal(m_journalPath, m_key);
#endif
        }

        private void CheckForPreviousOrBackupIfMissing()
        {
            if (System.IO.File.Exists(m_journalPath))
            {
                // Save file exists, so we're good!
                return;
            }

            string journalPrevious = m_journalPath + Previous;
            if (System.IO.File.Exists(journalPrevious))
            {
                System.IO.File.Move(journalPrevious, m_journalPath);
                m_journal = new Journal(m_journalPath, m_key);
                DebugJournal.LogJournalLoadedFromPrevious();
                return;
            }

            // If we reach here, we have no recorded save file.
        }

        private bool CloseWriter()
        {
            bool closed = false;
            if (m_journalWriter != null)
            {
                closed = true;
                m_journalWriter.Dispose();                
            }
            m_journalWriter = null;

            return closed;
        }

        public byte[] Export()
        {
            Flush();
            var writing = CloseWriter();
 
            // Grab the raw data            
            var result = m_journal.Export();

            if (writing && m_journal != null) m_journalWriter = m_journal.OpenWrite(false, m_previousCommandNumber); // If fails, remains closed

            return result;
        }

        public void Import(byte[] rawData)
        {
            var writing = CloseWriter();
            m_journal.Import(rawData);
            m_collection.Clear();
            using (var reader = m_journal.OpenRead())
            {
                reader.ExecuteCommands();
            }
            if (writing && m_journal != null) m_journalWriter = m_journal.OpenWrite(false, m_previousCommandNumber); // If fails, remains closed
        }

        public void ExportToFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return;

            // Get the raw data
            var rawData = Export();

            System.IO.File.WriteAllBytes(filePath, rawData);
        }
       
        public void ExportToExternalStorage()
        {
            if (string.IsNullOrEmpty(m_externalPath)) return;

            string saveFile = System.IO.Path.Combine(m_externalPath, KeyValueStorage.STORAGE_FILE_NAME);
            ExportToFile(saveFile);
        }

        /// <summary>
        /// Context for recording data access
        /// </summary>
        private class Context
        {
            public string ID;
            public bool DataAccessed;
            public List<string> MissingKeys = new List<string>();

            public string PlayerPrefsKey(string key)
            {
                s_stringBuilder.Length = 0;
                s_stringBuilder.AppendFormat("{0}_{1}", ID, key);
                return s_stringBuilder.ToString();
            }            

            private static StringBuilder s_stringBuilder = new StringBuilder();
        }

		public class KeyComparer : StringComparer
		{
			override public int Compare(string x, string y)
			{
                var xLen = x.Length;
                var yLen = y.Length;
				var min = System.Math.Min(xLen, yLen);

                int i = 0;
                for (i = 0; i < min; ++i)
                {
                    int cmp = (x[i] - y[i]);
                    if (cmp != 0) return cmp;
                }

                if (xLen > yLen)
                {
                    return x[i];
                }
                else if (yLen > xLen)
                {
                    return -y[i];
                }
                return 0;
			}

			override public bool Equals(string x, string y)
			{
				var xLen = x.Length;
                var yLen = y.Length;
                if (xLen != yLen)
                {
                    return false;
                }

				var min = System.Math.Min(xLen, yLen);

                for (int i = 0; i < min; ++i)
                {
                    int cmp = (x[i] - y[i]);
                    if (cmp != 0) return false;
                }
                return true;
			}

			override public int GetHashCode(string obj)
			{
				return System.StringComparer.Ordinal.GetHashCode(obj);
			}
		}
    }

	public sealed class SingleValue : KeyValue
    {
		private Value m_value;

		public SingleValue(string key, Journal journal, Value value)
            :base(key, journal)
		{
			Set(value);
		}

		public Value Get()
		{
			return m_value;
		}

		public void Set(Value value)
		{
            if (m_journal != null)
			    m_journal.AddCommand(Command.Single.Set, Key, value);
			
			m_value = value;
		}

		public void WriteArgumentsToJournal(Action<Value> writer)
		{
			writer(m_value);
		}
	}    
}
