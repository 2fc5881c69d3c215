/*
 * Runs the game's startup as one Rx chain and keeps static bookkeeping for purchase-restore and
 * DLC readiness per story pack. Init first waits for the OBB main path. On the first run it builds
 * the bootstrap canvas, sets up Play Games and saves, starts seven loads in parallel and applies
 * the local save's language. It then runs DLC work, seeds the status maps, signs in, syncs the
 * cloud, runs an optional caller step and waits for ActiveSave. The static didInit flag is set
 * only at the end, so later calls skip setup and mostly just toggle the loading overlay.
 * PlayerPrefs holds the sign-in failure count and the one-time event flags.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrontEnd.DWU;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GalriVo.Utility;
using UnityEngine.SceneManagement;
using GalriVo.DWU.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.Events;
using UniRx;
using UnityEngine.UI;

namespace GalriVo.DWU
{
	public static class Main
	{
		/// <summary>
		/// Stays false until the last Do of Init runs, so a second Init subscribed before the first
		/// finishes also takes the full setup branches.
		/// </summary>
		private static bool didInit = false;
		private static GameObject bootstrapCanvas;
		private static GameObject m_Steamworks;
		/// <summary>
		/// WaitSaveDataReady polls this until it is non-null, and the language step after it reads
		/// it, so it must be assigned before Init can complete.
		/// </summary>
		public static SaveData ActiveSave;

		/// <summary>
		/// Deferred: nothing happens until subscription, and each subscription instantiates the
		/// pack's sound prefabs again. A null or empty selected pack falls back to the default
		/// name.
		/// </summary>
		public static IObservable<Unit> InitGame(IObservable<Unit> afterInit = null)
		{
			return Observable.ReturnUnit()
				.SelectMany(_ =>
				{
					string storyPack = "story_pack_002";
					if (string.IsNullOrEmpty(FE_Model.m_SelectedStoryPack))
					{
						Debug.LogWarning("[InitGame] No story pack set in DWU.FE_Modal. Defaulting to pack: " + storyPack);
					}
					else
					{
						storyPack = FE_Model.m_SelectedStoryPack;
					}

					StoryPack pack = StoryPackManager.GetPack(storyPack);

					for (int i = 0; i < pack.soundConfig.fabricPrefabs.Count; i++)
					{
						GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(pack.soundConfig.fabricPrefabs[i]));
						// The shared tag is how DeleteFabricPrefabs finds these objects later;
						// Unity throws if the tag is not defined in the project's tag list.
						go.tag = "___DELETE_ME";
						// DontDestoryOnLoad only works for root GameObjects or components on root GameObjects.
						UnityEngine.Object.DontDestroyOnLoad(go);
						Debug.Log("[InitGame] Loading fabric prefab:" + pack.soundConfig.fabricPrefabs[i]);
					}

					return Observable.ReturnUnit();
				});
		}

		/// <summary>
		/// Starts every load at once; WhenAll emits a single array, in the same order as paths,
		/// after every request has finished.
		/// </summary>
		public static IObservable<ResourceRequest[]> LoadFabricPrefabs(String[] paths)
		{
			var allTasks = new List<IObservable<ResourceRequest>>();

			for (int i = 0; i < paths.Length; i++)
			{
				allTasks.Add(Resources.LoadAsync(paths[i]).AsAsyncOperationObservable());
			}

			return Observable.WhenAll(allTasks);
		}

		/// <summary>
		/// Destroy is deferred to the end of the frame, so the tagged objects can still be found
		/// until then.
		/// </summary>
		public static void DeleteFabricPrefabs()
		{
			GameObject[] objs = GameObject.FindGameObjectsWithTag("___DELETE_ME");
			for (int i = 0; i < objs.Length; i++)
			{
				UnityEngine.Object.Destroy(objs[i]);
			}
		}

		/// <summary>
		/// Each call waits for the OBB first, even after init. Later calls mainly show the overlay
		/// with the given visibility, then hide it again at the end.
		/// </summary>
		public static IObservable<Unit> Init(bool visible, IObservable<Unit> afterInit = null)
		{
			return Observable.ReturnUnit()
				.SelectMany(WaitForOBB, false)
				.SelectMany(_ =>
				{
					if (!didInit)
					{
						Input.multiTouchEnabled = false;
						InitBoostrapCanvas(visible);
						InitSteamworks();
						InitGooglePlayGameServices();
						InitCloudSave();

						// Clear Disk Cache
						Caching.CleanCache();
					}
					else
					{
						return Observable.ReturnUnit().Do(__ => Bootstrap.Instance.ShowMiniLoadingOverlay(visible));
					}

					return Observable.ReturnUnit();
				})
				.SelectMany(_ =>
				{
					// LoadFabricPrefab runs through Observable.Start on the main-thread scheduler
					// because it instantiates GameObjects. Every load is mapped to bool so WhenAll
					// can take a single list type.
					if (!didInit) {
						// These seven loads start together and the chain continues only when all of
						// them have emitted, so no step below may depend on the order among them.
						return Observable.WhenAll(new List<IObservable<bool>>() {
							Observable.Start(() => LoadFabricPrefab(), Scheduler.MainThread).Select(x => true),
							FE_FabricEventManager.Init().Select(x => true),
							StoryPackManager.LoadFromFile("storypacks.json"),
							SoundManager.GetInstance().Init().Select(x => true),
							LocaleTable.GetInstance().Refresh().Select(x => true),
							StageManager.GetInstance().InitWithStageList(false).Select(x => true),
							DevUtility.GetInstance().Init().Select(x => true)
						}).AsUnitObservable();
					}
					else {
						return Observable.ReturnUnit().Do(__ => Bootstrap.Instance.ShowMiniLoadingOverlay(visible));
					}
				})
				.SelectMany(__ =>
				{
					if (!didInit)
					{
						// Turns the callback into a one-shot observable that emits whether or not
						// a save exists. The language is applied only for a non-null save with a
						// known language. The empty disposable means unsubscribing does not stop
						// the load.
						return Observable.Create<Unit>(observer =>
						{
							SaveManager.LoadLocalSaveData(save => {
								if (save != null)
								{
									if (save.language != LanguageCodes.Country.Unknown)
									{
										LocaleTable.GetInstance().SetLanguageCountry(save.language);
									}
								}

								observer.OnNext(Unit.Default);
								observer.OnCompleted();
							});

							return Disposable.Create(() => { });
						});
					}
					else
					{
						return Observable.ReturnUnit();
					}
				})
				.SelectMany(_ => DoDLCDownloadWork()) // has to be after loading storypack data
				.SelectMany(__ =>
				{
					if (!didInit)
					{
						// Runs before the purchaser exists, so every pack is already seeded as
						// restore-ready and downloaded when purchases are checked.
						InitCheckStatus();

						// Subscribed on its own: the chain goes on at once and does not wait for
						// the purchaser object.
						Purchaser.CreateGameObject("iap").Select(____ =>
						{
							return Observable.ReturnUnit();
						}).Subscribe();
					}

					return Observable.ReturnUnit();
				})
				.SelectMany(_ => DoSocialSignIn())
				.SelectMany(_ => DoCloudWork())
				.SelectMany(_ =>
				{
					// Runs after cloud work and before the save wait. If afterInit never emits,
					// Init never completes, and each value it emits runs the remaining steps
					// again.
					if (afterInit != null)
					{
						return afterInit;
					}
					else
					{
						return Observable.ReturnUnit();
					}
				})
				.SelectMany(_ => WaitSaveDataReady())
				.Do(_ =>
				{
					// Runs after the local-save language step, so ActiveSave's language wins when
					// both are set.
					if (!didInit)
					{
						if (ActiveSave.language != LanguageCodes.Country.Unknown)
						{
							LocaleTable.GetInstance().SetLanguageCountry(ActiveSave.language);
						}
					}
				})
				.Do(_ =>
				{
					// Runs on every call, including repeat ones, so the overlay always ends
					// hidden.
					Bootstrap.Instance.ShowMiniLoadingOverlay(false);
					didInit = true;
				});
		}

		/// <summary>
		/// Interval first ticks after 0.1 s, so even an already-set ActiveSave costs one tick;
		/// FirstOrDefault completes on the first passing tick.
		/// </summary>
		static IObservable<Unit> WaitSaveDataReady()
		{
			return Observable.Interval(TimeSpan.FromSeconds(0.1f))
				.Where(_ => ActiveSave != null)
				.FirstOrDefault()
				.AsUnitObservable();
		}

		private static void InitCloudSave()
		{
			SaveManager.Init();
		}

		/// <summary>
		/// Makes LoadFabricPrefab run its instantiation only once per process.
		/// </summary>
		private static bool didLoadFabricPrefab;

		/// <summary>
		/// A missing prefab throws inside Init's SelectMany, which ends the Init chain with an
		/// error.
		/// </summary>
		static void InitBoostrapCanvas(bool visible)
		{
			Debug.Log("Bootstrap UI initialized, visible:" + visible);
			var prefab = Resources.Load<GameObject>("Prefabs/UI/Bootstrap/BootstrapCanvas");
			if (prefab == null)
			{
				throw new Exception("Bootstrap could not be loaded.  Please check prefab path.");
			}

			bootstrapCanvas = GameObject.Instantiate(prefab);
			bootstrapCanvas.name = "BootStrapCanvas";

			bootstrapCanvas.SetActive(true);
			Bootstrap.Instance.ShowMiniLoadingOverlay(visible);

			// DontDestoryOnLoad only works for root GameObjects or components on root GameObjects.
			GameObject.DontDestroyOnLoad(bootstrapCanvas);
		}

		static void InitSteamworks()
		{
		}

		/// <summary>
		/// Activate installs Play Games as the Social platform, which is what
		/// Social.localUser.Authenticate in DoSocialSignIn goes through.
		/// </summary>
		static void InitGooglePlayGameServices()
		{
			Debug.Log("Initializing Google Play Game Services!");
			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
				.EnableSavedGames()
				.Build();
			PlayGamesPlatform.InitializeInstance(config);
			PlayGamesPlatform.Activate();
		}

		/// <summary>
		/// Guarded by didLoadFabricPrefab, so calls from both Init and elsewhere create a single
		/// manager object.
		/// </summary>
		public static void LoadFabricPrefab()
		{
			if (didLoadFabricPrefab)
				return;

			var go = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Audio/PF_FabricMAnager"));
			go.SetActive(true);

			// DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.
			GameObject.DontDestroyOnLoad(go);

			Observable.ReturnUnit().DelayFrame(1).Subscribe(_ =>
			{
			});

			didLoadFabricPrefab = true;
		}

		/// <summary>
		/// LoadSceneAsync returns null when the scene cannot be loaded; this turns that case into
		/// an exception. didInit stays true across the reload.
		/// </summary>
		public static void Restart()
		{
			Debug.Log("Restarting...");
			AsyncOperation op = SceneManager.LoadSceneAsync("FE_LoadingScreen");
			if (op == null)
			{
				throw new Exception("LoadSceneAsync file not found.");
			}

			op.AsAsyncOperationObservable().Subscribe();
		}

		// Other
		static bool m_CanAuthenticate = true;
		/// <summary>
		/// Allows one attempt per process and none once three failures are stored; for example, a
		/// stored count of 3 fails 3 &lt; 3. Only a successful sign-in resets the count.
		/// </summary>
		static bool CanSignIn()
		{
			int failSignInCount = UnityEngine.PlayerPrefs.HasKey("FailSignInCount") ? UnityEngine.PlayerPrefs.GetInt("FailSignInCount") : 0;
			return m_CanAuthenticate && failSignInCount < 3;
		}
		/// <summary>
		/// The flag is cleared before authenticating, so a second call in the same process returns
		/// at once. The observable emits after the callback whatever the result, and a failure
		/// persists an incremented counter.
		/// </summary>
		static IObservable<Unit> DoSocialSignIn()
		{
			if (CanSignIn())
			{
				m_CanAuthenticate = false;

				return Observable.Create<Unit>(observer =>
				{
					Social.localUser.Authenticate(success =>
					{
                        if (success == true)
                        {
                            UnityEngine.PlayerPrefs.SetInt("FailSignInCount", 0);
                            UnityEngine.PlayerPrefs.Save();
                        }
                        else
                        {
                            int failSignInCount = UnityEngine.PlayerPrefs.HasKey("FailSignInCount") ? UnityEngine.PlayerPrefs.GetInt("FailSignInCount") : 0;
                            UnityEngine.PlayerPrefs.SetInt("FailSignInCount", failSignInCount + 1);
                            UnityEngine.PlayerPrefs.Save();
                        }

						observer.OnNext(Unit.Default);
						observer.OnCompleted();
					});

					return Disposable.Create(() => { });
				});
			}
			else
			{
				return Observable.ReturnUnit();
			}
		}

		/// <summary>
		/// On the first run this syncs the cloud save, shows a checking alert for 1 s, dismisses
		/// it, waits 1 s and checks whether cloud saving is enabled: at least 2 s of delays. The
		/// dismiss step and its 1 s delay run on every call.
		/// </summary>
		static IObservable<Unit> DoCloudWork()
		{
			return Observable.ReturnUnit()
				.SelectMany(_ =>
				{
					if (!didInit)
					{
						return PerformCloudLoadSync();
					}
					else
					{
						return Observable.ReturnUnit();
					}
				})
				.SelectMany(_ =>
				{
					if (!didInit)
					{
						return Bootstrap.Instance.RxPopupAlert("", LocaleTable.GetInstance().LanguageForced("id_cloud_state_checking_saves"), Bootstrap.AlertType.Default)
							.Delay(TimeSpan.FromSeconds(1));
					}
					else
					{
						return Observable.ReturnUnit();
					}
				})
				.SelectMany(_ => Bootstrap.Instance.RxDismissAlert().Delay(TimeSpan.FromSeconds(1)))
				.SelectMany(_ =>
				{
					if (!didInit)
					{
						return CheckCloudEnabled();
					}
					else
					{
						return Observable.ReturnUnit();
					}
				});
		}

		/// <summary>
		/// Completes only when SaveManager calls back; if it never does, Init waits indefinitely.
		/// </summary>
		static IObservable<Unit> PerformCloudLoadSync()
		{
			Debug.Log("PerformCloudLoadSync");
			return Observable.Create<Unit>(observer =>
			{
				SaveManager.CloudSaveDataLoadingSync(() =>
				{
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
				});

				return Disposable.Create(() => { });
			});
		}

		/// <summary>
		/// Each path emits exactly once. When cloud saving is disabled or the check fails, it
		/// continues only after the alert's close callback.
		/// </summary>
		static IObservable<Unit> CheckCloudEnabled()
		{
			return Observable.Create<Unit>(observer =>
			{
				CloudManager.GetInstance().IsCloudEnabled(enabled =>
				{
					if (!enabled)
					{
						string title = string.Empty;
						string message = string.Empty;
						title = LocaleTable.GetInstance().LanguageForced("id_google_cloud_title_warning");
						message = LocaleTable.GetInstance().LanguageForced("id_google_cloud_not_enabled");
						Bootstrap.Instance.ShowAlert(title, message, Bootstrap.AlertType.Warning, () =>
						{
							observer.OnNext(Unit.Default);
							observer.OnCompleted();
						});
					}
					else
					{
						observer.OnNext(Unit.Default);
						observer.OnCompleted();
					}

				}, error =>
				{
					Bootstrap.Instance.ShowAlert("ERROR", "Could not check cloud enabled status.  Error:" + error, Bootstrap.AlertType.Error, () =>
					{
						observer.OnNext(Unit.Default);
						observer.OnCompleted();

					});
				});

				return Disposable.Create(() => { });
			});
		}

		// The following is to check if the user can get a refund
		// based on the desired storypack being able to be played
		public static Dictionary<string, bool> CheckPurchaseRestore = new Dictionary<string, bool>();

		public static void SetCheckPurchaseRestoreReady(string storypack, bool val)
		{
			if (CheckPurchaseRestore.ContainsKey(storypack))
			{
				CheckPurchaseRestore[storypack] = val;
			}
			else
			{
				CheckPurchaseRestore.Add(storypack, val);
			}
		}

		/// <summary>
		/// Unknown names are inserted as false, so a read also grows the map.
		/// </summary>
		public static bool GetCheckPurchaseRestoreReady(string storypack)
		{
			bool ret = false;
			if (CheckPurchaseRestore.ContainsKey(storypack))
			{
				ret = CheckPurchaseRestore[storypack];
			}
			else
			{
				CheckPurchaseRestore.Add(storypack, false);
			}
			return ret;
		}

		public static void InitCheckPurchaseRestore()
		{
			string[] names = StoryPackManager.GetAllDefinedPackNames();
			foreach (string name in names)
			{
				SetCheckPurchaseRestoreReady(name, false);
			}
		}

		private static void SetupCheckPurchaseRestoreAllReady()
		{
			string[] names = StoryPackManager.GetAllDefinedPackNames();
			foreach (string name in names)
			{
				SetCheckPurchaseRestoreReady(name, true);
			}
		}

		/// <summary>
		/// True only when every defined pack reads true, stopping at the first false; with no
		/// defined packs it returns true.
		/// </summary>
		private static bool CheckPurchaseRestoreReady()
		{
			bool ready = true;
			string[] names = StoryPackManager.GetAllDefinedPackNames();
			foreach (string name in names)
			{
				bool isReady = GetCheckPurchaseRestoreReady(name);
				if (isReady == false)
				{
					ready = false;
					break;
				}
			}
			Debug.Log("CheckPurchaseRestoreReady -- ready :" + ready);
			return ready;
		}

		// Update part of the RestorePurchase step
		public static void UpdatePurchaseRestoreStorypackDLCStatus(string storypack)
		{
			string iapcode = StoryPackManager.GetIAPCodeForPack(storypack);
			if(Purchaser.Instance.GetPurchaseDLCStatus(iapcode)==Purchaser.DLCState.Purchased)
			{
				Main.DLCCheckStatus status = GetCheckDLCStatus(storypack);
				Purchaser.Instance.SetPurchaseDLCStatus(iapcode, status.Status);
			}
			Debug.Log("Update purchase restore ("+storypack+") -- GetPurchaseDLCStatus:" + Purchaser.Instance.GetPurchaseDLCStatus(iapcode));
		}

		/// <summary>
		/// Same update as above, applied to every defined pack in turn.
		/// </summary>
		public static void UpdatePurchaseRestoreDLCStatus()
		{
			Debug.Log("Start update purchase restore dlc status");
			string[] names = StoryPackManager.GetAllDefinedPackNames();
			foreach (string name in names)
			{
				string iapcode = StoryPackManager.GetIAPCodeForPack(name);
				if(Purchaser.Instance.GetPurchaseDLCStatus(iapcode)==Purchaser.DLCState.Purchased)
				{
					Main.DLCCheckStatus status = GetCheckDLCStatus(name);
					Purchaser.Instance.SetPurchaseDLCStatus(iapcode, status.Status);
				}
				Debug.Log("Update purchase restore ("+name+") -- GetPurchaseDLCStatus:" + Purchaser.Instance.GetPurchaseDLCStatus(iapcode));
			}
		}

		/// <summary>
		/// Polls every 0.5 s until every pack is restore-ready, runs the status update once, then
		/// completes.
		/// </summary>
		static IObservable<Unit> DoUpdatePurchaseRestoreDLCStatus()
		{
			return Observable.Interval(TimeSpan.FromSeconds(0.5f))
				.Where(_ =>
				{
					bool ready = true;
					return CheckPurchaseRestoreReady()==ready;
				})
				.Do(_ => UpdatePurchaseRestoreDLCStatus())
				.FirstOrDefault()
				.AsUnitObservable();
		}

		/// <summary>
		/// Values are shared objects, so changing a DLCCheckStatus returned by GetCheckDLCStatus
		/// changes the map entry.
		/// </summary>
		public static Dictionary<string, DLCCheckStatus> CheckDLC = new Dictionary<string, DLCCheckStatus>();

		/// <summary>
		/// Touches only Checked; a new entry keeps the default Status of Downloading.
		/// </summary>
		public static void SetCheckDLCReady(string storypack, bool val)
		{
			if (CheckDLC.ContainsKey(storypack))
			{
				CheckDLC[storypack].Checked = val;
			}
			else
			{
				DLCCheckStatus obj = new DLCCheckStatus();
				obj.Checked = val;
				CheckDLC.Add(storypack, obj);
			}
		}

		/// <summary>
		/// Setting a status always marks the entry as checked.
		/// </summary>
		public static void SetCheckDLCStatus(string storypack, Purchaser.DLCState status)
		{
			if (CheckDLC.ContainsKey(storypack))
			{
				CheckDLC[storypack].Checked = true;
				CheckDLC[storypack].Status = status;
			}
			else
			{
				DLCCheckStatus obj = new DLCCheckStatus();
				obj.Checked = true;
				obj.Status = status;
				CheckDLC.Add(storypack, obj);
			}
		}

		/// <summary>
		/// Unknown names get a new unchecked entry with status Downloading, stored before it is
		/// returned.
		/// </summary>
		public static DLCCheckStatus GetCheckDLCStatus(string storypack)
		{
			DLCCheckStatus ret;
			if (CheckDLC.ContainsKey(storypack))
			{
				ret = CheckDLC[storypack];
			}
			else
			{
				ret = new DLCCheckStatus();
				CheckDLC.Add(storypack, ret);
			}
			return ret;
		}

		/// <summary>
		/// Defaults are Checked false and Status Downloading until a setter changes them.
		/// </summary>
		public class DLCCheckStatus
		{
			public bool Checked;
			public Purchaser.DLCState Status = Purchaser.DLCState.Downloading;

			public DLCCheckStatus()
			{
			}
		}

		private static void InitCheckDLC()
		{
			string[] names = StoryPackManager.GetAllDefinedPackNames();
			foreach (string name in names)
			{
				SetCheckDLCReady(name, false);
			}
		}

		public static void SetupCheckDLCAllReady()
		{
			string[] names = StoryPackManager.GetAllDefinedPackNames();
			foreach (string name in names)
			{
				SetCheckDLCReady(name, true);
			}
		}

		// Purchase restore and DLC checker initiated
		public static void InitCheckStatus()
		{
			// for Check purchase
			SetupCheckPurchaseRestoreAllReady();

			// for Check DLC
			InitCheckDLC();

			// for all storypack already been downloaded
			string[] names = StoryPackManager.GetAllDefinedPackNames();
			foreach (string name in names)
			{
				SetCheckDLCStatus(name, Purchaser.DLCState.Downloaded);
				Debug.Log("Main.SetCheckDLCStatus(" + name + ") status:" + Purchaser.DLCState.Downloaded);
			}
		}

		static IObservable<Unit> PerformDLCDownload()
		{
			Debug.Log("PerformDLCDownload");
			return Observable.ReturnUnit();
		}

		static IObservable<Unit> DoDLCDownloadWork()
		{
			Debug.Log("DoDLCDownloadWork");
			return Observable.ReturnUnit()
				.SelectMany(_ =>
				{
					if (!didInit)
					{
						return PerformDLCDownload();
					}
					else
					{
						return Observable.ReturnUnit();
					}
				});
		}


		/// <summary>
		/// Each value is used as an index into OneTimeSettingStrings, so a new value needs its key
		/// at the same position or the lookup throws IndexOutOfRangeException.
		/// </summary>
		public enum OneTimeSettings
		{
			ShowEVLEDEXFundingDialog = 0,
			ViewedMissyOpeningScene = 1,
		}
		static string[] OneTimeSettingStrings = {
			"onetime_showbbcfundingdialog",
			"onetime_didseemissyopeningscene"
		};

		/// <summary>
		/// Only the key's presence counts; ClearSetting removes the key, which makes the event
		/// count as not done again.
		/// </summary>
		public static bool DidDoOnetimeEvent(OneTimeSettings setting)
		{
			return UnityEngine.PlayerPrefs.HasKey(OneTimeSettingStrings[(int)setting]);
		}
		/// <summary>
		/// Does not call PlayerPrefs.Save, so the flag is written when Unity saves PlayerPrefs, for
		/// example on application quit.
		/// </summary>
		public static void SetOnetimeEvent(OneTimeSettings setting)
		{
			UnityEngine.PlayerPrefs.SetInt(OneTimeSettingStrings[(int)setting], 1);
		}
		public static void ClearSetting(OneTimeSettings setting)
		{
			UnityEngine.PlayerPrefs.DeleteKey(OneTimeSettingStrings[(int)setting]);
		}

		// --------- Obb Download
		static IEnumerator WaitForOBB()
		{
			string mainPath = null;

			Debug.Log("Fetching OBB...");
			GooglePlayObbDownloadManager.GetGooglePlayObbDownloader().FetchOBB();

			do
			{
				yield return new WaitForSeconds(1f);
				mainPath = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader().GetMainOBBPath();
			}
			while (mainPath == null);
		}

		/// <summary>
		/// Logs the main OBB path relative to the expansion directory by cutting off expPath's
		/// length, and starts a fetch only when the main path is missing.
		/// </summary>
		static void BlockForOBBThenStart()
		{
			string expPath = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader().GetExpansionFilePath();

			if (expPath == null)
			{
				Debug.Log("External storage is not available!");
			}
			else
			{
				string mainPath = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader().GetMainOBBPath();
				Debug.Log("Main = ..." + (mainPath == null ? " NOT AVAILABLE" : mainPath.Substring(expPath.Length)));
				if (mainPath == null)
				{
					GooglePlayObbDownloadManager.GetGooglePlayObbDownloader().FetchOBB();
				}
			}
		}
	}
}
