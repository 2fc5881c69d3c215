// Stand-in for the DLC server (https://dlc-server.example, and http://localhost:8000 for the localhost downloader):
// a small HTTP server on 127.0.0.1, started by a test or the host with a folder and a port (stand-in-only API); the
// engine's host map (UnityEngine.HostMap.Set or UNITY_HOST_MAP) sends the game's requests to it.
//   POST /token    JSON body {"receipt":...,...} -> {"ok":true,"token":"..."} only for a receipt the billing stand-in
//                  issued (StoreLedger.IsIssued), else {"ok":false}
//   GET  /download?token=<t>&file=<f> -> the file <f> from the folder: 403 for an unknown token, 404 for no such file
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.Purchasing;

namespace StandIn
{
    public sealed class DLCServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly string m_Folder;
        readonly HashSet<string> m_Tokens = new HashSet<string>();

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        DLCServer(string folder, int port)
        {
            m_Folder = System.IO.Path.GetFullPath(folder);
            Port = port;
        }

        /// <summary>Serves the folder on 127.0.0.1 at the port (0: a free one) until Stop.</summary>
        public static DLCServer Start(string folder, int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            DLCServer server = new DLCServer(folder, port);
            server.m_Listener.Prefixes.Add(server.Url + "/");
            server.m_Listener.Start();
            Task.Run(server.Serve);
            return server;
        }

        public void Stop() { if (m_Listener.IsListening) m_Listener.Close(); }
        public void Dispose() { Stop(); }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context.Request, context.Response); }
                catch (Exception e) { Console.WriteLine("[DLCServer] " + e.Message); }
                finally { context.Response.Close(); }
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && path == "/token")
            {
                string receipt = null;
                if (request.ContentType != null && request.ContentType.StartsWith("application/json"))
                try
                {
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    using (JsonDocument body = JsonDocument.Parse(reader.ReadToEnd()))
                    {
                        JsonElement value;
                        if (body.RootElement.ValueKind == JsonValueKind.Object && body.RootElement.TryGetProperty("receipt", out value) && value.ValueKind == JsonValueKind.String)
                            receipt = value.GetString();
                    }
                }
                catch (JsonException) { }
                string token = null;
                if (StoreLedger.IsIssued(receipt))
                {
                    token = Guid.NewGuid().ToString("N");
                    lock (m_Tokens) m_Tokens.Add(token);
                }
                Console.WriteLine("[DLCServer] token " + (token != null ? "issued" : "refused"));
                Send(response, 200, "application/json", Encoding.UTF8.GetBytes(token != null ? "{\"ok\":true,\"token\":\"" + token + "\"}" : "{\"ok\":false}"));
            }
            else if (request.HttpMethod == "GET" && path == "/download")
            {
                string token = request.QueryString["token"] ?? string.Empty;
                string file = request.QueryString["file"] ?? string.Empty;
                bool known;
                lock (m_Tokens) known = m_Tokens.Contains(token);
                string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(m_Folder, file));
                Console.WriteLine("[DLCServer] download " + file + (known ? "" : ": unknown token"));
                if (!known) Send(response, 403, "text/plain", Encoding.UTF8.GetBytes("forbidden"));
                else if (file.Length == 0 || !full.StartsWith(m_Folder + System.IO.Path.DirectorySeparatorChar) || !File.Exists(full))
                    Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                else Send(response, 200, "application/octet-stream", File.ReadAllBytes(full));
            }
            else Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
        }

        static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
