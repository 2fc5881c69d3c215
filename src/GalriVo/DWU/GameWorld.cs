/*
 * Bootstraps the scene: Awake records this object as the shared instance, shows the scene mask,
 * and chains game, stage, board and ability setup before starting the gem board. A static path
 * cache lets the property getters resolve scene objects by slash-separated path.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU {


	public class GameWorld : MonoBehaviour {
		protected static GameWorld instance;


		public GameWorld() {
		}

		public static GameWorld GetInstance() {
			return instance;
		}

		void Awake() {
			instance = this;
			Find("UI/SceneMask").SetActive(true);
			// Each SelectMany makes its call only after the previous step emits, so setup runs
			// strictly in this order.
			var all = Observable.ReturnUnit()
				.SelectMany(_ => Main.InitGame())
				.SelectMany(_ => StageManager.GetInstance().Init())
				.SelectMany(_ => StageManager.GetInstance().LoadStage(""))
				.SelectMany(_ => GemBoard.GetInstance().Init())
				.SelectMany(_ => AbilityManager.GetInstance().Init());
			Main.Init(true, all)
				.SelectMany(_ => GemBoard.GetInstance().Run())
				.Subscribe();
		}

		protected static Dictionary<string, GameObject> findDict = new Dictionary<string, GameObject>();

		public static GameObject Find(string path) {
			// A destroyed object compares equal to null, so its stale entry is dropped and the
			// path resolved again.
			if (findDict.ContainsKey(path)) {
				if (findDict[path] == null) {
					findDict.Remove(path);
				} else {
					return findDict[path];
				}
			}
			var segments = path.Split('/');
			GameObject go = null;
			// The first segment is matched by name among active scene objects, later ones only
			// among direct children, e.g. "UI/SceneMask" finds UI, then its child SceneMask.
			for (var i = 0; i < segments.Length; ++i) {
				if (go == null) {
					var o = GameObject.Find(segments[i]);
					// Failed lookups are not cached, so they are retried next call.
					if (o == null) {
						return null;
					}
					go = o;
				} else {
					var o = go.transform.Find(segments[i]);
					if (o == null) {
						return null;
					}
					go = o.gameObject;
				}
			}
			findDict[path] = go;
			return go;
		}

		public GameObject GemPool {
			get { return Find("GameWorld/GemBoard/GemPool"); }
			private set { }
		}
			
		public GameObject GemRoot {
			get { return Find("GameWorld/GemBoard/GemRoot"); }
			private set { }
		}

		public GameObject GridRoot {
			get { return Find("GameWorld/GemBoard/GridRoot"); }
			private set { }
		}
			
		public GameObject Wave {
			get { return Find("GameWorld/Wave"); }
			private set { }
		}

		public GameObject Player {
			get { return Find("GameWorld/Player"); }
			private set { }
		}

		public GameObject Enemy {
			get { return Find("GameWorld/Enemy"); }
			private set { }
		}
			
		public GameObject SummonRoot {
			get { return Find("GameWorld/GemBoard/SummonRoot"); }
			private set { }
		}

		public GameObject WaveSuccessCondition {
			get { return Find("UI/WaveSuccessCondition"); }
			private set { }
		}

		public GameObject WaveFailureCondition {
			get { return Find("UI/WaveFailureCondition"); }
			private set { }
		}
			
	}

}
