/*
 * Dialog panel that reveals a speaker's line a few characters per timer tick and can be shown or
 * hidden on demand. Say returns an observable that emits once after the full text is in place, so
 * callers can chain on the reveal finishing. Show clears both labels before activating the panel,
 * and Hide deactivates it. Both run on Unity's main thread.
 */
using System.Collections.Generic;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace ValvaRel {
	public class GlobalDialogBox : MonoBehaviour {
		[SerializeField] private Image frame;
		[SerializeField] private Text text;
		[SerializeField] private Text talkerName;

		private Vector3 originalScale;

		void Start() {
			// Starts hidden; the first Say tick or Show activates the panel.
			gameObject.SetActive(false);
			originalScale = gameObject.transform.localScale;
		}

		/// <summary>
		/// updateRate is in milliseconds. For a 10-character line at 4 chars per tick, ticks 0, 1
		/// and 2 show 0, 4 and 8 characters, tick 3 stops, and completion fills in the whole text.
		/// An empty line stops at tick 0, so the panel is not activated.
		/// </summary>
		public IObservable<Unit> Say(float updateRate, int charsPerTick, string toSay, string name) {
			var result = new List<IObservable<Unit>>();
			result.Add(Observable.Interval(TimeSpan.FromMilliseconds(updateRate))
				.TakeWhile(f => f * charsPerTick < toSay.Length)
				.Do(f => {
					talkerName.text = name;
					text.text = (f * charsPerTick >= toSay.Length) ? toSay : toSay.Substring(0, (int)(f * charsPerTick));
					gameObject.SetActive(true);
				})
				.DoOnCompleted(() => { text.text = toSay; })
				.AsUnitObservable());
			// LastOrDefault holds back the per-tick emissions and emits a single value when the
			// reveal completes.
			return Observable.Concat(result.ToArray()).LastOrDefault();
		}

		public IObservable<Unit> Show() {
			return Observable.Start(() => {
				talkerName.text = string.Empty;
				text.text = string.Empty;
				gameObject.SetActive(true);
			}, Scheduler.MainThread).AsUnitObservable();
		}

		public IObservable<Unit> Hide() {
			return Observable.Start(() => {
				gameObject.SetActive(false);
			}, Scheduler.MainThread).AsUnitObservable();
		}
	}
}
