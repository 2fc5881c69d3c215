/*
 * Moves a stage object every frame for Duration seconds by running a list of shake, vibrate and
 * translate steps, then emits true. RxRun finds the target through the ShakeWho object's StageName
 * and records its start position. It then builds an EveryUpdate pipeline: one Select turns frames
 * into normalized time, the next applies every step to the transform in list order, and
 * FirstOrDefault ends the sequence. Later steps act on the position that earlier steps left in the
 * same frame.
 */
using System;
using System.Collections.Generic;
using ValvaRel;
using UniRx;
using UnityEngine;

/// <summary>
/// 입력된 대상 물체를 진동시키뇨 복합후 이동시키는 복합 연출을 가짐.
/// </summary>
public class NVShakeAndMove : NVBase, INVCommand {
    /// <summary>
    /// One entry in the step list; Min and Max are given as Vector2, so their z is 0 and Shake
    /// never moves the target on z.
    /// </summary>
    [Serializable]
    public class Step {
        public StepCommand Command;
        public bool UseStartPosX;
        public bool UseStartPosY;
        public Vector3 Min = new Vector2(-10f, -10f);
        public Vector3 Max = new Vector2(10f, 10f);
        public Vector3 Move = Vector2.zero;
    }

    public enum StepCommand {
        Shake,      // 흔들다
        Vibrate,    // 떨다
        Translate,  // 이동
    }

    [SerializeField]
    GameObject ShakeWho; // actor, stageb, stagecm, stagec, stagecp, stagec, stagem, stagemp, staged
    [SerializeField]
    float Duration = 1f;
    [SerializeField]
    List<Step> Steps = new List<Step>() { new Step() };

    public IObservable<bool> RxRun() {
        string findName = $"{NVRunner.Instance.RootCanvasName}/SDERoot/stage/{ShakeWho.GetComponent<INVCommand>().StageName}";
        var targetGO = SDEUtility.Find(findName);
        if (targetGO == null) {
            throw new NullReferenceException($"'{findName}' was not found for NVShakeAndMove command.");
        }

        var startpos = targetGO.transform.position;
        // A negative value means no frame has run yet, so timing starts on the first update after
        // subscription, not when RxRun is called.
        var starttime = -1f;

        var ret = Observable.EveryUpdate()                              // every update
        .TakeUntilDestroy(targetGO)                                     // until target A destroy for safety
        .Select(_ => {
            if (starttime < 0) { starttime = Time.time; }
            return (Time.time - starttime) / Duration;                 // elapsed time for every update
        })
        .Select(t => {
            for (var i = 0; i < Steps.Count; i++) {
                var step = Steps[i];

                if (step.Command == StepCommand.Shake) {
                    Vector3 rnd = Vector3.zero;
                    rnd.x = UnityEngine.Random.Range(step.Min.x, step.Max.x);
                    rnd.y = UnityEngine.Random.Range(step.Min.y, step.Max.y);
                    // Without these flags the random offsets add up frame after frame and the
                    // target drifts; each flag snaps its axis back to startpos before the new
                    // offset is added.
                    if (step.UseStartPosX) {
                        Vector3 fp = targetGO.transform.position;
                        fp.x = startpos.x;
                        targetGO.transform.position = fp;
                    }
                    if (step.UseStartPosY) {
                        Vector3 fp = targetGO.transform.position;
                        fp.y = startpos.y;
                        targetGO.transform.position = fp;
                    }
                    targetGO.transform.position += rnd;
                }
                else if (step.Command == StepCommand.Vibrate) {
                    // Here Min.x is the rate and Max.x the amplitude, because t * Duration is
                    // elapsed seconds; with Min.x = 2 and Max.x = 10, at 0.25 s sin(PI * 0.5) = 1
                    // puts x at startpos.x + 10.
                    targetGO.transform.position = new Vector3(
                        startpos.x + step.Max.x * Mathf.Sin(Mathf.PI * t * Duration * step.Min.x),
                        targetGO.transform.position.y,
                        targetGO.transform.position.z);
                }
                else if (step.Command == StepCommand.Translate) {
                    // Move is added once per frame, so the total travel depends on how many frames
                    // run, not on Duration alone.
                    targetGO.transform.position += step.Move;
                }
            }

            return t;
        })
        .FirstOrDefault(t => t >= 1f)
        .DoOnCompleted(() => { })
        .Select(_ => true);

        return ret;
    }

    public string Name() { return "NVShakeAndMove"; }

    //----------------------------------------------------
    // INVCommand members
    public string StageName { get { return ActorName; } }
}
