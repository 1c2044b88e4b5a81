// Stand-in for the Unity engine's Object.Instantiate: copies an object, its children and components with
// their serialized field values (public or [SerializeField], not delegates); references into the copied tree
// point at the copies, lists and arrays are new containers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextInstanceId;
            copy.isDestroyed = false;
            copy.destroyQueued = false;
            return copy;
        }
    }

    internal static class ObjectCopier
    {
        static readonly HashSet<Type> engineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject)
        };

        internal static Object Copy(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (ReferenceEquals(go, null) && ReferenceEquals(comp, null))
            {
                // Only a memberwise copy is made for objects that are neither a GameObject nor a
                // Component, so list, array and other reference fields are shared with the
                // original; for example, a copied Material shares its property table, and SetFloat
                // on one is seen on both. Unity gives the copy its own serialized data.
                Object copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = go ?? comp.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceComparer.Instance);
            List<MonoBehaviour> made = new List<MonoBehaviour>();
            GameObject root = CopyTree(source, null, map, made);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = position ?? source.transform.position;
            root.transform.localRotation = rotation ?? source.transform.rotation;
            root.transform.localScale = source.transform.localScale;
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                Component from = pair.Key as Component;
                if (!ReferenceEquals(from, null) && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            StandInEngine.Wake(made, root);
            return ReferenceEquals(go, null) ? (Object)map[comp] : root;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map, List<MonoBehaviour> made)
        {
            GameObject copy = new GameObject(source.name);
            copy.isPlaceholder = source.isPlaceholder;
            copy.activeFlag = source.activeFlag;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (!ReferenceEquals(parent, null))
            {
                copy.transform.SetParent(parent, false);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed)
                {
                    continue;
                }
                Component n = StandInEngine.CreateComponent(copy, c.GetType());
                if (ReferenceEquals(n, null))
                {
                    continue;
                }
                Behaviour b = c as Behaviour;
                if (!ReferenceEquals(b, null))
                {
                    ((Behaviour)n).SetEnabledSilently(b.enabled);
                }
                map[c] = n;
                MonoBehaviour mb = n as MonoBehaviour;
                if (!ReferenceEquals(mb, null))
                {
                    made.Add(mb);
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, map, made);
            }
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f))
                    {
                        continue;
                    }
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                return false;
            }
            if (f.IsDefined(typeof(NonSerializedAttribute), true))
            {
                return false;
            }
            // Fields of the engine's own stand-in components (Renderer colour, sprite ...) are all kept.
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.DeclaringType.Namespace == "UnityEngine";
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            object mapped;
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            // Other reference values, such as a serializable class, a dictionary or an array of
            // rank above one, are shared between the original and the copy, not duplicated. Unity
            // copies a serializable class field by value, so changing the copy's instance does not
            // touch the original.
            return value;
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object a, object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
            }
        }
    }
}
