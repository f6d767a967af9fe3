/*
 * Turns a language name into a string of language tags with q weights, in the form of an HTTP
 * Accept-Language header. The name can be a string or a UnityEngine.SystemLanguage, which is used
 * by its enum name. Each of the four public methods ends in one dictionary lookup, and any name
 * missing from the table falls back to the entry keyed Unknown.
 */
using System.Collections.Generic;

namespace MelriLor.Core {
	public static class SystemLanguageHeaderMappings
	{
		/// <summary>
		/// Returns the same full header string as GetHeaderStringFromString, not just the leading
		/// tag; for "German" that is "de,en;q=0.7,*;q=0.5".
		/// </summary>
		public static string GetCodeFromString(string lang)
		{
			string str = GetHeaderStringFromString(lang);
			return str;
		}

		public static string GetHeaderStringFromString(string lang)
		{
			string str = null;
			// Dictionary.TryGetValue throws on a null key, so a null name never reaches the
			// Unknown fallback.
			if (s_mappings.TryGetValue(lang, out str)) {
				return str;
			}
			return s_mappings ["Unknown"];
		}

		public static string GetHeaderStringFromSystemLanguage(UnityEngine.SystemLanguage lang)
		{
			return GetHeaderStringFromString (lang.ToString ()); 
		}

		public static string GetCodeFromSystemLanguage(UnityEngine.SystemLanguage lang)
		{
			return GetCodeFromString (lang.ToString ());
		}

		/// <summary>
		/// Keys must match SystemLanguage.ToString() exactly, including case. Every entry except
		/// English and Unknown puts English second at q=0.7, then any other language at q=0.5.
		/// </summary>
		static Dictionary<string, string> s_mappings = new Dictionary<string, string> {
			{"Afrikaans", "af,en;q=0.7,*;q=0.5"},
			{"Arabic", "ar,en;q=0.7,*;q=0.5"},
			{"Basque", "eu,en;q=0.7,*;q=0.5"},
			{"Belarusian", "be,en;q=0.7,*;q=0.5"},
			{"Bulgarian", "bg,en;q=0.7,*;q=0.5"},
			{"Catalan", "ca,en;q=0.7,*;q=0.5"},
			{"Chinese", "zh-CN,en;q=0.7,*;q=0.5"},
			{"ChineseSimplified", "zh-CN,en;q=0.7,*;q=0.5"},
			{"ChineseTraditional", "zh-TW,en;q=0.7,*;q=0.5"},
			{"Czech", "cs,en;q=0.7,*;q=0.5"},
			{"Danish", "da,en;q=0.7,*;q=0.5"},
			{"Dutch", "nl,en;q=0.7,*;q=0.5"},
			{"English", "en,*;q=0.5"},
			{"Estonian", "et,en;q=0.7,*;q=0.5"},
			{"Faroese", "fo,en;q=0.7,*;q=0.5"},
			{"Finnish", "fi,en;q=0.7,*;q=0.5"},
			{"French", "fr,en;q=0.7,*;q=0.5"},
			{"German", "de,en;q=0.7,*;q=0.5"},
			{"Greek", "el,en;q=0.7,*;q=0.5"},
			{"Hebrew", "he,en;q=0.7,*;q=0.5"},
			{"Hungarian", "hu,en;q=0.7,*;q=0.5"},
			{"Icelandic", "is,en;q=0.7,*;q=0.5"},
			{"Indonesian", "id,en;q=0.7,*;q=0.5"},
			{"Italian", "it,en;q=0.7,*;q=0.5"},
			{"Japanese", "ja,en;q=0.7,*;q=0.5"},
			{"Korean", "ko,en;q=0.7,*;q=0.5"},
			{"Latvian", "lv,en;q=0.7,*;q=0.5"},
			{"Lithuanian", "lt,en;q=0.7,*;q=0.5"},
			{"Norwegian", "no,en;q=0.7,*;q=0.5"},
			{"Polish", "pl,en;q=0.7,*;q=0.5"},
			{"Portuguese", "pt,en;q=0.7,*;q=0.5"},
			{"Romanian", "ro,en;q=0.7,*;q=0.5"},
			{"Russian", "ru,en;q=0.7,*;q=0.5"},
			{"SerboCroatian", "sh,en;q=0.7,*;q=0.5"},
			{"Slovak", "sk,en;q=0.7,*;q=0.5"},
			{"Slovenian", "sl,en;q=0.7,*;q=0.5"},
			{"Spanish", "es,en;q=0.7,*;q=0.5"},
			{"Swedish", "sv,en;q=0.7,*;q=0.5"},
			{"Thai", "th,en;q=0.7,*;q=0.5"},
			{"Turkish", "tr,en;q=0.7,*;q=0.5"},
			{"Ukrainian", "uk,en;q=0.7,*;q=0.5"},
			{"Vietnamese", "vi,en;q=0.7,*;q=0.5"},
			{"Malay", "ms,en;q=0.7,*;q=0.5"},
			{"Spanish_Mexican", "es-MX,en;q=0.7,*;q=0.5"},
			{"Unknown","en,*;q=0.5"}
		};
	};
}
