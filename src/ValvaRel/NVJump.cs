/*
 * Plays a short hop on an actor already on the stage by stepping through a table of keyframes.
 * Each keyframe eases an offset from a to b between the previous keyframe's time and its own, with
 * times given as fractions of Duration. The offset is added to the position captured when RxRun is
 * called.
 */
using UnityEngine;
using UniRx;
using System;

namespace ValvaRel
{
    public class NVJump : NVBase, INVCommand
    {
        [SerializeField]
        Style JumpStyle;

        [SerializeField]
        float Duration = 0.5f;

        [SerializeField]
        GameObject JumpWho;

        public string StageName
        {
            get { return ActorName; }
        }

        public enum Style
        {
            Default,
        }
        /// <summary>
        /// One segment of the hop; a missing tween falls back to Linear.
        /// </summary>
        struct Keyframe
        {
            public float t;
            public Vector3 a;
            public Vector3 b;
            public Tweening.Type tween;

            public Keyframe(float t, Vector3 a, Vector3 b, Tweening.Type? tween = null)
            {
                this.t = t;
                this.a = a;
                this.b = b;
                this.tween = tween.HasValue ? tween.Value : Tweening.Type.Linear;
            }
        }

        /// <summary>
        /// The hop rises 50 units over the first 30% of the time with an overshooting ease, then
        /// drops back with a bounce over the rest.
        /// </summary>
        Keyframe[] defaultJump = {
            new Keyframe(0.3f, Vector3.zero, new Vector3(0, 50, 0),	Tweening.Type.EaseOutBack),
            new Keyframe(1.0f, new Vector3(0, 50, 0), Vector3.zero, Tweening.Type.EaseOutBounce),
        };

        Vector3 _startpos;

        public IObservable<bool> RxRun()
        {
            float starttime = -1.0f;
            // get item to jump
            string objectname = NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + JumpWho.GetComponent<INVCommand>().StageName;
            GameObject targetgo = SDEUtility.Find(objectname);
            if (targetgo == null)
                throw new System.NullReferenceException(string.Format("'{0}' not found", objectname));

            _startpos = targetgo.transform.localPosition;

            Keyframe[] _keyframes = defaultJump;

            return Observable
                .EveryUpdate()
               .TakeUntilDestroy(targetgo)
               .Select( _ =>
               {
                   if (starttime < 0)
                       starttime = Time.time;
                   return Time.time - starttime;
               })
               .Select( t =>
               {
                   // The first keyframe whose time is not yet passed is used. With Duration 0.5,
                   // 0.075 s gives time 0.15 and rise progress 0.15 / 0.3 = 0.5, while 0.3 s gives
                   // time 0.6 and fall progress (0.6 - 0.3) / 0.7 ≈ 0.43. Past time 1 nothing
                   // matches and the position is left as last set.
                   for (int i = 0; i < _keyframes.Length; ++i)
                   {
                       float time = t / Duration;

                       if (time <= _keyframes[i].t)
                       {
                           Vector3 pos = _startpos;

                           float oldt = i == 0 ? 0 : _keyframes[i - 1].t;
                           float newt = _keyframes[i].t;
                           pos.x += Tweening.EaseByType(_keyframes[i].a.x, _keyframes[i].b.x, (time - oldt) / (newt - oldt), _keyframes[i].tween);
                           pos.y += Tweening.EaseByType(_keyframes[i].a.y, _keyframes[i].b.y, (time - oldt) / (newt - oldt), _keyframes[i].tween);
                           pos.z += Tweening.EaseByType(_keyframes[i].a.z, _keyframes[i].b.z, (time - oldt) / (newt - oldt), _keyframes[i].tween);

                           targetgo.transform.localPosition = pos;
                           break;
                       }
                   }
                   return t;
               })
                .Where(t => { return t >= Duration; })
                .FirstOrDefault()
               .DoOnCompleted(() =>
               {
               })
                .Select(_ => { return true; });
        }

        public string Name()
        {
            return "NVJump";
        }
    }
}
