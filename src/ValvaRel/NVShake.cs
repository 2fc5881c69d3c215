/*
 * Jitters a stage object around its starting position for Duration seconds, then emits true once
 * the elapsed time reaches Duration. RxRun finds the target by the ShakeWho object's StageName. It
 * stores the target, the start time and the start position in fields that the per-frame lambdas
 * read, and each update places the target at a random offset from that start.
 */
using System;
using UniRx;
using UnityEngine;

namespace ValvaRel {
    /// <summary>
    /// 입력된 대상 물체를 진동시킴.
    /// </summary>
    public class NVShake : NVBase, INVCommand {
        [SerializeField]
        GameObject ShakeWho; // actor, stageb, stagecm, stagec, stagecp, stagec, stagem, stagemp, staged
        [SerializeField]
        float Duration = 2f;
        [SerializeField]
        Vector3 ShakeMag = new Vector3(25f, 25f, 25f);
        [SerializeField]
        bool Dampening; // 갈 수록 진동폭이 줄어듬.

        /// <summary>
        /// RxRun writes these fields and every frame reads them, so calling RxRun again on this
        /// instance before the first run ends changes what the first sequence uses.
        /// </summary>
        Vector3 _startPos;
        float _startTime;
        GameObject _targetGO;

        public IObservable<bool> RxRun() {
            // Timing starts when RxRun is called, not when the sequence is subscribed.
            _startTime = Time.time;

            string findName = $"{NVRunner.Instance.RootCanvasName}/SDERoot/stage/{ShakeWho.GetComponent<INVCommand>().StageName}";
            _targetGO = SDEUtility.Find(findName);
            if (_targetGO == null) {
                throw new NullReferenceException($"'{findName}' was not found for NVShake command.");
            }

            _startPos = _targetGO.transform.position;

            var ret = Observable.EveryUpdate()                                  // every update
                .TakeUntilDestroy(_targetGO)                                    // until target A destroy for safety
                .Select(_ => Time.time - _startTime)                            // elapsed time for every update
                .Select(sa => {
                    var curShakeMag = ShakeMag;
                    if (Dampening) {
                        // t runs from 0 to about 1 over Duration, so each axis is eased from
                        // ShakeMag toward zero.
                        var t = sa / Duration;
                        curShakeMag.x = Tweening.EaseOutSine(ShakeMag.x, 0f, t);
                        curShakeMag.y = Tweening.EaseOutSine(ShakeMag.y, 0f, t);
                        curShakeMag.z = Tweening.EaseOutSine(ShakeMag.z, 0f, t);
                    }

                    // Each component falls within plus or minus curShakeMag on its axis, which is
                    // plus or minus 25 by default, and is taken from _startPos every frame so
                    // offsets never accumulate.
                    var rnd = UnityEngine.Random.insideUnitSphere;
                    rnd.Scale(curShakeMag);
                    // The last frame puts the target back where it started.
                    _targetGO.transform.position = sa >= Duration ? _startPos : _startPos + rnd;
                    return sa;
                })
                .FirstOrDefault(t => t >= Duration)
                .DoOnCompleted(() => { })
                .Select(_ => true);
            return ret;
        }

        public string Name() { return "NVShake"; }

        //----------------------------------------------------
        // INVCommand members
        public string StageName { get { return ActorName; } }
    }
}
