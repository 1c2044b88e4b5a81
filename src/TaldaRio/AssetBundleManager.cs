/*
 * Downloads or reads Unity asset bundles, keeps each loaded bundle in a dictionary keyed by bundle
 * name, and groups bundles into master bundle configs built from hashtables. A master config's
 * Load or LoadAndWait runs DownloadAssetBundles over its bundle list. On success
 * RegisterMasterBundle adds the config to the master list, raises the loaded event and makes scene
 * SpriteLoaders reload. One shared loadingBundle flag serializes file loads and downloads across
 * coroutines: each waits for the flag to clear, checks the dictionary again, then sets the flag.
 * Sprite collection data is cached apart from the bundles, and its bundle is unloaded once the
 * data has been pulled out.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{

    public partial class AssetBundleManager : PersistentSingleton<AssetBundleManager, ShowInHierarchy>
    {
        public const string BUNDLE_DEST_PATH = "AssetBundles";

        //ORIGINALS
        private  List<MasterBundleConfig>                   masterBundles               = new List<MasterBundleConfig>();
        /// <summary>
        /// Keyed by the name from BundleConfig.GetName, so collection bundles are stored under
        /// their platform-suffixed name. Entries are added only when a file load or download
        /// succeeds.
        /// </summary>
        private  Dictionary<string, AssetBundle>            assetBundlesList            = new Dictionary<string, AssetBundle>();

        // THESE ARE ONLY COLLECTIION BUNDLES
        private  Dictionary<string, tk2dSpriteCollectionData> collectionDataCache       = new Dictionary<string, tk2dSpriteCollectionData>();
        /// <summary>
        /// Set while one coroutine is reading or downloading a bundle. Every loader waits on it
        /// frame by frame, so at most one bundle load runs at a time.
        /// </summary>
        private  bool                                       loadingBundle               = false;

        /// <summary>
        /// Backing delegates for the public events. They are invoked only when the master list
        /// actually gains or loses the config.
        /// </summary>
        private Action<MasterBundleConfig>                  mOnMasterBundleLoaded;
        private Action<MasterBundleConfig>                  mOnMasterBundleUnloaded;

        public AssetBundleManager() { }

        // INTEFACE
        public event Action<MasterBundleConfig> OnMasterBundleLoaded { add { mOnMasterBundleLoaded += value; } remove { mOnMasterBundleLoaded -= value; } }
        public event Action<MasterBundleConfig> OnMasterBundleUnloaded { add { mOnMasterBundleUnloaded += value; } remove { mOnMasterBundleUnloaded -= value; } }

        /// <summary>
        /// Returns the live list that RegisterMasterBundle and UnregisterMasterBundle change, not a
        /// copy.
        /// </summary>
        public List<MasterBundleConfig> MasterBundles { get { return masterBundles; } }

        protected override void OnAwake()
        {
            base.OnAwake();
        }

        /// <summary>
        /// Describes one bundle: its name, version and URL prefix, whether it is a sprite
        /// collection, and whether a failed download should fail the whole master bundle.
        /// </summary>
        public class BundleConfig
        {
            public string Name;
            /// <summary>
            /// Stays -1 when no version is given, both here and in the hashtable constructor.
            /// </summary>
            public int Version = -1;
            public string Prefix;
            public BundleType Type;
            public bool IsRequired;     // Game will not function without this bundle.
            public bool IsPreInstalled; // Uses a bundle that's local to the game.

            public BundleConfig(string name, int version, string prefix, BundleType type, bool isRequired = false, bool isPreInstalled = false)
            {
                Name            = name;
                Version         = version;
                Prefix          = prefix;
                Type            = type;
                IsRequired      = isRequired;
                IsPreInstalled  = isPreInstalled;
            }

            /// <summary>
            /// Reads lowercase keys and falls back to the given defaults. isrequired defaults to
            /// true here, while the other constructor defaults it to false.
            /// </summary>
            public BundleConfig(Hashtable hash)
            {
                Name            = hash.Get<string>("name", string.Empty);
                Version         = hash.Get<int>("version", -1);
                Prefix          = hash.Get<string>("prefix", string.Empty);
                Type            = hash.GetEnum<BundleType>("type", BundleType.Normal);
                IsRequired      = hash.Get<bool>("isrequired", true);
                IsPreInstalled  = hash.Get<bool>("ispreinstalled", false);
            }

            public static BundleConfig CreateOrNull(Hashtable hash)
            {
                if (hash != null)
                    return new BundleConfig(hash);
                return null;
            }

            /// <summary>
            /// The array must not be null. Entries that are not Hashtables are skipped. When names
            /// repeat, the first entry wins: [{name:a, version:1}, {name:a, version:2}] yields one
            /// bundle with version 1.
            /// </summary>
            public static List<BundleConfig> CreateFromArray(ArrayList array)
            {
                List<BundleConfig> bundleList = new List<BundleConfig>();

                for (int idx = 0; idx < array.Count; ++idx)
                {
                    Hashtable element = array[idx] as Hashtable;

                    if (element != null)
                    {
                        BundleConfig bundle = CreateOrNull(element);

                        // Add unique bundles.
                        if (bundle != null && bundleList.FindIndex(b => b.Name.Equals(bundle.Name)) == -1)
                        {
                            bundleList.Add(bundle);
                        }
                    }
                }

                return bundleList;
            }

            /// <summary>
            /// Collection bundles are built per platform, so their stored and requested name gets
            /// the platform suffix from GenerateCollectionName. Other types use Name as it is.
            /// </summary>
            public string GetName()
            {
                if (Type == BundleType.Collection)
                    return AssetBundleManager.GenerateCollectionName(Name);
                return Name;
            }

            public int GetVersion()
            {
                return Version;
            }

            /// <summary>
            /// Uses the suffixed name, so the URL of a collection points at its platform build.
            /// </summary>
            public string GetDownloadURL()
            {
                return AssetBundleManager.GenerateAssetBundleURL(GetName(), GetVersion(), IsPreInstalled, Prefix);
            }
        }

        public partial class MasterBundleConfig
        {
            public string                               Name;
            public int                                  Version;
            public string                               Prefix;
            public bool                                 IsPreInstalled;

            /// <summary>
            /// Maps a lowercase collection name to indexes into BundleList. The lookup lowercases
            /// its argument, so keys must be stored lowercase to be found.
            /// </summary>
            public Dictionary<string, List<int>>        BundleCollection;
            public List<BundleConfig>                   BundleList;

            #region Utility
            /// <summary>
            /// A master config with no bundles is treated as invalid.
            /// </summary>
            public bool IsValid() { return BundleList.Count > 0; }

            public static MasterBundleConfig CreateOrNull(Hashtable hash)
            {
                if (hash != null)
                    return new MasterBundleConfig(hash);
                return null;
            }

            /// <summary>
            /// Builds the config from a hashtable read from the named file, and gives null when
            /// that read gives null.
            /// </summary>
            public static MasterBundleConfig CreateOrNull(string filename)
            {
                return MasterBundleConfig.CreateOrNull(Utils.ReadHashFromFile(filename));
            }

            /// <summary>
            /// Pre-installed masters always count as downloaded. Otherwise every bundle must be in
            /// Unity's cache at its version. An empty bundle list also gives true.
            /// </summary>
            public bool IsDownloaded()
            {
                if (!IsPreInstalled)
                {
                    foreach (BundleConfig bundle in BundleList)
                    {
                        if (!PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.HasCachedBundle(bundle))
                            return false;
                    }
                }

                return true;
            }
            #endregion

            #region Loading
            /// <summary>
            /// Fire-and-forget. The coroutine runs on the manager singleton, and the caller learns
            /// the result only through onFinished.
            /// </summary>
            public void Load(Action<bool> onFinished = null, Action<float> onUpdate = null)
            {
                AssetBundleManager.DownloadAssetBundlesStatic(BundleList, success =>
                {
                    OnFinished(success, onFinished);
                }, onUpdate);
            }

            /// <summary>
            /// The same as Load but yields until every bundle has been processed, so a calling
            /// coroutine can wait on it.
            /// </summary>
            public IEnumerator LoadAndWait(Action<bool> onFinished = null, Action<float> onUpdate = null)
            {
                yield return PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.StartCoroutine(
                    PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.DownloadAssetBundles(BundleList, success =>
                {
                    OnFinished(success, onFinished);
                }, onUpdate)
                    );
            }

            /// <summary>
            /// Registration happens before the callback, so onFinished already finds this config in
            /// MasterBundles. On failure nothing is registered, but the callback still receives
            /// false.
            /// </summary>
            void OnFinished(bool success, Action<bool> onFinished = null)
            {
                if (success)
                {
                    // On success, register this masterbundle.
                    PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.RegisterMasterBundle(this);
                }

                if (onFinished != null) onFinished(success);

            }
            #endregion

            #region Unloading
            /// <summary>
            /// The config is removed from the master list first, then each of its bundles is
            /// unloaded with unloadAllLoadedObjects set to true, which also destroys objects loaded
            /// from them. Without a manager instance nothing happens.
            /// </summary>
            public void Unload()
            {
                // Unloads all bundles in the bundle configuration.
                if (PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance != null)
                {
                    PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.UnregisterMasterBundle(this);

                    foreach (BundleConfig bundle in BundleList)
                    {
                        PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.UnLoadAssetBundle(bundle, true);
                    }
                }

            }
            #endregion

            /// <summary>
            /// Returns the stored list itself, so changes made by the caller change the config.
            /// Gives null when the collection is absent.
            /// </summary>
            public List<int> GetIndexListFromCollection(string collection)
            {
                string lc = collection.ToLowerInvariant();
                if (BundleCollection.ContainsKey(lc))
                    return BundleCollection[lc];

                return null;
            }

            /// <summary>
            /// Each index must lie inside BundleList. With {"ui": [0, 2]} this returns
            /// BundleList[0] and BundleList[2] in that order. Gives null for an unknown collection.
            /// </summary>
            public List<BundleConfig> GetBundlesFromCollection(string collection)
            {
                List<int> indexList = GetIndexListFromCollection(collection);
                if (indexList != null)
                {
                    List<BundleConfig> list = new List<BundleConfig>();

                    foreach (int index in indexList)
                        list.Add(this.BundleList[index]);

                    return list;
                }

                return null;
            }
        }

        /// <summary>
        /// The loaded event fires only when the list accepts the config. The scene refresh below
        /// runs even when the config was already registered, so loading a master again still
        /// refreshes loaders.
        /// </summary>
        private void RegisterMasterBundle(MasterBundleConfig masterBundle)
        {
            if (this.masterBundles.AddUnique(masterBundle))
            {
                if (mOnMasterBundleLoaded != null)
                    mOnMasterBundleLoaded(masterBundle);
            }

            Scene currentScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null ? PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene : null;
            if (currentScene != null)
            {
                List<SpriteLoader> spriteLoaders = currentScene.GetAllChildrenWidgetRecursive<SpriteLoader>(currentScene.gameObject);
                foreach (SpriteLoader loader in spriteLoaders)
                {
                    // Loaders marked LoadOnStart are skipped. The others either load from this
                    // master config or from their current collection.
                    if (!loader.LoadOnStart)
                    {
                        if (loader.UseMasterBundle)
                            loader.Load(masterBundle);
                        else
                            loader.LoadFromCurrentCollection();
                    }
                }
            }
        }

        private void UnregisterMasterBundle(MasterBundleConfig masterBundle)
        {
            if (this.masterBundles.Remove(masterBundle))
            {
                if (mOnMasterBundleUnloaded != null)
                    mOnMasterBundleUnloaded(masterBundle);
            }
        }

        #region BasicResources

        // UNITY'S ASYNRES.
        public static void LoadResourceAsyncStatic(string path, Action<GameObject> onFinished)
        {
            PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.StartCoroutine(PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.LoadResourceAsync(path, onFinished));
        }

        /// <summary>
        /// The callback always runs, and gets null when nothing is found at the path or the asset
        /// is not a GameObject.
        /// </summary>
        public IEnumerator LoadResourceAsync(string path, Action<GameObject> onFinished)
        {
            ResourceRequest request = Resources.LoadAsync<GameObject>(path);
            yield return request;

            onFinished((request.asset as GameObject));
        }

        #endregion

        #region AssetBundleLoading

        #region ManualLoading
        public bool HasCachedBundle(BundleConfig bundle, Dictionary<string, string> urlParams = null)
        {
            return HasCachedBundle(bundle.GetName(), bundle.Version, bundle.IsPreInstalled, bundle.Prefix, urlParams);
        }

        /// <summary>
        /// Checks Unity's cache under the download URL with a bundle_version query parameter at the
        /// given version.
        /// </summary>
        public bool HasCachedBundle(string bundleName, int version, bool isPreInstalled, string prefix = "", Dictionary<string, string> urlParams = null)
        {
            string bundleUrl = AssetBundleManager.GenerateAssetBundleURL(bundleName, version, isPreInstalled, prefix);

            if (urlParams == null)
                urlParams = new Dictionary<string, string>();

            // This adds to the caller's dictionary. Dictionary.Add throws if bundle_version is
            // already present, so a dictionary that already went through this method must not be
            // passed again.
            urlParams.Add("bundle_version", version.ToString());

            return Caching.IsVersionCached(Extensions.MiscExt.BuildURL(bundleUrl, urlParams), version);
        }

        /// <summary>
        /// Pre-installed bundles live under streamingAssetsPath. Others live under Temp/Assets,
        /// next to the directory that holds the data path. After the base come AssetBundles, the
        /// lowercase platform name and the prefix.
        /// </summary>
        public static string GenerateAssetBundleLocalPath(string bundleName, int version, bool isPreInstalled, string prefix = "")
        {
            bool useVersionLocal = UseVersionURL;
            string basePath = !isPreInstalled ? Utils.CombinePaths(Path.GetDirectoryName(Application.dataPath), "../Temp", "Assets") : Application.streamingAssetsPath;

            // The last segment is "ui.unity3d" for name "ui", or "3/ui.unity3d" for version 3 when
            // UseVersionURL is on.
            string url = Utils.CombineURL(basePath, BUNDLE_DEST_PATH, ProjectSettings.GetPlatformSettings().Platform.ToString().ToLowerInvariant(), prefix, string.Format("{0}.unity3d", !useVersionLocal ? bundleName : string.Format("{0}/{1}", version, bundleName)));

            return !url.Contains("://") ? string.Format("file://{0}", url) : url;
        }

        /// <summary>
        /// Pre-installed bundles go to the local path. Otherwise the base is the static CDN host,
        /// with a pro segment in production and pre elsewhere, or the static_content_server_url
        /// global, which is empty when unset. Then come unity/assetBundles, the game name, the
        /// platform, the prefix and the same versioned or plain file segment.
        /// </summary>
        public static string GenerateAssetBundleURL(string bundleName, int version, bool isPreInstalled, string prefix = "")
        {
            bool usePreInstalled = isPreInstalled;
            if (usePreInstalled)
                return GenerateAssetBundleLocalPath(bundleName, version, isPreInstalled, prefix);

            bool useVersion = UseVersionURL;
            bool useStaticCDN = UseStaticCDN;

            string prePath = useStaticCDN ? string.Format("static.cdn.example/{0}", UseStaticPro ? "pro" : "pre") : GameController.GetGlobalString("static_content_server_url", string.Empty);

            return Utils.CombineURL(prePath, "unity", "assetBundles", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName, ProjectSettings.GetPlatformSettings().Platform.ToString().ToLowerInvariant(), prefix, string.Format("{0}.unity3d", !useVersion ? bundleName : string.Format("{0}/{1}", version, bundleName)));
        }

        public static void LoadAssetBundleFromFileStatic(string bundleName, int version, bool isPreInstalled, string prefix = "", Action<bool> onFinished = null, Action<float> onUpdate = null)
        {
            PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.StartCoroutine(PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.LoadAssetBundleFromFile(bundleName, version, isPreInstalled, prefix, onFinished, onUpdate));
        }

        /// <summary>
        /// Reads the bundle bytes from disk and builds the bundle in memory instead of going
        /// through the network and cache path. The callback gets true when the name is already
        /// loaded.
        /// </summary>
        public IEnumerator LoadAssetBundleFromFile(string bundleName, int version, bool isPreInstalled, string prefix = "", Action<bool> onFinished = null, Action<float> onUpdate = null)
        {
            if (!HasAssetBundle(bundleName))
            {
                // Another load may finish during this wait, so the dictionary is checked again
                // before the flag is taken.
                while (loadingBundle) { yield return null; }
                if (HasAssetBundle(bundleName))
                {
                    if (onFinished != null)
                        onFinished(true);
                    yield break;
                }
                loadingBundle = true;

                string path = AssetBundleManager.GenerateAssetBundleLocalPath(bundleName, version, isPreInstalled, prefix);
                int protoIndex = path.IndexOf("://");
                if (protoIndex != -1)
                    path = path.Substring(protoIndex + 3);

                byte[] bytes = Utils.ReadFromFile(path);
                // A missing or empty file reports false without touching the dictionary.
                if (bytes != null && bytes.Length > 0)
                {
                    var request = AssetBundle.CreateFromMemory(bytes);
                    while (!request.isDone)
                    {
                        // Progress is forwarded only while it is below 1. Callers of
                        // DownloadAssetBundles get the final 1 separately.
                        if (onUpdate != null && request.progress < 1f)
                            onUpdate(request.progress);

                        yield return null;
                    }

                    bool result = request.assetBundle != null;

                    if (result)
                    {
                        request.assetBundle.name = bundleName;
                        // Add throws on a duplicate key. The HasAssetBundle check is repeated after
                        // the wait, so another coroutine loading the same name during that wait
                        // does not collide here.
                        assetBundlesList.Add(bundleName, request.assetBundle);
                    }

                    if (onFinished != null)
                        onFinished(result);
                }
                else if (onFinished != null)
                {
                    onFinished(false);
                }

                // The flag is cleared whether the read succeeded or not, so waiting loaders can go
                // on.
                loadingBundle = false;
            }
            else if (onFinished != null)
            {
                // The bundle is already loaded, so success is reported at once.
                onFinished(true);
                yield return null;
            }
        }

        public static void DownloadAssetBundlesStatic(List<BundleConfig> bundles, Action<bool> onFinished = null, Action<float> onUpdate = null)
        {
            PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.StartCoroutine(PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.DownloadAssetBundles(bundles, onFinished, onUpdate));
        }

        /// <summary>
        /// Downloads the bundles one after another. Only required bundles can fail the batch, and
        /// the loop stops at the first required failure. An empty list reports progress 1 and then
        /// true.
        /// </summary>
        public IEnumerator DownloadAssetBundles(List<BundleConfig> bundles, Action<bool> onFinished = null, Action<float> onUpdate = null)
        {
            bool result = true;

            int numBundles = bundles.Count;
            for (int ii = 0; ii < numBundles; ++ii)
            {
                yield return StartCoroutine(DownloadAssetBundle(bundles[ii], success =>
                {
                    // The callbacks run while the loop waits on this bundle, so ii still holds the
                    // current index. An optional bundle's failure leaves result unchanged.
                    result &= bundles[ii].IsRequired ? success : true;
                }, progress =>
                {
                    if (onUpdate != null)
                        onUpdate((ii + progress) / numBundles);
                }));

                if (!result)
                    break;
            }

            if (result && onUpdate != null)
                onUpdate(1.0f);

            if (onFinished != null)
                onFinished(result);
        }

        public static void DownloadAssetBundleStatic(BundleConfig bundle, Action<bool> onFinished = null, Action<float> onUpdate = null)
        {
            PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.StartCoroutine(PersistentSingleton<AssetBundleManager, ShowInHierarchy>.Instance.DownloadAssetBundle(bundle, onFinished, onUpdate));
        }

        /// <summary>
        /// Downloads one bundle through HTTPClient at its URL and version, registers it under
        /// GetName, and reports success, failure and progress through the callbacks.
        /// </summary>
        public IEnumerator DownloadAssetBundle(BundleConfig bundle, Action<bool> onFinished = null, Action<float> onUpdate = null)
        {
            if (!HasAssetBundle(bundle))
            {
                WWW www = null;
                bool finished = false;

                string url = bundle.GetDownloadURL();
                int version = bundle.GetVersion();
                string bundleName = bundle.GetName();

                Debug.Log(string.Format(":BUNDLES: Downloading {0} v.{1}", url, version));

                // The wait starts only after the cached check, so the check is repeated once the
                // wait ends.
                while (loadingBundle) { yield return null; }
                if (HasAssetBundle(bundle))
                {
                    if (onFinished != null)
                        onFinished(true);
                    yield break;
                }
                loadingBundle = true;

                // The download object is kept so the coroutine can yield on it. Registering the
                // bundle and reporting the result happen in the callbacks below.
                www = HTTPClient.Instance.DownloadAssetBundle(url, version, null, assetBundle =>
                {

                    Debug.Log(string.Format(":BUNDLES: Bundle downloaded {0}", bundleName));

                    assetBundle.name = bundleName;
                    // As with file loads, Add throws if the same name is already registered.
                    assetBundlesList.Add(bundleName, assetBundle);

                    if (onFinished != null)
                        onFinished(true);

                    finished = true;
                },
                error =>
                {

                    Debug.LogWarning(string.Format(":BUNDLES: Failed to download bundle {0} => {1}", bundleName, error));

                    // Removing a name that is absent does nothing, so this only makes sure no
                    // entry stays after a failure.
                    assetBundlesList.Remove(bundleName);

                    if (onFinished != null)
                        onFinished(false);

                    finished = true;
                }, progress =>
                {

                    if (onUpdate != null)
                        onUpdate(progress);

                });

                yield return www;

                // The finished flag is set by either callback. Polling it keeps loadingBundle set
                // until the result has been recorded.
                while (!finished)
                {
                    yield return null;
                }

                loadingBundle = false;
            }
            else
            {
                // The bundle is already loaded, so success is reported without a download.
                if (onFinished != null)
                    onFinished(true);

                yield return null;
            }
        }

        // Bundle Getters

        public static AssetBundle GetAssetBundleStatic(string bundleName)
        {
            // Uses Instance without a null check, unlike LoadAssetBundleStatic.
            return Instance.GetAssetBundle(bundleName);
        }

        public AssetBundle GetAssetBundle(string bundleName)
        {
            // Gives null when the name is not loaded.
            return HasAssetBundle(bundleName) ? assetBundlesList[bundleName] : null;
        }

        // Bundle Loaders
        public UnityEngine.Object[] LoadAllFromBundle(string bundleName)
        {
            AssetBundle bundle = GetAssetBundle(bundleName);
            if (bundle != null)
                return bundle.LoadAll();

            return new UnityEngine.Object[0];
        }

        public T LoadObjectFromBundle<T>(string bundleName, string assetName) where T : class
        {
            AssetBundle bundle = GetAssetBundle(bundleName);
            if (bundle != null)
                return bundle.Load(assetName, typeof(T)) as T;

            return default(T);
        }

        public UnityEngine.Object GetMainAssetFromBundle(string bundleName)
        {
            AssetBundle bundle = GetAssetBundle(bundleName);
            if (bundle != null)
                return bundle.mainAsset;

            return null;
        }

        public void UnLoadAssetBundle(BundleConfig bundle, bool unloadAllLoadedObjects = false)
        {
            // Cached collection data is dropped under the plain name, while the bundle itself is
            // unloaded under the suffixed name from GetName.
            if (bundle.Type == BundleType.Collection && collectionDataCache.ContainsKey(bundle.Name))
            {
                collectionDataCache.Remove(bundle.Name);
            }

            UnLoadAssetBundle(bundle.GetName(), unloadAllLoadedObjects);
        }

        /// <summary>
        /// Does nothing when the name is not loaded. Otherwise the bundle is unloaded, then its
        /// entry is removed.
        /// </summary>
        public void UnLoadAssetBundle(string bundleName, bool unloadAllLoadedObjects = false)
        {
            if (HasAssetBundle(bundleName))
            {
                assetBundlesList[bundleName].Unload(unloadAllLoadedObjects);
                assetBundlesList.Remove(bundleName);
            }
        }

        public bool HasAssetBundle(BundleConfig bundle)
        {
            return HasAssetBundle(bundle.GetName());
        }

        public bool HasAssetBundle(string bundleName)
        {
            return assetBundlesList != null ? assetBundlesList.ContainsKey(bundleName) : false;
        }

        /// <summary>
        /// Unloads and forgets every bundle. The master list and the collection cache are left as
        /// they are.
        /// </summary>
        public void UnloadAll(bool unloadAllLoadedObjects = false)
        {
            foreach (var bundle in assetBundlesList)
            {
                bundle.Value.Unload(unloadAllLoadedObjects);
            }

            assetBundlesList.Clear();
        }

        // Utility Loaders
        public Component LoadComponentFromMainAsset(Type type, string bundleName, bool loadAll = true)
        {
            GameObject asset = GetMainAssetFromBundle(bundleName) as GameObject;
            if (asset != null)
            {
                Component component = asset.GetComponent(type);
                if (component)
                {
                    if (loadAll)
                    {
                        LoadAllFromBundle(bundleName);
                    }
                    return component;
                }
            }
            return null;
        }

        public T LoadComponentFromMainAsset<T>(string bundleName, bool loadAll = true) where T : Component
        {
            return LoadComponentFromMainAsset(typeof(T), bundleName, loadAll) as T;
        }

        public static BundleDescriptor LoadAssetBundleStatic(string bundleName, bool loadAll = true)
        {
            return Instance != null ? Instance.LoadAssetBundle(bundleName, loadAll) : null;
        }

        public BundleDescriptor LoadAssetBundle(string bundleName, bool loadAll = true)
        {
            return LoadComponentFromMainAsset<BundleDescriptor>(bundleName, loadAll);
        }

        public static void UnLoadAssetBundleStatic(BundleDescriptor bundle, bool unloadAllLoadedObjects = false)
        {
            if (Instance != null)
            {
                Instance.UnLoadAssetBundle(bundle, unloadAllLoadedObjects);
            }
        }

        /// <summary>
        /// Unloads by the component's name, which is its GameObject's name. It must match the
        /// dictionary key for anything to be unloaded.
        /// </summary>
        public void UnLoadAssetBundle(BundleDescriptor bundle, bool unloadAllLoadedObjects = false)
        {
            UnLoadAssetBundle(bundle.name, unloadAllLoadedObjects);
        }

        #endregion
        #endregion

        #region Debugging
        public void DumpBundle(string bundleName)
        {
            DumpBundle(GetAssetBundle(bundleName));
        }

        /// <summary>
        /// The bundle must be non-null and have a main asset. DumpBundle(string) passes null for a
        /// name that is not loaded. Every asset is loaded so that it can be listed.
        /// </summary>
        public void DumpBundle(AssetBundle bundle)
        {
            StringBuilder sb = new StringBuilder();
            UnityEngine.Object[] objList = bundle.LoadAll();

            sb.AppendLine(string.Format("Bundle Info: {0}", bundle.name));
            sb.AppendLine("----------------------------------------");

            sb.AppendLine(string.Format(" - MainAsset: {0} ({1})", bundle.mainAsset.name, bundle.mainAsset.GetType()));
            sb.AppendLine(string.Format(" - Assets: {0}", objList.Length));

            foreach (var obj in objList)
            {
                sb.AppendLine(string.Format("   - {0} ({1})", obj.name, obj.GetType()));

                GameObject gameObj = obj as GameObject;
                if (gameObj)
                {
                    Component[] components = gameObj.GetComponents<Component>();
                    sb.AppendLine(string.Format("     - Direct:"));
                    foreach (var component in components)
                    {
                        sb.AppendLine(string.Format("       - {0} ({1})", component.name, component.GetType()));
                    }
                    sb.AppendLine(string.Format("     - Children:"));
                    // GetComponentsInChildren also includes the object's own components, so the
                    // direct ones appear again in this list.
                    components = gameObj.GetComponentsInChildren<Component>();
                    foreach (var component in components)
                    {
                        sb.AppendLine(string.Format("       - {0} ({1})", component.name, component.GetType()));
                    }
                }
            }

            UnityEngine.Debug.Log(sb.ToString());
        }

        #endregion

        #region Custom Bundles
        public enum AssetBundleState { Unloaded, Loaded, FullyLoaded }

        /// <summary>
        /// Wraps a bundle with a per-name object cache. A full-load instance pulls every asset into
        /// the cache on first use. Otherwise assets are loaded one by one on demand.
        /// </summary>
        public class AssetBundleInstance
        {
            public AssetBundleInstance(AssetBundle bundle, bool fullyLoad = false)
            {
                Bundle = bundle;
                FullyLoad = fullyLoad;
                Objects = new List<UnityEngine.Object>();
            }

            public AssetBundle Bundle { get; private set; }
            public AssetBundleState BundleState { get; private set; }
            public List<UnityEngine.Object> Objects { get; private set; }
            public bool FullyLoad { get; private set; }

            /// <summary>
            /// A cached object is found by name only. If the cached object has another type, the
            /// cast gives null and the bundle is not asked again. On a cache miss the object is
            /// loaded from the bundle and cached only when the cast succeeds.
            /// </summary>
            public T Load<T>(string objectName) where T : class
            {
                if (FullyLoad && BundleState != AssetBundleState.FullyLoaded)
                {
                    Objects = new List<UnityEngine.Object>(Bundle.LoadAll());
                    BundleState = AssetBundleState.FullyLoaded;
                }

                if (!FullyLoad)
                    BundleState = AssetBundleState.Loaded;


                int objIndex = FindObject(objectName);
                if (objIndex != -1)
                    return Objects[objIndex] as T;

                UnityEngine.Object uObj = Bundle.Load(objectName);
                T typedObject = uObj as T;
                if (typedObject != null)
                {
                    Objects.Add(uObj);
                    return typedObject;
                }

                return null;
            }

            /// <summary>
            /// Linear search for the first object whose name matches exactly. Null or destroyed
            /// entries are skipped. Gives -1 when nothing matches.
            /// </summary>
            public int FindObject(string objectName)
            {
                for (int objIdx = 0; objIdx < Objects.Count; ++objIdx)
                {
                    UnityEngine.Object obj = Objects[objIdx];
                    if (obj != null && obj.name.Equals(objectName))
                        return objIdx;
                }

                return -1;
            }

            /// <summary>
            /// Only the state changes here. The Objects list keeps its entries.
            /// </summary>
            public void Unload(bool unloadAllLoadedObjects = false)
            {
                Bundle.Unload(unloadAllLoadedObjects);
                BundleState = AssetBundleState.Unloaded;
            }
        }
        #endregion

        #region Collections
        public enum BundleType { Normal, ShoutBank, Collection, AnimationBank }

        /// <summary>
        /// These settings are read again on every access, so changing them affects the next URL
        /// that gets built.
        /// </summary>
        public static bool UseVersionURL
        {
            get { return BaseSettings<BundleSettings>.GetInstance().Settings.UseVersionURL; }
        }

        public static bool UseStaticCDN
        {
            get { return BaseSettings<BundleSettings>.GetInstance().Settings.UseStaticCDN; }
        }

        /// <summary>
        /// True only in the Production environment. It picks the pro or pre path segment on the
        /// CDN.
        /// </summary>
        public static bool UseStaticPro
        {
            get { return ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Production; }
        }

        /// <summary>
        /// "ui" becomes "ui@" followed by the current sprite platform. This is the name under which
        /// collection bundles are stored.
        /// </summary>
        public static string GenerateCollectionName(string collectionName)
        {
            return string.Format("{0}@{1}", collectionName, tk2dSystem.CurrentPlatform);
        }

        public tk2dSpriteCollectionData LoadCollection(BundleConfig bundle)
        {
            return LoadCollection(bundle.Name);
        }

        /// <summary>
        /// Loads the collection data from the asset named like its bundle, and caches it under the
        /// plain name. A null result is stored too, and the next call loads again.
        /// </summary>
        public tk2dSpriteCollectionData LoadCollection(string collectionName)
        {
            // Skip actively loaded bundles (loaders loaded earlier?)
            if (collectionDataCache.ContainsKey(collectionName) && collectionDataCache[collectionName] != null)
                return collectionDataCache[collectionName];

            string bundleName = AssetBundleManager.GenerateCollectionName(collectionName);

            collectionDataCache[collectionName] = LoadObjectFromBundle<tk2dSpriteCollectionData>(bundleName, bundleName);

            // After the data has been pulled out, the bundle is unloaded with
            // unloadAllLoadedObjects false, so the cached data survives. HasCollection then gives
            // false even though the data is still cached.
            if (collectionDataCache[collectionName] != null)
            {
                UnLoadAssetBundle(bundleName);
            }

            return collectionDataCache[collectionName];
        }

        /// <summary>
        /// True only while the collection's bundle is still in the dictionary.
        /// </summary>
        public bool HasCollection(string collectionName)
        {
            return HasAssetBundle(GenerateCollectionName(collectionName));
        }
        #endregion

        #region Bundle Version Retrievers

        /// <summary>
        /// Looks the name up in the bundle settings metadata, and gives -1 when there is no entry
        /// for it.
        /// </summary>
        static public int GetBundleVersionStatic(string bundleName, bool createEmpty = true)
        {
            BundleSettings bundleConfig = BaseSettings<BundleSettings>.GetInstance();

            int index = bundleConfig.FindBundleMeta(bundleName);
            if (index != -1)
                return bundleConfig.BundleMetaData[index].BundleVersion;

            return -1;
        }

        /// <summary>
        /// Instance wrapper that gives the same result as the static lookup.
        /// </summary>
        public int GetBundleVersion(string bundleName, bool createEmpty = true)
        {
            return AssetBundleManager.GetBundleVersionStatic(bundleName, createEmpty);
        }
        #endregion
    }
}
