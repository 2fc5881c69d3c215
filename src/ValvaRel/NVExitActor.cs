/*
 * Takes an actor off the stage, either removing it from its layer at once or easing it out past
 * the left or right stage edge and then destroying it. The actor is found through the INVCommand
 * on WhoIsExiting, whose StageName gives its path under the stage. In V1_1 exitType decides
 * ExitDirection. In V1_0 the stored ExitDirection is used, and a value of zero means immediate
 * removal.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

namespace ValvaRel
{
    public class NVExitActor : NVBase, INVCommand
    {
        [SerializeField]
        public GameObject WhoIsExiting;

        public enum Version
        {
            V1_0,
            V1_1,
        }
        public static readonly Version CurrentVersion = Version.V1_1;

        [SerializeField]
        Version version = Version.V1_1;

        public enum ExitType
        {
            Left,   // negative 
            Right,
            RemoveImmediately,
        }

        public string Name()
        {
            return "ExitActor";
        }

        public string StageName
        {
            get { return ActorName; }
        }

        [SerializeField]
        ExitType exitType;

        [SerializeField]
        public float Duration = 3.0f;

        [SerializeField]
        public int ExitDirection;

        [SerializeField]
        bool FadeOut;
        public IObservable<bool> RxRun()
        {
            // With nothing to remove, the command completes at once with true.
            if (WhoIsExiting == null)
                return Observable.Return(true);

            INVCommand cmd = WhoIsExiting.GetComponent<INVCommand>();

            // expand enums into x-axis direction  only
            if (version == Version.V1_1)
            {
                switch (exitType)
                {
                    case ExitType.Left:
                        ExitDirection = -1;
                        break;
                    case ExitType.Right:
                        ExitDirection = 1;
                        break;
                    default:
                        ExitDirection = 0;
                        break;
                }
            }

            if (ExitDirection == 0)
            {
                // Removal splits StageName into layer and object name, so "actor/guide" becomes
                // "actor" and "guide". A StageName with no '/' makes the second index throw. The
                // work runs on the main thread when subscribed.
                return Observable.Start(()=> { 
                    if(WhoIsExiting != null)
                    {
                        // remove parent
                        string [] layer_name = cmd.StageName.Split('/');
                        NVStageHandler.RemoveFromLayer(layer_name[0], layer_name[1]);
                    }
                }, Scheduler.MainThread)
                    .Select(_ => { return true; })
                ;
            }

            // exit actor to left or right
            string objectname = string.Format("{0}/SDERoot/stage/{1}", NVRunner.Instance.RootCanvasName, cmd.StageName);
            GameObject target = SDEUtility.Find(objectname);
            if (target == null)
                throw new System.NullReferenceException(string.Format("'{0}' not found", objectname));

            Image targetimg = SDEUtility.Find(target, "Image").GetComponent<Image>();
            Vector3 startLocalPos = target.transform.localPosition;

            RectTransform stage = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage").GetComponent<RectTransform>();
            // The end x lies half a stage width beyond the edge, shifted by the start. With xMin
            // -400, xMax 400, width 800 and start x 100, exiting right gives 400 + (400 + 100) =
            // 900, and exiting left gives -400 - (400 - 100) = -700.
            Vector3 targetPos = new Vector3((ExitDirection > 0 ? stage.rect.xMax + (stage.rect.width / 2 + startLocalPos.x) : stage.rect.xMin - (stage.rect.width / 2 - startLocalPos.x)), startLocalPos.y, startLocalPos.z);
            // starttime is set on the first frame, so timing begins at subscription rather than
            // when RxRun is called.
            var starttime = -1.0f;
            var posobservable = Observable 
                .EveryUpdate()
                .Select(_ => { if (starttime < 0) starttime = Time.time; return (Time.time - starttime) / Duration; } )
                .Select(t =>
                {
                    target.transform.localPosition = new Vector3(Tweening.EaseOutQuad(startLocalPos.x, targetPos.x, t),
                        Tweening.EaseOutQuad(startLocalPos.y, targetPos.y, t),
                        Tweening.EaseOutQuad(startLocalPos.z, targetPos.z, t));
                    // Alpha on the child Image eases from 1 to 0 alongside the move.
                    if (FadeOut)
                    {
                        Color col = targetimg.color;
                        col.a = Tweening.EaseInQuad(1f, 0f, t);
                        targetimg.color = col;
                    }
                    return t;
                })
                .Where(t => { return t >= 1.0f; })
                .FirstOrDefault()
                .DoOnCompleted(() =>
                {
                    // The actor object is destroyed once the first frame with t at or above 1 has
                    // been drawn.
                    MonoBehaviour.Destroy(target);
                })
                .Select(_ => { return true; })
                ; 
            return posobservable;
        }  

    }
}
