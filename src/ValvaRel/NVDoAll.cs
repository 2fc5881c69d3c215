using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UniRx;
using System;

namespace ValvaRel {
	/// <summary>
	/// The DoAll node will execute all the child NVNodes that it has in the heirarchy that are left enabled/checked.
	/// </summary>
	public class NVDoAll : NVBase, INVCommand {
		public IObservable<bool> RxRun() {
			// Ids come from a static counter shared by all DoAll nodes and only label log lines.
			id = GlobalDoAllID;
			GlobalDoAllID++;
			var results = new List<IObservable<bool>>();
			for (int i = 0; i < gameObject.transform.childCount; i++) {
				var tr = gameObject.transform.GetChild(i);
				if (tr.gameObject.activeSelf == false) {
					Debug.LogFormat("[DoAll {0}] node:{1}, skipping inactive", id, tr.gameObject.name);
					continue;
				}
				var c = tr.GetComponent<INVCommand>();
				// Deactivating the child first means a later run of this node skips it.
				tr.gameObject.SetActive(false);
				results.Add(c.RxRun());
			};

			return Observable.WhenAll(results).Select(_ => true);

		}

		static int GlobalDoAllID;
		int id;

		public string Name() {
			return "NVDoAll";
		}

		public string StageName {
			get { return string.Empty; }
		}
	}
}
