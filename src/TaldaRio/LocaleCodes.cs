namespace TaldaRio {
    using UnityEngine;//SystemLanguage
    using System.Globalization;//CultureInfo

    /// <summary>
    /// Locale code mappings. Unity.SystemLanguage and System.Globalization.CultureInfo.Name to Locale codes
    /// </summary>
    public static class LocaleCodes {

        /// <summary> Fallback in case Language and Locale are unsupported. </summary>
        public const string FallbackLocaleCode = "en";
        /// <summary> Fallback in case Language and Locale are unsupported. </summary>
        public const string FallbackLangCultureName = "en-US";
        /// <summary> Fallback in case Language and Locale are unsupported. </summary>
        public const SystemLanguage FallbackSysLang = SystemLanguage.English;

        /// <summary> Supported i18n codes </summary>
        public static readonly string[] Locales = new string[] { "es", "de", FallbackLocaleCode, "fr", "nl", "pl", "pt" };
        /// <summary> i18n codes supported by chat system. </summary>
        public static readonly string[] LocalesChat = new string[] { "es", FallbackLocaleCode, "fr", "pt" };
         /// <summary> English, Spanish, Portuguese, French, German, Polish </summary>
        public static readonly SystemLanguage[] SystemLanguageDefaults = new SystemLanguage[]{SystemLanguage.English, SystemLanguage.Spanish, SystemLanguage.Portuguese, SystemLanguage.French, SystemLanguage.German, SystemLanguage.Polish};

        /// <summary> Dictionary of system languages and associated i18n codes</summary>
        public static readonly System.Collections.Generic.Dictionary<SystemLanguage, string> LocaleCodeByLanguageName = new System.Collections.Generic.Dictionary<SystemLanguage, string>() {
            {SystemLanguage.German, "de"}, {SystemLanguage.English, FallbackLocaleCode}, {SystemLanguage.Catalan, "es"}, {SystemLanguage.Basque, "es"}, {SystemLanguage.Spanish, "es"}, 
            {SystemLanguage.French, "fr"}, {SystemLanguage.Dutch, "nl"}, {SystemLanguage.Polish, "pl"}, {SystemLanguage.Portuguese, "pt"}, 
            {SystemLanguage.ChineseSimplified, FallbackLocaleCode}
        };

        /// <summary> Culture info names by <see cref="LocaleCodes.Locales"/> </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> LanguageCultureNameByLanguageCode = new System.Collections.Generic.Dictionary<string, string>() {{"es", "es-ES"}, {"de", "de-DE"}, {FallbackLocaleCode, "en-US"}, {"fr", "fr-FR"}, {"nl", "nl-NL"}, {"pl", "pl-PL"}, {"pt", "pt-PT"}};

        /// <summary> Gets the i18n locale that best matches provided language </summary>
        public static string LocaleCode(SystemLanguage language) {
            // Unlisted languages fall back to "en". Catalan and Basque map to "es", and Chinese
            // Simplified maps to "en".
            return LocaleCodeByLanguageName.ContainsKey(language) ? LocaleCodeByLanguageName[language] : LocaleCodes.FallbackLocaleCode;
        }
        /// <summary> Checks if the given localeCode is supported by chat.  if not, returns fallback localecode. </summary>
        public static string LocaleCodeChat(string localeCode) {
            foreach(string l in LocalesChat) {
                if (l.Equals(localeCode)) { return l; }
            }
            return FallbackLocaleCode;
        }
        /// <summary> Gets the i18n locale that best matches provided langaugeCultureName </summary>
        public static string LocaleCode(string cultureName) {
            // This is an exact, case-sensitive match on the full name. "es-MX" or "en-GB" give the
            // fallback, and only "en-US" maps to "en".
            foreach(System.Collections.Generic.KeyValuePair<string, string> kv in LanguageCultureNameByLanguageCode) {
                if (kv.Value.Equals(cultureName)) { 
                    return kv.Key; 
                }
            }
            return FallbackLocaleCode;
        }
        /// <summary> Gets the SystemLanguage that best matches the given localeCode </summary>
        public static SystemLanguage SysLanguage(string localeCode) {
            // Several languages share a code, so the result depends on dictionary order. For "en"
            // that can be English or Chinese Simplified, and for "es" it can be Spanish, Catalan
            // or Basque.
            foreach(System.Collections.Generic.KeyValuePair<SystemLanguage, string> kv in LocaleCodeByLanguageName) {
                if (kv.Value.Equals(localeCode)) {
                    return kv.Key;
                }
            }
            return FallbackSysLang;
        }
        /// <summary> Gets the languageculture info name that best fits the provided Language </summary>
        public static string LanguageCultureName(SystemLanguage language) {
            string localeCode = LocaleCode(language);
            // Every value LocaleCode returns has an entry here, so FallbackLangCultureName is
            // reached only through the string overload.
            return LanguageCultureNameByLanguageCode.ContainsKey(localeCode) ? LanguageCultureNameByLanguageCode[localeCode] : FallbackLangCultureName;
        }
        /// <summary> Gets the languageculture info name that best fits the provided localeCode </summary>
        public static string LanguageCultureName(string localeCode) {
            // Unknown codes give "en-US", the same name mapped for "en".
            return LanguageCultureNameByLanguageCode.ContainsKey(localeCode) ? LanguageCultureNameByLanguageCode[localeCode] : FallbackLangCultureName;
        }
        /// <summary> Gets a CultureInfo from the best culture name that can represent the provided language </summary>
        public static CultureInfo LanguageCultureInfo(SystemLanguage language) {
            return LanguageCultureInfo(LanguageCultureName(language));
        }
        /// <summary> Gets a CultureInfo from the provided culture name </summary>
        public static CultureInfo LanguageCultureInfo(string languageCultureName) {
            // The CultureInfo constructor throws when the runtime does not recognise the name.
            return new CultureInfo(languageCultureName);
        }
        /// <summary> Returns a localized language localeCode is, if no translations, returns in english </summary>
        public static string LocalizedLang(string localeCode) {
            string val;
            // A locale with no translated name shows the English name instead. The lookup key
            // contains the code exactly as it was passed in.
            return PersistentSingleton<Locales, HideInHierarchy>.Instance.TryGet(string.Format("Locales.Lang.{0}", localeCode), out val) ? val : PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("Locales.Lang.EN");
        }
    }
}
