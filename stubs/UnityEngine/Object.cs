// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with Unity's null
// rules (a destroyed object equals null), Destroy, DontDestroyOnLoad, Instantiate and the object
// searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Gives engine objects Unity's null rules, where a destroyed object counts as null in ==, bool
    /// and Equals, and hands Destroy to Engine. Instantiate copies a hierarchy by creating fresh
    /// component instances and copying their serialisable fields through reflection. References
    /// into the copied tree are pointed at the copies before the copies are woken.
    /// </summary>
    public class Object
    {
        static long lastSerial;
        internal readonly long serial = ++lastSerial;
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.owner, null) ? c.owner.name : objectName; }
            set
            {
                if (this is Component c && !ReferenceEquals(c.owner, null)) c.owner.name = value;
                else objectName = value;
            }
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // Takes effect at the end of the frame: a GameObject goes with its children, and every
        // component that was woken gets OnDestroy.
        public static void Destroy(Object obj)
        {
            Engine.RequestDestroy(obj);
        }

        // Marks a root object so that loading a scene keeps it.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.owner;
            if (ReferenceEquals(go, null)) return;
            if (!ReferenceEquals(go.transform.parentTransform, null))
            {
                Debug.Error("DontDestroyOnLoad only works for root GameObjects: " + go.name);
                return;
            }
            go.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Instantiate(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Instantiate(original, position, rotation);
        }

        // Components on active objects only; the first in creation order.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in FindObjectsOfType(typeof(T))) return (T)o;
            return null;
        }

        // Components of the type on active objects, in creation order (the host uses the last).
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                // Only components are collected, so a search for GameObject gives an empty array
                // here, and FindObjectOfType<GameObject> gives null, unlike Unity, which returns
                // the active GameObjects.
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    // Instantiate: copies a hierarchy, makes a new instance of each component and copies its
    // serialised fields; references into the original hierarchy are pointed at the copies.
    static class Cloner
    {
        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.owner;
            // Other engine objects, such as a Sprite, throw here, unlike Unity, which can
            // instantiate them.
            if (ReferenceEquals(source, null)) throw new NotSupportedException("Only GameObjects and components can be instantiated.");

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var created = new List<GameObject>();
            GameObject root = Copy(source, null, map, pairs, created);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = position ?? source.transform.position;
            root.transform.localRotation = rotation ?? source.transform.rotation;
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
            Engine.Wake(created);
            return (T)map[original];
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map,
            List<KeyValuePair<Component, Component>> pairs, List<GameObject> created)
        {
            var dst = new GameObject(src.name);
            dst.tag = src.tag;
            dst.active = src.active;
            map[src] = dst;
            map[src.transform] = dst.transform;
            created.Add(dst);
            Transform s = src.transform, d = dst.transform;
            d.localPosition = s.localPosition;
            d.localRotation = s.localRotation;
            d.localScale = s.localScale;
            if (!ReferenceEquals(parent, null)) d.AttachTo(parent);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in s.children) Copy(child.gameObject, d, map, pairs, created);
            return dst;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializable(f.FieldType, true)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
                }
            }
        }

        static bool IsSimple(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3)
                || t == typeof(Quaternion) || t == typeof(Color) || t == typeof(Bounds);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsSerializable(Type t, bool containerAllowed)
        {
            if (IsSimple(t) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsSZArray) return containerAllowed && IsSerializable(t.GetElementType(), false);
            if (IsList(t)) return containerAllowed && IsSerializable(t.GetGenericArguments()[0], false);
            return !t.IsGenericType && !t.IsAbstract && !t.IsArray && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object value, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
                return value is Object o && map.TryGetValue(o, out Object copy) ? copy : value;
            if (t == typeof(string)) return value ?? "";
            if (IsSimple(t)) return value;
            if (t.IsSZArray)
            {
                Type e = t.GetElementType();
                var source = (Array)value;
                Array array = Array.CreateInstance(e, source == null ? 0 : source.Length);
                for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(source.GetValue(i), e, map, depth), i);
                return array;
            }
            if (IsList(t))
            {
                Type e = t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(t);
                if (value != null)
                    foreach (object item in (IList)value) list.Add(CopyValue(item, e, map, depth));
                return list;
            }
            if (depth >= 10) return t.IsValueType ? value : null;
            object result = t.IsValueType ? value : Activator.CreateInstance(t, true);
            if (value != null) CopyFields(value, result, t, map, depth + 1);
            return result;
        }
    }
}
