// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object (plain objects, no native side).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextInstanceId;

        int instanceId = ++nextInstanceId;
        string objectName = string.Empty;
        internal bool isDestroyed;
        internal bool destroyQueued;

        public HideFlags hideFlags;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(o, null) && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        // A destroyed object compares equal to null, as in Unity.
        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.isDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull && bNull)
            {
                return true;
            }
            if (bNull)
            {
                return !IsAlive(a);
            }
            if (aNull)
            {
                return !IsAlive(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public static Object Instantiate(Object original)
        {
            return ObjectCopier.Copy(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCopier.Copy(original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCopier.Copy(original, null, null);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            StandInEngine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            StandInEngine.DestroyNow(obj);
        }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored here, so any live object is destroyed at once;
        /// Unity refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null))
            {
                Component c = target as Component;
                go = ReferenceEquals(c, null) ? null : c.gameObject;
            }
            if (!ReferenceEquals(go, null))
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in StandInEngine.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    result.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        Behaviour b = c as Behaviour;
                        if (ReferenceEquals(b, null) || b.enabled)
                        {
                            result.Add(c);
                        }
                    }
                }
            }
            return result.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            // In this stub a new instance takes the type's name, for example "MyConfig" for a
            // MyConfig instance; Unity leaves the name of a freshly created ScriptableObject
            // empty.
            so.name = type.Name;
            StandInEngine.SendMessageTo(so, "Awake");
            StandInEngine.SendMessageTo(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
