/*
 * Shows or clears the shared subtitle line as a single command and emits one true. Show passes
 * toSay through GetLocString before Say, and Hide says an empty string.
 */
using System;
using UniRx;
using UnityEngine;

namespace ValvaRel {
    public class NVSubtitler : NVBase, INVCommand {
        public enum DisplayType {
            Show,
            Hide,
        }

        //----------------------------------------------------
        [SerializeField]
        public DisplayType displayType;
        [SerializeField]
        public string toSay;


        public IObservable<bool> RxRun() {
            switch (displayType) {
                case DisplayType.Show:
                    // The Say call sits inside Do, so it runs when the returned observable is
                    // subscribed, not when RxRun is called.
                    return Observable.ReturnUnit()
                    .Do(_ => {
                        NVRunner.Instance.Subtitler.Say(NVRunner.Instance.GetLocString(toSay));
                    })
                    .Select(_ => true);

                case DisplayType.Hide:
                    return Observable.ReturnUnit()
                    .Do(_ => {
                        NVRunner.Instance.Subtitler.Say(string.Empty);
                    })
                    .Select(_ => true);

                // Any other value emits true without touching the subtitle.
                default:
                    return Observable.ReturnUnit()
                    .Select(_ => true);
            }
        }

        public string Name() { return "NVSubtitler"; }

        //----------------------------------------------------
        // INVCommand members
        public string StageName { get { return ActorName; } }
    }
}
