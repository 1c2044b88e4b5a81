// Stand-in for the Unity engine: Application, Debug, Time, PlayerPrefs, Screen and Input (host-driven, no device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class StandInEngine
    {
        /// <summary>Application.persistentDataPath; the host sets it (PlayerPrefs live there).</summary>
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
        /// <summary>Application.systemLanguage.</summary>
        public static SystemLanguage SystemLanguage = SystemLanguage.English;
        /// <summary>Screen size in pixels.</summary>
        public static int ScreenWidth = 1280;
        public static int ScreenHeight = 720;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;
        /// <summary>Every URL Application.OpenURL was asked to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>Input.GetKeyDown(key) answers true during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.QueueKey(key);
        }

        /// <summary>Queues one touch (and mouse) phase at a screen point for the next frame.</summary>
        public static void QueueTouch(Vector2 screenPoint, TouchPhase phase)
        {
            Input.QueueTouch(screenPoint, phase);
        }
    }

    public static partial class Application
    {
        internal static string loadedLevelNameValue = string.Empty;
        static readonly List<string> levelNames = new List<string>();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string text, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(text, stackTrace, type);
            }
        }

        public static int targetFrameRate = -1;
        public static bool runInBackground;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(StandInEngine.PersistentDataPath);
                return StandInEngine.PersistentDataPath;
            }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static string temporaryCachePath
        {
            get { return Path.Combine(persistentDataPath, "cache"); }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isMobilePlatform
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            // Always Android in this stub, whereas Unity reports the platform the player actually
            // runs on.
            get { return RuntimePlatform.Android; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return StandInEngine.SystemLanguage; }
        }

        public static string loadedLevelName
        {
            get { return loadedLevelNameValue; }
        }

        public static int loadedLevel
        {
            // Levels are indexed in the order they were first loaded through LoadLevel or
            // LoadLevelAsync, unlike Unity, which uses the build settings index; a name never
            // loaded gives 0.
            get { return Math.Max(0, levelNames.IndexOf(loadedLevelNameValue)); }
        }

        public static bool isLoadingLevel
        {
            get { return StandInEngine.IsLoadingLevel; }
        }

        // The level loads at the end of the current frame.
        public static void LoadLevel(string name)
        {
            Remember(name);
            StandInEngine.RequestLevel(name);
        }

        public static void LoadLevel(int index)
        {
            // An index this stub has not seen loads a level named by the number's text, while
            // Unity looks the index up in the build settings.
            LoadLevel(index >= 0 && index < levelNames.Count ? levelNames[index] : index.ToString());
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            Remember(name);
            return StandInEngine.RequestLevel(name);
        }

        static void Remember(string name)
        {
            if (!levelNames.Contains(name))
            {
                levelNames.Add(name);
            }
        }

        public static void OpenURL(string url)
        {
            // The URL is only recorded and logged here; Unity hands it to the device to open.
            StandInEngine.OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only a flag is set in this stub, whereas Unity closes the player.
            StandInEngine.QuitRequested = true;
            Debug.Log("Application.Quit");
        }
    }

    public static partial class Debug
    {
        static readonly object writeLock = new object();

        public static bool isDebugBuild
        {
            // Always false here; Unity answers true in the editor and in development builds.
            get { return false; }
        }

        [ThreadStatic]
        static bool inCallback;

        static void Write(string level, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (writeLock)
            {
                TextWriter output = StandInEngine.Output;
                if (output != null)
                {
                    output.WriteLine("[" + level + "] " + text);
                    output.Flush();
                }
            }
            if (inCallback)
            {
                return;
            }
            inCallback = true;
            try
            {
                LogType type = level == "Warning" ? LogType.Warning : level == "Error" ? LogType.Error : level == "Exception" ? LogType.Exception : LogType.Log;
                // The stack trace passed to logMessageReceived is always empty in this stub,
                // unlike Unity, which passes one.
                Application.RaiseLog(text, string.Empty, type);
            }
            catch (Exception)
            {
            }
            finally
            {
                inCallback = false;
            }
        }

        public static void Log(object message)
        {
            Write("Log", message);
        }

        public static void Log(object message, Object context)
        {
            // The context object is ignored here; Unity uses it to point at the object in the
            // editor.
            Write("Log", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning", message);
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write("Exception", exception);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("Log", string.Format(format, args));
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning", string.Format(format, args));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error", string.Format(format, args));
        }

        /// <summary>
        /// Does nothing in this stub; Unity pauses the editor.
        /// </summary>
        public static void Break()
        {
        }

        /// <summary>
        /// Draws nothing here; Unity draws the line in the scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static partial class Time
    {
        static float gameTime;
        static float unscaledGameTime;
        static float delta;
        static float unscaledDelta;
        static int frames;
        static float levelLoadTime;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;

        internal static void Reset()
        {
            gameTime = 0f;
            unscaledGameTime = 0f;
            delta = 0f;
            unscaledDelta = 0f;
            frames = 0;
            timeScale = 1f;
        }

        internal static void Advance(float step)
        {
            unscaledDelta = step;
            delta = step * timeScale;
            unscaledGameTime += step;
            gameTime += delta;
            frames++;
        }

        internal static void LevelLoaded()
        {
            levelLoadTime = gameTime;
        }

        public static float time { get { return gameTime; } }
        public static float deltaTime { get { return delta; } }
        /// <summary>
        /// The raw deltaTime, with no smoothing as Unity applies.
        /// </summary>
        public static float smoothDeltaTime { get { return delta; } }
        public static float unscaledTime { get { return unscaledGameTime; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        // Game time without scale: the host's frames are the only clock.
        public static float realtimeSinceStartup { get { return unscaledGameTime; } }
        public static float timeSinceLevelLoad { get { return gameTime - levelLoadTime; } }
        public static int frameCount { get { return frames; } }
    }

    public static partial class PlayerPrefs
    {
        // File: <persistentDataPath>/PlayerPrefs.txt, one "type<TAB>key<TAB>value" line each (i, f or s; \t \n \\ escaped).
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = Load(path);
                    loadedFrom = path;
                }
                return values;
            }
        }

        static Dictionary<string, object> Load(string path)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return result;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                string raw = Unescape(parts[2]);
                if (parts[0] == "i")
                {
                    int i;
                    int.TryParse(raw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i);
                    result[key] = i;
                }
                else if (parts[0] == "f")
                {
                    float f;
                    float.TryParse(raw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f);
                    result[key] = f;
                }
                else
                {
                    result[key] = raw;
                }
            }
            return result;
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        internal static void Forget()
        {
            values = null;
            loadedFrom = null;
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is float ? ((float)pair.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            // The file is written on every set in this stub, whereas Unity keeps changes in memory
            // until Save or quit.
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }

    public static partial class Screen
    {
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
        public static bool fullScreen = true;

        public static int width
        {
            get { return StandInEngine.ScreenWidth; }
        }

        public static int height
        {
            get { return StandInEngine.ScreenHeight; }
        }

        public static float dpi
        {
            // A fixed value here; Unity reports the device's screen density.
            get { return 320f; }
        }
    }

    public static partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public partial struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public static partial class Input
    {
        static readonly Queue<KeyCode> queuedKeys = new Queue<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly Queue<Touch> queuedTouches = new Queue<Touch>();
        static readonly List<Touch> frameTouches = new List<Touch>();
        static bool mouseHeld;
        static bool mouseDown;
        static bool mouseUp;
        static Vector3 pointer;

        public static bool multiTouchEnabled = true;

        internal static void Reset()
        {
            queuedKeys.Clear();
            keysDown.Clear();
            queuedTouches.Clear();
            frameTouches.Clear();
            mouseHeld = false;
            mouseDown = false;
            mouseUp = false;
        }

        internal static void QueueKey(KeyCode key)
        {
            queuedKeys.Enqueue(key);
        }

        internal static void QueueTouch(Vector2 point, TouchPhase phase)
        {
            queuedTouches.Enqueue(new Touch { position = point, phase = phase, tapCount = 1 });
        }

        // One queued key and one queued touch phase reach each frame.
        internal static void BeginFrame()
        {
            keysDown.Clear();
            if (queuedKeys.Count > 0)
            {
                keysDown.Add(queuedKeys.Dequeue());
            }
            frameTouches.Clear();
            mouseDown = false;
            mouseUp = false;
            if (queuedTouches.Count > 0)
            {
                Touch t = queuedTouches.Dequeue();
                pointer = t.position;
                frameTouches.Add(t);
                if (t.phase == TouchPhase.Began)
                {
                    mouseDown = true;
                    mouseHeld = true;
                }
                else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    mouseUp = true;
                    mouseHeld = false;
                }
            }
            else if (mouseHeld)
            {
                frameTouches.Add(new Touch { position = pointer, phase = TouchPhase.Stationary, tapCount = 1 });
            }
        }

        internal static void EndFrame()
        {
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            // Always false in this stub, since no key is ever released; Unity reports the frame a
            // key goes up.
            return false;
        }

        public static bool GetKey(KeyCode key)
        {
            // Held keys are not tracked, so this is true only in the one frame of a queued press,
            // unlike Unity, which answers true while the key stays down.
            return keysDown.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            // Only button 0 exists here; any other button always reads false.
            return button == 0 && (mouseHeld || mouseDown || mouseUp);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseUp;
        }

        public static Vector3 mousePosition
        {
            get { return pointer; }
        }

        public static int touchCount
        {
            get { return frameTouches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return frameTouches[index];
        }

        public static Touch[] touches
        {
            get { return frameTouches.ToArray(); }
        }

        public static bool anyKeyDown
        {
            get { return keysDown.Count > 0 || mouseDown; }
        }
    }

    public partial struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value;

        public static int NameToLayer(string layerName)
        {
            // Only the built-in layer names are known, so any user layer gives -1, while Unity
            // also finds layers named in the project settings.
            return Array.IndexOf(builtIn, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < builtIn.Length ? builtIn[layer] : string.Empty;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public static partial class Physics
    {
        static readonly HashSet<int> ignored = new HashSet<int>();

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignored.Contains(Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            int key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore)
            {
                ignored.Add(key);
            }
            else
            {
                ignored.Remove(key);
            }
        }
    }

    public static partial class Physics2D
    {
        // Colliders with no shape data: a point hits the enabled colliders whose HitArea (set by the host) holds it.
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
        {
            int n = 0;
            foreach (GameObject go in StandInEngine.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    Collider2D col = c as Collider2D;
                    if (!ReferenceEquals(col, null) && !col.isDestroyed && n < results.Length && col.OverlapPoint(point))
                    {
                        results[n++] = col;
                    }
                }
            }
            return n;
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            Collider2D[] one = new Collider2D[1];
            return OverlapPointNonAlloc(point, one) > 0 ? one[0] : null;
        }
    }

    public static partial class Caching
    {
        public static bool IsVersionCached(string url, int version)
        {
            // Always false in this stub; Unity answers whether that version is in its cache.
            return false;
        }

        public static bool CleanCache()
        {
            // Deletes nothing and always answers true; Unity clears its cache and can return
            // false.
            return true;
        }
    }
}
