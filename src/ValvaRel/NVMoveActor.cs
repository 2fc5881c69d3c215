/*
 * Eases an actor already on the stage to a new place given as fractions of the stage rect. The
 * actor is found through the StageName of the command on MoveWho. The end point is worked out when
 * RxRun is called, and the per-frame ease runs when the returned sequence is subscribed, timed
 * from its first frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

namespace ValvaRel
{
    public class NVMoveActor : NVBase, INVCommand
    {
        public string Name()
        {
            return "NVMoveActor";
        }

        public string StageName { get { return ActorName; } }

        public enum Version
        {
            V1_0,
            V1_1,
        }
        public static readonly Version CurrentVersion = Version.V1_1;

        /// <summary>
        /// V1_1 fills Delta.x from the named stage positions; V1_0 uses the stored Delta for every
        /// case.
        /// </summary>
        [SerializeField]
        Version version = CurrentVersion;

        public enum StagePosition
        {
            Left,
            LeftMiddle,
            Middle,
            RightMiddle,
            Right,
            Custom,
            CustomXOnly,
            CustomYOnly,
        }

        [SerializeField]
        GameObject MoveWho;

        [SerializeField]
        float Duration = 1.0f;

        [SerializeField]
        public StagePosition stagePosition = StagePosition.Middle;

        [SerializeField]
        public Vector3 initial;

        [SerializeField]
        public Vector3 Delta;

        public IObservable<bool> RxRun()
        {
            INVCommand cmd = MoveWho.GetComponent<INVCommand>();

            // find destination actor gameobject
            string objectname = string.Format("{0}/SDERoot/stage/{1}", NVRunner.Instance.RootCanvasName, cmd.StageName);
            GameObject target = SDEUtility.Find(objectname);
            if (target == null)
                throw new System.NullReferenceException(string.Format("'{0}' not found", objectname));

            RectTransform stage = SDEUtility.Find(NVRunner.Instance.RootCanvasName + "/SDERoot/stage").GetComponent<RectTransform>();

            Vector3 _startlocalpos = target.transform.localPosition;
            Vector3 _endlocalpos = _startlocalpos;

            if (version==Version.V1_1)
            {
                // Unlike the enter command, Delta.x here is an absolute fraction of the stage
                // width, not an offset from the start, and it is written into the serialized
                // field. The Custom variants have no case here, so they keep the stored Delta.
                switch( stagePosition)
                {
                    case StagePosition.Left:
                        Delta.x = NVStageHandler.StageL;
                        break;
                    case StagePosition.LeftMiddle:
                        Delta.x = NVStageHandler.StageLM;
                        break;
                    case StagePosition.Middle:
                        Delta.x = NVStageHandler.StageM;
                        break;
                    case StagePosition.RightMiddle:
                        Delta.x = NVStageHandler.StageRM;
                        break;
                    case StagePosition.Right:
                        Delta.x = NVStageHandler.stageR;
                        break;
                }
            }

            // Named positions and CustomXOnly move along x only. With xMin -400, width 800 and
            // Delta.x 0.25, the end x is -400 + 200 = -200 while y and z stay.
            switch (stagePosition)
            {
                case StagePosition.Left:
                case StagePosition.LeftMiddle:
                case StagePosition.Middle:
                case StagePosition.RightMiddle:
                case StagePosition.Right:
                case StagePosition.CustomXOnly:
                    _endlocalpos = new Vector3(stage.rect.xMin+ Delta.x * stage.rect.width, _startlocalpos.y, _startlocalpos.z);
                    break;
                // Custom moves on both axes, to fractions of the stage rect from its bottom-left.
                case StagePosition.Custom:
                    _endlocalpos = new Vector3(stage.rect.xMin + Delta.x * stage.rect.width, stage.rect.yMin + Delta.y * stage.rect.height, _startlocalpos.z);
                    break;
                case StagePosition.CustomYOnly:
                    // CustomYOnly keeps x and moves y to yMin plus Delta.y times the height.
                    _endlocalpos = new Vector3(_startlocalpos.x , stage.rect.yMin+ Delta.y * stage.rect.height, _startlocalpos.z);
                    break;
            }
            // _startTime is set on the first frame, so timing starts at subscription rather than
            // when RxRun is called.
            var _startTime = -1.0f;
            var thiscommand = Observable
                .EveryUpdate()
                .Select(_ => { if (_startTime < 0) _startTime = Time.time; return Time.time - _startTime; })
                .Select(t => t/Duration)
                .Select(t =>
                {
                    target.transform.localPosition = new Vector3(Tweening.EaseOutQuad(_startlocalpos.x, _endlocalpos.x, t),
                    Tweening.EaseOutQuad(_startlocalpos.y, _endlocalpos.y, t),
                    Tweening.EaseOutQuad(_startlocalpos.z, _endlocalpos.z, t));
                    return t;
                })
                .Where(t => { return t > 1.0f; })
                .FirstOrDefault()
                .DoOnCompleted(() => { })
                .Select(_ => { return true; });

            return thiscommand;
        }
    }
}
