// The start: does Unity's part and no more (player loop, scene table, input, what the screen shows).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Host
{
    public class GameHost
    {
        /// <summary>Name of the first scene (it holds LoginSceneLoader).</summary>
        public const string FirstScene = "Start";

        // Scene table, as the unwritten scene files would hold them: scene name -> root classes, woken in this
        // order (GameController.Awake reads the GameClient's game version for the locales).
        static readonly Dictionary<string, string[]> sceneTable = new Dictionary<string, string[]>
        {
            { FirstScene, new[] { "LoginSceneLoader" } },
            { "LoginScene", new[] { "NumbiesGameClient", "GameController", "LoginScene" } },
            { "PreLobbyScene", new[] { "NumbiesPreLobbyScene" } },
            { "LobbyScene", new[] { "NumbiesLobbyScene", "WidgetLobbyGameList" } },
            { "GameScene", new[] { "NumbiesGameScene" } },
            // The tutorial's widgets and popups find their scene by its root's name, GameScene.
            { "TutorialScene", new[] { "GameScene:NumbiesTutorialScene" } },
        };

        // What the unwritten prefab files hold that the code only walks through or measures: placeholder name or
        // path -> children made in it, "NAME:CLASS" or "NAME". A corner menu holds the option buttons that
        // CornerMenu.RefreshOptionsButtons keeps by name (the scene's Has... flags hide the rest); a list holds as
        // many slots as its code pages by (PopupRanking 3, PopupInviteFriends NUM_PLAYERS, the store 6). No flag hides
        // the friends button, so only the social menu holds it; the rival chooser holds its view buttons' group
        // (woken before the buttons, which read it) and the places they slide between.
        static readonly string[] cornerMenuButtons = { "ButtonSettings:SettingsCornerButton", "ButtonBooster:BoostersButton",
            "ButtonExitGame:ExitGameCornerButton", "ButtonInbox:InboxCornerMenuButton", "ButtonInviteFriends:InviteCornerButton",
            "ButtonChat:ChatNotificationButton", "ButtonManualAbsent:ManualAbsentCornerButton" };
        static readonly Dictionary<string, string[]> prefabTable = new Dictionary<string, string[]>
        {
            { "LeftCornerMenuTemplate", cornerMenuButtons.Append("ButtonFriends:FriendsCornerMenu").ToArray() },
            { "RightCornerMenuTemplate", cornerMenuButtons },
            { "VirtualBandsList", Slots(6) },
            { "VirtualPlayersList", Slots(3) },
            { "PanelFriends/VirtualListFriends", Slots(6) },
            { "PopupNumbiesChooseRival", new[] { "NumbiesChooseRivalButtonGroup:NumbiesChooseRivalButtonGroup",
                "CenterPlaceholder", "LeftPlaceholder", "RightPlaceholder" } },
            { "PopupNumbiesChooseRival/NumbiesChooseRivalButtonGroup", new[] { "SpriteAll:NumbiesChooseRivalButtonWidget",
                "SpriteFriends:NumbiesChooseRivalButtonWidget", "SpriteRivals:NumbiesChooseRivalButtonWidget" } },
        };

        static string[] Slots(int count)
        {
            return Enumerable.Range(1, count).Select(i => "Slot" + i).ToArray();
        }

        /// <summary>This run's scene table (a test may map a scene name to other root classes).</summary>
        public readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>(sceneTable);

        // Classes a scene holds that live on across scenes (their roots are kept on load).
        static readonly HashSet<string> persistent = new HashSet<string> { "GameController", "NumbiesGameClient" };

        readonly TextWriter output;
        readonly Dictionary<string, string> typedTexts = new Dictionary<string, string>();
        readonly Assembly game = typeof(UnityEngine.Object).Assembly;
        readonly Stopwatch clock = new Stopwatch();
        double gameSeconds;

        /// <summary>Every scene the engine asked the table for, in order.</summary>
        public readonly List<string> ScenesAsked = new List<string>();
        /// <summary>Frames run at the pace of the real clock (false: as fast as possible, except while a request is in flight).</summary>
        public bool RealTime = true;
        public string DataFolder { get; private set; }
        public string PersistentFolder { get; private set; }
        public bool Quit { get; private set; }

        public GameHost(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>The player's folder (Application.persistentDataPath) for a data folder: a temp folder keyed on its full path, kept between runs.</summary>
        public static string PersistentFolderFor(string dataFolder)
        {
            string full = Path.GetFullPath(dataFolder).TrimEnd('/', '\\');
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(full));
            return Path.Combine(Path.GetTempPath(), "game-player-" + Convert.ToHexString(hash, 0, 6).ToLowerInvariant());
        }

        /// <summary>Starts the stand-in servers on the data folder and loads the first scene.</summary>
        public void Start(string dataFolder, string persistentFolder = null)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            PersistentFolder = persistentFolder ?? PersistentFolderFor(DataFolder);
            Directory.CreateDirectory(PersistentFolder);

            StandInEngine.Reset();
            StandInEngine.Output = output;
            StandInEngine.PersistentDataPath = PersistentFolder;
            StandInEngine.SceneTable = LoadScene;
            StandInEngine.PlaceholderComponentAdded -= OnPlaceholderComponent;
            StandInEngine.PlaceholderComponentAdded += OnPlaceholderComponent;
            StandInEngine.PlaceholderMade -= OnPlaceholderMade;
            StandInEngine.PlaceholderMade += OnPlaceholderMade;

            Servers.StandInServers.Start(DataFolder);
            FB.Reset();
            FB.DataFolder = DataFolder;

            clock.Restart();
            gameSeconds = 0;
            StandInEngine.LoadLevelNow(FirstScene);
            RunFrames(1);
        }

        /// <summary>Stops the servers.</summary>
        public void Stop()
        {
            StandInEngine.PlaceholderComponentAdded -= OnPlaceholderComponent;
            StandInEngine.PlaceholderMade -= OnPlaceholderMade;
            try
            {
                Servers.StandInServers.Stop();
            }
            catch (Exception e)
            {
                output.WriteLine("[Host] stopping the servers: " + e.Message);
            }
        }

        // ---- scene table ----

        bool LoadScene(string name)
        {
            ScenesAsked.Add(name);
            string[] classes;
            if (!Scenes.TryGetValue(name, out classes))
            {
                return false;
            }
            foreach (string entry in classes)
            {
                // "ROOT:CLASS" names the root object as the scene file does (by default it is named after the class).
                string className = entry.Substring(entry.IndexOf(':') + 1);
                Type type = FindType(className);
                if (type == null)
                {
                    output.WriteLine("[Host] scene " + name + ": class " + className + " is missing, skipped");
                    continue;
                }
                if (persistent.Contains(className) && UnityEngine.Object.FindObjectOfType(type) != null)
                {
                    // The persistent object of an earlier load lives on; the scene's copy would remove itself.
                    continue;
                }
                GameObject root = StandInEngine.MakeSceneRoot(entry.Split(':')[0], type);
                if (persistent.Contains(className))
                {
                    UnityEngine.Object.DontDestroyOnLoad(root);
                }
            }
            return true;
        }

        void OnPlaceholderMade(GameObject go)
        {
            if (go.name == "ChatRollButton")
            {
                // At the chat's right end: the chat's message boxes take their width from it.
                go.renderer.bounds = new Bounds(new Vector3(Screen.width - 50, 0, 0), new Vector3(100, 100, 0));
            }
            if (go.name == "LeftPlaceholder" || go.name == "RightPlaceholder")
            {
                // The rival chooser's places, left and right of its CenterPlaceholder.
                go.transform.localPosition = new Vector3(go.name == "LeftPlaceholder" ? -200 : 200, 0, 0);
            }
            foreach (KeyValuePair<string, string[]> pair in prefabTable.Where(p => Matches(go, p.Key)))
            {
                foreach (string entry in pair.Value)
                {
                    GameObject child = go.transform.Find(entry.Split(':')[0]).gameObject;
                    if (entry.Contains(':'))
                    {
                        child.AddComponent(FindType(entry.Substring(entry.IndexOf(':') + 1)));
                    }
                }
            }
        }

        Type FindType(string name)
        {
            Type t = game.GetType(name) ?? game.GetType("TaldaRio." + name);
            if (t != null)
            {
                return t;
            }
            try
            {
                return game.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.FirstOrDefault(x => x != null && x.Name == name);
            }
        }

        // ---- frames ----

        /// <summary>Runs frames for this much game time.</summary>
        public void Wait(double seconds)
        {
            RunFrames(Math.Max(1, (int)Math.Ceiling(seconds / StandInEngine.FrameStep - 1e-6)));
        }

        public void RunFrames(int count)
        {
            for (int i = 0; i < count && !Quit; i++)
            {
                StandInEngine.RunFrame();
                gameSeconds += StandInEngine.FrameStep;
                if (RealTime || StandInEngine.PendingRealWork > 0)
                {
                    double ahead = gameSeconds - clock.Elapsed.TotalSeconds;
                    if (ahead > 0)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(ahead));
                    }
                }
                if (!RealTime)
                {
                    // Game time runs ahead of the clock only while nothing real is pending.
                    if (StandInEngine.PendingRealWork == 0)
                    {
                        clock.Restart();
                        gameSeconds = 0;
                    }
                }
                if (StandInEngine.QuitRequested)
                {
                    output.WriteLine("[Host] the game quit");
                    Quit = true;
                }
            }
        }

        // ---- commands ----

        /// <summary>Runs one command line; false after quit.</summary>
        public bool Run(string commandLine)
        {
            string line = (commandLine ?? string.Empty).Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return !Quit;
            }
            output.WriteLine("> " + line);
            string[] words = line.Split(new[] { ' ' }, 2);
            string verb = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                switch (verb)
                {
                    case "wait":
                        double seconds;
                        if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        {
                            output.WriteLine("[Host] wait SECONDS");
                            break;
                        }
                        Wait(seconds);
                        break;
                    case "touch":
                        Touch(rest);
                        break;
                    case "tap":
                        Tap();
                        break;
                    case "type":
                        {
                            string[] parts = rest.Split(new[] { ' ' }, 2);
                            Type(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
                        }
                        break;
                    case "back":
                        StandInEngine.PressKey(KeyCode.Escape);
                        RunFrames(1);
                        break;
                    case "send":
                        {
                            string[] parts = rest.Split(new[] { ' ' }, 3);
                            if (parts.Length < 2)
                            {
                                output.WriteLine("[Host] send OBJECT METHOD TEXT");
                                break;
                            }
                            Send(parts[0], parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                        }
                        break;
                    case "show":
                        Show();
                        break;
                    case "quit":
                        Quit = true;
                        break;
                    default:
                        output.WriteLine("[Host] unknown command: " + verb + " (wait, touch, tap, type, back, send, show, quit)");
                        break;
                }
            }
            catch (Exception e)
            {
                output.WriteLine("[Host] " + verb + " failed: " + e);
            }
            output.Flush();
            return !Quit;
        }

        static string Bare(string name)
        {
            return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
        }

        static bool Matches(GameObject go, string nameOrPath)
        {
            string[] parts = nameOrPath.Trim('/').Split('/');
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || (t.name != parts[i] && Bare(t.name) != parts[i]))
                {
                    return false;
                }
                t = t.parent;
            }
            return true;
        }

        /// <summary>Active scene objects of that name or path, the newest last.</summary>
        public List<GameObject> FindActive(string nameOrPath)
        {
            return StandInEngine.SceneObjects().Where(go => go.activeInHierarchy && Matches(go, nameOrPath)).ToList();
        }

        static MethodInfo TouchMethod(Component c, string name)
        {
            return c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Vector2) }, null);
        }

        /// <summary>Presses and releases the newest active widget of that name or path, through its own touch methods.</summary>
        public void Touch(string nameOrPath)
        {
            foreach (GameObject go in Enumerable.Reverse(FindActive(nameOrPath)))
            {
                List<Component> touchable = go.GetComponents<Component>().Where(c => c is MonoBehaviour && ((Behaviour)c).enabled
                    && TouchMethod(c, "OnTouchBegan") != null && TouchMethod(c, "OnTouchEnded") != null).ToList();
                // A button on the object takes the touch before a plain widget (a placeholder may hold both).
                Component widget = touchable.FirstOrDefault(c => IsButton(c.GetType())) ?? touchable.FirstOrDefault();
                if (widget == null)
                {
                    continue;
                }
                Vector2 point = go.transform.position;
                output.WriteLine("[Host] touch " + StandInEngine.PathOf(go) + " (" + widget.GetType().Name + ")");
                Invoke(TouchMethod(widget, "OnTouchBegan"), widget, point);
                // A tap is held about a tenth of a second (a scroll bar's button selects after 0.05 s).
                Wait(0.1);
                if (widget != null)
                {
                    Invoke(TouchMethod(widget, "OnTouchEnded"), widget, point);
                }
                RunFrames(1);
                return;
            }
            output.WriteLine("[Host] no active button or widget named " + nameOrPath);
        }

        /// <summary>A touch of the screen where no widget is (its lower-left corner), as a player taps anywhere.</summary>
        public void Tap()
        {
            StandInEngine.QueueTouch(Vector2.zero, TouchPhase.Began);
            StandInEngine.QueueTouch(Vector2.zero, TouchPhase.Ended);
            RunFrames(3);
        }

        static bool IsButton(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                if (t.Name == "Button")
                {
                    return true;
                }
            }
            return false;
        }

        void Invoke(MethodInfo method, object target, params object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                UnityEngine.Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Enters text in the newest text field of that name; keeps it for a placeholder of that name made later.</summary>
        public void Type(string nameOrPath, string text)
        {
            typedTexts[nameOrPath] = text;
            bool done = false;
            foreach (GameObject go in Enumerable.Reverse(FindActive(nameOrPath)))
            {
                foreach (Component c in go.GetComponents<Component>())
                {
                    if (SetText(c, text))
                    {
                        output.WriteLine("[Host] typed into " + StandInEngine.PathOf(go) + " (" + c.GetType().Name + ")");
                        done = true;
                        break;
                    }
                }
                if (done)
                {
                    break;
                }
            }
            if (!done)
            {
                output.WriteLine("[Host] kept text for " + nameOrPath + " (no text field there yet)");
            }
            RunFrames(1);
        }

        // A text field has SetText(string) (TaldaRio.TextField); a label has a settable text property (tk2dTextMesh).
        bool SetText(Component c, string text)
        {
            // A field whose keyboard is open (it was touched) gets the text there, with done pressed.
            FieldInfo kb = c.GetType().GetField("kb", BindingFlags.Instance | BindingFlags.NonPublic);
            if (kb != null && kb.FieldType == typeof(TouchScreenKeyboard) && TouchScreenKeyboard.Opened.Contains(kb.GetValue(c)))
            {
                ((TouchScreenKeyboard)kb.GetValue(c)).Enter(text);
                return true;
            }
            MethodInfo set = c.GetType().GetMethod("SetText", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(string) }, null);
            if (set != null)
            {
                Invoke(set, c, text);
                return true;
            }
            PropertyInfo prop = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
            if (prop != null && prop.CanWrite && prop.PropertyType == typeof(string))
            {
                prop.SetValue(c, text);
                return true;
            }
            return false;
        }

        void OnPlaceholderComponent(Component c)
        {
            if (typedTexts.Count == 0 || c.gameObject == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> pair in typedTexts)
            {
                if (Matches(c.gameObject, pair.Key))
                {
                    try
                    {
                        SetText(c, pair.Value);
                    }
                    catch (Exception e)
                    {
                        output.WriteLine("[Host] typing kept text into " + pair.Key + ": " + e.Message);
                    }
                    return;
                }
            }
        }

        /// <summary>Calls METHOD of that scene object with the text, as Unity's message call from native code does.</summary>
        public void Send(string objectName, string method, string text)
        {
            GameObject target = StandInEngine.SceneObjects().LastOrDefault(go => go.name == objectName || Bare(go.name) == objectName);
            if (target == null)
            {
                output.WriteLine("[Host] send: no object named " + objectName);
                return;
            }
            target.SendMessage(method, text, SendMessageOptions.RequireReceiver);
            RunFrames(1);
        }

        /// <summary>Prints the loaded scene, the open popups and every active label's path and text.</summary>
        public void Show()
        {
            output.WriteLine("scene: " + Application.loadedLevelName);
            Type popupType = FindType("Popup");
            if (popupType != null)
            {
                foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(popupType))
                {
                    Component p = (Component)o;
                    output.WriteLine("popup: " + p.GetType().Name + " at " + StandInEngine.PathOf(p.gameObject));
                }
            }
            Type labelType = FindType("tk2dTextMesh");
            if (labelType != null)
            {
                PropertyInfo textProp = labelType.GetProperty("text");
                foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(labelType))
                {
                    Component label = (Component)o;
                    object text = textProp == null ? null : textProp.GetValue(label);
                    output.WriteLine("label: " + StandInEngine.PathOf(label.gameObject) + " = " + (text ?? string.Empty));
                }
            }
        }
    }
}
