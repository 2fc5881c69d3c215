/*
 * Chooses and loads stage configuration files, keeps the chosen path in a reactive property, and
 * writes level progress into the active save. A list of stage file paths is loaded once from
 * Config/stage_list.json, and folder listings, next-stage lookups and stage checks are all derived
 * from it by prefix matching. The expected order is SetStoryPack, then Init, which loads the list
 * and resolves the starting path, then LoadStage to read the JSON config. LoadNextStage and
 * HasNextStage then step through the current folder. ClearStage and ClearPack record completion
 * only while a story pack and matching progress are set, and TryClearTutorial marks the tutorial
 * passed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GalriVo.Utility;
using UniRx;
using UnityEngine;
using System.Linq;

namespace GalriVo.DWU
{
	/// <summary>
	/// One entry in a folder listing, either a stage file or a subfolder. path is the folder path
	/// plus name, with no .json suffix.
	/// </summary>
	public class StageNode
	{
		public string path;
		public string name;
	}

	public class StageManager
	{
		/// <summary>
		/// current stage path.
		/// </summary>
		protected ReactiveProperty<string> currentPath;
		/// <summary>
		/// Saved progress for the current pack. It is null in development and direct modes, and
		/// after Init discards an entry whose level holds a slash.
		/// </summary>
		protected PackProgress progress;
		protected FrontEnd.DWU.StoryPackItem storyPack;
		/// <summary>
		/// Stage file paths with the Stages/ prefix and .json suffix, the form IsStageSync compares
		/// against. It stays null until InitWithStageList succeeds.
		/// </summary>
		protected List<string> stageList;
		protected GameConfig gameConfig;
		protected static StageManager instance;

		/// <summary>
		/// Path used when no story pack is set or the story search finds nothing. Unlike paths
		/// built by Init, it keeps its .json suffix.
		/// </summary>
		protected string defaultPath = "Stages/Story1Level/Story1_01.json";
		/// <summary>
		/// Target of direct mode, set by SetStoryPack. Init strips its Stages/ prefix in place.
		/// </summary>
		protected string goPath = string.Empty;
		/// <summary>
		/// Tutorial pack key, folder and stage name, used by TryClearTutorial and IsTutorialMode.
		/// </summary>
		protected string tutorialPack = "story_pack_001";
		protected string tutorialFolder = "Stages/Story1Level";
		protected string tutorialStage = "Story1_03";

		private StageManager()
		{
			// On a matching device name, the game starts from a test stage instead.
			if (SystemInfo.deviceName.ToLower().IndexOf ("john") >= 0 && SystemInfo.deviceName.ToLower().IndexOf("doe") >= 0) {
				defaultPath = "Stages/Test/john-test.json";
			}
		}

		public static StageManager GetInstance()
		{
			if (instance == null)
			{
				instance = new StageManager();
			}
			return instance;
		}

		/// <summary>
		/// StageManager init, call this at app starting procedure.
		/// </summary>
		/// <returns>The init.</returns>
		public IObservable<Unit> Init()
		{
			// Loads the stage list first so the folder listing below is ready synchronously, then
			// resolves the starting path. Config and progress are reset on each run, so LoadStage
			// must run again afterwards.
			return Observable.ReturnUnit()
				.SelectMany(_ => InitWithStageList(false))
				/**
				 * 共3種不同遊戲模式：
				 * 1. storyPack == null，開發模式，會載入根目錄下的defaultPath，主要是方便開發，讓開發人員
				 * 			可以可以自訂要開哪一個關卡。
				 * 2. 在橋接到關卡之前會先經由 goLevel()，此時 StageManager set 關於故事集到導向關卡的相關資訊，
				 * 			會進入直線關卡模式(goPath must not be empty)。在該模式中，除了第一次載入，其他皆會覆寫
				 * 			save中的存檔紀錄。
				 * 3. 故事集關卡模式(default)(goPath is empty)，會依據玩家設定之故事集與關卡記錄作後續的關卡
				 * 			設定，並且在預設閃到最新關卡時也會去比對玩家是否有進度落後狀況(如 1-4落後1-6)，來決
				 * 			定是否要修正玩家進度檔。
				 */
				.Do(_ => {
					/// reset config.
					gameConfig = null;

					/// reset progress.
					progress = null;

					/// initialize stage by story pack information.
					string path = defaultPath; // default development mode.
					if (this.storyPack != null) { // format: Stage/{folder}/{level}
						if (Main.ActiveSave != null) {
							this.progress = Main.ActiveSave.GetProgress(storyPack.m_PackKey);
							// Progress whose level contains a slash is discarded, so the search
							// below treats the pack as having none and may write fresh progress.
							if (progress != null && progress.level.IndexOf("/") >= 0) {
								this.progress = null;
							}
						}

						var folder = storyPack.m_Stage;
						var level = string.Empty;

						// Direct mode, use goPath.
						if (!string.IsNullOrEmpty(this.goPath)) {
							this.progress = null; // direct mode不該有progress的概念
							// Example: goPath "Stages/Story1Level/Story1_05" becomes
							// "Story1Level/Story1_05", giving folder Story1Level and level
							// Story1_05. Without a slash, the pack's own folder is kept and level
							// stays empty.
							goPath = goPath.Replace("Stages/", string.Empty);
							int pos = goPath.IndexOf("/");
							if (pos >= 0) {
								folder = goPath.Substring(0, pos);
								level = goPath.Substring(pos + 1);
							}
						} else if (this.progress != null) {
							folder = this.progress.folder;
							level = this.progress.level;
						}
						/// 既然已經這裡做遍歷，
						/// 下面可以就省下很多Coding工了。
						var stageNodeList = GetStageListByPath("Stages/" + folder).ToReadOnlyReactiveProperty().Value;
						var stageName = string.Empty;
						if (stageNodeList.Count > 0) {
							var firstStageName = string.Empty;
							var enterStageName = string.Empty;
							// The choice falls to the node named by level, else the first
							// uncleared stage, else the first stage. Example: stages 01, 02 and 03
							// with 01 cleared select 03 when level is 03, and 02 when level is
							// empty.
							foreach (var node in stageNodeList) {
								/// 過濾work in progress or else.
								if (!IsStageSync(node.path)) {
									continue;
								}
								// 找不到enterStage就可以透過這個當備胎
								if (string.IsNullOrEmpty(firstStageName)) {
									firstStageName = node.name;
								}
								var isPass = false;
								if (progress != null) {
									foreach (var clearLevel in this.progress.clearLevels) {
										if (node.name == clearLevel) {
											isPass = true;
											break;
										}
									}
								}
								// exact match.
								if (node.name == level) {
									stageName = node.name;
									break;
								}
								// if not match.
								if (!isPass && string.IsNullOrEmpty(enterStageName)) {
									enterStageName = node.name;
								}
							}
							if (string.IsNullOrEmpty(stageName)) {
								// 找進度，NotClear >> firstStageName
								if (!string.IsNullOrEmpty(enterStageName)) {
									stageName = enterStageName;
								}
								else if (!string.IsNullOrEmpty(firstStageName)) {
									stageName = firstStageName;
								}
							}
						}

						// 找到後要刪除progress內掛錯的關卡項目
						if (!string.IsNullOrEmpty(stageName)) {
							level = stageName;
							// Built without .json; LoadStage appends it.
							path = string.Format("Stages/{0}/{1}", folder, level);
							// Progress is written only in story mode with an active save and only when
							// none survived above, so existing progress is not overwritten here.
							if (string.IsNullOrEmpty(goPath) && this.progress == null && Main.ActiveSave != null) {
								Main.ActiveSave.SetProgress(storyPack.m_PackKey, folder, level);
								this.progress = Main.ActiveSave.GetProgress(storyPack.m_PackKey);
							}
						}
					}
					// The existing property is reused when present, so subscribers of CurrentPath
					// and the properties derived from it see the new path.
					if (this.currentPath == null) {
						this.currentPath = new ReactiveProperty<string>(path);
					} else {
						this.currentPath.Value = path;
					}
				})
				.Catch((Exception err) => {
					return Observable.Throw<Unit>(err);
				});
		}

		public IObservable<Unit> InitWithStageList(bool forceReload = false)
		{
			// forceReload drops the cached list. Otherwise a loaded list is kept and no request is
			// made. Any load failure surfaces as one generic exception.
			if (stageList != null && forceReload) {
				stageList = null;
			}
			if (stageList == null) {
				var filepath = Path.ReadSystem("Config/stage_list.json");
				return ObservableWWW.GetWWW(filepath)
					.Do((www) => {
						this.stageList = JsonConvert.DeserializeObject<List<string>>(www.text);
					})
					.Catch<WWW, Exception>(e => Observable.Throw<WWW>(new Exception("Load stage list failure!")))
					.AsUnitObservable();
			} else {
				return Observable.ReturnUnit();
			}
		}

		public List<string> StageList
		{
			get {
				return stageList;
			}
			set {
			}
		}

		public GameConfig Config
		{
			get {
				return gameConfig;
			}
			set {
			}
		}

		public GemBoardConfig GemBoardConfig
		{
			get {
				// Needs a config loaded by LoadStage, because gameConfig is null before that and
				// again after Init.
				return gameConfig.gemboard;
			}
			set {
			}
		}

		/// <summary>
		/// path = "Stages/" + current stage path + ".json"
		/// </summary>
		public ReadOnlyReactiveProperty<string> CurrentPath
		{
			get {
				// Creates the property from defaultPath when Init has not run. Each read wraps it
				// in a new read-only view.
				if (this.currentPath == null) {
					this.currentPath = new ReactiveProperty<string>(this.defaultPath);
				}
				return this.currentPath.ToReadOnlyReactiveProperty();
			}
			set {
			}
		}

		public ReadOnlyReactiveProperty<string> CurrentDisplayPath
		{
			get {
				// Reads currentPath directly, so Init or CurrentPath must have created it first.
				return this.currentPath.Select(path => GetDisplayPath(path)).ToReadOnlyReactiveProperty();
			}
			set {
			}
		}

		public ReadOnlyReactiveProperty<string> CurrentStageName
		{
			get {
				// Example: Stages/Story1Level/Story1_03.json gives Story1Level/Story1_03, then
				// Story1_03.
				return this.currentPath.Select((path) => {
					path = GetDisplayPath(path);
					int pos = path.LastIndexOf("/");
					if (pos >= 0) {
						path = path.Substring(pos + 1);
					}
					return path;
				}).ToReadOnlyReactiveProperty();
			}
			set {
			}
		}

		public ReadOnlyReactiveProperty<string> CurrentFolder
		{
			get {
				// Example: Stages/Story1Level/Story1_03.json gives Stages/Story1Level.
				return this.currentPath.Select((p) => {
					return GetFolder(p);
				}).ToReadOnlyReactiveProperty();
			}
			set {
			}
		}

		public void SetStoryPack(FrontEnd.DWU.StoryPackItem storyPack, string path = "")
		{
			// Takes effect on the next Init. A null pack selects development mode, and a non-empty
			// path selects direct mode.
			this.storyPack = storyPack;
			this.goPath = path;
		}

		public FrontEnd.DWU.StoryPackItem GetStoryPack()
		{
			return storyPack;
		}

		public string GetCurrentPackLocName()
		{
			return storyPack != null ? storyPack.m_LocName : string.Empty;
		}

		/// <summary>
		/// Loads the stage.
		/// </summary>
		/// <returns>The stage.</returns>
		public IObservable<GameConfig> LoadStage(string path = "")
		{
			// An empty argument reloads the current path, and the .json suffix is added when
			// missing. The normalized path becomes current before loading so that LoadNextStage
			// can match it.
			if (path == string.Empty) {
				path = this.currentPath.Value;
			}
			if (path.IndexOf(".json") < 0) {
				path += ".json";
			}
			this.currentPath.Value = path;


			// Example: Stages/Story1Level/Story1_02.json yields folder Story1Level and level
			// Story1_02. These are written to progress and saved when story progress is tracked.
			var displayPath = this.currentPath.Value;
			displayPath = displayPath.Replace(".json", string.Empty);
			displayPath = displayPath.Replace("Stages/", string.Empty);
			int pos = displayPath.LastIndexOf("/");
			var folder = displayPath.Substring(0, pos);
			var level = displayPath.Substring(pos + 1);
			if (this.storyPack != null && Main.ActiveSave != null && this.progress != null) {
				this.progress.folder = folder;
				this.progress.level = level;
				SaveManager.SaveToPlayerPrefs(Main.ActiveSave).Subscribe();
			}
			path = Path.ReadSystem(path);
			return ObservableWWW.GetWWW(path)
					.Select(www => {
						// gameConfig changes only when the file loads and parses. A failure
						// carries the resolved path in its message.
						this.gameConfig = JsonConvert.DeserializeObject<GameConfig>(www.text);
						return this.gameConfig;
					}).Catch<GameConfig, Exception>(e => Observable.Throw<GameConfig>(new Exception("Load stage config failure! Path:" + path)));
		}

		public void ClearStage()
		{
			// A clear is recorded only when the progress belongs to the pack's own folder. A level
			// already in clearLevels returns without saving.
			if (this.storyPack != null && Main.ActiveSave != null && this.progress != null && this.storyPack.m_Stage == this.progress.folder) {
				foreach (var clearLevel in this.progress.clearLevels) {
					if (clearLevel == this.progress.level) {
						return;
					}
				}
				this.progress.clearLevels.Add(this.progress.level);
				var levelID = string.Format("{0}/{1}", this.progress.folder, this.progress.level);
				// The save-wide list uses folder/level keys, and the achievement check runs only
				// when a key is first added. TryClearTutorial is told not to save, because one
				// save follows.
				if (!Main.ActiveSave.ClearLevelList.Contains (levelID)) {
					Main.ActiveSave.ClearLevelList.Add (levelID);
					LevelAndAchievementSystem.Instance.SetClearLevelAchievement();
				}
				TryClearTutorial (false);
				SaveManager.SaveToPlayerPrefs(Main.ActiveSave).Subscribe();
			}
		}
			
		/// <summary>
		/// Check the story pack is free or iap purchased.
		/// </summary>
		/// <returns>The pack progress free or purchased.</returns>
		public IObservable<bool> IsPackProgressFreeOrPurchased()
		{
			return IsPackProgressFreeOrPurchased(storyPack);
		}

		public IObservable<bool> IsPackProgressFreeOrPurchased(FrontEnd.DWU.StoryPackItem storypackItem)
		{
			// Resolves true when there is no pack, no save or no progress for it. Otherwise the
			// progress level's position in the folder listing decides: positions below m_Free are
			// free, and others need a purchase state other than NotPurchased. Example: m_Free 3
			// frees positions 0 to 2. A level missing from the listing keeps index -1, which is
			// below any m_Free of zero or more.
			var observable = Observable.Return(storypackItem).SelectMany((FrontEnd.DWU.StoryPackItem item) => {
					if(item == null) {
						return Observable.Return(true);
					}
					if (Main.ActiveSave == null) {
						return Observable.Return(true);
					}
					var progress = Main.ActiveSave.GetProgress(item.m_PackKey);
					if (progress == null) {
						return Observable.Return(true);
					}
					// GetFolder cuts the trailing slash, giving Stages/ plus the pack folder.
					var path = GetFolder("Stages/" + storypackItem.m_Stage + "/");
					return GetStageListByPath(path).Select((items) => {
						var levelname = progress.level;
						var levelIndex = -1;
						for(var i = 0; i < items.Count; i++) {
							if(items[i].name == levelname) {
								levelIndex = i;
								break;
							}
						}
						if (levelIndex < item.m_Free) {
							return true;
						}
						return Purchaser.Instance.IsPurchased(item.m_PayDetails.m_IAPCode) != Purchaser.DLCState.NotPurchased;
					});
				});
			return observable;
		}

		public bool TryClearTutorial(bool autoSave = true)
		{
			// Returns false when there is no save, the tutorial is already passed, or the current
			// pack is not the tutorial pack.
			if (Main.ActiveSave == null || Main.ActiveSave.IsPassTutorial) {
				return false;
			}
			if (storyPack == null || storyPack.m_PackKey != tutorialPack) {
				return false;
			}
			// Playing the tutorial stage itself passes it. Elsewhere, saved progress must show the
			// tutorial stage cleared or reached past: the listing is walked, and meeting the
			// tutorial stage before the progress level counts. Example: in a listing of 01 to 05
			// with tutorial 03, level 04 passes and level 02 does not. With no saved progress for
			// the tutorial pack, the tutorial is passed.
			if (GetInstance ().CurrentStageName.Value != tutorialStage) {
				var progress = Main.ActiveSave.GetProgress (tutorialPack);
				if (progress != null) {
					var isPass = false;
					foreach (var clearLevel in progress.clearLevels) {
						if (clearLevel == tutorialStage) {
							isPass = true;
							break;
						}
					}
					if (!isPass) {
						var list = GetStageListByPathForced(tutorialFolder);
						foreach(var node in list) {
							if (node.name == tutorialStage) {
								isPass = true;
								break;
							}
							if (node.name == progress.level) {
								break;
							}
						}
					}
					if (!isPass) {
						return false;
					}
				}
			}
			// Sets both flags. autoSave false lets a caller save once after making further
			// changes.
			Main.ActiveSave.IsPassTutorial = true;
			Main.ActiveSave.HasPassTutorialHint = true;
			if(autoSave) {
				SaveManager.SaveToPlayerPrefs(Main.ActiveSave).Subscribe();
			}
			return true;
		}

		public bool IsTutorialMode()
		{
			// With no save, tutorial mode is assumed.
			if (Main.ActiveSave != null && Main.ActiveSave.IsPassTutorial) {
				return false;
			}
			if (Main.ActiveSave != null && Main.ActiveSave.IsPackCleared(tutorialPack)) {
				return false;
			}
			return true;
		}

		public bool ClearPack()
		{
			// Same guard as ClearStage. Returns true only the first time the pack is cleared,
			// which also saves and reports the pack achievement.
			if (this.storyPack != null && Main.ActiveSave != null && this.progress != null && this.storyPack.m_Stage == this.progress.folder) {
				if (!Main.ActiveSave.IsPackCleared(this.progress.packName)) {
					Main.ActiveSave.ClearPack(this.progress.packName);
					SaveManager.SaveToPlayerPrefs(Main.ActiveSave).Subscribe();
					LevelAndAchievementSystem.Instance.SetCompletePackAchievement(this.progress.folder);
					return true;
				}
			}
			return false;
		}

		public bool IsDevelopmentMode()
		{
			return this.storyPack == null;
		}

		/// <summary>
		/// goPath keeps its value until SetStoryPack replaces it, so direct mode lasts until then.
		/// </summary>
		public bool IsDirectMode()
		{
			return this.storyPack != null && !string.IsNullOrEmpty(this.goPath);
		}
		/// <summary>
		/// trying load next stage.
		/// </summary>
		/// <returns>The next stage.</returns>
		public IObservable<GameConfig> LoadNextStage()
		{
			// Looks up the current folder listing and loads the first stage file after the current
			// one, skipping subfolder entries. Emits null when the current path is not in the
			// listing or nothing follows it. The match relies on the .json suffix that LoadStage
			// adds.
			if (this.currentPath.Value == null) {
				return Observable.Return<GameConfig>(null);
			}
			var path = GetFolder(this.CurrentPath.Value);
			return this.GetStageListByPath(path)
					.SelectMany((List<StageNode> items) => {
						var isFound = false;
						// find next stage.
						for (var i = 0; i < items.Count; i++) {
							if (isFound) {
								if(this.IsStageSync(items[i].path)) {
									return LoadStage(items[i].path);
								}
							} else if (items[i].path + ".json" == this.currentPath.Value) {
								isFound = true;
							}
						}
						// no next stage will return null.
						return Observable.Return<GameConfig>(null);
					});
		}

		/// <summary>
		/// has the next stage?
		/// </summary>
		/// <returns>The next stage.</returns>
		public IObservable<bool> HasNextStage()
		{
			if (this.currentPath.Value == null) {
				return Observable.Return(false);
			}
			// Same search as LoadNextStage but without loading; keep the two searches alike.
			var path = GetFolder(this.CurrentPath.Value);
			return this.GetStageListByPath(path)
				.Select((List<StageNode> items) => {
					var isFound = false;
					// find next stage exist?
					for (var i = 0; i < items.Count; i++) {
						if (isFound) {
							if (this.IsStageSync(items[i].path)) {
								return true;
							}
						} else if (items[i].path + ".json" == this.currentPath.Value) {
							isFound = true;
						}
					}
					return false;
				});
		}

		/// <summary>
		/// Return always non-null value.
		/// But this operation didn't check whether story pack output stage is valid. To check should use before.
		/// </summary>
		/// <returns>The stage list by path forced.</returns>
		/// <param name="path">Path.</param>
		public List<StageNode> GetStageListByPathForced(string path = "")
		{
			// An empty path falls back to the current folder, and a trailing slash is removed.
			path = path.Replace(".json", string.Empty);
			if (path == string.Empty) {
				path = CurrentFolder.Value; // current path must match "XXX/XXXXX.json"
			}
			if(path.LastIndexOf("/") == path.Length - 1) {
				path = path.Substring(0, path.Length - 1);
			}
			// Keys remove duplicates: a direct file yields its name without .json, and a deeper
			// file yields its first subfolder. Example: for Stages/A, the entries
			// Stages/A/L1.json, Stages/A/Sub/L2.json and Stages/A/Sub/L3.json give the nodes L1
			// and Sub. With no stage list loaded, the result is empty.
			var dict = new Dictionary<string, StageNode>();
			if (this.stageList != null) {
				foreach (var stagePath in this.stageList) {
					if (stagePath.IndexOf(path + "/") == 0) {
						var nodeName = stagePath;
						nodeName = nodeName.Replace(".json", string.Empty);
						nodeName = nodeName.Replace(path + "/", string.Empty);
						int pos = nodeName.IndexOf("/");
						if (pos >= 0) { // is a folder
							nodeName = nodeName.Substring(0, pos);
						}
						if (!dict.ContainsKey(nodeName)) {
							var node = new StageNode();
							node.path = path + "/" + nodeName;
							node.name = nodeName;
							dict[nodeName] = node;
						}
					}
				}
			}
			// List order follows the dictionary's enumeration.
			var list = new List<StageNode>();
			foreach (var kvp in dict) {
				list.Add(kvp.Value);
			}
			return list;
		}

		public IObservable<List<StageNode>> GetStageListByPath(string path = "")
		{
			path = path.Replace(".json", string.Empty);
			// Loads the stage list on first use, before listing.
			if(this.stageList == null) {
				return Observable.Return(path)
					.SelectMany(p => InitWithStageList(false).Select((_) => this.GetStageListByPathForced(p)));
			} else {
				return Observable.Return(this.GetStageListByPathForced(path));
			}
		}

		public IObservable<bool> IsStage(string path)
		{
			path = path.Replace(".json", string.Empty);
			// Waits for the stage list to be available, then checks the path.
			return GetStageListByPath(path).Select(_ => {
				return IsStageSync(path);
			});
		}

		public bool IsStageSync(string path)
		{
			// Needs stageList loaded. Only an exact file entry matches, so subfolder nodes return
			// false.
			foreach (var stagePath in this.stageList) {
				if (stagePath == path + ".json") {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// format "Stages/StoryXLevel/StoryX_XX" to "StoryXLevel/StoryX_XX"
		/// </summary>
		/// <returns>The display path.</returns>
		/// <param name="path">Path.</param>
		public static string GetDisplayPath(string path)
		{
			path = path.Replace("Stages/", string.Empty);
			path = path.Replace(".json", string.Empty);
			return path;
		}

		/// <summary>
		/// format "Stages/StoryXLevel/StoryX_XX.json" to "Stages/StoryXLevel"
		/// </summary>
		/// <returns>The folder.</returns>
		/// <param name="path">Path.</param>
		public static string GetFolder(string path)
		{
			// remove tail file path.
			var pos = path.LastIndexOf("/");
			// A path with no slash comes back unchanged.
			if (pos >= 0) {
				path = path.Substring(0, pos);
			}
			return path;
		}
	}
}
