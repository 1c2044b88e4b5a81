// Stand-in for the Unity engine: GameObject, Component and Behaviour (plain object model, run by StandInEngine).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool keepOnLoad;
        // An asset (a loaded prefab) is not part of the scene: nothing in it runs, Find does not see it.
        internal bool isAsset;
        // A placeholder stands for an unwritten scene/prefab file and makes on request what the file would hold.
        internal bool isPlaceholder;
        Transform ownTransform;

        /// <summary>
        /// Any string is taken as a tag in this stub, and CompareTag only compares text, unlike
        /// Unity, which rejects and logs an error for a tag missing from the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is stored as the layer in this stub, unlike Unity, which logs an error for a
        /// value outside 0 to 31 and keeps the old layer.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        // Names of objects made by code (new GameObject, Instantiate): Find of such a name with no match gives null, as in Unity.
        internal static readonly HashSet<string> CodeMadeNames = new HashSet<string>();

        public GameObject(string name) : this(name, false)
        {
            lock (CodeMadeNames)
            {
                CodeMadeNames.Add(name ?? string.Empty);
            }
        }

        static HashSet<string> behaviourClassNames;

        // An object named after one of the game's behaviour classes (a popup, a widget) is made by the code
        // from that class's prefab: Find of such a name with no match gives null, as in Unity.
        static bool IsBehaviourClassName(string name)
        {
            if (behaviourClassNames == null)
            {
                behaviourClassNames = new HashSet<string>(typeof(GameObject).Assembly.GetTypes()
                    .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && t.Namespace != "UnityEngine")
                    .Select(t => t.Name));
            }
            return behaviourClassNames.Contains(name);
        }

        GameObject(string name, bool placeholder)
        {
            this.name = name;
            ownTransform = new Transform(this);
            components.Add(ownTransform);
            StandInEngine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        // An object made by the engine for a missing asset, scene object or child.
        internal static GameObject MakePlaceholder(string name, Transform parent, bool asAsset)
        {
            GameObject go = new GameObject(name, true);
            go.isPlaceholder = true;
            go.isAsset = asAsset;
            if (!ReferenceEquals(parent, null))
            {
                go.layer = parent.gameObject.layer;
                go.transform.SetParent(parent, false);
            }
            StandInEngine.NotifyPlaceholder(go);
            return go;
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeFlag)
                {
                    return false;
                }
                Transform p = ownTransform.parentTransform;
                if (ReferenceEquals(p, null))
                {
                    return !isAsset;
                }
                return p.gameObject.activeInHierarchy;
            }
        }

        // True where this object or an object above it stands for an unwritten file.
        internal bool InPlaceholder
        {
            get
            {
                for (Transform t = ownTransform; !ReferenceEquals(t, null); t = t.parentTransform)
                {
                    if (t.gameObject.isPlaceholder)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool InAsset
        {
            get { return ownTransform.root.gameObject.isAsset; }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || isDestroyed)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            CollectTree(tree);
            bool[] before = new bool[tree.Count];
            for (int i = 0; i < tree.Count; i++)
            {
                before[i] = tree[i].activeInHierarchy;
            }
            activeFlag = value;
            for (int i = 0; i < tree.Count; i++)
            {
                bool now = tree[i].activeInHierarchy;
                if (now != before[i])
                {
                    StandInEngine.ActiveChanged(tree[i], now);
                }
            }
        }

        internal void CollectTree(List<GameObject> into)
        {
            into.Add(this);
            foreach (Transform child in ownTransform.children.ToArray())
            {
                child.gameObject.CollectTree(into);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return StandInEngine.AddComponent(this, componentType);
        }

        static bool CanMake(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
                && type != typeof(Transform) && !type.ContainsGenericParameters;
        }

        internal Component FindOwn(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        // GetComponent of a missing concrete component on a placeholder adds it, as the asset would have held it.
        internal Component FindOrMake(Type type)
        {
            Component c = FindOwn(type);
            if (ReferenceEquals(c, null) && InPlaceholder && CanMake(type))
            {
                c = MakeOnRequest(type);
            }
            return c;
        }

        // A component made on request stands for one the asset held, which woke when the asset was made: it wakes even on an inactive object.
        Component MakeOnRequest(Type type)
        {
            Component c = AddComponent(type);
            StandInEngine.WakeMadeOnRequest(c);
            return c;
        }

        public T GetComponent<T>()
        {
            object c = FindOrMake(typeof(T));
            return c == null ? default(T) : (T)c;
        }

        public Component GetComponent(Type type)
        {
            return FindOrMake(type);
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && c.GetType().Name == type)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in components)
            {
                if (!c.isDestroyed && c is T)
                {
                    result.Add((T)(object)c);
                }
            }
            return result.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)c;
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component found = SearchChildren(type, includeInactive);
            if (ReferenceEquals(found, null) && InPlaceholder && CanMake(type))
            {
                found = MakeOnRequest(type);
            }
            return found;
        }

        Component SearchChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !InAsset)
            {
                return null;
            }
            Component own = FindOwn(type);
            if (!ReferenceEquals(own, null))
            {
                return own;
            }
            foreach (Transform child in ownTransform.children)
            {
                if (!includeInactive && !child.gameObject.activeFlag)
                {
                    continue;
                }
                Component c = child.gameObject.SearchChildren(type, includeInactive);
                if (!ReferenceEquals(c, null))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(typeof(T), includeInactive, true, delegate(Component c) { result.Add((T)(object)c); });
            return result.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(type, includeInactive, true, result.Add);
            return result.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, bool first, Action<Component> add)
        {
            if (!includeInactive && !activeFlag && !first)
            {
                return;
            }
            if (!includeInactive && first && !activeInHierarchy && !InAsset)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    add(c);
                }
            }
            foreach (Transform child in ownTransform.children)
            {
                child.gameObject.CollectInChildren(type, includeInactive, false, add);
            }
        }

        public T GetComponentInParent<T>()
        {
            object c = GetComponentInParent(typeof(T));
            return c == null ? default(T) : (T)c;
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = ownTransform; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                Component c = t.gameObject.FindOwn(type);
                if (!ReferenceEquals(c, null))
                {
                    return c;
                }
            }
            if (InPlaceholder && CanMake(type))
            {
                return MakeOnRequest(type);
            }
            return null;
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            for (Transform t = ownTransform; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                if (!includeInactive && !t.gameObject.activeFlag)
                {
                    continue;
                }
                foreach (Component c in t.gameObject.components)
                {
                    if (!c.isDestroyed && c is T)
                    {
                        result.Add((T)(object)c);
                    }
                }
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour && !c.isDestroyed)
                {
                    received |= StandInEngine.SendMessageTo(c, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object value)
        {
            BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// The options argument is ignored in this stub: each active object in the tree is sent the
        /// message with DontRequireReceiver, so no error is logged when nothing receives it, unlike
        /// Unity with RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree)
            {
                if (go.activeInHierarchy)
                {
                    go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string path = name.TrimStart('/');
            string[] parts = path.Split('/');
            foreach (GameObject go in StandInEngine.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (parts.Length == 1 ? go.name == path : go.transform.PathEndsWith(parts, name.StartsWith("/")))
                {
                    return go;
                }
            }
            // Past this check, a name with no active match gives a new placeholder object here,
            // where Unity gives null. For a path such as "A/B", the root is named "A" and the rest
            // of the path is walked from it with Transform.Find.
            lock (CodeMadeNames)
            {
                if (CodeMadeNames.Contains(parts[0]) || IsBehaviourClassName(parts[0]))
                {
                    return null;
                }
            }
            // The scene file that would have held it is not written: a placeholder root stands for it.
            GameObject root = MakePlaceholder(parts[0], null, false);
            Transform made = root.transform;
            for (int i = 1; i < parts.Length; i++)
            {
                made = made.Find(parts[i]);
            }
            return made.gameObject;
        }

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        /// <summary>
        /// An undefined tag just gives an empty array in this stub, unlike Unity, which throws for
        /// a tag that is not defined; FindWithTag and FindGameObjectWithTag take the first entry or
        /// null.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in StandInEngine.SceneObjects())
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Rigidbody2D rigidbody2D
        {
            get { return GetComponent<Rigidbody2D>(); }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Collider2D collider2D
        {
            get { return GetComponent<Collider2D>(); }
        }

        public ParticleSystem particleSystem
        {
            get { return GetComponent<ParticleSystem>(); }
        }

        public AudioSource audio
        {
            get { return GetComponent<AudioSource>(); }
        }
    }

    public partial class Component : Object
    {
        GameObject owner;

        protected Component()
        {
            owner = StandInEngine.componentOwner;
        }

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(owner, null) ? null : owner.transform; }
        }

        public override string name
        {
            get { return ReferenceEquals(owner, null) ? base.name : owner.name; }
            set
            {
                if (ReferenceEquals(owner, null))
                {
                    base.name = value;
                }
                else
                {
                    owner.name = value;
                }
            }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return owner.tag == tag;
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return owner.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return owner.GetComponentInChildren(type);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return owner.GetComponentsInChildren(type);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return owner.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }

        public Component GetComponentInParent(Type type)
        {
            return owner.GetComponentInParent(type);
        }

        public T[] GetComponentsInParent<T>()
        {
            return owner.GetComponentsInParent<T>();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return owner.GetComponentsInParent<T>(includeInactive);
        }

        public void SendMessage(string methodName)
        {
            owner.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            owner.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            owner.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName)
        {
            owner.BroadcastMessage(methodName);
        }

        public void BroadcastMessage(string methodName, object value)
        {
            owner.BroadcastMessage(methodName, value);
        }

        public Renderer renderer
        {
            get { return owner.renderer; }
        }

        public Rigidbody2D rigidbody2D
        {
            get { return owner.rigidbody2D; }
        }

        public Rigidbody rigidbody
        {
            get { return owner.rigidbody; }
        }

        public Animation animation
        {
            get { return owner.animation; }
        }

        public Camera camera
        {
            get { return owner.camera; }
        }

        public Collider collider
        {
            get { return owner.collider; }
        }

        public Collider2D collider2D
        {
            get { return owner.collider2D; }
        }

        public ParticleSystem particleSystem
        {
            get { return owner.particleSystem; }
        }

        public AudioSource audio
        {
            get { return owner.audio; }
        }
    }

    public partial class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                StandInEngine.EnabledChanged(this, value);
            }
        }

        internal void SetEnabledSilently(bool value)
        {
            enabledFlag = value;
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && !isDestroyed && !ReferenceEquals(gameObject, null) && gameObject.activeInHierarchy; }
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
