using System;
using UnityEngine;

namespace MelriLor.Localisation
{
    /// <summary>
    /// Serializable so Unity can store lists of entries inside assets such as StringTableData.
    /// </summary>
    [Serializable]
    public class StringTableEntry
    {
        /// <summary>
        /// This stores the English key for the Key-Value pair
        /// </summary>
        public string Key;

        /// <summary>
        /// This is the custom Key-Value pair string entry
        /// </summary>
        public string Value;

        /// <summary>
        /// Allows certain entries to be labelled with a specific string table category
        /// </summary>
        public string Category;

        public StringTableEntry(string k, string v, string c)
        {
            Key = k;
            Value = v;
            Category = c;
        }

        /// <summary>
        /// Copy constructor; copies the three string references, so later changes to one entry do
        /// not affect the other.
        /// </summary>
        public StringTableEntry(StringTableEntry entry)
        {
            Key = entry.Key;
            Value = entry.Value;
            Category = entry.Category;
        }
    } // end class StringTableEntry
}// end namespace MelriLor.Localisation
