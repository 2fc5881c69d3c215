/*
 * Downloads asset-bundle story packs from the DLC server and tracks whether they are on disk. A
 * manifest fetched once by RequestPacksInfo maps each pack name to file entries with filename and
 * path keys. StartDownload and CheckDownloadFinish both expand the current pack through
 * StoryPackManager, add the common pack, and map every entry to a save path under
 * persistentDataPath/AssetBundles/platform. StartDownload uses the pack from SetStoryPack and the
 * receipt from SetStoryPackReceipt to get a token per pack, saves missing files, marks the
 * purchase downloaded, raises DownloadFinishEvent and calls onComplete.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AssetBundles;
using Newtonsoft.Json;
using GalriVo.Utility;
using System;
using System.IO;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU.DLC
{
	public class DLCHttpPackDownloader:MonoBehaviour, IDLCDownloader
	{
		/// <summary>
		/// Holds the parsed manifest, which stays null until the first fetch succeeds; afterwards
		/// RequestPacksInfo returns it without a network call.
		/// </summary>
		protected Dictionary<string,List<Dictionary<string, string>>> packsInfo;
		/// <summary>
		/// Is non-null only while a manifest fetch is in flight, so concurrent callers wait on the
		/// same request.
		/// </summary>
		protected Subject<Dictionary<string, List<Dictionary<string, string>>>> packsInfoSubject;
		protected string storypack = string.Empty;
		/// <summary>
		/// Sent as the receipt in every token request until SetStoryPackReceipt replaces it.
		/// </summary>
		protected string receipt = "...";
		protected string freeStorypack = string.Empty;
		protected string paidStorypack = string.Empty;

        public delegate void downloadFinish();
        public event downloadFinish DownloadFinishEvent;

		public DLCHttpPackDownloader(){
		}

		void Start(){
		}

		void Update(){
		}

        public void SetStoryPack(string storypack) {
            this.storypack = storypack;
        }
        /// <summary>
        /// Maps the platform name to a store: ios gives apple, android gives google, and pc, mac or
        /// any other name gives steam.
        /// </summary>
        public string GetPlatformStore() {
            string result = string.Empty;
            string name = AssetBundles.Utility.GetPlatformName();
            switch (name) {
                case "ios": result = "apple"; break;
                case "android": result = "google"; break;
                case "pc":
                case "mac":
                default: result = "steam"; break;
            }
            return result;
        }
        public void SetStoryPackReceipt(string receipt) {
            this.receipt = receipt;
        }
        /// <summary>
        /// Describes one file to fetch; token is empty when built by RequestFilesInfo, and
        /// StartDownload sets index to the file's position in the combined list.
        /// </summary>
        public class RequestInfo {
            public int index;
            public string token;
            public string storypack;
            public string filename;
            public string path;
        }

		/// <summary>
		/// Deferring through ReturnUnit().SelectMany requests the manifest only on subscription. A
		/// pack absent from the manifest yields an empty list, and an entry lacking filename or
		/// path throws KeyNotFoundException.
		/// </summary>
		protected IObservable<List<RequestInfo>> RequestFilesInfo(string storypack)
		{
			
			return Observable.ReturnUnit ().SelectMany ((_) => {
				
				return RequestPacksInfo().Select((Dictionary<string, List<Dictionary<string, string>>> packsInfo) => {
					
					List<RequestInfo> infos = new List<RequestInfo> ();
					if (packsInfo.ContainsKey (storypack)) {
						foreach (var dInfo in packsInfo[storypack]) {
							RequestInfo info = new RequestInfo ();
							info.token = string.Empty;
							info.storypack = storypack;
							info.filename = dInfo ["filename"];
							info.path = dInfo ["path"];
							infos.Add (info);
						}
					}
					return infos;
				});
				
			});
		}
		public IObservable<Unit> CheckDownloadFinish(string storypack)
		{
			return Observable.Return (storypack).SelectMany ((pack) => {
				// Starts true and becomes false at the first missing file, so with no files at all
				// the pack counts as Downloaded.
				bool isDownloadFinish = true;
				Debug.Log ("check -- CheckDownloadFinish -- :" + pack);
				storypack = pack;
				return Observable.ReturnUnit ().SelectMany ((_) => {

						List<string> storypacks = StoryPackManager.GetDownloadPackNames(storypack);
						storypacks.Add("common");

						List<IObservable<List<RequestInfo>>> obss = new List<IObservable<List<RequestInfo>>>();

						foreach (var sp in storypacks) {
							obss.Add(RequestFilesInfo(sp));
						}

						// Merge emits each pack's list as its lookup finishes, and ToList below
						// gathers them into one list of lists before flattening.
						return Observable.Merge(obss);
						
					}).ToList ().Select ((infoss) => {
					
						List<RequestInfo> infos = new List<RequestInfo> ();
						foreach (var info_ in infoss) {
							infos.AddRange (info_);
						}
						return infos;
						
					}).Do ((infos) => {
						for (int i = 0; i < infos.Count; i++) {
							
							RequestInfo info = infos [i];
							var tfilename = info.path;
							// A common/ segment is removed from the path, so common/ui.bundle on
							// ios is checked at persistentDataPath/AssetBundles/ios/ui.bundle.
							if (tfilename.IndexOf ("common/") >= 0) {
								tfilename = tfilename.Replace ("common/", string.Empty);
							}
							string savePath = GalriVo.Utility.Path.ToWrite (Application.persistentDataPath + "/AssetBundles/" + AssetBundles.Utility.GetPlatformName () + "/" + tfilename);
							if (!File.Exists (savePath)) {
								isDownloadFinish = false;
								break;
							}

						}

						Purchaser.DLCState status = Purchaser.DLCState.Downloading;
						if (isDownloadFinish)
							status = Purchaser.DLCState.Downloaded;

						Main.SetCheckDLCStatus (storypack, status);
						Debug.Log ("Main.SetCheckDLCStatus(" + storypack + ") status:" + status);

					})
					.AsUnitObservable ();
			});

		}

        IEnumerator IDLCDownloader.StartDownload(Action<int, int, float> f, Action onComplete) {
            // Token requests for all packs run through Merge. If any fails or returns ok as false,
            // the error ends the chain before any file is written or the completion step runs.
            yield return Observable.ReturnUnit().SelectMany((_) => {

                List<string> storypacks = StoryPackManager.GetDownloadPackNames(storypack);
                storypacks.Add("common");

                List<IObservable<List<RequestInfo>>> obss = new List<IObservable<List<RequestInfo>>>();

                foreach (var sp in storypacks) {
                    obss.Add(RequestTokenAndFilesInfo(sp));
                }


                return Observable.Merge(obss);

            })
			.ToList().Select((infoss) => {

                List<RequestInfo> infos = new List<RequestInfo>();
                foreach (var info_ in infoss) {
                    infos.AddRange(info_);
                }
				return infos;

            }).SelectMany((infos) => {

				List<IObservable<Unit>> obss = new List<IObservable<Unit>>();

                float fakeSum = 100f;

                for (int i = 0;i < infos.Count;i++) {
                    RequestInfo info = infos[i];
                    info.index = i;
                    var obs = Observable.Return(info).SelectMany((RequestInfo info_) => {

						var tfilename = info_.path;
						if (tfilename.IndexOf ("common/") >= 0) {
							tfilename = tfilename.Replace ("common/", string.Empty);
						}
						string persistentPath = Application.persistentDataPath + "/AssetBundles/" + AssetBundles.Utility.GetPlatformName () + "/" + tfilename;
						string savePath = GalriVo.Utility.Path.ToWrite (persistentPath);

						//skip
						if (File.Exists (savePath)) {
							// These callbacks run only when Concat subscribes, after the loop has
							// finished, so obss.Count is the full file count; a file already on
							// disk reports 1 and is skipped.
							f (obss.Count, info_.index, 1f);
							return Observable.ReturnUnit ();
						}
						string rurl = "https://dlc-server.example/download?token=" + info_.token + "&file=" + info_.filename;


						// Progress is the count of notifier updates divided by fakeSum, not the
						// notified value. fakeSum doubles whenever the count reaches it, and a
						// value of exactly 1 sets fakeSum to the count so the file ends at 1. For
						// example, the 100th update makes fakeSum 200 and reports 0.5.
						int cnt = 0;
						fakeSum = 100f;
						var notifier = new UniRx.ScheduledNotifier<float>();
						notifier.Subscribe((v) => {
							cnt++;
							if(cnt >= fakeSum)
								fakeSum = fakeSum * 2;
							if (v == 1f)
								fakeSum = cnt;
							f(obss.Count, info_.index, cnt/fakeSum);
							
						});

						// Each file is written when its response arrives and is then followed by a
						// fixed 0.1 second pause, since Random.Range(0.1f, 0.1f) returns 0.1.
						return ObservableWWW.GetWWW (rurl, null, notifier)
							      .Do ((www) => {
								// The directory is everything before the last slash of savePath,
								// and it is created first because File.WriteAllBytes does not
								// create folders.
								int indexOfRest = savePath.LastIndexOf ("/");
								string dir = savePath.Substring (0, indexOfRest);
								Directory.CreateDirectory (dir);
								File.WriteAllBytes (savePath, www.bytes);
							}).Delay (TimeSpan.FromSeconds (UnityEngine.Random.Range (0.1f, 0.1f))).AsUnitObservable ();

					}).AsUnitObservable();
					obss.Add(obs);
                }

                // Concat subscribes to one file's download only after the previous one completes,
                // and LastOrDefault waits for the final one, so the completion step runs once even
                // for an empty list.
                return Observable.Concat(obss).LastOrDefault();
            }).Do((_) => {
                Debug.Log("StartDownload -- Startdownload completed!");
				// Completion marks the IAP code of the pack set by SetStoryPack as Downloaded,
				// then raises DownloadFinishEvent and calls onComplete.
				string iapcode = StoryPackManager.GetIAPCodeForPack(storypack);
				Purchaser.Instance.SetPurchaseDLCStatus(iapcode, Purchaser.DLCState.Downloaded);
                if (DownloadFinishEvent != null) { 
                    DownloadFinishEvent();
                }

                onComplete();
            }).ToYieldInstruction();
        }
        /// <summary>
        /// Posts the token request as JSON, with version fixed at v1.00 and an extra secret key in
        /// the editor. The reply must contain ok set to true or an exception ends the sequence, and
        /// its token string is then copied into every file entry of the pack.
        /// </summary>
        protected IObservable<List<RequestInfo>> RequestTokenAndFilesInfo(string storypack) {
			Debug.Log ("RequestTokenAndFilesInfo:" + storypack);
			return Observable.ReturnUnit().SelectMany((_) => {
			    var req = new TokenRequest();
                req.PackID = storypack;
			    req.Platform = AssetBundles.Utility.GetPlatformName();
			    req.Store = GetPlatformStore();
			    req.Version = "v1.00";
			    req.Receipt = receipt;
			    var headers = new Dictionary<string, string>();
			    headers["content-type"] = "application/json";
			    var json = new Dictionary<string, string>()
				{
					{"receipt", req.Receipt},
					{ "platform", req.Platform},
					{ "store", req.Store},
					{ "version", req.Version},
					{ "packid", req.PackID}
			    };
			    if (Application.isEditor)
				json.Add ("secret", "YOUR_DLC_SECRET");

			    var j = JsonConvert.SerializeObject (json);
                var o = ObservableWWW.PostWWW ("https://dlc-server.example/token", Encoding.ASCII.GetBytes (j), headers);
			    return o;
			}).Select((www) => {
                var token = JsonConvert.DeserializeObject<Dictionary<string, object>>(www.text);
                if (!token.ContainsKey("ok") || !((bool)token["ok"])) {
                    throw new Exception("invalid token request!");
                }                
                return (string)token["token"];
            }).SelectMany((string token) => {

                return RequestPacksInfo().Select((Dictionary<string, List<Dictionary<string, string>>> packsInfo) => {
                    List<RequestInfo> infos = new List<RequestInfo>();
                    if (packsInfo.ContainsKey(storypack)) {
                        foreach (var dInfo in packsInfo[storypack]) {
                            RequestInfo info = new RequestInfo();
                            info.token = token;
                            info.storypack = storypack;
                            info.filename = dInfo["filename"];
                            info.path = dInfo["path"];
                            infos.Add(info);
                        }
                    }
                    return infos;
                });
            });
		                      
		}
        protected IObservable<Dictionary<string, List<Dictionary<string, string>>>> RequestPacksInfo() {
			// There are three cases: a cached manifest returns at once, an in-flight fetch is
			// shared through packsInfoSubject, and otherwise a new fetch starts.
			if (packsInfo != null) {
				return Observable.Return (packsInfo);
			}

			if (packsInfoSubject != null)
				return packsInfoSubject.AsObservable();
				
                packsInfoSubject = new Subject<Dictionary<string, List<Dictionary<string, string>>>>();
			string requestURL = GalriVo.Utility.Path.ReadSystem("storypacks_assetbundles.json");
				// The caching only happens if the returned observable is subscribed; the subject
				// is cleared after its value or error is emitted.
				return ObservableWWW.GetWWW (requestURL)
				.Select((www) => {
					// The manifest JSON must be an object that maps pack names to arrays of
					// string-to-string objects.
					var packsInfo = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, string>>>>(www.text);
					this.packsInfo = packsInfo;
					packsInfoSubject.OnNext(packsInfo);
					packsInfoSubject.OnCompleted();
					packsInfoSubject = null;
					return packsInfo;
				}).DoOnError((e) => {
					packsInfoSubject.OnError(e);
					packsInfoSubject = null;
				});
        }

        IObservable<byte[]> IDLCDownloader.DownloadFile(string token, string filename, Action<float> progress) {
            return null;
        }

        IObservable<string> IDLCDownloader.GetToken(TokenRequest req) {
            return null;
        }
	}
}
