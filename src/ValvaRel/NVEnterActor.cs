/*
 * Spawns an actor from a prefab onto the stage's actor layer and slides it from a start point to
 * an end point, both given as fractions of the stage rect. RxRun does its setup at once: it
 * instantiates and hides the copy, parents it, and works out both positions. The motion only runs
 * once the returned sequence is subscribed. The appear step then focuses the spotlight, shows the
 * actor and stamps _startTime, and the slide-in step concatenated after it reads that stamp each
 * frame to ease the position until normalised time passes 1.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;

namespace ValvaRel
{
    public class NVEnterActor : NVBase, INVCommand
    {
        public string Name() { return "NVEnterActor"; }

        public enum Version
        {
            V1_0,
            V1_1,
        }

        /// <summary>
        /// New components default to V1_1, where appearFrom and targetPosition overwrite initial
        /// and delta on every run; V1_0 uses the stored vectors as they are.
        /// </summary>
        public static readonly Version CurrentVersion = Version.V1_1;

        [SerializeField]
        Version version = CurrentVersion;

        public enum AppearFrom
        {
            Left,
            Right,
            Custom,
        }

        public enum StagePosition
        {
            Left,
            LeftMiddle,
            Middle,
            RightMiddle,
            Right,
            Custom,     // delta vactor is read from delta variable 
        }

        [SerializeField]
        public GameObject actorPrefab;

        [SerializeField]
        public float duration = 1.0f;

        GameObject _targetGO;

        [SerializeField]
        public Vector3 initial;

        [SerializeField]
        public Vector3 delta;

        [SerializeField]
        public Vector3 imageScale = Vector3.one;

        [SerializeField]
        public bool spotLightEnabled = true;

        [SerializeField]
        AppearFrom appearFrom = AppearFrom.Custom;

        [SerializeField]
        StagePosition targetPosition = StagePosition.Custom;


        /// <summary>
        /// _startTime is written by the appear step and read by the slide-in step, so the two must
        /// keep that order.
        /// </summary>
        private float _startTime;
        private Vector3 _endlocalpos;
        private Vector3 _startlocalpos;

        /// <summary>
        /// Gives "actor/&lt;ActorName&gt;" once RxRun has set Layer; the exit command appends this
        /// to the stage path to find the object, and splits it at '/' to remove it.
        /// </summary>
        public string StageName
        {
            get { return Layer.ToString().ToLower() + "/" + ActorName; }
        }

        public IObservable<bool> RxRun()
        {
            _targetGO = UnityEngine.GameObject.Instantiate(actorPrefab);
            _targetGO.name = ActorName;
            // The copy stays inactive until the appear step runs, so it is not seen at its spawn
            // point before the slide starts.
            _targetGO.SetActive(false);

            // hide speech bubble
            GameObject bubblego = SDEUtility.Find(_targetGO, "bubbles");
            if( bubblego != null)
                bubblego.SetActive(false);

            // Layer is forced to the actor layer whatever it held before, and StageName depends on
            // it.
            Layer = StageLayer.Actor; // actor layer
            NVStageHandler.AddToLayer(Layer.ToString().ToLower(), _targetGO);

            // start and end local position
            RectTransform stage = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage").GetComponent<RectTransform>();
            if (version== Version.V1_1)
            {
                switch( appearFrom)
                {
                    case AppearFrom.Left:
                        initial = new Vector3(0.0f, 0.0f, 1.0f);
                        break;
                    case AppearFrom.Right:
                        initial = new Vector3(1.0f, 0.0f, 0.0f);
                        break;
                    case AppearFrom.Custom:
                        break;
                    default:
                        Debug.LogWarningFormat("unknown AppearFrom value:{0}", appearFrom);
                        break;
                }
            }
            // Maps the fractional start onto the stage rect. With xMin -400 and width 800,
            // initial.x 0 gives x -400 and initial.x 1 gives x 400; z is fixed at 1.
            _targetGO.transform.localPosition = new Vector3(stage.rect.xMin + (initial.x*stage.rect.width), stage.rect.yMin + (initial.y * stage.rect.height), 1.0f);
            _startlocalpos = _targetGO.transform.localPosition;

            if (version==Version.V1_1)
            {
                switch( targetPosition)
                {
                    case StagePosition.Left:
                        // Delta is made relative to initial, so the end x works out to xMin +
                        // width * constant whatever the start. For example, a constant of 0.5 with
                        // initial.x 0 gives delta.x 0.5.
                        delta = new Vector3(NVStageHandler.StageL - initial.x, 0.0f, 0.0f);
                        break;
                    case StagePosition.LeftMiddle:
                        delta = new Vector3(NVStageHandler.StageLM - initial.x, 0.0f, 0.0f);
                        break;
                    case StagePosition.Middle:
                        delta = new Vector3(NVStageHandler.StageM - initial.x, 0.0f, 0.0f);
                        break;
                    case StagePosition.RightMiddle:
                        delta = new Vector3(NVStageHandler.StageRM - initial.x, 0.0f, 0.0f);
                        break;
                    case StagePosition.Right:
                        delta = new Vector3(NVStageHandler.stageR - initial.x, 0.0f, 0.0f);
                        break;
                    case StagePosition.Custom:
                        break;
                    default:
                        Debug.LogWarningFormat("unknown StagePosition value:{0}", targetPosition);
                        break;
                }
            }

            // End is the start plus delta scaled by the stage size. With width 800, start x -400
            // and delta.x 0.5, the end x is 0.
            _endlocalpos = new Vector3(stage.rect.width * delta.x + _startlocalpos.x, stage.rect.height * delta.y + _startlocalpos.y, 1.0f);

            // move
            var appear = Observable
                .Return(true)
               .Select(_ =>
               {
                   if (spotLightEnabled)
                       NVStageHandler.FocusOnActor(_targetGO.name);
                   _targetGO.SetActive(true);
                   _startTime = Time.time;
                   return true;
               });

            // Elapsed time over duration gives t, which drives the ease each frame. The first
            // frame with t above 1 is taken, then the position is snapped to the exact end, since
            // that frame was eased with t past 1.
            var slideIn = Observable 
                .EveryUpdate()
                .Select(_ => {
                    return Time.time - _startTime;
                })
                .Select(t => t / duration)
                .Select(t =>
                {
                    _targetGO.gameObject.transform.localPosition = new Vector3(Tweening.EaseOutQuad(_startlocalpos.x, _endlocalpos.x, t),
                    Tweening.EaseOutQuad(_startlocalpos.y, _endlocalpos.y, t),
                    Tweening.EaseOutQuad(_startlocalpos.z, _endlocalpos.z, t));
                    return t;
                })
                .Where(t => {
                    return t > 1.0f;
                })
                .FirstOrDefault()
                .DoOnCompleted(() =>
                {
                    _targetGO.gameObject.transform.localPosition = _endlocalpos;
                })
                .Select(_ => { return true; });

            List<IObservable<bool>> list = new List<IObservable<bool>>();
            list.Add(appear);
            list.Add(slideIn);

            // Concat subscribes slideIn only after appear completes, so _startTime is set before
            // the first frame is measured; Last waits for the slide to finish and yields a single
            // true.
            return Observable.Concat(list)
                .Last()
                .Select(_ => { return true; })
                ;
                
        }
    }
}
