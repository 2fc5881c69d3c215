/*
 * Placeholder command that does nothing and reports success immediately.
 */
using UnityEngine;
using UniRx;
using System;

namespace ValvaRel {
	public class NVEmpty : NVBase,INVCommand {
		public IObservable<bool> RxRun() {
			return Observable.Return(true);
		}

		public string Name() {
			return "NVEmpty";
		}

		public string StageName {
			get { return string.Empty; }
		}
	}
}
