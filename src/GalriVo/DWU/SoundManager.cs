/*
 * Singleton that plays music and voice-over events through the Fabric audio engine and picks
 * per-stage sounds from a table keyed by stage name. Init loads that table from a local JSON file,
 * while the remote request builds the same table from a sheet's header row and cell rows. Music
 * and voice-over each track one current event name: PlayMusic and PlayVO set it, and Notify clears
 * it when the engine reports that event finished. Notify is passed as the callback on every post.
 * It also keeps a short-lived record of started event names, which PlayVO's delayed check reads.
 */
using
System;
using
System.Collections.Generic;
using
System.Reflection;
using
UnityEngine;
using
UniRx;
using
GalriVo.Utility;
using
Newtonsoft.Json;
using
Newtonsoft.Json.Linq;
using
Fabric;

namespace GalriVo.DWU
{
	public class SoundManager
	{
		protected static SoundManager instance;

		/// <summary>
		/// Event name of the current music, or empty when there is none. PlayMusic sets it even
		/// when the post fails, and Notify clears it on finish.
		/// </summary>
		protected string playingMusic = string.Empty;
		/// <summary>
		/// Event name of the current voice-over. While it is non-empty, PlayVO refuses new lines
		/// unless overwrite is set.
		/// </summary>
		protected string playingVO = string.Empty;
		/// <summary>
		/// Name of the SoundData list field the current voice-over came from. PlayCurrentInGameVO
		/// sets it, and it is cleared together with playingVO.
		/// </summary>
		public string playingCurrentVOType = string.Empty;
		/// <summary>
		/// Ensures the scene is searched for a FabricManager at most once, even when none is found.
		/// </summary>
		protected bool isSearchedFabric = false;
		protected GameObject fabricObject = null;
		/// <summary>
		/// Sound Table.
		/// </summary>
		protected Dictionary<string, SoundData> soundTable;
		/// <summary>
		/// Record played sound in 30 sec, prevent repeat playing.
		/// </summary>
		protected Dictionary<string, IDisposable> playedSoundTable = new Dictionary<string, IDisposable>();
		/// <summary>
		/// Private so callers go through GetInstance, which creates the shared instance on its
		/// first call.
		/// </summary>
		private SoundManager() { }

		public static SoundManager GetInstance()
		{
			if (instance == null)
			{
				instance = new SoundManager();
			}
			return instance;
		}

		/// <summary>
		/// sound init, call this at app starting procedure.
		/// </summary>
		/// <returns>The init.</returns>
		public IObservable<Unit> Init()
		{
			// soundTable is assigned inside the pipeline, so it is set only once the caller
			// subscribes and the file has parsed.
			var observable = this.RequestSoundTableFromLocal();
			observable = observable.Do<Dictionary<string, SoundData>>(data => {
				this.soundTable = data;
			});

			return observable.AsUnitObservable();
		}

		public IObservable<Dictionary<string, SoundData>> RequestSoundTableFromRemote()
		{
			var spreadSheetID = "YOUR_SPREADSHEET_ID";
			var workSheet = "GameplayMusic&VO";
			var data = new Dictionary<string, string>() {
				{"id", spreadSheetID},
				{"sheet", workSheet},
			};
			// Each row becomes one SoundData stored under its LevelID cell. A later row with the
			// same LevelID replaces an earlier one, and a row lacking that column is stored under
			// an empty key. This lambda also replaces the soundTable field itself.
			var observable = SGAPI.Get("/sheet", data).Select(www => {
				soundTable = new Dictionary<string, SoundData>();
				var parseData = JsonConvert.DeserializeObject<ParseData>(www.text);
				foreach (var row in parseData.rows) {
					var levelID = this.GetStringFieldFromColumn("LevelID", row, parseData.columns);
					var soundData = new SoundData();
					soundData.LevelID = levelID;
					soundData.Music = this.GetStringFieldFromColumn("Music", row, parseData.columns);
					soundData.Win = this.GetArrayFieldFromColumn("Win", row, parseData.columns);
					soundData.Lose = this.GetArrayFieldFromColumn("Lose", row, parseData.columns);
					soundData.Idle = this.GetArrayFieldFromColumn("Idle", row, parseData.columns);
					soundData.Random = this.GetArrayFieldFromColumn("Random", row, parseData.columns);
					// Sheet headers differ from field names here: "Turn Limit" fills TurnLimit and
					// "Do Something Right" fills SomethingRight.
					soundData.TurnLimit = this.GetArrayFieldFromColumn("Turn Limit", row, parseData.columns);
					soundData.SomethingRight = this.GetArrayFieldFromColumn("Do Something Right", row, parseData.columns);
					soundTable[levelID] = soundData;
				}
				return soundTable;
			});

			return observable.CatchIgnore((WWWErrorException ex) => {
				Debug.Log("GetWWW raw exception:" + ex.RawErrorMessage);
				Debug.Log("GetWWW msg exception:" + ex.Message);
				throw ex;
			});
		}

		public IObservable<Dictionary<string, SoundData>> RequestSoundTableFromLocal()
		{
			// The file text is read as a JSON object mapping each key to a SoundData, with
			// SoundData's field names as the property names.
			var filepath = Path.ReadSystem("Config/gameplay_sound.bin");
			return ObservableWWW.GetWWW(filepath).Select((www) => {
				return JsonConvert.DeserializeObject<Dictionary<string, SoundData>>(www.text);
			});
		}

		/// <summary>
		/// Finds the first column whose header equals columnName exactly and returns that row's
		/// cell. A missing header, or a row shorter than the header list, yields an empty string.
		/// Example: columns [LevelID, Music, Win] with row [L1, m] gives index 2 for Win, which is
		/// not below the row length of 2, so the result is empty.
		/// </summary>
		protected string GetStringFieldFromColumn(string columnName, List<string> row, List<string> columns)
		{
			var index = -1;
			for (var i = 0; i < columns.Count; i++) {
				if (columns[i] == columnName) {
					index = i;
					break;
				}
			}
			if (index >= row.Count) {
				index = -1;
			}
			if (index < 0) {
				return string.Empty;
			}

			return row[index];
		}

		/// <summary>
		/// Splits a multi-line cell into entries, one per line. Example: "a\r\n\r\nb" loses its
		/// carriage returns to become "a\n\nb", splits into [a, "", b], and the empty entry is
		/// removed, leaving [a, b].
		/// </summary>
		protected List<string> GetArrayFieldFromColumn(string columnName, List<string> row, List<string> columns)
		{
			var cell = this.GetStringFieldFromColumn(columnName, row, columns);
			cell = cell.Replace("\r", string.Empty);
			if (string.IsNullOrEmpty(cell)) {
				return new List<string>();
			}

			var list = new List<string>(cell.Split('\n'));
			var i = 0;
			// The index advances only when nothing is removed, because RemoveAt shifts the next
			// item into position i.
			while (i < list.Count) {
				if (string.IsNullOrEmpty(list[i])) {
					list.RemoveAt(i);
				} else {
					i++;
				}
			}
			return list;
		}

		/// <summary>
		/// Play the specified sound by eventName.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		public bool Play(string eventName)
		{
			if (string.IsNullOrEmpty(eventName)) {
				return false;
			}
			// The FabricManager is looked up lazily on the first call. The flag is set before the
			// search, so a scene without one is never searched again and every later Play returns
			// false.
			if (isSearchedFabric == false && (fabricObject == null)) {
				isSearchedFabric = true;
				var fabricManager = GameObject.FindObjectOfType<Fabric.FabricManager>();
				if (fabricManager != null) {
					fabricObject = fabricManager.gameObject;
				}
			}
			if (fabricObject != null) {
				// Notify is registered as the callback here, which is how playingMusic, playingVO
				// and playedSoundTable learn of starts and finishes.
				return Fabric.EventManager.Instance.PostEventNotify(eventName, fabricObject, Notify);
			}

			return false;
		}

		public void Stop(string eventName)
		{
			// Does nothing until Play has found the FabricManager, since fabricObject is set only
			// there.
			if (fabricObject != null) {
				EventManager.Instance.PostEventNotify(eventName, EventAction.StopSound, null, fabricObject, Notify);
			}
		}

		public void PlayMusicWithCurrentStage()
		{
			// Needs soundTable loaded by Init or the remote request. A stage name with no table
			// entry falls back to the default music event, and an empty stage name plays nothing.
			var stageName = StageManager.GetInstance().Config.name;
			var eventName = "mus/game/default";
			if (string.IsNullOrEmpty(stageName)) {
				return;
			}
			if (soundTable.ContainsKey(stageName)) {
				eventName = soundTable[stageName].Music;
			}

			this.PlayMusic(eventName);
		}

		/// <summary>
		/// Plays the music.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		public void PlayMusic(string eventName)
		{
			// Replaying the current music does nothing. Otherwise the old music is stopped before
			// the new name is recorded and posted.
			if (eventName == playingMusic) {
				return;
			}
			if (!string.IsNullOrEmpty(playingMusic)) {
				this.Stop(playingMusic);
			}
			playingMusic = eventName;
			this.Play(playingMusic);
		}

		/// <summary>
		/// Stops the music.
		/// </summary>
		public void StopMusic(string eventName = "")
		{
			// With no name given, this stops the current music, or returns when none is recorded.
			// playingMusic is left for Notify to clear on finish.
			if (string.IsNullOrEmpty(eventName)) {
				if (!string.IsNullOrEmpty(playingMusic)) {
					eventName = playingMusic;
				}
				else { 
					return;
				}
			}
			this.Stop(eventName);
		}

		/// <summary>
		/// Plays the VO.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="overwrite">overwrite playing sound.</param>
		public bool PlayVO(string eventName, bool overwrite = false)
		{
			if (string.IsNullOrEmpty(eventName)) {
				return false;
			}
			// Only one voice-over is tracked. A busy slot rejects the new line unless overwrite is
			// set, in which case the old line is stopped first.
			if (!string.IsNullOrEmpty(playingVO)) {
				if (overwrite) {
					this.Stop(playingVO);
				} else {
					return false;
				}
			}

			// playingVO is recorded only after a successful post.
			if (this.Play(eventName)) {
				playingVO = eventName;
				// After 0.1 seconds, the slot is freed if this line is still current and Notify
				// has not recorded its start in playedSoundTable. A line that never reported a
				// start therefore does not block later voice-over.
				Observable.Return(eventName).Delay(TimeSpan.FromSeconds(0.1f)).Subscribe((e) => {
					if (playingVO == e && !playedSoundTable.ContainsKey(e)) {
						playingVO = string.Empty;
						playingCurrentVOType = string.Empty;
					}
				});
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stops the VO.
		/// </summary>
		public void StopVO(string eventName = "")
		{
			// Same defaulting as StopMusic, using the current voice-over.
			if (string.IsNullOrEmpty(eventName)) {
				if (!string.IsNullOrEmpty(playingVO)) {
					eventName = playingVO;
				} else {
					return;
				}
			}
			Stop(eventName);
		}

		public bool HasPlayingVO()
		{
			return !string.IsNullOrEmpty(playingVO);
		}

		/// <summary>
		/// type must be the name of one of SoundData's List&lt;string&gt; fields, such as Win or
		/// TurnLimit, because the list is fetched by reflection. A random entry is tried, and
		/// playingCurrentVOType is set only when PlayVO accepts it. Example: a Lose list of three
		/// names draws an index from 0 to 2, since Range's integer upper bound is exclusive.
		/// </summary>
		public bool PlayCurrentInGameVO(string type, bool overwrite = false)
		{
			string stageName = StageManager.GetInstance().Config.name;
			if (string.IsNullOrEmpty(stageName)) {
				return false;
			}
			if (soundTable.ContainsKey(stageName)) {
				var data = soundTable[stageName];
				var eventNames = data.GetType().GetField(type).GetValue(data) as List<string>;
				if (eventNames.Count > 0) {
					int rand = UnityEngine.Random.Range(0, eventNames.Count);
					var isSuccess = PlayVO(eventNames[rand], overwrite);
					if (isSuccess) {
						playingCurrentVOType = type;
						return true;
					}
				}
			}

			return false;
		}

		public void Notify(EventNotificationType type, string eventName, object info, GameObject gameObject)
		{
			// On finish, clears whichever current slot holds this name and cancels its 30-second
			// timer, so the name is recorded afresh on its next start.
			if (type == EventNotificationType.EventFinish) {
				if (playingMusic == eventName) {
					playingMusic = string.Empty;
				}
				if (playingVO == eventName) {
					playingVO = string.Empty;
					playingCurrentVOType = string.Empty;
				}
				if (playedSoundTable.ContainsKey(eventName) && playedSoundTable[eventName] != null) {
					playedSoundTable[eventName].Dispose();
					playedSoundTable.Remove(eventName);
				}
			}
			if (type == EventNotificationType.EventStart){
				if (!string.IsNullOrEmpty(eventName) && !playedSoundTable.ContainsKey(eventName)) {
					// A guard keeps one 30-second timer per name. When it fires, the name is
					// dropped, unless EventFinish disposed the timer and dropped it first.
					playedSoundTable[eventName] = Observable.Return(eventName).Delay(TimeSpan.FromSeconds(30)).Subscribe((e) => {
						if (playedSoundTable.ContainsKey(e)) {
							playedSoundTable.Remove(e);
						}
					});
				}
			}

		}

	}
}
