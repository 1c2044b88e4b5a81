/*
 * Keeps a disk cache of downloaded files under the persistent data folder, tracked by a JSON
 * descriptor that maps each file name to a cache rule, plus a small in-memory cache of the objects
 * that download callbacks return. Download asks CheckCache and ValidateCache whether a file is
 * still valid, serves a hit from memory or disk, and otherwise starts the DownloadFile coroutine,
 * which writes the bytes and records a new rule through UpdateCache and BuildCache. Descriptor
 * changes only mark it dirty through Flush; Update later runs FlushWorker, which deletes queued
 * files and saves the descriptor. Initialize is expected to run first, because it loads the
 * descriptor and creates the per-type sections that CheckCache and UpdateCache read without null
 * checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class DownloadController : MonoBehaviour
	{
        /// <summary>
        /// Global setting key read in Initialize; when its value differs from CacheServerVersion on
        /// a later Initialize call, the whole descriptor is dropped.
        /// </summary>
        public const string SERVER_VERSION_PROP = "game.cache.version";
        /// <summary>
        /// Written to the descriptor as "version"; a stored descriptor with a different or missing
        /// value is discarded by LoadCacheDescriptor.
        /// </summary>
        public static readonly int CacheVersion = 2;
        public bool Initialized { get; private set; }
        /// <summary>
        /// DownloadFile waits while more than this many downloads are active; zero or less turns
        /// the limit off.
        /// </summary>
        public int MaxActiveDownloads = 5;
        /// <summary>
        /// Caps how many files one FlushWorker pass deletes; zero or less removes the cap.
        /// </summary>
        public int PurgeRate = 5;
        /// <summary>
        /// Loaded from the descriptor's "server_version" key, compared with the global setting on
        /// re-initialization, and sent with every download request.
        /// </summary>
        public int CacheServerVersion;
        /// <summary>
        /// Applied to the in-memory array only when Initialize or ResizeMemCache runs; zero
        /// disables the memory cache.
        /// </summary>
        public int MemCacheSize = 50;
        /// <summary>
        /// While true, every queued DownloadFile coroutine keeps waiting frame by frame before
        /// issuing its request.
        /// </summary>
        public bool PauseDownloads;

        /// <summary>
        /// Each name is used both as a subfolder of the download folder and, through
        /// GetCacheSection, as a descriptor section key.
        /// </summary>
        public enum FileType
        {
            binary
        }

        /// <summary>
        /// Bit flags describing how a cached file stays valid; ValidateCache and BuildCache act on
        /// the first of ExpireTime, ApplicationLifeTime, SceneLifeTime and Version that is set, and
        /// InMemory adds the memory cache on top.
        /// </summary>
        [Flags]
        public enum CacheType
        {
            /// <summary>
            /// None is a real bit rather than zero, so HasFlags(type, None) is true only when this
            /// bit is set; Download and DownloadFile skip the disk cache in that case.
            /// </summary>
            None              = 1,
            ApplicationLifeTime    = 2,
            SceneLifeTime      = 4,
            ExpireTime         = 8,
            Version            = 16, 
            InMemory           = 32,

            // Helper enums
            ApplicationLifeTimeMem     = ApplicationLifeTime
                                         | InMemory,
            SceneLifeTimeMem   = SceneLifeTime
                                         | InMemory,
            ExpireTimeMem      = ExpireTime
                                         | InMemory,
            VersionMem         = Version
                                         | InMemory,
        }

        /// <summary>
        /// Set in Start from GameClient.Get.
        /// </summary>
        protected GameClient gameClient;

        /// <summary>
        /// Incremented only after the HTTP request is created and decremented once it finishes, so
        /// coroutines still waiting in the throttle loop are not counted.
        /// </summary>
        private int activeDownloads = 0;
        /// <summary>
        /// Top-level keys are "version", "server_version", "touched", "game_version" and one
        /// "cache_&lt;type&gt;" section per FileType; each section maps a file name to a table with
        /// "type" (a CacheType name) and "value" (the string BuildCache produced).
        /// </summary>
        private Hashtable cacheDescriptor;
        /// <summary>
        /// Full paths queued for deletion; FlushWorker deletes them later, and a cache hit or a
        /// fresh download of the same path removes it from the queue first.
        /// </summary>
        private List<string> pendingToBeRemoved = new List<string>();
        /// <summary>
        /// Starts empty and is sized by ResizeMemCache; filled entries occupy indexes 0 to
        /// memCacheHead-1 and are kept sorted newest first.
        /// </summary>
        private MemCacheEntry[] memCache = new MemCacheEntry[0];
        /// <summary>
        /// Count of filled slots at the front of memCache, and the slot a new entry takes while the
        /// array still has room.
        /// </summary>
        private int memCacheHead;
        /// <summary>
        /// Set by Flush and cleared by Update just before FlushWorker runs.
        /// </summary>
        private bool flush = false;
        private float flushTimer;
        /// <summary>
        /// Scene passed to Initialize; SceneLifeTime entries are stamped with it and stay valid
        /// only while it is unchanged.
        /// </summary>
        private string sceneName;

        /// <summary>
        /// Slot of the in-memory cache holding a file name, the object a download callback returned
        /// for it, and when it was last written.
        /// </summary>
        private class MemCacheEntry
        {
            public MemCacheEntry(string name, object data)
            {
                Set(name, data);
            }

            public long Touched { get; private set; }
            public string Name  { get; private set; }
            public object Data  { get; private set; }

            public void Set(string name, object data)
            {
                Name = name;
                Data = data;
                Touch();
            }

            public void Touch()
            {
                // Whole seconds, so entries written within the same second compare as equal when
                // sorted.
                Touched = Utils.GetCurrentUnixTimestampSeconds();
            }
        }

        /// <summary>
        /// Orders entries newest first by comparing y with x, so after sorting index 0 is the most
        /// recent and the last filled slot is the oldest.
        /// </summary>
        private class MemCacheComparer : IComparer<MemCacheEntry>
        {
            public int Compare(MemCacheEntry x, MemCacheEntry y)
            {
                // Identical references compare as equal without reading Touched.
                return x != y ? y.Touched.CompareTo(x.Touched) : 0;
            }
        }

        #region Unity

        private void Awake()
        {
            // Keeps the controller alive across scene loads; Initialize can then be called again
            // with the new scene name so SceneLifeTime entries are re-evaluated.
            DontDestroyOnLoad(this);
        }
        
		private void Start()
		{
            gameClient = GameClient.Get();
		}

		/// <summary>
		/// Counts down the debounce timer set by Flush and runs FlushWorker once it reaches zero.
		/// </summary>
		void Update()
		{
            if (flush)
            {
                flushTimer -= Time.deltaTime;
                if (flushTimer <= 0)
                {
                    flush = false;
                    // A failed save re-arms the timer for ten seconds, so saving is retried until
                    // it succeeds.
                    if (!FlushWorker())
                    {
                        Debug.LogWarning("Failed to flush download cache, retrying in 10 seconds");
                        Flush(10);
                    }
                }
            }
		}
		#endregion

        /// <summary>
        /// Reconciles the descriptor with the files on disk: it loads or resets the descriptor,
        /// drops entries and files that fail CheckCache, deletes folders that match no FileType,
        /// and schedules a save.
        /// </summary>
        public void Initialize(string currentScene = null)
        {
            Debug.Log(string.Format("Initialize DownloadController:\n Path: {0}\n Scene:{1}", GetDownloadBasePath(), currentScene));
            // The memory cache is resized before anything else so a changed MemCacheSize takes
            // effect on every call, not only the first.
            ResizeMemCache(MemCacheSize);

            sceneName = currentScene;

            //Make sure save dir exist
            Directory.CreateDirectory(GetDownloadBasePath());
            // Only the first call reads cache.json; later calls keep the descriptor already in
            // memory.
            if (!Initialized)
            {
                Initialized = true;
                LoadCacheDescriptor();
            }
            else if (PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.Instance.globalSerivicesStarted)
            {
                // The current CacheServerVersion is the fallback, so a missing global setting
                // never clears the cache.
                int serverVersion = GameController.GetGlobalInt(SERVER_VERSION_PROP, CacheServerVersion);
                if (serverVersion != CacheServerVersion)
                {
                    Debug.LogWarning(string.Format("Download Cache cleared due to server version change: {0} -> {1}", CacheServerVersion, serverVersion));
                    // The sections removed here are recreated empty by AddKey in the loop below,
                    // and every file on disk then fails CheckCache and is queued for deletion.
                    cacheDescriptor = new Hashtable();
                    CacheServerVersion = serverVersion;
                    Flush();
                }
            }

            // Add local filestructure to cache descriptor
            // Add descriptor folders
            foreach (FileType fileType in Utils.GetValues<FileType>())
            {
                string fileTypeStr = fileType.ToString();
                string cacheSection = GetCacheSection(fileTypeStr);
                string path = Utils.CombinePaths(GetDownloadBasePath(), fileTypeStr);

                // Making sure path exists
                Directory.CreateDirectory(path);

                // Make sure there is an object with our category name
                AddKey(cacheSection, new Hashtable());

                List<string> filesToAdd = new List<string>();
                //Check all files in the folder
                String[] paths = Directory.GetFiles(path);
                foreach (String filePath in paths)
                {
                    string fileName = Path.GetFileName(filePath);
                    // CheckCache is false both for an expired entry and for a file that has no
                    // entry, so unknown files are queued for deletion too.
                    if (!CheckCache(fileName, fileType))
                    {
                        // Cache invalid
                        RemoveCache(fileName, fileType);
                    }
                    // Keep track of which files we have
                    filesToAdd.Add(fileName);
                }

                // Keys are copied into a list before the loop below because RemoveCache changes
                // categoryTable, which cannot be modified while it is enumerated.
                List<string> keysToRemove = new List<string>();
                // Go trough the list and remove any entry we dont have a file for.
                Hashtable categoryTable = (Hashtable)cacheDescriptor[cacheSection];
                foreach (DictionaryEntry entry in categoryTable)
                {
                    keysToRemove.Add(entry.Key.ToString());
                }
                foreach (string key in keysToRemove)
                { 
                    // Files found on disk were already checked in the loop above; here only
                    // entries without a file are left, and CheckCache fails for them because the
                    // file is missing.
                    if (!filesToAdd.Contains(key))
                    { 
                        if (!CheckCache(key, fileType))
                        {
                            RemoveCache(key, fileType);
                        }
                    }
                }
            }

            // Remove cache section if file structure was deleted
            string[] folders = Directory.GetDirectories(GetDownloadBasePath());
            // Any folder whose name does not parse as a FileType is removed at once, together with
            // its descriptor section.
            foreach (string folder in folders)
            {
                string section = Path.GetFileName(folder);
                try
                {
                    Utils.EnumFromString<FileType>(section);
                }
                catch (System.ArgumentException)
                {
                    // Cache section is no longer valid
                    Debug.LogWarning(string.Format("Deleting invalid cache section {0}", section));
                    RemoveKey(GetCacheSection(section));
                    Directory.Delete(folder, true);                    
                }
            }

            //Make sure to save the Cache Config File
            Flush();
        }
		
		/// <summary>
		/// Adds only when the key is absent, so an existing section keeps its entries; does nothing
		/// while cacheDescriptor is null.
		/// </summary>
		void AddKey(string key, object value)
		{
			if (cacheDescriptor != null)
			{
				if (cacheDescriptor.ContainsKey(key)) return;
				cacheDescriptor.Add(key, value);
			}
		}
		
		/// <summary>
		/// Adds or overwrites; does nothing while cacheDescriptor is null.
		/// </summary>
		void SetKey(string key, object value)
		{
			if (cacheDescriptor != null)
			{
				if (cacheDescriptor.ContainsKey(key))
					cacheDescriptor[key] = value;
				else cacheDescriptor.Add(key, value);
			}
		}

        void RemoveKey(string key)
        {
            if (cacheDescriptor.ContainsKey(key)) 
                cacheDescriptor.Remove(key);
        }

        /// <summary>
        /// Drops the file's descriptor entry and, unless deleteOnDisk is false, queues its path for
        /// deletion instead of deleting it right away.
        /// </summary>
        void RemoveCache(string key, FileType fileType, bool deleteOnDisk=true)
        {
            string fileTypeStr = fileType.ToString();

            // Make sure file is deleted
            if (deleteOnDisk)
            {
                string localPath = Utils.CombinePaths(GetDownloadBasePath(), fileTypeStr, key);
                // Duplicate paths are skipped so FlushWorker sees each file once.
                if (!pendingToBeRemoved.Contains(localPath))
                {
                    pendingToBeRemoved.Add(localPath);
                }
            }

            if (cacheDescriptor != null)
            {
                Hashtable catalog = (Hashtable)cacheDescriptor[GetCacheSection(fileTypeStr)];
                // Remove cache key
                if (catalog.ContainsKey(key))
                {
                    catalog.Remove(key);
                    // A save is scheduled only when an entry was actually removed.
                    Flush();
                }                
            }
        }

        /// <summary>
        /// Reads cache.json and replaces it with an empty table when reading throws, the file
        /// yields nothing, or the stored version differs from CacheVersion; an empty table is saved
        /// soon after through Flush.
        /// </summary>
        void LoadCacheDescriptor()
        {
            try
            {
                string path = Utils.CombinePaths(GetDownloadBasePath(), "cache.json");
                cacheDescriptor = Utils.ReadHashFromFile(path);

                if (cacheDescriptor != null)
                {
                    //Check cache descriptor Version
                    if (!cacheDescriptor.ContainsKey("version")
                        || Convert.ToInt32(cacheDescriptor["version"]) != CacheVersion)
                    {
                        // Unset version is mean cache was bad on previous load
                        if (!cacheDescriptor.ContainsKey("version"))
                            SetKey("version", -1);

                        // Bad cache, Ignore it.
                        Debug.LogWarning(string.Format("Download Cache cleared due to controller version change: {0} -> {1}", cacheDescriptor["version"], CacheVersion));
                        cacheDescriptor = null;
                    }

                    // A discarded descriptor resets the server version to 0; the field keeps its
                    // value only when ReadHashFromFile returned null.
                    CacheServerVersion = cacheDescriptor == null || !cacheDescriptor.ContainsKey("server_version") ? 0 : Convert.ToInt32(cacheDescriptor["server_version"]);
                }
            }
            catch (Exception e)
            {   
                Debug.LogWarning(string.Format("Failed to load cache descriptor. Resetting to default.\n{0}", e.ToString()));
                cacheDescriptor = null;
            }

            if (cacheDescriptor == null)
            {
                //Create a new clean cache descriptor
                cacheDescriptor = new Hashtable();
                Flush();
            }
        }

        /// <summary>
        /// Debounces saving: every call restarts the countdown, so several changes inside the
        /// window produce one write. The delay never drops below one second, so Flush(0) waits 1 s.
        /// </summary>
        public void Flush(float time = 5)
        {
            flush = true;
            flushTimer = Math.Max(1, time);
        }
        
        /// <summary>
        /// Deletes queued files from the end of the list, then always saves the descriptor and
        /// returns whether the save succeeded.
        /// </summary>
        bool FlushWorker()
        {
            int purgedFiles = 0;
            for (int i = pendingToBeRemoved.Count - 1; i >= 0; i--)
            {
                // The check comes before each deletion, so with PurgeRate 5 up to six existing
                // files are deleted in one pass; the remaining paths stay queued until a later
                // flush.
                if (PurgeRate > 0 && purgedFiles > PurgeRate)
                    break;
                if (File.Exists(pendingToBeRemoved[i]))
                {
                    File.Delete(pendingToBeRemoved[i]);
                    ++purgedFiles;
                }
                // Paths whose file is already gone leave the queue without counting toward
                // PurgeRate.
                pendingToBeRemoved.RemoveAt(i);
            }

            return SaveCacheDescriptor();
        }

        bool SaveCacheDescriptor()
        {
		    // These metadata keys are refreshed on every save, so the written file always carries
		    // the current CacheVersion and server version that LoadCacheDescriptor checks on the
		    // next start.
		    SetKey("touched", Utils.GetCurrentUnixTimestampSeconds());
		    SetKey("version", CacheVersion);
            SetKey("server_version", CacheServerVersion);
            SetKey("game_version", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GameVersion);

            string path;
            bool success;
            try
            {
                path = Utils.CombinePaths(GetDownloadBasePath(), "cache.json");
                success = Utils.WriteToFile(path, cacheDescriptor);
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format("Failed to save cache descriptor. Try again later.\n{0}", e.ToString()));
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Tests a stored value against the rule of the first matching flag; a type with none of
        /// the four rule flags, such as InMemory alone, is always valid. For ExpireTime a stored
        /// 1000 is valid while the current time in seconds is 999 or less.
        /// </summary>
        bool ValidateCache(string fileName, string value, CacheType cacheType)
        {
            try
            {
                if (HasFlags(cacheType, CacheType.ExpireTime))
                {
                    long expireTime = Convert.ToInt64(value);
                    return expireTime > Utils.GetCurrentUnixTimestampSeconds();
                }

                if (HasFlags(cacheType, CacheType.ApplicationLifeTime))
                {
                    int appVersion = Convert.ToInt32(value);
                    // "num_sessions" in PlayerPrefs is the value compared, so an
                    // ApplicationLifeTime entry lasts until that stored count changes.
                    return appVersion == PlayerPrefs.GetInt("num_sessions", 0);
                }

                if (HasFlags(cacheType, CacheType.SceneLifeTime))
                {
                    return value.Equals(sceneName);
                }

                if (HasFlags(cacheType, CacheType.Version))
                {
                    return Convert.ToInt32(value) == PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.GetInstance().Client.GameVersion;
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format("Failed to check cache value.\n{0}", e.ToString()));
                // Any parse error, such as a non-numeric value, makes the entry invalid.
                return false;
            }
        }

        /// <summary>
        /// Turns the caller's cache value into the string stored in the descriptor, checking flags
        /// in the same order as ValidateCache so both agree on which rule applies.
        /// </summary>
        string BuildCache(CacheType cacheType, string fileName, string cacheValue)
        {
            try
            {
                if (HasFlags(cacheType, CacheType.ExpireTime))
                {
                    // The caller's value is a lifetime in seconds: 3600 stored at time 1000
                    // becomes "4600", which ValidateCache accepts while the current time is below
                    // 4600.
                    long expireTime = Convert.ToInt64(cacheValue) + Utils.GetCurrentUnixTimestampSeconds();
                    return expireTime.ToString();
                }

                if (HasFlags(cacheType, CacheType.ApplicationLifeTime))
                {
                    int appVersion = PlayerPrefs.GetInt("num_sessions", 0);
                    return appVersion.ToString();
                }

                if (HasFlags(cacheType, CacheType.SceneLifeTime))
                {
                    return sceneName;
                }

                if (HasFlags(cacheType, CacheType.Version))
                {
                    return PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.GetInstance().Client.GameVersion.ToString();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format("Failed to build new cache value.\n{0}", e.ToString()));
            }

            // Reached for types without a rule flag and when parsing the value throws.
            return string.Empty; //Invalid input
        }

        /// <summary>
        /// True only when the file has a descriptor entry, that entry passes ValidateCache, and the
        /// file exists on disk; an unknown file name yields false.
        /// </summary>
        public bool CheckCache(string fileName, FileType fileType)
        {
            bool valid = false;

            Hashtable category = (Hashtable)cacheDescriptor[GetCacheSection(fileType.ToString())];
            if (category.ContainsKey(fileName))
            {
                Hashtable fileDescriptor = (Hashtable)category[fileName];
                // Flag combinations are stored by name, so ExpireTime | InMemory is written and
                // read back as "ExpireTimeMem"; errors from this parse are thrown to the caller,
                // not caught below.
                CacheType cacheType = Utils.EnumFromString<CacheType>(fileDescriptor["type"].ToString());
                string fileCacheValue = !fileDescriptor.ContainsKey("value") ? string.Empty : fileDescriptor["value"].ToString();

                try
                {
                    valid = ValidateCache(fileName, fileCacheValue, cacheType);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(string.Format("Cache item invalid for {0}.\n{1}", fileName, e.ToString()));
                    valid = false;
                }

                // Make sure file exists on disk
                valid &= File.Exists(Utils.CombinePaths(GetDownloadBasePath(), fileType.ToString(), fileName));
            }

            return valid;
        }

        /// <summary>
        /// Replaces the file's entry with a freshly built value. Because Download also calls this
        /// on a cache hit, an ExpireTime entry's expiry slides forward from every hit.
        /// </summary>
        void UpdateCache(string fileName, FileType fileType, CacheType cacheType, string cacheValue)
        {
            Hashtable category = (Hashtable)cacheDescriptor[GetCacheSection(fileType.ToString())];
            // Remove entry if it already exist
            if (category.ContainsKey(fileName))
            {
                category.Remove(fileName);
            }
                        
            Hashtable fileDescriptor = new Hashtable();
            fileDescriptor.Add("type", cacheType.ToString());
            fileDescriptor.Add("value", BuildCache(cacheType, fileName, cacheValue));
            category.Add(fileName, fileDescriptor);

            Flush();
        }

        void ClearMemCache()
        {
            // Drops every entry reference and marks the array empty without changing its length.
            Array.Clear(memCache, 0, memCache.Length);
            memCacheHead = 0;
        }

        /// <summary>
        /// Negative sizes are treated as zero. Array.Resize keeps the leading entries, so shrinking
        /// discards the oldest ones because the array is sorted newest first.
        /// </summary>
        public void ResizeMemCache(int newSize)
        {
            MemCacheSize = Math.Max(0, newSize);
            if (memCache.Length != MemCacheSize)
            {
                Array.Resize(ref memCache, MemCacheSize);
                // Keeps the filled count within the new length.
                memCacheHead = Math.Min(memCacheHead, MemCacheSize);
            }
        }

        private void SortInMemCache()
        {
            // Only filled slots are sorted, so the null slots after memCacheHead stay at the end.
            Array.Sort(memCache, 0, memCacheHead, new MemCacheComparer());
        }

        private int FindMemCache(string fileName)
        {
            // Scans the whole array, skipping empty slots; returns -1 when the name is absent.
            return Array.FindIndex(memCache, x => x != null && x.Name.Equals(fileName));
        }

        /// <summary>
        /// Stores data under fileName, reusing the slot of an existing entry with that name,
        /// otherwise the next free slot, and when the array is full the last slot, which holds the
        /// oldest entry. Returns false for an empty name, null data or a zero-length cache.
        /// </summary>
        private bool SetInMemCache(string fileName, object data)
        {
            if (string.IsNullOrEmpty(fileName) || data == null)
            {
                return false;
            }

            int newMemIdx = FindMemCache(fileName);
            if (newMemIdx == -1)
            {
                // Cache not found, we must take the LRU item
                newMemIdx = memCacheHead >= memCache.Length ? memCache.Length - 1 : memCacheHead;
            }

            if (newMemIdx < 0 || newMemIdx >= memCache.Length)
            {
                // Cache is disabled
                return false;
            }

            if (memCache[newMemIdx] != null)
            {
                memCache[newMemIdx].Set(fileName, data);
            }
            else
            {
                // New mem cache
                memCache[newMemIdx] = new MemCacheEntry(fileName, data);
                memCacheHead++;
            }

            // Re-sorting moves the written entry to the front, so the last slot is again the least
            // recently stored.
            SortInMemCache();
            return true;
        }

        /// <summary>
        /// Serves a valid cached file from memory or disk and calls OnCompleted at once, or else
        /// downloads it in a coroutine. The callback's return value, not the raw bytes, is what the
        /// memory cache keeps.
        /// </summary>
        public void Download(string url, FileType fileType, CacheType cacheType, object cacheValue, Func<bool, object, object> OnCompleted)
        {
            bool downloadReq = false;
            string cacheValueStr = cacheValue == null ? string.Empty : cacheValue.ToString();
            object data = null;
            string fileName = string.Empty;

            try
            {
                fileName = Utils.FileNameFromURL(url);
                // Any exception from this check or from reading the file falls through to the
                // catch below and forces a fresh download.
                if (!HasFlags(cacheType, CacheType.None) && CheckCache(fileName, fileType))
                {
                    string path = Utils.CombinePaths(GetDownloadBasePath(), fileType.ToString(), fileName);
                    // A file that is used again is taken off the deletion queue so the next flush
                    // does not remove it.
                    pendingToBeRemoved.Remove(path);

                    int memCacheIdx = -1;
                    if (HasFlags(cacheType, CacheType.InMemory))
                    {
                        memCacheIdx = FindMemCache(fileName);
                    }

                    // The memory copy is used only for InMemory types; otherwise the file is read
                    // from disk, so the callback may receive either raw file data or an object an
                    // earlier callback returned.
                    if (memCacheIdx != -1 && memCache[memCacheIdx].Data != null)
                    {
                        data = memCache[memCacheIdx].Data;
                    }
                    else
                    {
                        data = Utils.ReadFromFile(path);
                    }

                    // Refreshes the entry's stored value on every hit and schedules a save.
                    UpdateCache(fileName, fileType, cacheType, cacheValueStr);

                    downloadReq = false;
                }
                else
                {
                    // Ok to download
                    downloadReq = true;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format("Failed to load file from cache.\n{0}", e.ToString()));
                downloadReq = true;
            }

            if (downloadReq)
            {
                StartCoroutine(DownloadFile(url, fileType, cacheType, cacheValueStr, OnCompleted));
            }
            else
            {
                object retVal = OnCompleted.SafeApply(true, data);

                if (HasFlags(cacheType, CacheType.InMemory))
                {
                    // The memory cache is filled only here and in DownloadFile, always with the
                    // callback's result.
                    SetInMemCache(fileName, retVal);
                }
            }
        }

        /// <summary>
        /// Waits for a free download slot, requests the URL with the cache versions as arguments,
        /// writes non-empty responses to disk unless the None flag is set, and reports the outcome
        /// through OnCompleted.
        /// </summary>
        IEnumerator DownloadFile(string url, FileType fileType, CacheType cacheType, string cacheValue, Func<bool, object, object> OnCompleted)
        {
            // Throttle the downloads
            while ((activeDownloads > MaxActiveDownloads && MaxActiveDownloads>0) || PauseDownloads)
            { 
                yield return new WaitForEndOfFrame();
            }

            Dictionary<string, string> arguments = new Dictionary<string, string>();
            arguments.Add("version", CacheVersion.ToString());
            arguments.Add("server_version", CacheServerVersion.ToString());
            arguments.Add("game_version", PersistentSingleton<GameController,ShowInHierarchyNoSpawn>.GetInstance().Client.GameVersion.ToString());
            WWW www = null;

            www=PersistentSingleton<HTTPClient, HideInHierarchy>.Instance.Get(url, arguments,
                delegate (string text)
                {
                    // The delegate reads www, which is assigned from Get's return value, so it
                    // relies on the callback running after Get has returned. An empty body is
                    // reported as a failure.
                    if (www.bytes != null && www.bytes.Length > 0)
                    {
                        bool success = false;

                        string fileName = Utils.FileNameFromURL(url);

                        // Removing deletion of files from deprecated cache versions
                        string path = Utils.CombinePaths(GetDownloadBasePath(), fileType.ToString(), fileName);
                        // A freshly downloaded file may sit on the deletion queue from an earlier
                        // invalidation; removing it here keeps FlushWorker from deleting the new
                        // file.
                        pendingToBeRemoved.Remove(path);

                        // Make sure file is cached
                        if (!HasFlags(cacheType, CacheType.None))
                        {
                            try
                            {
                                //Save file
                                Utils.WriteToFile(path, www.bytes);
                                UpdateCache(fileName, fileType, cacheType, cacheValue);
                                //Cache Result.
                                
                                success = true;
                            }
                            catch (Exception e)
                            {
                                Debug.LogWarning(string.Format("Failed to save downloaded file.\n{0}", e.ToString()));
                            }
                        }
                        else
                        {
                            // A None type skips writing to disk but still reports success with the
                            // bytes.
                            success = true;
                        }

                        // Failures pass null data, and only successful results reach the memory
                        // cache.
                        object retVal = OnCompleted.SafeApply(success, !success ? null : www.bytes);

                        if (success && HasFlags(cacheType, CacheType.InMemory))
                        {
                            SetInMemCache(fileName, retVal);
                        }
                    }
                    else
                    {
                        OnCompleted.SafeApply(false, null);
                    }
                },
            delegate (string error)
            {
                // Failed to download file
                OnCompleted.SafeApply(false, null);
            }, 30f, null);
            // Counted only for the lifetime of the request; the decrement runs once yielding on
            // www finishes.
            ++activeDownloads;
            yield return www;
            --activeDownloads;
        }

        /// <summary>
        /// Tries a per-platform image.png path first and, on failure, a locale-specific file. For
        /// url "ui/star.jpg" the first request is
        /// "&lt;server&gt;/ui/star/&lt;platform&gt;/image.png", and the fallback is
        /// "&lt;server&gt;/ui/&lt;platform&gt;/star" followed by the locale code passed through
        /// StringUtils.Capitalize and ".jpg".
        /// </summary>
        public void DownloadImage(string url, CacheType cacheType, object cacheValue, Action<bool, Texture2D> OnCompleted = null)
        {
            string img_extension = Path.GetExtension(url);
            // Urls without an extension use ".png" for the fallback file name.
            if (string.IsNullOrEmpty(img_extension))
                img_extension = ".png";
            string request_url = GameController.GetGlobalString("static_content_server_url", string.Empty) + "/"
                + Path.GetDirectoryName(url) + (!url.EndsWith("/") ? "/" : "")
                + Path.GetFileName(Path.ChangeExtension(url, null)) + "/"
                + ScreenUtils.CurrentScreenStaticResourcesPlatform() + "/image.png";
            Download(request_url, FileType.binary, cacheType, cacheValue, (bool success, object data) =>
            {
                Texture2D tex = null;
                if (success)
                {
                    // Returning tex from this callback makes Download store the texture in the
                    // memory cache for InMemory types.
                    tex = Utils.LoadOrCastTexture(data);
                    if (OnCompleted != null)
                        OnCompleted(tex != null, tex);
                }
                else
                {
                    string request_url2 = GameController.GetGlobalString("static_content_server_url", string.Empty) + "/"
                        + Path.GetDirectoryName(url) + "/" + ScreenUtils.CurrentScreenStaticResourcesPlatform() + "/"
                        + Path.GetFileName(Path.ChangeExtension(url, null))
                        + StringUtils.Capitalize(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().LocaleCode) + img_extension;
                    Download(request_url2, FileType.binary, cacheType, cacheValue, (bool success2, object data2) =>
                    {
                        Texture2D tex2 = null;
                        if (success2)
                        {
                            tex2 = Utils.LoadOrCastTexture(data2);
                            if (OnCompleted != null)
                                OnCompleted(tex2 != null, tex2);
                        }
                        else
                        {
                            // OnCompleted is reported as failed only after both addresses have
                            // failed.
                            if (OnCompleted != null)
                                OnCompleted(false, null);
                            Debug.LogWarning(string.Format(
                                "Failed to download resource from '{0}' using '{1}' or '{2}'",
                                url, request_url, request_url2));
                        }
                        return tex2;
                    });
                }
                return tex;
            });
        }

        /// <summary>
        /// Coroutine that starts one DownloadImage per resource, reports the pending count, then
        /// yields every frame until each download has called back.
        /// </summary>
        public IEnumerator PreloadImages(List<string> resources,
            Action<int> onPreloadStarted = null,
            Action<bool, string, Texture2D> onPreloadFinished = null,
            CacheType cacheType = CacheType.ExpireTime, object cacheValue = null)
        {
            // Each completion decrements this counter; cache hits call back synchronously, so the
            // count passed to onPreloadStarted can already be below resources.Count.
            int pendingImages = resources.Count;

            for (int i = 0; i < resources.Count; ++i)
            {
                // Copied into a local so each callback reports its own resource name.
                string resource = resources[i];
                DownloadImage(resource, cacheType,
                    cacheValue == null ? (object)3600 : cacheValue,
                    (bool success, Texture2D tex2D) =>
                    {
                        pendingImages--;
                        if (onPreloadFinished != null)
                            onPreloadFinished(success, resource, tex2D);
                    }
                );
            }

            if (onPreloadStarted != null)
                onPreloadStarted(pendingImages);

            // An empty list finishes at once after reporting 0.
            while (pendingImages > 0)
                yield return null;
        }

        private static string GetCacheSection(string section)
        {
            // For FileType.binary this gives "cache_binary".
            return "cache_" + section.ToLower();
        }

        private static string GetDownloadBasePath()
        {
            return Utils.CombinePaths(Application.persistentDataPath, "download_cache");
        }

        public static string GetDownloadPath(FileType type, string fileName)
        {
            return Utils.CombinePaths(GetDownloadBasePath(), type.ToString(), fileName);
        }

        /// <summary>
        /// True only when every bit of flags is set: HasFlags(ExpireTimeMem, ExpireTime) is true,
        /// HasFlags(ExpireTime, ExpireTimeMem) is false.
        /// </summary>
        public static bool HasFlags(CacheType cacheType, CacheType flags)
        {
            return (cacheType & flags) == flags;
        }
    }
}
