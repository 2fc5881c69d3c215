// Engine stand-in: WWW, WWWForm, UnityWebRequest, AssetBundle and Caching. Requests do real work: file:// URLs and
// jar:file://<dataPath>!/assets/<rel> (read from Assets/StreamingAssets/<rel>) are read from disk; http(s) goes
// through HttpClient. The UNITY_HOST_MAP setting ("https://name.example=http://127.0.0.1:8123,...") rewrites a URL's
// scheme and host; a request to a host outside this machine is refused with an error, never sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Engine stand-in only: where URLs go, and the fetch itself.</summary>
    public static class HostMap
    {
        static readonly Dictionary<string, string> s_Map = new Dictionary<string, string>();
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static int s_InFlight;

        /// <summary>HTTP requests sent and not yet answered (the frame loop waits for them in real time).</summary>
        public static int inFlight { get { return s_InFlight; } }

        static HostMap()
        {
            string setting = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            if (string.IsNullOrEmpty(setting)) return;
            foreach (string pair in setting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) Set(pair.Substring(0, eq), pair.Substring(eq + 1));
            }
        }

        /// <summary>Sends requests for "scheme://host[:port]" to another "scheme://host:port".</summary>
        public static void Set(string from, string to) { s_Map[from.TrimEnd('/')] = to.TrimEnd('/'); }
        public static void Remove(string from) { s_Map.Remove(from.TrimEnd('/')); }

        public static string Rewrite(string url)
        {
            foreach (KeyValuePair<string, string> e in s_Map)
                if (url.StartsWith(e.Key, StringComparison.OrdinalIgnoreCase) && (url.Length == e.Key.Length || "/?#".IndexOf(url[e.Key.Length]) >= 0))
                    return e.Value + url.Substring(e.Key.Length);
            return url;
        }

        /// <summary>A local file path for a file:// or jar:file://...!/assets/ URL, else null.</summary>
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("jar:file://"))
            {
                string rest = url.Substring("jar:file://".Length);
                int bang = rest.IndexOf("!/assets/");
                if (bang < 0) return rest;
                return System.IO.Path.Combine(rest.Substring(0, bang), "StreamingAssets", Uri.UnescapeDataString(rest.Substring(bang + "!/assets/".Length)));
            }
            if (url.StartsWith("file://")) return Uri.UnescapeDataString(url.Substring("file://".Length));
            if (!url.Contains("://")) return url;
            return null;
        }

        internal class Response
        {
            public byte[] Data = new byte[0];
            public string Error;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        /// <summary>Starts a fetch; a file is read at once, a loopback HTTP request runs on the thread pool.</summary>
        internal static Task<Response> Fetch(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            string local = LocalPath(url);
            if (local != null)
            {
                Response r = new Response();
                if (File.Exists(local)) { r.Data = File.ReadAllBytes(local); }
                else { r.Error = "Couldn't open file " + local; }
                return Task.FromResult(r);
            }
            string target = Rewrite(url);
            Uri uri;
            if (!Uri.TryCreate(target, UriKind.Absolute, out uri) || !(uri.IsLoopback))
                return Task.FromResult(new Response { Error = "Cannot resolve destination host " + (uri == null ? target : uri.Host) + " (stand-in: only this machine is reached)" });
            System.Threading.Interlocked.Increment(ref s_InFlight);
            return Task.Run(async () =>
            {
                Response r = new Response();
                try
                {
                    HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), uri);
                    if (body != null) msg.Content = new ByteArrayContent(body);
                    if (headers != null)
                        foreach (KeyValuePair<string, string> h in headers)
                            if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                            {
                                msg.Content.Headers.Remove(h.Key);
                                msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                    HttpResponseMessage resp = await s_Client.SendAsync(msg);
                    r.Data = await resp.Content.ReadAsByteArrayAsync();
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.Headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    if (!resp.IsSuccessStatusCode) r.Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
                catch (Exception e) { r.Error = e.Message; }
                finally { System.Threading.Interlocked.Decrement(ref s_InFlight); }
                return r;
            });
        }
    }

    public class WWWForm
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        /// <summary>A new dictionary on each call, as the engine's.</summary>
        public Dictionary<string, string> headers { get { return new Dictionary<string, string>(m_Headers); } }
        /// <summary>
        /// Always an empty array in this stub, so a WWW built from a form posts an empty body;
        /// Unity's WWWForm.data holds the encoded fields that were added.
        /// </summary>
        public byte[] data
        {
            get { return new byte[0]; }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<HostMap.Response> m_Task;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Task = HostMap.Fetch(url, postData == null ? "GET" : "POST", postData, headers);
        }

        /// <summary>
        /// All four overloads ignore the version, hash and crc and do a plain fetch with nothing
        /// cached, unlike Unity, which keeps the bundle in its cache and serves it from there
        /// later.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url); }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        HostMap.Response Result { get { return m_Task.IsCompleted ? m_Task.Result : null; } }
        public override bool keepWaiting { get { return !isDone; } }
        public bool isDone { get { return m_Task.IsCompleted; } }
        /// <summary>
        /// Fixed at 0.5 until the fetch completes, unlike Unity, which reports how much has been
        /// downloaded.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0.5f; } }
        public string error { get { return Result == null ? null : Result.Error; } }
        public byte[] bytes { get { return Result == null ? new byte[0] : Result.Data; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Dictionary<string, string> responseHeaders { get { return Result == null ? new Dictionary<string, string>() : Result.Headers; } }
        public AssetBundle assetBundle { get { return error == null ? AssetBundle.LoadFromMemory(bytes) : null; } }
        public void Dispose() { }
    }

    [Serializable]
    public struct Hash128
    {
        readonly string m_Value;
        public override string ToString() { return m_Value ?? "00000000000000000000000000000000"; }
    }

    /// <summary>An asset bundle of the stand-in, loaded from its file's bytes; nothing is taken from it.</summary>
    public class AssetBundle : Object
    {
        internal AssetBundle() { }
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            AssetBundle b = LoadFromMemory(File.ReadAllBytes(path));
            b.name = System.IO.Path.GetFileName(path);
            return b;
        }
        /// <summary>
        /// Ignores the bytes and always returns a new, empty bundle, unlike Unity, which returns
        /// null for data that is not an asset bundle.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return new AssetBundle();
        }
        /// <summary>
        /// Only marks the bundle destroyed and ignores the argument, unlike Unity, which also
        /// destroys the objects loaded from it when the argument is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }

    /// <summary>The download cache: a folder under persistentDataPath.</summary>
    public static class Caching
    {
        static string Folder { get { return System.IO.Path.Combine(Application.persistentDataPath, "Cache"); } }
        public static bool CleanCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return true;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = new byte[0];
        public byte[] data { get { return m_Data; } }
        public void Dispose() { }
    }
    /// <summary>
    /// Adds nothing to DownloadHandler in this stub, so only the raw bytes are kept and no bundle
    /// is offered, unlike Unity's class, which builds an AssetBundle from them.
    /// </summary>
    public class DownloadHandlerAssetBundle : DownloadHandler
    {
    }
    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        Task<HostMap.Response> m_Task;
        HostMap.Response m_Result;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest GetAssetBundle(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(), null); }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            m_Task = HostMap.Fetch(url, method, uploadHandler == null ? null : uploadHandler.data, null);
            PollUntilDone(op);
            return op;
        }
        [Obsolete("use SendWebRequest")] public AsyncOperation Send() { return SendWebRequest(); }

        void PollUntilDone(UnityWebRequestAsyncOperation op)
        {
            if (Finish()) { op.Complete(); return; }
            s_Pending.Add(new KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>(this, op));
            EnsurePoller();
        }

        static readonly List<KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>> s_Pending = new List<KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>>();
        static void EnsurePoller()
        {
            if (Object.FindObjectOfType<Poller>() != null) return;
            GameObject go = new GameObject("UnityWebRequestPoller");
            Object.DontDestroyOnLoad(go);
            go.AddComponent<Poller>();
        }
        /// <summary>Completes pending requests' operations on the main thread, in the frame loop.</summary>
        sealed class Poller : MonoBehaviour
        {
            void Update()
            {
                foreach (var p in s_Pending.ToList())
                    if (p.Key.Finish()) { s_Pending.Remove(p); p.Value.Complete(); }
            }
        }

        bool Finish()
        {
            if (m_Result != null) return true;
            if (m_Task == null || !m_Task.IsCompleted) return false;
            m_Result = m_Task.Result;
            if (downloadHandler != null) { downloadHandler.m_Data = m_Result.Data; }
            return true;
        }

        public bool isDone { get { return Finish(); } }
        public void Dispose() { }
    }
}
