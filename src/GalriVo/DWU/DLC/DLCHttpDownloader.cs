/*
 * Talks to a DLC server at Host over HTTP. StartDownload posts a fixed token request, builds a
 * file list, downloads each file in turn while reporting progress, then calls onComplete. GetToken
 * returns the server's token and also keeps it in m_CurrentToken, which GetBundle reads, so
 * GetBundle needs a prior GetToken. DownloadFile is independent of that state and takes the token
 * explicitly, and the file list is produced locally by RequestFiles.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UniRx;
using Newtonsoft.Json;
using AssetBundles;
using GalriVo.Utility;


namespace GalriVo.DWU.DLC {
    /// <summary>
    /// These are the request body fields; GetToken copies them into JSON under lower-case keys such
    /// as packid, and unset fields are sent as null.
    /// </summary>
    public class TokenRequest {
        public string Receipt;
        public string Platform;
        public string Store;
        public string Version;
        public string PackID;
    }
    public class DLCHttpDownloader:MonoBehaviour, IDLCDownloader {
        [SerializeField] public string Host = "http://localhost:8000";

        string m_CurrentToken = string.Empty;

        public DLCHttpDownloader() {
        }

        void Start() {
        }

        void Update() {
        }

        public System.Collections.IEnumerator StartDownload(Action<int, int, float> progress, Action onComplete) {
            var treq = new TokenRequest();
            treq.PackID = "this-is-a-pack";
            treq.Platform = "ios";
            treq.Store = "apple";
            treq.Version = "1.0";
            var o = GetToken(treq).ToYieldInstruction();
            yield return o;
            string token = string.Empty;
            // If GetToken yields no value, the download proceeds with an empty token.
            if (o.HasResult) {
                token = o.Result;
            }
            var rf = RequestFiles(token, treq).ToYieldInstruction();
            yield return rf;
            string[] files = null;
            if (rf.HasResult) {
                files = rf.Result;
            }
            // Files are fetched one after another, because each yield waits for the previous
            // download before the next starts; progress receives the file count, the index and the
            // fraction.
            for (int i = 0; i<files.Length; i++) {
                var dl = DownloadFile(token, files[i], (float p) => {
                    progress(files.Length, i, p);
                }).ToYieldInstruction();
                yield return dl;
                if (dl.HasResult) {
                    Debug.Log("Received download result: " + dl.Result.Length);
                }
            }

            if (onComplete!=null)
                onComplete();
    }

	public IObservable<string> GetToken(TokenRequest req) {
            Debug.Log("GetToken...");
            var headers = new Dictionary<string, string>();
		    headers["content-type"] = "application/json";
		    var json = new Dictionary<string,string>()
		    {
				{"receipt", req.Receipt},
				{"platform",req.Platform},
				{ "store", req.Store},
				{"version", req.Version},
				{ "packid", req.PackID}
			};

			var j = JsonConvert.SerializeObject(json);
            Debug.Log("j:" + j);
            var o = ObservableWWW.Post(Host + "/token" , Encoding.ASCII.GetBytes(j), headers);
            // The response must be a JSON object, and a missing token key or a non-string value
            // leaves the returned and stored token null.
            return o.Select((string s)=> {
                var token = JsonConvert.DeserializeObject<Dictionary<string, object>>(s);
                object tokenObj;
                token.TryGetValue("token", out tokenObj);
                m_CurrentToken = tokenObj as string;
                return m_CurrentToken;
            });
        }


        System.Collections.IEnumerator GetBundle(string filename) {
            UnityWebRequest request = UnityWebRequest.GetAssetBundle(Host + "/download?token=" + m_CurrentToken +"&file="+filename);

            yield return request.Send();

            
        }


        public IObservable<byte[]> DownloadFile(string token, string filename, Action<float> progress = null) {
            Debug.Log("Download...");
            var req = UnityWebRequest.GetAssetBundle(Host + "/download?token=" + token +"&file="+filename);
            // The request is sent only when the returned observable is subscribed, and Finally
            // disposes it once the sequence completes or errors.
            return Observable.ReturnUnit().SelectMany((_)=> {
                return req.Send().AsAsyncOperationObservable();
            }).Select((_) => { return req.isDone;}).Select((_)=> {return req.downloadHandler.data;}).Finally(req.Dispose);
        }

        public IObservable<string[]> RequestFiles(string validToken, TokenRequest request) {
            // Makes between 3 and 9 names, because the int overload of Random.Range excludes 10,
            // each being SaveData.CreateString(8) plus .bin; the token and request are not
            // consulted.
            var N = UnityEngine.Random.Range(3, 10);
            string[] files = new string[N];
            for (int i = 0; i<N; i++) {
                files[i] = SaveData.CreateString(8) + ".bin";    
            }
            return Observable.ReturnUnit().Select((_)=> { return files;});
        }
            
    

    }
}
