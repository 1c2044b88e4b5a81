// Stand-in for the Unity engine's player loop: the object registry, message calls, frames, coroutines, invokes,
// destruction and level loading. The host drives it (RunFrame) and gives it the scene table (SceneTable).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static partial class StandInEngine
    {
        // Hooks for the host and the tests.
        /// <summary>Frame step in seconds of game time (before Time.timeScale).</summary>
        public static float FrameStep = 1f / 30f;
        /// <summary>Where Debug.Log lines go, one line each ("[Log] text", "[Warning] ...", "[Error] ...", "[Exception] ...").</summary>
        public static TextWriter Output = Console.Out;
        /// <summary>The scene table: makes the root objects of a scene (with MakeSceneRoot) and answers false for an unknown scene.</summary>
        public static Func<string, bool> SceneTable;
        /// <summary>Called for every placeholder object made on request (asset, child, scene object).</summary>
        public static event Action<GameObject> PlaceholderMade;
        /// <summary>Called after a component was added (and woken) on an object inside a placeholder.</summary>
        public static event Action<Component> PlaceholderComponentAdded;
        /// <summary>Number of real requests (WWW) in flight; the host runs frames at real pace while it is above 0.</summary>
        public static int PendingRealWork;

        [ThreadStatic]
        internal static GameObject componentOwner;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> messageCache = new Dictionary<(Type, string, bool), MethodInfo>();
        static readonly object mainThreadLock = new object();
        static readonly List<Action> mainThreadQueue = new List<Action>();
        static string pendingLevel;
        static AsyncOperation pendingLevelOperation;
        static int placeholderFillDepth;

        class PendingDestroy
        {
            public Object target;
            public float due;
        }

        class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeat;
        }

        /// <summary>Forgets every object, behaviour, coroutine and timer and sets the clock to 0 (tests start from here).</summary>
        public static void Reset()
        {
            // The live behaviours get OnDestroy, as at the end of a run; objects still referenced from
            // static fields of the game compare equal to null afterwards.
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                try
                {
                    SendMessageTo(mb, "OnDestroy");
                }
                catch (Exception)
                {
                }
            }
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.components)
                {
                    c.isDestroyed = true;
                }
                go.isDestroyed = true;
            }
            objects.Clear();
            lock (GameObject.CodeMadeNames)
            {
                GameObject.CodeMadeNames.Clear();
            }
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            pendingLevel = null;
            pendingLevelOperation = null;
            Time.Reset();
            Application.loadedLevelNameValue = string.Empty;
            Input.Reset();
            Resources.ClearCache();
            PlayerPrefs.Forget();
            TouchScreenKeyboard.Opened.Clear();
            AndroidGooglePlusPlugin.Reset();
            QuitRequested = false;
            OpenedUrls.Clear();
        }

        /// <summary>Runs an action at the start of the next frame, on the frame's thread.</summary>
        public static void RunOnMainThread(Action action)
        {
            lock (mainThreadLock)
            {
                mainThreadQueue.Add(action);
            }
        }

        /// <summary>Makes a root object of a scene, as the unwritten scene file would hold it, and adds the given components.</summary>
        public static GameObject MakeSceneRoot(string name, params Type[] componentTypes)
        {
            GameObject go = GameObject.MakePlaceholder(name, null, false);
            foreach (Type t in componentTypes)
            {
                go.AddComponent(t);
            }
            return go;
        }

        /// <summary>All objects in the scene (not assets, not destroyed).</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isDestroyed && !go.InAsset)
                {
                    yield return go;
                }
            }
        }

        /// <summary>The root objects of the scene.</summary>
        public static IEnumerable<GameObject> SceneRoots()
        {
            foreach (GameObject go in SceneObjects())
            {
                if (ReferenceEquals(go.transform.parentTransform, null))
                {
                    yield return go;
                }
            }
        }

        /// <summary>Path of names from the root.</summary>
        public static string PathOf(GameObject go)
        {
            return go.transform.Path;
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void NotifyPlaceholder(GameObject go)
        {
            Action<GameObject> handler = PlaceholderMade;
            if (handler != null)
            {
                handler(go);
            }
        }

        // ---- components and messages ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            // On an object that is already destroyed this stub quietly returns null, unlike Unity,
            // which throws a MissingReferenceException.
            if (go.isDestroyed)
            {
                return null;
            }
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent: cannot add " + (type == null ? "null" : type.FullName) + " to " + go.name);
                return null;
            }
            if (type == typeof(Transform))
            {
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && ReferenceEquals(go.FindOwn(needed), null) && !needed.IsAbstract)
                    {
                        AddComponent(go, needed);
                    }
                }
            }
            Component c = CreateComponent(go, type);
            if (ReferenceEquals(c, null))
            {
                return null;
            }
            bool inPlaceholder = go.InPlaceholder;
            if (inPlaceholder)
            {
                FillPlaceholderFields(c);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null) && go.activeInHierarchy)
            {
                Wake(mb);
                if (mb.enabled && go.activeInHierarchy && !mb.isDestroyed)
                {
                    Enable(mb);
                }
            }
            if (inPlaceholder)
            {
                Action<Component> handler = PlaceholderComponentAdded;
                if (handler != null)
                {
                    handler(c);
                }
            }
            return c;
        }

        // Makes the component and puts it on the object, without any message.
        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previousOwner = componentOwner;
            componentOwner = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
            finally
            {
                componentOwner = previousOwner;
            }
            c.Attach(go);
            go.components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null))
            {
                behaviours.Add(mb);
            }
            return c;
        }

        // Awake, then OnEnable, of the behaviours of a new copy (Instantiate), in tree order.
        internal static void Wake(List<MonoBehaviour> made, GameObject root)
        {
            foreach (MonoBehaviour mb in made)
            {
                if (!mb.isDestroyed && mb.gameObject.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
            foreach (MonoBehaviour mb in made)
            {
                if (!mb.isDestroyed && mb.enabled && mb.gameObject.activeInHierarchy && !mb.enableSent)
                {
                    Enable(mb);
                }
            }
        }

        // A null public or [SerializeField] field of type GameObject or a component type gets a placeholder prefab named after the field;
        // one of a List type gets an empty list, as Unity's serializer gives.
        static void FillPlaceholderFields(Component c)
        {
            if (placeholderFillDepth > 2)
            {
                return;
            }
            placeholderFillDepth++;
            try
            {
                for (Type t = c.GetType(); t != null && t.Namespace != "UnityEngine"; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                        {
                            continue;
                        }
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), true) || f.GetValue(c) != null)
                        {
                            continue;
                        }
                        Type ft = f.FieldType;
                        if (ft == typeof(GameObject))
                        {
                            f.SetValue(c, GameObject.MakePlaceholder(f.Name, null, true));
                        }
                        else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.IsInterface && !ft.ContainsGenericParameters)
                        {
                            GameObject prefab = GameObject.MakePlaceholder(f.Name, null, true);
                            f.SetValue(c, prefab.GetComponent(ft));
                        }
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            f.SetValue(c, Activator.CreateInstance(ft));
                        }
                    }
                }
            }
            finally
            {
                placeholderFillDepth--;
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, bool withArgument)
        {
            (Type, string, bool) key = (type, name, withArgument);
            MethodInfo found;
            lock (messageCache)
            {
                if (messageCache.TryGetValue(key, out found))
                {
                    return found;
                }
            }
            MethodInfo fallback = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract)
                    {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == (withArgument ? 1 : 0))
                    {
                        found = m;
                        break;
                    }
                    // A value sent to a method without parameters is dropped, as Unity does.
                    if (fallback == null && withArgument && count == 0)
                    {
                        fallback = m;
                    }
                }
            }
            found = found ?? fallback;
            lock (messageCache)
            {
                messageCache[key] = found;
            }
            return found;
        }

        /// <summary>Calls a message method by name, whatever its access; a returned IEnumerator runs as a coroutine. False when there is no such method.</summary>
        public static bool SendMessageTo(object target, string methodName, object value = null)
        {
            MethodInfo m = FindMessage(target.GetType(), methodName, value != null);
            if (m == null)
            {
                return false;
            }
            object result = null;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new object[] { ConvertArgument(value, m.GetParameters()[0].ParameterType) };
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && !ReferenceEquals(mb, null))
            {
                mb.StartCoroutine(routine, methodName);
            }
            return true;
        }

        static object ConvertArgument(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            try
            {
                return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value;
            }
        }

        internal static void WakeMadeOnRequest(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null) && !mb.isDestroyed)
            {
                Wake(mb);
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken)
            {
                return;
            }
            mb.awoken = true;
            SendMessageTo(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb)
        {
            mb.enableSent = true;
            SendMessageTo(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableSent)
            {
                return;
            }
            mb.enableSent = false;
            SendMessageTo(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (ReferenceEquals(mb, null) || mb.isDestroyed)
                {
                    continue;
                }
                if (nowActive)
                {
                    Wake(mb);
                    if (mb.enabled && go.activeInHierarchy && !mb.enableSent)
                    {
                        Enable(mb);
                    }
                }
                else
                {
                    Disable(mb);
                    // Deactivating an object stops the coroutines of its behaviours.
                    StopCoroutines(mb, x => true);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (ReferenceEquals(mb, null) || mb.isDestroyed || ReferenceEquals(mb.gameObject, null) || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (enabled)
            {
                Wake(mb);
                if (!mb.enableSent)
                {
                    Enable(mb);
                }
            }
            else
            {
                Disable(mb);
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            obj.destroyQueued = true;
            destroyQueue.Add(new PendingDestroy { target = obj, due = Time.time + Math.Max(0f, delay) });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                List<GameObject> tree = new List<GameObject>();
                go.CollectTree(tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (!ReferenceEquals(mb, null))
                        {
                            Disable(mb);
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        DestroyComponent(c);
                    }
                    g.isDestroyed = true;
                    objects.Remove(g);
                }
                Transform parent = go.transform.parentTransform;
                if (!ReferenceEquals(parent, null))
                {
                    parent.children.Remove(go.transform);
                }
                return;
            }
            Component comp = obj as Component;
            if (!ReferenceEquals(comp, null))
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour mb = comp as MonoBehaviour;
                if (!ReferenceEquals(mb, null))
                {
                    Disable(mb);
                }
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.isDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.isDestroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null))
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
                if (mb.awoken)
                {
                    SendMessageTo(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            c.isDestroyed = true;
        }

        // ---- the frame ----

        /// <summary>Runs one frame: Start, FixedUpdate, Update, invokes, coroutines, LateUpdate, end-of-frame coroutines, destruction, level load.</summary>
        public static void RunFrame()
        {
            Time.Advance(FrameStep);
            Input.BeginFrame();

            Action[] queued;
            lock (mainThreadLock)
            {
                queued = mainThreadQueue.ToArray();
                mainThreadQueue.Clear();
            }
            foreach (Action a in queued)
            {
                Call(a);
            }

            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour mb in snapshot)
            {
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    SendMessageTo(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here. Unity runs it on its own fixed
            // timestep, which can be zero or several times in one frame.
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    SendMessageTo(mb, "FixedUpdate");
                }
            }
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    SendMessageTo(mb, "Update");
                }
            }

            RunInvokes();
            RunCoroutines(false);

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    SendMessageTo(mb, "LateUpdate");
                }
            }

            RunCoroutines(true);
            RunDestroyQueue();
            if (pendingLevel != null)
            {
                SwitchLevel();
            }
            Input.EndFrame();
        }

        static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void RunDestroyQueue()
        {
            float now = Time.time;
            foreach (PendingDestroy d in destroyQueue.ToArray())
            {
                if (d.due <= now + 1e-6f)
                {
                    destroyQueue.Remove(d);
                    if (!d.target.isDestroyed)
                    {
                        DestroyNow(d.target);
                    }
                }
            }
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new PendingInvoke { owner = owner, method = method, due = Time.time + Math.Max(0f, delay), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Exists(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            float now = Time.time;
            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.due > now + 1e-6f)
                {
                    continue;
                }
                if (i.owner.isDestroyed)
                {
                    invokes.Remove(i);
                    continue;
                }
                if (i.repeat > 0f)
                {
                    i.due += i.repeat;
                }
                else
                {
                    invokes.Remove(i);
                }
                if (i.owner.gameObject.activeInHierarchy)
                {
                    SendMessageTo(i.owner, i.method);
                }
            }
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine c)
        {
            coroutines.Add(c);
            Step(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner) && match(c))
                {
                    c.done = true;
                    coroutines.Remove(c);
                }
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.waitFor;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (w is WaitForSeconds)
            {
                return Time.time + 1e-6f >= c.resumeTime;
            }
            AsyncOperation op = w as AsyncOperation;
            if (op != null)
            {
                return op.isDone;
            }
            CustomYieldInstruction custom = w as CustomYieldInstruction;
            if (custom != null)
            {
                return !custom.keepWaiting;
            }
            Coroutine child = w as Coroutine;
            if (child != null)
            {
                return child.done;
            }
            return Time.frameCount > c.yieldFrame;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.owner.isDestroyed)
                {
                    continue;
                }
                if (c.yieldFrame == Time.frameCount && !(endOfFrame && c.waitFor is WaitForEndOfFrame))
                {
                    continue;
                }
                if (Ready(c, endOfFrame))
                {
                    Step(c);
                }
            }
        }

        static void Step(Coroutine c)
        {
            while (true)
            {
                if (c.done)
                {
                    return;
                }
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object y = c.routine.Current;
                c.yieldFrame = Time.frameCount;
                c.waitFor = y;
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null)
                {
                    c.resumeTime = Time.time + seconds.seconds;
                    return;
                }
                IEnumerator nested = y as IEnumerator;
                if (nested != null && !(y is CustomYieldInstruction))
                {
                    // A nested IEnumerator runs as a coroutine of its own; this one waits for it.
                    Coroutine child = new Coroutine(c.owner, nested, null);
                    c.waitFor = child;
                    child.waitingParent = c;
                    StartCoroutine(child);
                    return;
                }
                Coroutine waitOn = y as Coroutine;
                if (waitOn != null)
                {
                    if (waitOn.done)
                    {
                        continue;
                    }
                    waitOn.waitingParent = c;
                    return;
                }
                if (y is WaitForEndOfFrame || y == null)
                {
                    return;
                }
                AsyncOperation op = y as AsyncOperation;
                if (op != null)
                {
                    return;
                }
                CustomYieldInstruction custom = y as CustomYieldInstruction;
                if (custom != null)
                {
                    if (!custom.keepWaiting)
                    {
                        // Unity still waits a frame here.
                        c.waitFor = null;
                    }
                    return;
                }
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            Coroutine parent = c.waitingParent;
            if (parent != null && !parent.done && ReferenceEquals(parent.waitFor, c))
            {
                Step(parent);
            }
        }

        // ---- levels ----

        internal static AsyncOperation RequestLevel(string name)
        {
            pendingLevel = name;
            pendingLevelOperation = new AsyncOperation();
            return pendingLevelOperation;
        }

        internal static bool IsLoadingLevel
        {
            get { return pendingLevel != null; }
        }

        static void SwitchLevel()
        {
            string name = pendingLevel;
            AsyncOperation op = pendingLevelOperation;
            pendingLevel = null;
            pendingLevelOperation = null;
            // The old roots are destroyed and the level name is set before the scene table is
            // asked. So an unknown scene still clears the scene and only logs an error. Unity logs
            // the error and keeps the current scene.
            foreach (GameObject root in new List<GameObject>(SceneRoots()))
            {
                if (!root.keepOnLoad)
                {
                    DestroyNow(root);
                }
            }
            Debug.Log("Loading level " + name);
            Application.loadedLevelNameValue = name;
            Time.LevelLoaded();
            bool known = false;
            if (SceneTable != null)
            {
                try
                {
                    known = SceneTable(name);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    known = true;
                }
            }
            if (!known)
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it is not in the scene table");
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isActiveAndEnabled)
                {
                    MethodInfo m = FindMessage(mb.GetType(), "OnLevelWasLoaded", true);
                    if (m != null && m.GetParameters().Length == 1)
                    {
                        SendMessageTo(mb, "OnLevelWasLoaded", Application.loadedLevel);
                    }
                }
            }
            if (op != null)
            {
                op.done = true;
            }
        }

        /// <summary>Loads a level now (the host's first scene).</summary>
        public static void LoadLevelNow(string name)
        {
            RequestLevel(name);
            SwitchLevel();
        }
    }
}
