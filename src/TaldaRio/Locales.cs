/*
 * Keeps one merged table of localized strings with lowercase keys for the selected language, and
 * notifies listeners when the table changes. InitLocales clears the caches when the game version
 * has changed, picks the locale from the device language and the saved choice, and loads the
 * bundled backup property files from Resources. Then, unless forceLocal is set, it asks the server
 * separately for common and game strings whether its copy is newer than the stored timestamp.
 * Newer data is downloaded and cached in PlayerPrefs; otherwise the cached text is used, and
 * failures fall back to the English file. Every path ends in NotifyLocalesUpdated, which layers
 * the sources so later ones override earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TaldaRio
{
    public class Locales : PersistentSingleton<Locales, HideInHierarchy>
    {
        private SystemLanguage _currentSelectedLanguage;
        /// <summary>
        /// Setting this reloads everything for the new language, including the server checks.
        /// </summary>
        public SystemLanguage CurrentSelectedLanguage
        {
            get
            {
                return _currentSelectedLanguage;
            }
            set
            {
                _currentSelectedLanguage = value;
                ReloadLocales(_currentSelectedLanguage);
            }
        }
        public string LocaleCode { get; protected set; }
        /// <summary>
        /// Culture for LocaleCode, set by FetchConfig.
        /// </summary>
        public CultureInfo CI { get; private set; }
        /// <summary>
        /// PlayerPrefs keys. The last-update keys hold server timestamps as strings, and the
        /// properties keys hold the raw downloaded file text.
        /// </summary>
        public const string CommonLastUpdateKey = "localesCommonLastUpdate";
        public const string CommonPropertiesKey = "localesCommonProperties";
        public const string LocalesVersionKey = "localesVersion";
        public const string GameLastUpdateKey = "localesGameLastUpdate";
        public const string GamePropertiesKey = "localesGameProperties";
        public const string CurrentLocaleKey = "localesCurrentLocale";
        public const string DeviceLocaleKey = "lastDeviceLocale";
        public const string ForceLocalKey = "localesForceLocal";

        /// <summary>
        /// Tables per source, null after ClearDiccs until they are reloaded. localizations is the
        /// merged view read by Get, GetRaw, TryGet, HasKey and GetMatching.
        /// </summary>
        private Dictionary<string, string> commonBackupLocalizations;
        private Dictionary<string, string> commonLocalizations;
        private Dictionary<string, string> gameBackupLocalizations;
        private Dictionary<string, string> gameLocalizations;
        private Dictionary<string, string> localizations;

        private bool TriedFallbackCommon = false;

        public delegate void OnLocalesUpdatedDelegate(string localeCode);
        /// <summary>
        /// Called with LocaleCode after data arrives. It can fire more than once per load, since
        /// common and game results each notify.
        /// </summary>
        public OnLocalesUpdatedDelegate OnLocalesUpdated;

        /// <summary>
        /// When true, InitLocales uses only the bundled files and skips the server.
        /// </summary>
        private bool forceLocal = false;

        public Locales() {}

        public void InitLocales()
        {
            // A game version other than the stored one discards cached downloads and timestamps.
            // The SetInt must follow ClearPrefs, which resets the stored version to -1.
            int gameClientVersion = PersistentSingleton<GameClient,ShowInHierarchyNoSpawn>.Instance.GameVersion;
            int localesVersion = PlayerPrefs.GetInt(LocalesVersionKey, -1);
            if (gameClientVersion != localesVersion)
            {
                ClearDiccs();
                ClearPrefs();
                PlayerPrefs.SetInt(LocalesVersionKey, gameClientVersion);
            }

            FetchConfig();

            // Must follow FetchConfig, because the backup file paths use LocaleCode.
            InitCollections();

            if (!forceLocal)
            {
                // The two checks run independently, and each reply leads to its own notification.
                CheckLastUpdate(true);  //common
                CheckLastUpdate(false); //game
            }
            else
            {
                Debug.LogWarning(":LOC: Using local localization files only!");
                NotifyLocalesUpdated(true);
            }
        }

        /// <summary>
        /// The default Unknown keeps the saved choice. FetchConfig then works out the language
        /// again from prefs and the device.
        /// </summary>
        public void ReloadLocales(SystemLanguage newLocale = SystemLanguage.Unknown )
        {
            if (newLocale != SystemLanguage.Unknown)
            {
                this._currentSelectedLanguage = newLocale;
                LocaleCode = LocaleCodes.LocaleCode(this._currentSelectedLanguage);
                PlayerPrefs.SetString(Locales.CurrentLocaleKey, LocaleCode);
            }

            // ClearPrefs sets the stored version to -1, so the InitLocales call below always takes
            // its version-mismatch branch.
            ClearPrefs();
            ClearDiccs();

            InitLocales();
        }

        private void FetchConfig()
        {
            string currentDeviceLocale = LocaleCodes.LocaleCode(Application.systemLanguage);
            string lastDeviceLocale = PlayerPrefs.GetString(DeviceLocaleKey, string.Empty);

            Debug.Log(":LOC: Fetching locales config:\n- Previous system locale: "+lastDeviceLocale+
                    "\n- Current system locale: "+ currentDeviceLocale);

            // First run: store the device language and use it.
            if (lastDeviceLocale == string.Empty)
            {
                PlayerPrefs.SetString(DeviceLocaleKey, currentDeviceLocale);
                this._currentSelectedLanguage = Application.systemLanguage;
            }
            else if (lastDeviceLocale != string.Empty && currentDeviceLocale != lastDeviceLocale)
            {
                PlayerPrefs.SetString(DeviceLocaleKey, currentDeviceLocale);
                PlayerPrefs.SetString(CurrentLocaleKey, currentDeviceLocale);
                this._currentSelectedLanguage = LocaleCodes.SysLanguage(currentDeviceLocale);
                ClearPrefs();
                ClearDiccs();
            }
            else
            {
                // Same device language as before: a saved player choice wins; otherwise the device
                // language is used.
                string playerOptionSelectedLocale = PlayerPrefs.GetString(CurrentLocaleKey, string.Empty);
                _currentSelectedLanguage = (playerOptionSelectedLocale != string.Empty) ? LocaleCodes.SysLanguage(playerOptionSelectedLocale) : Application.systemLanguage;
            }

            LocaleCode = LocaleCodes.LocaleCode(_currentSelectedLanguage);
            CI = LocaleCodes.LanguageCultureInfo(LocaleCodes.LanguageCultureName(LocaleCode));

            Debug.Log(":LOC: Fetching locales config ended:\n- Selected locale: " + LocaleCode );
        }

        private void InitCollections()
        {
            // A new merged table. The backup files go in first, so lookups work before any server
            // reply.
            localizations = new Dictionary<string, string>();

            LoadBackupLocales(true);
            LoadBackupLocales(false);
        }

        public string GetRaw(string key)
        {
            key = key.ToLower();

            if (localizations != null && localizations.ContainsKey(key))
            {
                return localizations[key];
            }
            else
            {
                Debug.LogWarning(":LOC: Key not found: " + key);
                // A missing key returns a visible marker instead of throwing.
                return "KEY_NOT_FOUND - " + key;
            }
        }

        public string Get(string key, params object[] args)
        {
            key = key.ToLower();

            string localized;
            if (localizations != null && localizations.ContainsKey(key))
            {
                try
                {
                    localized = string.Format(localizations[key], args);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error formating the Locale key: "+key);
                    // For example, the template "{0} of {1}" with one argument throws here.
                    // TryToFormat retries with the missing slots filled with "??".
                    localized = TryToFormat(key, args);
                }
            }
            else
            {
                Debug.LogWarning(":LOC: Key not found: " + key);
                return "KEY_NOT_FOUND - " + key;
            }
            return localized;
        }

        /// <summary>
        /// Pads args with "??" up to args.Length + paramsToAdd and retries. On failure it recurses
        /// with paramsToAdd = toFormat.Length + 1: with 1 arg, the array holds 2, then 4, then 6
        /// items. Once the padding outgrows the template's length, as with a malformed brace that
        /// fails for any count, the unformatted template is returned.
        /// </summary>
        string TryToFormat( string key, object[] args, int paramsToAdd = 1)
        {
            if (paramsToAdd > localizations[key].Length)
                return localizations[key];
            // The given arguments keep their positions; only the trailing slots are padded.
            object[] toFormat = new object[args.Length + paramsToAdd];
            int i;
            for (i = 0; i < args.Length; i++)
            {
                toFormat[i] = args[i];
            }
            for(; i < toFormat.Length; i++)
            {
                toFormat[i] = "??";
            }
            string formated;
            try
            {
                formated = string.Format(localizations[key], toFormat);
            }
            catch (Exception e)
            {
                formated = TryToFormat(key, args, toFormat.Length + 1);
            }

            return formated;
        }

        /// <summary>
        /// Unlike Get, a format error here reaches the caller. A missing key gives false and an
        /// empty string, not the marker.
        /// </summary>
        public bool TryGet(string key, out string localized, params object[] args)
        {
            key = key.ToLower();

            if (localizations != null && localizations.ContainsKey(key))
            {
                localized = string.Format(localizations[key], args);
                return true;
            }
            localized = string.Empty;
            return false;
        }

        /// <summary>
        /// Tests the regex against the lowercase keys and returns the matching values in the
        /// dictionary's enumeration order.
        /// </summary>
        public List<string> GetMatching(Regex regex)
        {
            List<string> results = new List<string>();
            foreach (var pair in localizations)
            {
                if (regex.IsMatch(pair.Key))
                {
                    results.Add(pair.Value);
                }
            }
            return results;
        }

        public bool HasKey(string key)
        {
            key = key.ToLower();
            return localizations != null && localizations.ContainsKey(key);
        }

        /// <summary>
        /// Timestamps become "0", so the next check downloads whenever the server reports a larger
        /// value. The cached properties are emptied.
        /// </summary>
        private static void ClearPrefs()
        {
            PlayerPrefs.SetString(CommonLastUpdateKey, "0");
            PlayerPrefs.SetString(CommonPropertiesKey, string.Empty);
            PlayerPrefs.SetString(GameLastUpdateKey, "0");
            PlayerPrefs.SetString(GamePropertiesKey, string.Empty);
            PlayerPrefs.SetInt(LocalesVersionKey, -1);
        }

        private void ClearDiccs()
        {
            commonBackupLocalizations = null;
            commonLocalizations = null;
            gameBackupLocalizations = null;
            gameLocalizations = null;
            localizations = null;
        }

        private void CheckLastUpdate(bool common)
        {
            // Uses a default host when GameController has none. The reply body is expected to be a
            // numeric timestamp.
            string server = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost ?? "https://game.example";
            string gameName = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName;
            string subcategory = (common ? "common" : gameName);
            string checkLastUpdatUrl = string.Format("{0}/api/translations/unity/{1}_{2}/lastUpdate", server, subcategory, LocaleCode);
            PersistentSingleton<HTTPClient, HideInHierarchy>.Instance.Get(checkLastUpdatUrl,
                (succ) =>
                {
                    long serverLastUpdate = long.Parse(succ);
                    long deviceLastUpdate = long.Parse(PlayerPrefs.GetString((common ? CommonLastUpdateKey : GameLastUpdateKey), "0"));

                    Debug.Log(":LOC: " + (common ? "CMN" : "GME") + " CheckLastUpdate SUCC serverLU: " + serverLastUpdate + " - deviceLU: " + deviceLastUpdate);

                    // Compares timestamps as integers. After ClearPrefs the device value is 0,
                    // which forces a download.
                    if (deviceLastUpdate < serverLastUpdate)
                    {
                        DownloadNewLocales(common);
                    }
                    else
                    {
                        UseCachedLocales(common);
                    }
                },
                (error) =>
                {
                    Debug.LogWarning(":LOC: Error CheckingLastUpdate " + subcategory + " locale lastUpdate: " + checkLastUpdatUrl + "\n- " + error);
                    // If the check fails, the download in the selected locale is skipped and the
                    // English file is requested at once.
                    DownloadLocaleFallback(error, common, subcategory);
                }
                );
        }

        private void DownloadNewLocales(bool common)
        {
            string gameName = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName;
            string subcategory = (common ? "common" : gameName);
            Debug.Log(":LOC: " + (common ? "CMN" : "GME") + " Downloading new locales.");
            DownloadLocale("unity", subcategory, LocaleCode,
                (succ) =>
                {
                    DownloadedLocaleSuccess(succ, common);
                },
                (error)=>
                {
                    DownloadLocaleFallback(error, common, subcategory);
                }
                );
        }

        private void DownloadedLocaleSuccess(string succ, bool common, bool fallback = false)
        {
            Debug.Log(":LOC: " + (common ? "CMN" : "GME") + "Using downloaded locales " + common+" fallback: "+fallback);
            Dictionary<string, string> diccionario = JavaPropertiesParser.ToDiccionary(succ);
            if (common)
            {
                commonLocalizations = diccionario;
            }
            else
            {
                gameLocalizations = diccionario;
            }
            // Fallback English data is not cached and does not update the timestamp, so the next
            // check still asks for the selected locale.
            if (!fallback)
            {
                // The stored timestamp is the downloaded file's own last-update entry, which the
                // next check compares against.
                PlayerPrefs.SetString((common ? CommonLastUpdateKey : GameLastUpdateKey), diccionario["__LAST_UPDATE__"]);
                PlayerPrefs.SetString((common ? CommonPropertiesKey : GamePropertiesKey), succ);
            }
            NotifyLocalesUpdated(true);
        }

        private void DownloadLocaleFallback(string err, bool common, string subcategory)
        {
            Debug.LogWarning(":LOC: " + (common ? "CMN" : "GME") + " Gonna try to download fallback Locales\n- common? " + common + "\nError was: " + err);
            DownloadLocale("unity", subcategory, "en",
                (succ) =>
                {
                    DownloadedLocaleSuccess(succ, common, true);
                },
                (error)=>
                {
                    Debug.LogWarning(":LOC: " + (common ? "CMN" : "GME") + " DownloadLocaleFallback() failed with error: "+ error);
                    // Listeners are notified even when both downloads failed, so labels can draw
                    // from the backup files.
                    NotifyLocalesUpdated(true);
                }
                );
        }

        private void UseCachedLocales(bool common)
        {
            Debug.Log(":LOC: " + (common ? "CMN" : "GME") + " Using Cached locales " + common);
            // Null only when the key was never stored. After ClearPrefs it holds an empty string,
            // and parsing goes ahead on empty text.
            string cachedProperties = PlayerPrefs.GetString((common ? CommonPropertiesKey : GamePropertiesKey), null);
            if (cachedProperties == null)
            {
                return;
            }
            if (common)
            {
                commonLocalizations = JavaPropertiesParser.ToDiccionary(cachedProperties);
            }
            else
            {
                gameLocalizations = JavaPropertiesParser.ToDiccionary(cachedProperties);
            }
            NotifyLocalesUpdated(true);
        }

        private void NotifyLocalesUpdated(bool callDelegate)
        {
            // The order sets precedence: common backup, common, game backup, then game, each
            // overwriting earlier keys. Keys are only added or overwritten; only InitCollections
            // starts a new table.
            FillLocalizations(commonBackupLocalizations);
            FillLocalizations(commonLocalizations);
            FillLocalizations(gameBackupLocalizations);
            FillLocalizations(gameLocalizations);
            if (callDelegate)
            {
                if (this.OnLocalesUpdated != null)
                {
                    this.OnLocalesUpdated(LocaleCode);
                }
            }
        }

        private void FillLocalizations(Dictionary<string, string> diccionary)
        {
            if (diccionary != null && diccionary.Count > 0)
            {
                foreach (var p in diccionary)
                {
                    if (p.Key != null && p.Value != null)
                    {
                        // Keys are lowercased to match the lowercased lookups.
                        localizations[p.Key.ToLower()] = p.Value;
                    }
                }
            }
        }

        private void LoadBackupLocales(bool common)
        {
            TextAsset backupLocalizations = GetBackupLocaleFile(common);
            // A missing asset is parsed as empty text.
            string text = (backupLocalizations ? backupLocalizations.text : string.Empty);
            if (common)
            {
                commonBackupLocalizations = JavaPropertiesParser.ToDiccionary(text);
            }
            else
            {
                gameBackupLocalizations = JavaPropertiesParser.ToDiccionary(text);
            }

            NotifyLocalesUpdated(false);
        }

        private TextAsset GetBackupLocaleFile(bool common)
        {
            string gameName = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName;
            string gameClientFolderName = string.Empty;

            // Game files live under a capitalized folder named after the game; one game name maps
            // to a different folder name.
            if (!common && !string.IsNullOrEmpty(gameName))
            {
                gameClientFolderName = StringUtils.Capitalize(gameName.Equals("chupate") ? "luno" : gameName);
            }

            // For common strings with LocaleCode "es", this loads Common/Locales/common_es and
            // falls back to Common/Locales/common_en.
            string localesRelativePath = string.Format("{0}/Locales/{1}_{2}", (common ? "Common" : gameClientFolderName), (common ? "common" : gameName), LocaleCode);
            string localesFallbackRelativePath = string.Format("{0}/Locales/{1}_{2}", (common ? "Common" : gameClientFolderName), (common ? "common" : gameName), "en");

            return Resources.Load<TextAsset>(localesRelativePath) ?? Resources.Load<TextAsset>(localesFallbackRelativePath);
        }

        private void DownloadLocale(string category, string subcategory, string localeCode, HTTPClient.RequestSuccess succ, HTTPClient.RequestError err)
        {
            string server = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost ?? "https://game.example";
            // For example, host/api/translations/unity/common_es.properties.
            string localizations = string.Format("{0}/api/translations/{1}/{2}_{3}.properties", server, category, subcategory, localeCode);
            HTTPClient.GetInstance().Get(localizations, succ, err);
        }


    }
}
