using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using XUPorterJSON;

using TaldaRio.Extensions;
using Logger = TaldaRio.Debugging.Logger;

namespace TaldaRio
{
    public class GameController:PersistentSingleton<GameController, ShowInHierarchyNoSpawn>
    {
        public const float PS_WWW_TIMEOUT = 30f;

        public delegate void OnTravelCompleteDelegate(string prevScene, string newScene);
        public static event OnTravelCompleteDelegate OnTravelComplete;

        public delegate void OnLoginCompletedDelegate();
        public event OnLoginCompletedDelegate OnLoginCompleted;

        public delegate void OnLogoutCompletedDelegate();
        public event OnLogoutCompletedDelegate OnLogoutCompleted;

        public GameClient Client => GameClient.Instance;
        
        public TalsavikConnection Connection { get; private set; }
        
        public FacebookController FBController { get; private set; }

        public GiftController GiftController { get; private set; }
        
        public DownloadController DownloadController { get; private set; }

        public bool BlockInputForAd { get; set; }
        
        [HideInInspector]
        public Scene CurrentScene { get; private set; }
        
        public bool IsLogin => this.CurrentScene != null && this.CurrentScene.IsLogin;
        
        public bool IsLobby => this.CurrentScene != null && this.CurrentScene.IsLobby;
        
        public bool IsGame => this.CurrentScene != null && this.CurrentScene.IsGame;

        public static Scene GetCurrentScene() => Instance != null ? Instance.CurrentScene : null;

        public static void SetCurrentScene(Scene newScene)
        {
            if (Instance != null)
            {
                Instance.CurrentScene = newScene;
            }
        }
        
        public Scene.SceneType PreviousSceneType { get; set; }
        
        
        public enum EnvironmentType
        {
            Dev,
            Demo,
            Production
        };
        public EnvironmentType Env { get; private set; }

        [HideInInspector]
        public string gameName;
        
        [HideInInspector]
        public string GameHost { get; private set; }
        
        [HideInInspector]
        public string FacebookAppId { get; private set; }

        public bool globalSerivicesStarted;

        //
        // Global Properties
        //

        [Serializable]
        public class GlobalPropertyEntry
        {
            public string key;
            public string val;
        }

        [Serializable]
        public class GlobalPropertyList
        {
            [SerializeField]
            public List<GlobalPropertyEntry> prop_list = new List<GlobalPropertyEntry>();
        }

        [SerializeField]
        public GlobalPropertyList defaultGlobalProperties = new GlobalPropertyList();

        private Hashtable loadedGlobalProperties = new Hashtable();
        private Hashtable loadedOtherProperties = new Hashtable();

        public float RealDeltaTime { get; private set; }
        
        private float lastRealTimeUpdate;

        public string Platform
        {
            get
            {
                var platform="NONE";
#if UNITY_IOS
			platform="IOS";
#elif UNITY_ANDROID
                platform = "ANDROID";
#elif UNITY_EDITOR
                platform = "EDITOR"; 
#elif UNITY_WEBGPU
            platform="WEBGL";
#elif UNITY_STANDALONE_WIN
            platform="WINDOWS";
#elif UNITY_STANDALONE_OSX
            platform = "OSX";
#endif
                return platform;
            }
        }

        public int DeviceType
        {
            get
            {
                var deviceType = 1;
#if UNITY_IPAD
                deviceType = 2;
#endif
                return deviceType;
            }
        }

        public string FindAdvertisingId()
        {
            try
            {
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                // AdvertisingIdClient.getAdvertisingIdInfo(context)
                AndroidJavaClass clientClass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                AndroidJavaObject adInfo = clientClass.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
                return adInfo.Call<string>("getId");
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error ocurred while trying to retrieve AdvertisingId: " + e);
                return null;
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            var pss = BaseSettings<ProjectSettings>.GetInstance();
            this.gameName = pss.GameSettings.Name;
            

            Logger logger = Logger.GetInstance();

            // Toast manager: the prefab holds the ToastManager singleton.
            ((GameObject)Instantiate(Resources.Load("Prefabs/Widgets/ToastManager"))).GetOrAddComponent<ToastManager>();

            PriroVio.PSPluginController pspluginController = PriroVio.PSPluginController.GetInstance();

            DebugUtils.LogLevel = DebugUtils.ConsoleLogLevel.Verbose;
            
            // Pull in the environment as defined in the settings
            var env = ProjectSettings.GetEnvironment();
            this.SetEnvironment(env);
            
            Locales.GetInstance().InitLocales();

            this.FBController = this.GetOrAddComponent<FacebookController>();
        }
        
        protected override void OnStart()
        {

            // Initialize Global Properties
            this.InitSavedGlobalProperties();

            this.GiftController = this.GetOrAddComponent<GiftController>();
            this.GiftController.OnGiftsReceived += pendingGifts => { this.OnGiftsReceived(pendingGifts); };
            this.GiftController.OnGiftAccepted += gift => { this.OnGiftAccepted(gift); };
            this.GiftController.OnGiftRejected += gift => { this.OnGiftRejected(gift); };

            ProjectSettings pss = ProjectSettings.GetInstance();
            this.DownloadController = this.GetOrAddComponent<DownloadController>();
            this.DownloadController.MaxActiveDownloads = pss.GameSettings.MaxActiveDownloads;
            this.DownloadController.PurgeRate = pss.GameSettings.PurgeRate;
            this.DownloadController.MemCacheSize = pss.GameSettings.MemCacheSize;

            HTTPClient.Instance.OnConnectionChanged -= this.NotifyConnectionChanged;
            HTTPClient.Instance.OnConnectionChanged += this.NotifyConnectionChanged;

            this.Connection = this.GetOrAddComponent<TalsavikConnection>();
            this.Connection.SetupCallbacks();
            
            this.lastRealTimeUpdate = Time.realtimeSinceStartup;

            NotifyTravelComplete(string.Empty, this.CurrentScene.name);
        }
        
        private void Update()
        {
            this.RealDeltaTime = Time.realtimeSinceStartup - this.lastRealTimeUpdate;
            this.lastRealTimeUpdate = Time.realtimeSinceStartup;
        }

        public virtual void NotifyConnectionChanged(bool isConnected)
        {
            if (!isConnected)
            {
                this.Connection.HintConnectionLost();
            }
        }

        public virtual void OnConnectionJobChanged()
        {
            if (this.CurrentScene != null)
            {
                this.CurrentScene.OnConnectionJobChanged();
            }

            if (!this.Connection.HasRunningJob())
            {
                if (this.Connection.IsConnectionReady())
                {
                    Debug.Log("Firing GameController.OnLoginCompleted()");
                    if (this.OnLoginCompleted != null)
                        this.OnLoginCompleted();
                }
                else
                {
                    Debug.Log("Firing GameController.OnLogoutCompleted()");
                    if (this.OnLogoutCompleted != null)
                        this.OnLogoutCompleted();
                }
            }
        }

        public void NotifyTravelComplete(string prevScene, string newScene)
        {
           
            if (this.DownloadController != null)
            {
                this.DownloadController.Initialize(Application.loadedLevelName);
            }

            Popup.ResetDepth();

            if (OnTravelComplete!=null)
                OnTravelComplete(prevScene, newScene);
        }

        protected virtual void OnGiftsReceived(List<Gift> pendingGifts)
        {
            Debug.Log("OnGiftsReceived");
            this.Client.OnGiftsReceived(pendingGifts);

            this.CurrentScene.OnGiftsReceived(pendingGifts);
        }

        protected virtual void OnGiftAccepted(Gift gift)
        {
            Debug.Log("OnGiftAccepted");
        }

        protected virtual void OnGiftRejected(Gift gift) 
        {
            Debug.Log("OnGiftRejected");
        }
   
        private void SetEnvironment(EnvironmentType environment)
        {
            this.Env = environment;
            
            this.GameHost = ProjectSettings.GetGameHost();
            this.FacebookAppId = ProjectSettings.GetFacebookAppId();

            Debug.Log("Env: " + environment);
            Debug.Log("game host: " + this.GameHost);
            Debug.Log("facebook app id: " + this.FacebookAppId);
        }

        //
        // Global Settings
        //
        private void InitSavedGlobalProperties()
        {
            this.LoadGlobalProperties();
            this.LoadOtherProperties();
            this.InitDefaultGlobalProperties();
        }

        private void RequestFacebookAppInfo()
        {
            this.FBController.RequestFacebookAppInfo();
        }

        public void OnConnection()
        {
            PriroVio.PSPluginController pspluginController = PriroVio.PSPluginController.Instance;
            pspluginController.OnConnection();
        }

        public void OnConnectionLost()
        {
            PriroVio.PSPluginController pspluginController = PriroVio.PSPluginController.Instance;
            pspluginController.OnConnectionLost();
        }

        public static void AppExit()
        {
            Application.Quit();
        }
        
        public class myReverserClass : IComparer
        {
            // Calls CaseInsensitiveComparer.Compare with the parameters reversed.
            int IComparer.Compare( System.Object x, System.Object y )
            {
                Hashtable xh = x as Hashtable;
                Hashtable yh = y as Hashtable;
                string xs = !xh.ContainsKey("code") ? string.Empty : (string)xh["code"];
                string ys = !yh.ContainsKey("code") ? string.Empty : (string)yh["code"];
                return (new CaseInsensitiveComparer()).Compare(ys, xs);
            }
        }
        
        public void OnReceivedGlobalProperties(ArrayList properties)
        {
            // Load the global properties
            if (this.loadedGlobalProperties == null)
                this.loadedGlobalProperties = new Hashtable();
            this.loadedGlobalProperties.Clear();

            if (this.loadedOtherProperties == null)
                this.loadedOtherProperties = new Hashtable();
            this.loadedOtherProperties.Clear();

            List<string> jsonTestPatches = new List<string>();
            SortedDictionary<int, string> jsonVersionPatchesGe = new SortedDictionary<int, string>();
            SortedDictionary<int, string> jsonVersionPatchesEq = new SortedDictionary<int, string>();

            var cmp = new myReverserClass();
            properties.Sort(cmp);
            
            
            foreach (var serverProp in properties)
            {
                Hashtable propHash = serverProp as Hashtable;
                if (propHash!=null)
                if (propHash.ContainsKey("code")  && propHash.ContainsKey("value"))
                {
                    string		propCode = (string)propHash["code"];
                    object		propValue = propHash["value"];

                    if (propCode == "global_properties")
                    {
                        // full replacement
                        Hashtable jsonHash = ((string)propValue).hashtableFromJson();
                        foreach (DictionaryEntry entry in jsonHash)
                            loadedGlobalProperties[entry.Key] = entry.Value;
                    }
                    else if (propCode.StartsWith("global_properties_patch_test"))
                    {
                        // add test patch
                        jsonTestPatches.Add((string)propValue);
                    }
                    else if (propCode.StartsWith("global_properties_patch_ver_"))
                    {
                        // add versioned patch
                        const string	PREFIX = "global_properties_patch_ver_XX_";
                        int			prefixLen = PREFIX.Length;
                        string		verStr = propCode.Substring(prefixLen, propCode.Length - prefixLen);
                        int			version;

                        if (int.TryParse(verStr, out version))
                        {
                            if (propCode.Contains("ver_ge_"))
                                jsonVersionPatchesGe[version] = (string)propValue;
                            else if (propCode.Contains("ver_eq_"))
                                jsonVersionPatchesEq[version] = (string)propValue;
                            else
                                Debug.LogWarning("Unknown version patch format: " + propCode);
                        }
                        else
                        {
                            Debug.LogWarning("Could not parse version number of global properties patch: " + propCode);
                        }
                    }
                    else
                    {
                        string[]  split = propCode.Split('.');

                        if (!loadedOtherProperties.ContainsKey(split[0]))
                        {
                            if (split.Length <= 1 || int.Parse(split[1]) <= ProjectSettings.GetInstance().GameSettings.PropertiesVersionCode)
                            {
                                // Not global.property so parse individually
                                Hashtable jsonHash = ((string)propValue).hashtableFromJson();

                                Hashtable overrideHash = new Hashtable();
                                foreach (DictionaryEntry entry in jsonHash)
                                    overrideHash[entry.Key] = entry.Value;

                                loadedOtherProperties[split[0]] = overrideHash;
                            }
                        }
                    }
                }          
            }

            this.ApplyGlobalPropertiesPatches(jsonTestPatches, jsonVersionPatchesGe, jsonVersionPatchesEq);

            this.InitGlobalServices();
        }

        private void ApplyGlobalPropertiesPatches(List<string> jsonTestPatches, SortedDictionary<int, string> jsonVersionPatchesGe, SortedDictionary<int, string> jsonVersionPatchesEq)
        {
            int		version = this.Client.GameVersion;

            foreach (var entry in jsonVersionPatchesGe)
            {
                int verPatch = entry.Key;
                if (verPatch <= version)
                {
                    UnityEngine.Debug.Log("applying global properties cumulative versioned patch: " + verPatch);
                    JsonUtils.Patch(loadedGlobalProperties, entry.Value.hashtableFromJson());
                }
                else
                {
                    UnityEngine.Debug.Log("skipping global properties patch for newer version " + verPatch + 	" (current=" + version + ")");
                }                
            }

            // now apply specific versioned patch
            if (jsonVersionPatchesEq.ContainsKey(version))
            {
                UnityEngine.Debug.Log("applying global properties specific versioned patch: " + version);
                string versionPatch = jsonVersionPatchesEq[version];
                JsonUtils.Patch(loadedGlobalProperties, versionPatch.hashtableFromJson());
            }
        }

        private void SaveGlobalProperties()
        {
            string path = Application.persistentDataPath + @"/global_props.json";

            System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false);
            sw.WriteLine(MiniJSON.jsonEncode(loadedGlobalProperties));
            sw.Close();
        }

        private void SaveOtherProperties()
        {
            string path = Application.persistentDataPath + @"/other_props.json";

            System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false);
            sw.WriteLine(MiniJSON.jsonEncode(this.loadedOtherProperties));
            sw.Close();
        }

        public void InitGlobalServices()
        {
            if (this.globalSerivicesStarted)
                return;     // already done

            PriroVio.PSPluginController pspluginController = PriroVio.PSPluginController.Instance;
            pspluginController.OnReceivedGlobalProperties();

            string platform = this.Platform.ToLower();

            Debug.Log(DateTime.Now + " : Init Global Services for " + platform);

            AdController adController = AdController.GetInstance();

            // DeltaDNA
            PSDeltaDNA deltaDNA = PSDeltaDNA.GetInstance();

            // Store
            PersistentSingleton<StoreController, HideInHierarchy>.GetInstance();

            // Logger
            // Reporter
            Logger.Instance.IsEnabled = GameController.GetGlobalFlag("game.reporter.enable", true);
            Logger.Instance.SetLogLines(GameController.GetGlobalInt("game.reporter.log_lines", 100));

            // Kochava
            PSKochava ps = PSKochava.GetInstance();
            ps.OnReceivedGlobalProperties();

            // Init Flurry
            Flurry.FlurryAgent.InitFlurry(GameController.GetGlobalString("tracking.flurry." + platform + ".app_id"));

            this.globalSerivicesStarted = true;

            if (this.DownloadController != null)
            {
                this.DownloadController.Initialize(Application.loadedLevelName);
            }
        }

        private void LoadGlobalProperties()
        {
            string path = Application.persistentDataPath + @"/global_props.json";
            if (System.IO.File.Exists(path))  
            {  
                System.IO.StreamReader reader = System.IO.File.OpenText(path);  
                string content = reader.ReadToEnd();  
                reader.Close();  

                this.loadedGlobalProperties = content.hashtableFromJson();
            }  
        }

        private void LoadOtherProperties()
        {
            string path = Application.persistentDataPath + @"/other_props.json";
            if (System.IO.File.Exists(path))
            {
                System.IO.StreamReader reader = System.IO.File.OpenText(path);
                string content = reader.ReadToEnd();
                reader.Close();

                this.loadedOtherProperties = content.hashtableFromJson();                
            }
        }

        private void InitDefaultGlobalProperties()
        {
          
            // Check the default list of globals against the loaded ones
            foreach (var defaultProp in this.defaultGlobalProperties.prop_list)
            {
                string[] path = defaultProp.key.Split(new string[] { "." }, System.StringSplitOptions.RemoveEmptyEntries);

                Hashtable currTable = this.loadedGlobalProperties;
                ArrayList currArray = null;
                int currArrIndex = -1;

                for (int i = 0; i < path.Length; i++)
                {
                    string[] parts = path[i].Split(new string[] { "$" }, System.StringSplitOptions.RemoveEmptyEntries);

                    if (string.IsNullOrEmpty(parts[0]))
                    {
                        continue;
                    }

                    string key = parts[0];
                    int index = -1;
                    if (parts.Length <= 1 || !int.TryParse(parts[1], out index))
                        index = -1;

                    bool last = (i == path.Length - 1);
                    bool arrayVal = (index >= 0);

                    Hashtable hash = null;
                    if (currTable != null)
                    {
                        hash = currTable;
                    }
                    else if (currArray != null)
                    {
                        if (currArray[currArrIndex] == null)
                            currArray[currArrIndex] = new Hashtable();
                        hash = currArray[currArrIndex] as Hashtable;
                    }

                    if (last && hash != null)
                    {
                        if (arrayVal)
                        {
                            ArrayList valArray;
                            if (!hash.ContainsKey(key))
                            {
                                valArray = new ArrayList();
                                hash[key] = valArray;
                            }
                            else
                            {
                                valArray = hash[key] as ArrayList;
                            }

                            for (int j = valArray.Count; j <= index; ++j)
                                valArray.Add(null);

                            if (valArray[index] == null)
                            {
                                valArray[index] = defaultProp.val;
                            }
                        }
                        else
                        {
                            if (!hash.ContainsKey(key))
                                hash[key] = defaultProp.val;
                        }
                    }
                    else if (arrayVal)
                    {
                        currTable = null;

                        currArrIndex = index;

                        if (!hash.ContainsKey(key))
                        {
                            currArray = new ArrayList();
                            hash[key] = currArray;
                        }
                        else
                        {
                            currArray = hash[key] as ArrayList;
                        }

                        if (currArray != null)
                        {
                            for (int j = currArray.Count; j <= index; ++j)
                                currArray.Add(null);
                        }
                        else
                        {
                            break;  // race condition where we use both _x and list
                        }
                    }
                    else
                    {
                        currArray = null;
                        currArrIndex = -1;

                        if (!hash.ContainsKey(key))
                        {
                            currTable = new Hashtable();
                            hash[key] = currTable;
                        }
                        else
                        {
                            currTable = hash[key] as Hashtable;
                        }

                        if (currTable == null)
                        {
                            break;  // race condition where we use doth _x and sub table
                        }
                    }
                }
            }
        }

        public static void DumpGlobalProperties()
        {
            Debug.Log("Global properties dump: " + PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedGlobalProperties.toJson());
        }

        public static object GetGlobalProperty(string p_path, object defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            object retValue = null;
            string[] path = p_path.Split(new string[] { "." }, System.StringSplitOptions.RemoveEmptyEntries);
           
            if (extra_properties != null)
            {
                retValue = extra_properties;
            }
            else if (property_name == null)
            {
                retValue = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedGlobalProperties;
            }
            else
            {
                retValue = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.loadedOtherProperties
                    .Get(property_name, new Hashtable());
            }
            
            for (int i = 0; i < path.Length && retValue != null; i++)
            {
                string[] parts = path[i].Split(new string[] { "$" }, System.StringSplitOptions.RemoveEmptyEntries);

                string key = parts[0];
                int index = -1;
                if (parts.Length <= 1 || !int.TryParse(parts[1], out index))
                    index = -1;

                Hashtable hash = retValue as Hashtable;

                if (hash != null && hash.ContainsKey(key))
                {
                    retValue = hash[key];
                }
                else
                {
                    retValue = null;
                    break;
                }

                if (index >= 0)
                {
                    ArrayList valList = retValue as ArrayList;
                    retValue = (valList != null && index < valList.Count) ? valList[index] : null;
                }
            }

            return retValue != null ? retValue : defaultValue;
        }

        public static Hashtable GetGlobalDict(string p_path, Hashtable defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            Hashtable ret;
            try
            {
                ret = GetGlobalProperty(p_path, defaultValue, property_name, extra_properties) as Hashtable;
            }
            catch
            {
                ret = defaultValue;
            }
            return ret;            
        }

        public static ArrayList GetGlobalArray(string p_path, ArrayList defaultValue = null, string property_name = null, Hashtable extra_properties = null)
        {
            ArrayList ret;
            try
            {
                ret = GetGlobalProperty(p_path, defaultValue, property_name, extra_properties) as ArrayList;
            }
            catch
            {
                ret = defaultValue;
            }
            return ret;            
        }

        public static string GetGlobalString(string p_path, string defaultValue="", string property_name = null, Hashtable extra_properties = null)
        {
            string ret;
            try
            {
                ret = System.Convert.ToString(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                ret = defaultValue;
            }
            return ret;
        }

        public static int GetGlobalInt(string p_path, int defaultValue=0, string property_name = null, Hashtable extra_properties = null)
        {
            int ret;
            try
            {
                ret = System.Convert.ToInt32(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                ret = defaultValue;
            }
            return ret;
        }

        public static float GetGlobalFloat(string p_path, float defaultValue=0, string property_name = null, Hashtable extra_properties = null)
        {
            float ret;
            try
            {
                ret = System.Convert.ToSingle(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                ret = defaultValue;
            }
            return ret;
        }

        public static bool GetGlobalFlag(string p_path, bool defaultValue=false, string property_name = null, Hashtable extra_properties = null)
        {
            bool ret;
            try
            {
                ret = System.Convert.ToBoolean(GetGlobalProperty(p_path, defaultValue, property_name, extra_properties));
            }
            catch
            {
                ret = defaultValue;
            }
            return ret;
        }


        public static bool ExludeFromReview()
        {
            return false;
        }
        
    } // GameController
}
