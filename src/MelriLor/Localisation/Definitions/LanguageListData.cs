using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Localisation.Definitions
{
    /// <summary>
    /// One language the player can pick: the key of its name and the name of its string table,
    /// which is also the UnityEngine.SystemLanguage name of the language (e.g. "English").
    /// </summary>
    [Serializable]
    public class LanguageEntry
    {
        public string LanguageNameLocalisationKey;
        public string ResourceName;
    }

    /// <summary>
    /// Asset listing the languages that have a string table.
    /// </summary>
    public class LanguageListData : ScriptableObject
    {
        public List<LanguageEntry> Languages;
    }
}
