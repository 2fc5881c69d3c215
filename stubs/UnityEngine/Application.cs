// Engine stand-in: Application (paths, platform, log event), Debug (stdout + logMessageReceived), Time (fixed frame
// step), PlayerPrefs (one JSON file in persistentDataPath), SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_DataPath, s_PersistentDataPath;

        /// <summary>The repo's Assets folder: found from the working directory (or the program's folder) upward,
        /// unless the host or a test sets it (Engine stand-in setting).</summary>
        public static string dataPath
        {
            get { return s_DataPath ?? (s_DataPath = FindAssets()); }
            set { s_DataPath = value; }
        }
        static string FindAssets()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(System.IO.Path.Combine(d.FullName, "Assets", "StreamingAssets")))
                        return System.IO.Path.Combine(d.FullName, "Assets");
            return System.IO.Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }
        public static string streamingAssetsPath { get { return System.IO.Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>A writable folder: the UNITY_PERSISTENT_DATA_PATH environment variable, or a folder under the
        /// system's temp folder; a test sets its own (Engine stand-in setting).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(s_PersistentDataPath))
                        s_PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-stand-in", "persistent");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; PlayerPrefs.Reload(); }
        }

        /// <summary>
        /// Settable here, and Android until set; in Unity, platform is read-only and names the
        /// platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// Always false here, even where Unity would report true inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }
        /// <summary>
        /// Settable here, with English as the default; Unity's systemLanguage is read-only and
        /// reads the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Settable here, with a fixed default; in Unity it is read-only and follows the device's
        /// actual connection.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static event LogCallback logMessageReceived;
        internal static void ResetEvents() { logMessageReceived = null; quitting = null; s_QuitRequested = false; }
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try { ((LogCallback)h)(condition, stackTrace, type); }
                catch (Exception e) { Console.WriteLine("Exception in log handler: " + e); }
            }
        }

        static bool s_QuitRequested;
        /// <summary>Engine stand-in: whether the game asked to quit (the host stops).</summary>
        public static bool quitRequested { get { return s_QuitRequested; } }
        public static event Action quitting;
        /// <summary>
        /// Only logs, sets the flag and raises quitting at once, leaving the host to stop; Unity's
        /// Quit shuts the player down and is ignored in the editor.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            s_QuitRequested = true;
            if (quitting != null) quitting();
        }
        /// <summary>Nothing is opened: the URL is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.WriteLine(prefix + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.RaiseLog(message, stackTrace, type);
        }
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message), Environment.StackTrace); }
        /// <summary>
        /// The context object is ignored here; Unity uses it to let the editor console select that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), Environment.StackTrace); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), Environment.StackTrace); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }

    /// <summary>Frame-based clock: every frame lasts Engine.FrameTime unscaled seconds, so runs are repeatable.</summary>
    public static class Time
    {
        static float s_TimeScale = 1f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get { return Engine.FrameTime * s_TimeScale; } }
        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
        public static float fixedTime { get { return time; } }
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get { return s_TimeScale; }
            set { if (value < 0f) throw new ArgumentException("Time.timeScale is out of range."); s_TimeScale = value; }
        }

        internal static void Advance(float unscaled)
        {
            frameCount++;
            unscaledTime += unscaled;
            time += unscaled * s_TimeScale;
        }
        internal static void ResetClock() { time = unscaledTime = 0f; frameCount = 0; s_TimeScale = 1f; }
    }

    /// <summary>Key-value store kept as one JSON file (playerprefs.json) in persistentDataPath; each change is written.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_Values;

        static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, JsonElement>();
                return s_Values;
            }
        }
        internal static void Reload() { s_Values = null; }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
    }
}
