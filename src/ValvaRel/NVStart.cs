using System;
using UniRx;
using UnityEngine;

namespace ValvaRel {
    public class NVStart : NVBase, INVCommand {

        // Use this for initialization
        void Start() {
        }

        // Update is called once per frame
        void Update() {

        }

        public string Name() { return "NVStart"; }

        public IObservable<bool> RxRun() {
            // Completes at once with a single true and changes nothing on the stage.
            return Observable.Return(true);
        }

        //----------------------------------------------------
        // INVCommand members
        public string StageName { get { return ActorName; } }
    }
}
