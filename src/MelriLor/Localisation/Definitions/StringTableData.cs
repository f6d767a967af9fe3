/*
 * Unity asset holding the string table entries as a serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Localisation.Definitions
{
    public class StringTableData : ScriptableObject
    {
        public List<StringTableEntry> Strings;
    }
}
