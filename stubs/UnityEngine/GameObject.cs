// Engine stand-in: UnityEngine.GameObject: components, hierarchy through its Transform, active state, free-form
// tags, lookups (Find, FindGameObjectsWithTag, GetComponent*), SendMessage. Objects of a blank prefab, of a prefab
// descriptor and a scene's root objects are "blank-backed": GetComponent of a missing concrete component adds it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_BlankBacked;
        internal int m_BlankDepth;
        internal bool m_DontDestroyOnLoad;
        internal int m_SceneHandle;
        internal bool m_Live;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { Engine.Register(this); }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) if (t == typeof(RectTransform)) UseRectTransform();
            Engine.Register(this);
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        /// <summary>An object outside the scene (a prefab asset, or a clone not yet registered).</summary>
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = (Transform)CreateComponent(typeof(Transform));
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy); }
        }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.RefreshLive(this);
        }
        /// <summary>
        /// Any string is accepted as a tag here, and null becomes "Untagged"; Unity throws a
        /// UnityException for a tag that is not defined in the tag manager.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is kept in this stub; Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        internal Component CreateComponent(Type type)
        {
            Component c = Engine.Construct(type, this);
            m_Components.Add(c);
            return c;
        }

        /// <summary>Makes this object's Transform a RectTransform (as adding a UI component does in Unity).</summary>
        internal void UseRectTransform()
        {
            if (m_Transform is RectTransform) return;
            Transform old = m_Transform;
            RectTransform rt = (RectTransform)Engine.Construct(typeof(RectTransform), this);
            old.CopyTo(rt);
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children) child.m_Parent = rt;
            old.m_Children.Clear();
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform)) { UseRectTransform(); return m_Transform; }
                return null;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                Component existing = m_Components.FirstOrDefault(c => c.GetType() == componentType);
                if (existing != null) return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(componentType)) UseRectTransform();
            Component added = CreateComponent(componentType);
            if (m_BlankBacked) Blanks.FillFields(added, m_BlankDepth);
            if (m_Live) Engine.RefreshComponent(added);
            return added;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        static bool Matches(Component c, Type type) { return !c.m_Destroyed && type.IsInstanceOfType(c); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (Matches(c, type)) return c;
            if (m_BlankBacked && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
                && !m_Destroyed && !typeof(Transform).IsAssignableFrom(type))
                return AddComponent(type);
            if (m_BlankBacked && type == typeof(RectTransform)) { UseRectTransform(); return m_Transform; }
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component[] GetComponents(Type type) { return m_Components.Where(c => Matches(c, type)).ToArray(); }
        public T[] GetComponents<T>() { return m_Components.Where(c => Matches(c, typeof(T))).Cast<T>().ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToList())
                foreach (GameObject g in child.gameObject.SelfAndDescendants()) yield return g;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault() ?? BlankComponent(type);
        }
        /// <summary>On a blank-backed object a component looked for in its children or parents and found nowhere
        /// is added to the object itself, as the unwritten prefab or scene would have had it.</summary>
        Component BlankComponent(Type type)
        {
            return m_BlankBacked && !type.IsInterface && !type.IsAbstract && typeof(Component).IsAssignableFrom(type) ? GetComponent(type) : null;
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new Component[0];
            return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.m_Components.Where(c => Matches(c, type))).ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault() ?? BlankComponent(type); }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.m_Components.Where(c => Matches(c, type)));
            return found.ToArray();
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent(typeof(T), false).Cast<T>().ToArray(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

        /// <summary>Finds an active object by name, or by a path such as "GameWorld/GemBoard".</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (rooted && go.m_Transform.m_Parent != null) continue;
                if (parts.Length == 1) return go;
                Transform t = go.m_Transform.FindExisting(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that no object carries, defined or not, gives an empty array in this stub;
            // Unity throws a UnityException when the tag is not defined.
            return Engine.SceneObjects().Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(new[] { this }, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static bool Deliver(GameObject[] targets, string methodName, object value)
        {
            bool received = false;
            foreach (GameObject go in targets)
                foreach (Component c in go.m_Components.ToList())
                {
                    if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                    MethodInfo m = Engine.FindMessage(c.GetType(), methodName, value);
                    if (m == null) continue;
                    received = true;
                    Engine.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
                }
            return received;
        }
    }
}
