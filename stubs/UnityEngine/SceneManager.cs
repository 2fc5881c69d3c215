// Engine stand-in: SceneManagement. Scenes are not written: the host registers which of the game's components a
// scene starts (Engine.RegisterScene), and loading creates one blank-backed root object a component, named after it;
// or a build step the host gives makes the scene's objects.
// Loads happen at the end of the frame; Single mode first destroys every object not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_Handle;
        internal string m_Name;
        public string name { get { return m_Name; } }
        public bool isLoaded { get { return SceneManager.IsLoaded(m_Handle); } }
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Engine.SceneObjects().Where(g => g.transform.parent == null && g.m_SceneHandle == h).ToArray();
        }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        class Pending { public string Name; public LoadSceneMode Mode; public AsyncOperation Operation; }

        static readonly List<KeyValuePair<string, Type[]>> s_Registry = new List<KeyValuePair<string, Type[]>>();
        static readonly Dictionary<string, Action> s_Builds = new Dictionary<string, Action>();
        static readonly List<Scene> s_Loaded = new List<Scene>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        static int s_NextHandle = 1, s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void Register(string name, Type[] rootComponents, Action build = null)
        {
            s_Registry.RemoveAll(e => e.Key == name);
            s_Registry.Add(new KeyValuePair<string, Type[]>(name, rootComponents));
            s_Builds.Remove(name);
            if (build != null) s_Builds.Add(name, build);
        }

        internal static void ResetState()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = 0;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        /// <summary>Objects made before any scene is loaded belong to an untitled scene, as in a fresh player.</summary>
        internal static int ActiveHandle
        {
            get
            {
                if (s_Active == 0)
                {
                    Scene s = new Scene { m_Handle = s_NextHandle++, m_Name = "" };
                    s_Loaded.Add(s);
                    s_Active = s.m_Handle;
                }
                return s_Active;
            }
        }
        internal static bool IsLoaded(int handle) { return s_Loaded.Any(s => s.m_Handle == handle); }
        internal static Scene SceneByHandle(int handle) { return s_Loaded.FirstOrDefault(s => s.m_Handle == handle); }

        public static int sceneCount { get { return s_Loaded.Count; } }
        public static Scene GetActiveScene() { return SceneByHandle(ActiveHandle); }
        public static Scene GetSceneAt(int index) { return s_Loaded[index]; }
        public static Scene GetSceneByName(string name) { return s_Loaded.FirstOrDefault(s => s.m_Name == name); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            if (name == null || !s_Registry.Any(e => e.Key == name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(new Pending { Name = name, Mode = mode, Operation = op });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!IsLoaded(scene.m_Handle)) return null;
            Unload(scene);
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static void Unload(Scene scene)
        {
            foreach (GameObject root in scene.GetRootGameObjects()) Engine.DestroyNow(root);
            s_Loaded.RemoveAll(s => s.m_Handle == scene.m_Handle);
            if (s_Active == scene.m_Handle) s_Active = s_Loaded.Count > 0 ? s_Loaded[0].m_Handle : 0;
            if (sceneUnloaded != null) sceneUnloaded(scene);
        }

        /// <summary>Called by the frame loop at the end of a frame.</summary>
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                Pending p = s_Pending[0];
                s_Pending.RemoveAt(0);
                if (p.Mode == LoadSceneMode.Single)
                {
                    foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && !g.m_DontDestroyOnLoad).ToList())
                        Engine.DestroyNow(root);
                    foreach (Scene s in s_Loaded.ToList())
                    {
                        s_Loaded.Remove(s);
                        if (sceneUnloaded != null) sceneUnloaded(s);
                    }
                    s_Active = 0;
                }
                int index = s_Registry.FindIndex(e => e.Key == p.Name);
                Scene scene = new Scene { m_Handle = s_NextHandle++, m_Name = p.Name };
                s_Loaded.Add(scene);
                int previous = s_Active;
                if (p.Mode == LoadSceneMode.Single || s_Active == 0) s_Active = scene.m_Handle;
                foreach (GameObject kept in Engine.SceneObjects().Where(g => g.m_DontDestroyOnLoad)) kept.m_SceneHandle = -1;
                // Every root object is made before any wakes, as a scene's objects are all there when Awake runs.
                List<GameObject> roots = new List<GameObject>();
                foreach (Type t in s_Registry[index].Value)
                {
                    GameObject go = Blanks.MakePrefab(t.Name);
                    go.m_SceneHandle = scene.m_Handle;
                    roots.Add(go);
                }
                for (int i = 0; i < roots.Count; i++) roots[i].AddComponent(s_Registry[index].Value[i]);
                int active = s_Active;
                s_Active = scene.m_Handle;
                foreach (GameObject go in roots) Engine.Register(go);
                Action build;
                if (s_Builds.TryGetValue(p.Name, out build)) build();
                s_Active = active;
                p.Operation.Complete();
                if (sceneLoaded != null) sceneLoaded(scene, p.Mode);
            }
        }
    }
}
