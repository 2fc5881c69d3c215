// Stand-in for the AssetBundleManager scripts (namespace AssetBundles): bundles are read with the engine stand-in's
// UnityEngine.AssetBundle from Application.persistentDataPath + the source directory (the game gives
// "/AssetBundles/<platform>"), and a level in a loaded bundle is loaded through SceneManager. There is no dependency
// manifest: Initialize only makes the manager object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public static class Utility
    {
        /// <summary>The platform's bundle folder name: "android", "ios", "mac" or "pc".</summary>
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: return "android";
                case RuntimePlatform.IPhonePlayer: return "ios";
                case RuntimePlatform.OSXPlayer: case RuntimePlatform.OSXEditor: return "mac";
                default: return "pc";
            }
        }
    }

    public abstract class AssetBundleLoadOperation
    {
        public abstract bool IsDone();
    }

    /// <summary>Done once the manager exists.</summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public override bool IsDone() { return true; }
    }

    /// <summary>Done when the level's scene has loaded.</summary>
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        readonly AsyncOperation m_Request;
        internal AssetBundleLoadLevelOperation(AsyncOperation request) { m_Request = request; }
        public override bool IsDone() { return m_Request.isDone; }
    }

    /// <summary>Lives on the object named "AssetBundleManager" that Initialize makes (kept across scene loads);
    /// destroying it unloads every bundle.</summary>
    public class AssetBundleManager : MonoBehaviour
    {
        static string s_BaseDirectory = "";
        static readonly Dictionary<string, AssetBundle> s_Loaded = new Dictionary<string, AssetBundle>();

        /// <summary>Bundles are read from persistentDataPath + relativePath.</summary>
        public static void SetSourceAssetBundleDirectory(string relativePath) { s_BaseDirectory = relativePath; }

        public static AssetBundleLoadManifestOperation Initialize()
        {
            if (FindObjectOfType<AssetBundleManager>() == null)
            {
                GameObject go = new GameObject("AssetBundleManager", typeof(AssetBundleManager));
                DontDestroyOnLoad(go);
            }
            return new AssetBundleLoadManifestOperation();
        }

        /// <summary>Loads the bundle (once) and then the level from it; throws when either cannot be loaded.</summary>
        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            if (!s_Loaded.ContainsKey(assetBundleName))
            {
                string path = Application.persistentDataPath + s_BaseDirectory + "/" + assetBundleName;
                AssetBundle bundle = AssetBundle.LoadFromFile(path);
                if (bundle == null) throw new Exception("Failed to load asset bundle " + assetBundleName + " from " + path);
                s_Loaded[assetBundleName] = bundle;
            }
            AsyncOperation request = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            if (request == null) throw new Exception("Failed to load level " + levelName + " from asset bundle " + assetBundleName);
            return new AssetBundleLoadLevelOperation(request);
        }

        public static void UnloadAssetBundle(string assetBundleName)
        {
            AssetBundle bundle;
            if (!s_Loaded.TryGetValue(assetBundleName, out bundle)) return;
            bundle.Unload(false);
            s_Loaded.Remove(assetBundleName);
        }

        void OnDestroy()
        {
            foreach (AssetBundle bundle in s_Loaded.Values) bundle.Unload(false);
            s_Loaded.Clear();
        }
    }
}
