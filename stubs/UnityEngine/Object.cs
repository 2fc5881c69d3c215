// Engine stand-in: UnityEngine.Object. A destroyed object compares equal to null; Destroy takes effect at the end
// of the frame; Instantiate deep-clones a hierarchy, copying serialized fields and remapping references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID;
        int m_InstanceID = --s_NextInstanceID;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }
        public override int GetHashCode() { return m_InstanceID; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }
        [Obsolete("use Destroy")] public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        [Obsolete("use Destroy")] public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// This stub ignores allowDestroyingAssets and passes every live object to
        /// Engine.DestroyNow, while Unity refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        /// <summary>Overridden by assets that know how to copy themselves (GameObject and Component clone a hierarchy).</summary>
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = --s_NextInstanceID;
            return copy;
        }

        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (go == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            Dictionary<Object, Object> map;
            GameObject clone = Cloner.CloneHierarchy(go, out map);
            if (parent != null) clone.transform.SetParent(parent, instantiateInWorldSpace);
            Engine.Register(clone);
            return original is GameObject ? clone : map[original];
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return Engine.FindObjects(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
        /// <summary>The array's element type is the requested type, so callers may cast it (as Unity's is).</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = Engine.FindObjects(type).ToList();
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }
    }

    /// <summary>Deep copy of a hierarchy as Unity's Instantiate does it: serialized fields copied, references inside
    /// the copied hierarchy pointed at their copies.</summary>
    static class Cloner
    {
        public static GameObject CloneHierarchy(GameObject source, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            GameObject root = CreateObjects(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                Component from = pair.Key as Component;
                if (from == null || from is Transform) continue;
                CopyFields(from, pair.Value, from.GetType(), map);
            }
            return root;
        }

        static GameObject CreateObjects(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_BlankBacked = source.m_BlankBacked;
            map[source] = copy;
            if (source.transform is RectTransform) copy.UseRectTransform();
            source.transform.CopyTo(copy.transform);
            map[source.transform] = copy.transform;
            if (parent != null) copy.transform.AttachTo(parent);
            foreach (Component c in source.m_Components.ToList())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = copy.CreateComponent(c.GetType());
                if (c is Behaviour) ((Behaviour)cc).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children.ToList())
                CreateObjects(child.gameObject, copy.transform, map);
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), true)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(type))
                f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
            if (depth > 7) return null;
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CloneValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (value is IList && t.IsGenericType)
            {
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) dst.Add(CloneValue(item, map, depth + 1));
                return dst;
            }
            object copy = Activator.CreateInstance(t, true);
            CopyFields(value, copy, t, map);
            return copy;
        }
    }

    sealed class ReferenceComparer : IEqualityComparer<Object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();
        public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
    }
}
