/*
 * Logs its name and returns an observable that emits a single true after a timed sequence of
 * delays and ticks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using System;

namespace ValvaRel {
    public class NVTest : NVBase, INVCommand {

        private void Start() {

        }

        private void Update() {

        }

        public string Name() { return "NVTest"; }

        public IObservable<bool> RxRun() {

            Debug.Log("RxRun: " + Name());

            string txt = "hello!";

            IObservable<long> timer = Observable.Interval(TimeSpan.FromMilliseconds(300.0));
            // Ticks 0 through 6 pass, since "hello!" has length 6; tick 7 at 2.4 seconds ends the
            // stream.
            timer = Observable.TakeWhile(timer, (f) => f <= txt.Length);
            timer = Observable.Do(timer, (f) => { });

            var preDelay = Observable.Return(true).Delay(TimeSpan.FromMilliseconds(1000.0));
            var postDelay = Observable.Return(true).Delay(TimeSpan.FromMilliseconds(3000.0));

            var take = timer.Select(_ => true);

            // Concat runs the three in the order given, the 3000 ms delay first and the 1000 ms
            // delay last; Last emits only the final true, after about 6.4 seconds.
            return Observable.Last(Observable.Concat<bool>(postDelay, take, preDelay));
        }

        public string StageName {
            get { return ActorName; }
        }
    }
}
