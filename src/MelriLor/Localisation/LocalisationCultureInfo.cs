using System.Globalization;

namespace MelriLor.Localisation
{
    /// <summary>
    /// Cultures for number formatting: text is formatted in English first and then given the
    /// separators of the current language's culture.
    /// </summary>
    public static class LocalisationCultureInfo
    {
        private static readonly CultureInfo s_englishCultureInfo = CultureInfo.GetCultureInfo("en-US");
        private static CultureInfo s_cultureInfo = s_englishCultureInfo;

        public static CultureInfo EnglishCultureInfo
        {
            get { return s_englishCultureInfo; }
        }

        /// <summary>
        /// The culture of the current language; English until Localisation sets another.
        /// </summary>
        public static CultureInfo CultureInfo
        {
            get { return s_cultureInfo; }
            internal set { s_cultureInfo = value; }
        }
    }
}
