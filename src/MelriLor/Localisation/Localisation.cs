using System;
using System.Collections.Generic;
using System.Globalization;
using MelriLor.Core;
using MelriLor.Localisation.Definitions;
using UnityEngine;

namespace MelriLor.Localisation
{
    /// <summary>
    /// Translates keys through the string table of the current language. The languages are listed
    /// in Resources/Localisation/Languages and each table is Resources/Localisation/&lt;ResourceName&gt;.
    /// A key missing from the table translates to the key itself. The chosen language is kept in
    /// PlayerPrefs; without one the device language is used when it has a table, else English.
    /// </summary>
    public class Localisation : Singleton<Localisation>
    {
        public const string ResourcesFolder = "Localisation/";
        public const string LanguageListResourcePath = ResourcesFolder + "Languages";
        public const string DefaultLanguage = "English";

        private const string LanguagePrefsKey = "loc:lang";

        /// <summary>
        /// Raised after a string table has been loaded, the first one included, so labels shown
        /// before that can refresh.
        /// </summary>
        public static event Action OnLanguageChangedEvent;

        private List<LanguageEntry> m_languages = new List<LanguageEntry>();
        private Dictionary<string, string> m_strings = new Dictionary<string, string>();
        private string m_currentLanguage = DefaultLanguage;
        private bool m_stringsLoaded;

        public List<LanguageEntry> Languages
        {
            get { return m_languages; }
        }

        /// <summary>
        /// ResourceName of the loaded language, e.g. "English".
        /// </summary>
        public string CurrentLanguage
        {
            get { return m_currentLanguage; }
        }

        public bool StringsLoaded
        {
            get { return m_stringsLoaded; }
        }

        private void Awake()
        {
            LanguageListData languageList = Resources.Load<LanguageListData>(LanguageListResourcePath);
            if (languageList != null && languageList.Languages != null)
            {
                m_languages = languageList.Languages;
            }

            string language = PlayerPrefs.GetString(LanguagePrefsKey, string.Empty);
            if (!IsKnownLanguage(language))
            {
                language = UnityEngine.Application.systemLanguage.ToString();
            }
            if (!IsKnownLanguage(language))
            {
                language = DefaultLanguage;
            }

            LoadLanguage(language);
        }

        /// <summary>
        /// Loads the language's table and keeps the choice. A language without a table is ignored
        /// and the current one stays.
        /// </summary>
        public void SetLanguage(string language)
        {
            if (LoadLanguage(language))
            {
                PlayerPrefs.SetString(LanguagePrefsKey, language);
                PlayerPrefs.Save();
            }
        }

        public string Translate(string key)
        {
            string value;
            if (key != null && m_strings.TryGetValue(key, out value))
            {
                return value;
            }
            return key;
        }

        /// <summary>
        /// Translates the key and fills its {0}, {1}... with the parameters, formatted for the
        /// current language.
        /// </summary>
        public string TranslateWithParameter(string key, params object[] parameters)
        {
            string text = Translate(key);
            if (text == null || parameters == null || parameters.Length == 0)
            {
                return text;
            }
            return string.Format(LocalisationCultureInfo.CultureInfo, text, parameters);
        }

        private bool IsKnownLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return false;
            }
            for (int i = 0; i < m_languages.Count; i++)
            {
                if (m_languages[i].ResourceName == language)
                {
                    return true;
                }
            }
            return false;
        }

        private bool LoadLanguage(string language)
        {
            StringTableData table = Resources.Load<StringTableData>(ResourcesFolder + language);
            if (table == null)
            {
                Log.Error("Localisation: no string table for language " + language);
                return false;
            }

            Dictionary<string, string> strings = new Dictionary<string, string>();
            if (table.Strings != null)
            {
                for (int i = 0; i < table.Strings.Count; i++)
                {
                    StringTableEntry entry = table.Strings[i];
                    strings[entry.Key] = entry.Value;
                }
            }

            m_strings = strings;
            m_currentLanguage = language;
            m_stringsLoaded = true;
            LocalisationCultureInfo.CultureInfo = GetCultureInfo(language);

            if (OnLanguageChangedEvent != null)
            {
                OnLanguageChangedEvent();
            }
            return true;
        }

        /// <summary>
        /// The culture comes from the language's Accept-Language code, e.g. "de" for German.
        /// </summary>
        private static CultureInfo GetCultureInfo(string language)
        {
            if (language == DefaultLanguage)
            {
                return LocalisationCultureInfo.EnglishCultureInfo;
            }
            string header = SystemLanguageHeaderMappings.GetCodeFromString(language);
            return CultureInfo.GetCultureInfo(header.Split(',')[0]);
        }
    }
}
