// Engine stand-in only (no such class in Unity): the player loop that Unity runs. A host or a test calls
// Engine.Frame() / Engine.Run(n) to advance frames with a fixed step; Engine.Reset() starts afresh.
// Frame order: Start, fixed step, Update, coroutines (null, WaitForSeconds, ...), LateUpdate,
// end of frame (WaitForEndOfFrame), pending Destroy, pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The fixed length of one frame, in unscaled seconds.</summary>
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();
        static int s_Stamp;

        static Engine() { UniRx.Scheduler.DefaultSchedulers.TimeBasedOperations = new FrameClockScheduler(); }

        [ThreadStatic] static GameObject s_ConstructingFor;
        internal static GameObject ConstructingFor { get { return s_ConstructingFor; } }

        enum Phase { Fixed, Update, EndOfFrame }

        /// <summary>Advances one frame. While an HTTP request is on its way, the frame lasts up to a frame's worth of real
        /// time (as Unity's frames keep wall-clock pace), so the answer arrives within a like number of frames.</summary>
        public static void Frame()
        {
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            while (HostMap.inFlight > 0 && waited.Elapsed.TotalSeconds < FrameTime) System.Threading.Thread.Sleep(1);
            Time.Advance(FrameTime);
            Input.NextFrame();
            RunStarts();
            // Resumes WaitForFixedUpdate coroutines before FixedUpdate; Unity resumes them after
            // FixedUpdate and the physics step.
            RunCoroutines(Phase.Fixed);
            // FixedUpdate runs exactly once per frame and reads Time.deltaTime as the frame step;
            // Unity runs it zero or more times per frame on Time.fixedDeltaTime and returns that
            // value from deltaTime inside it.
            CallAll("FixedUpdate");
            CallAll("Update");
            RunCoroutines(Phase.Update);
            CallAll("LateUpdate");
            RunCoroutines(Phase.EndOfFrame);
            // Destroys queued during the frame take effect only here, after the WaitForEndOfFrame
            // coroutines, so those coroutines still find the objects; Unity finishes such destroys
            // before rendering, ahead of end-of-frame coroutines.
            ProcessDestroys();
            SceneManager.ProcessPending();
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        /// <summary>Runs frames until the condition holds (true) or maxFrames have passed (false).</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Destroys every object, stops every coroutine and sets time, input and static events back, as a
        /// fresh start of the player would.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.Where(g => g.m_Transform.m_Parent == null).ToList()) DestroyNow(go);
            s_Objects.Clear();
            s_PendingStart.Clear();
            foreach (Coroutine c in s_Coroutines.ToList()) StopCoroutine(c);
            s_DestroyQueue.Clear();
            Time.ResetClock();
            Input.Clear();
            Application.ResetEvents();
            SceneManager.ResetState();
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }

        /// <summary>Registers a scene the host may load: its root objects, one a component, named after it.</summary>
        public static void RegisterScene(string name, params Type[] rootComponents) { SceneManager.Register(name, rootComponents); }

        /// <summary>Registers a scene whose objects a build step makes, run when it loads, with that scene active.</summary>
        public static void RegisterScene(string name, Action build) { SceneManager.Register(name, new Type[0], build); }

        internal static Component Construct(Type type, GameObject owner)
        {
            GameObject previous = s_ConstructingFor;
            s_ConstructingFor = owner;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = owner;
                return c;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            finally { s_ConstructingFor = previous; }
        }

        internal static IEnumerable<GameObject> SceneObjects() { return s_Objects.Where(g => !g.m_Destroyed).ToList(); }

        /// <summary>Brings an object and its children into the scene, then wakes them if active.</summary>
        internal static void Register(GameObject root)
        {
            Transform top = root.transform.root;
            int scene = top != root.transform ? top.gameObject.m_SceneHandle : SceneManager.ActiveHandle;
            foreach (GameObject g in root.SelfAndDescendants())
            {
                g.m_IsAsset = false;
                g.m_SceneHandle = scene;
                if (!s_Objects.Contains(g)) s_Objects.Add(g);
            }
            RefreshLive(root);
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject g in SceneObjects())
            {
                if (!g.m_Live) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.m_Components.ToList())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Applies a change of active state (or parent) to an object and its children: Awake and OnEnable for
        /// what became live, OnDisable (and the end of its coroutines) for what stopped being live.</summary>
        internal static void RefreshLive(GameObject root)
        {
            foreach (GameObject g in root.SelfAndDescendants().ToList())
            {
                bool live = !g.m_IsAsset && !g.m_Destroyed && g.activeInHierarchy;
                if (live == g.m_Live) continue;
                g.m_Live = live;
                foreach (Component c in g.m_Components.ToList()) RefreshComponent(c);
            }
        }

        internal static void RefreshComponent(Component c)
        {
            GameObject g = c.m_GameObject;
            bool live = g.m_Live && !c.m_Destroyed;
            if (live && !c.m_Awoken && !(c is Transform))
            {
                c.m_Awoken = true;
                Call(c, "Awake");
                if (c.m_Destroyed) return;
                live = g.m_Live;
            }
            Behaviour b = c as Behaviour;
            if (b == null) return;
            bool want = live && b.m_Enabled;
            if (want && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                Call(b, "OnEnable");
                MonoBehaviour mb = b as MonoBehaviour;
                if (mb != null && !mb.m_Started && !s_PendingStart.Contains(mb)) s_PendingStart.Add(mb);
            }
            else if (!want && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Call(b, "OnDisable");
            }
            if (!g.m_Live && b is MonoBehaviour)
                foreach (Coroutine co in ((MonoBehaviour)b).m_Coroutines.ToList()) StopCoroutine(co);
        }

        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                List<MonoBehaviour> batch = s_PendingStart.ToList();
                s_PendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (GameObject g in s_Objects.ToList())
            {
                if (!g.m_Live || g.m_Destroyed) continue;
                foreach (Component c in g.m_Components.ToList())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || !mb.m_Started || !mb.isActiveAndEnabled) continue;
                    Call(mb, message);
                }
            }
        }

        /// <summary>Finds a message method by name in the type or its bases, whatever its access; with a value, a
        /// one-parameter form is preferred.</summary>
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + (value != null);
            MethodInfo found;
            if (s_Messages.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
                found = candidates.FirstOrDefault(m => m.GetParameters().Length == (value != null ? 1 : 0)
                            && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                        ?? candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
            }
            s_Messages[key] = found;
            return found;
        }

        static void Call(Component c, string message)
        {
            MethodInfo m = FindMessage(c.GetType(), message, null);
            if (m != null) Invoke(c, m, null);
        }

        internal static void Invoke(Component target, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(target, args);
                IEnumerator routine = result as IEnumerator;
                MonoBehaviour mb = target as MonoBehaviour;
                // Any message that returns an IEnumerator, Update included, is started as a
                // coroutine; Unity does this only for messages allowed to be coroutines, such as
                // Start.
                if (routine != null && mb != null && mb.m_GameObject.m_Live) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // --- coroutines ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            owner.m_Coroutines.Add(c);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
            if (c.m_Owner != null) c.m_Owner.m_Coroutines.Remove(c);
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(c);
                    return;
                }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { StopCoroutine(c); return; }
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_Stamp = s_Stamp;
                c.m_Frame = Time.frameCount;
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null) c.m_WakeTime = Time.time + seconds.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, Phase phase, int stamp)
        {
            if (c.m_Stamp >= stamp) return false;
            object y = c.m_Wait;
            if (y is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (y is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (phase != Phase.Update) return false;
            if (y is WaitForSeconds) return Time.frameCount > c.m_Frame && Time.time >= c.m_WakeTime;
            if (y is Coroutine) return ((Coroutine)y).m_Done;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            return Time.frameCount > c.m_Frame;
        }

        static void RunCoroutines(Phase phase)
        {
            int stamp = ++s_Stamp;
            foreach (Coroutine c in s_Coroutines.ToList())
                if (!c.m_Done && Ready(c, phase, stamp)) Step(c);
        }

        // --- Destroy ---

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, float> entry in s_DestroyQueue.ToList())
            {
                if (entry.Value > Time.time) continue;
                s_DestroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (comp is Transform) go = comp.gameObject;
            if (go != null)
            {
                List<GameObject> all = go.SelfAndDescendants().ToList();
                foreach (GameObject g in all)
                {
                    if (!g.m_Live) continue;
                    g.m_Live = false;
                    foreach (Component c in g.m_Components.ToList()) RefreshComponent(c);
                }
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToList())
                        if (c.m_Awoken && !(c is Transform)) Call(c, "OnDestroy");
                go.transform.Detach();
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components) Kill(c);
                    g.m_Destroyed = true;
                    s_Objects.Remove(g);
                }
                return;
            }
            if (comp != null)
            {
                comp.m_Destroyed = true;
                RefreshComponent(comp);
                if (comp.m_Awoken) Call(comp, "OnDestroy");
                if (comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
                Kill(comp);
                return;
            }
            obj.m_Destroyed = true;
        }

        static void Kill(Component c)
        {
            c.m_Destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            foreach (Coroutine co in mb.m_Coroutines.ToList()) StopCoroutine(co);
            s_PendingStart.Remove(mb);
        }
    }
}
