/*
 * Pauses the script for a fixed time, until a tap, or both in that order, and emits true when
 * done.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;

namespace ValvaRel {
    public class NVWait : NVBase, INVCommand {

        [SerializeField]
        float WaitMilliseconds = 1000;

        [SerializeField]
        GameObject WaitForTap;


        private void Start() { }
        private void Update() { }

        public string Name() { return "NVWait"; }

        public string StageName { get { return ActorName; } }

        public IObservable<bool> RxRun() {
            var commands = new List<IObservable<bool>>();
            // Zero or negative WaitMilliseconds skips the timed wait.
            if (WaitMilliseconds > 0) {
                commands.Add(RxBuildWaitMilliseconds(WaitMilliseconds));
            }
            if (WaitForTap != null) {
                commands.Add(RxBuildTapButton(WaitForTap));
            }
            // With neither wait configured it completes at once with true.
            if (commands.Count == 0) {
                return Observable.ReturnUnit().Select(_ => true);
            }
            else {
                // Concat runs the timed wait before the tap wait, so the tap button, created
                // hidden when RxRun is called, is shown only after the delay ends; Last emits once
                // the final stream completes.
                return Observable.Concat(commands.ToArray()).Last();
            }
        }

        IObservable<bool> RxBuildWaitMilliseconds(float ms) {
            return Observable.ReturnUnit()
                .Delay(TimeSpan.FromMilliseconds(ms))
                .Select(_ => true);
        }

        IObservable<bool> RxBuildTapButton(GameObject tapObj) {
            var tapGO = Instantiate(tapObj);
            tapGO.SetActive(false);
            NVStageHandler.AddToLayer("overlay", tapGO);

            // The tap stream completes through TakeUntilDestroy when the first click destroys the
            // button, which is what lets Last in RxRun emit.
            return SetupTapButton(tapGO, Application.isMobilePlatform)
                .OnClickAsObservable()
                .TakeUntilDestroy(tapGO)
                .DoOnSubscribe(() => tapGO.SetActive(true))
                .Select(_ =>
                {
                    NVStageHandler.RemoveFromLayer("overlay", tapGO.name);
                    GameObject.Destroy(tapGO);
                    return true;
                });
        }

        /// <summary>
        /// The prefab must contain both TapButton and ClickButton children; mobile platforms show
        /// the first, others the second.
        /// </summary>
        Button SetupTapButton(GameObject tapgo, bool isMobile) {
            var tap = SDEUtility.Find(tapgo, isMobile ? "TapButton" : "ClickButton");
            var other = SDEUtility.Find(tapgo, isMobile ? "ClickButton" : "TapButton");
            tap.SetActive(true);
            other.SetActive(false);
            return tap.GetComponent<Button>();
        }

    }
}
