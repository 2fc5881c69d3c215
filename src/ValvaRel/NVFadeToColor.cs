/*
 * Fades the Image of an actor already on the stage from fromColor to toColor over duration
 * seconds. The actor is found under the stage by the StageName of the command on fadeInGO, and its
 * colour is set to fromColor at once. The per-frame lerp starts when the sequence is subscribed
 * and stops if the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;

namespace ValvaRel
{
    public class NVFadeToColor : NVBase,INVCommand
    {
        [SerializeField]
        public GameObject fadeInGO;

        [SerializeField]
        bool isBackground;

        [SerializeField]
        float duration = 1.0f;

        [SerializeField]
        Color fromColor = new Color(0, 0, 0, 1);

        [SerializeField]
        Color toColor;

        struct RuntimeVars
        {
            public float startTime;
        };

        /// <summary>
        /// vars.startTime is reset to -1 on each run and stamped on the first frame, so a rerun
        /// starts its timing afresh.
        /// </summary>
        RuntimeVars vars;

        public string StageName
        {
            get { return ActorName; }
        }

        public IObservable<bool> RxRun()
        {
            string objectname = string.Format("{0}/SDERoot/stage/{1}", NVRunner.Instance.RootCanvasName, fadeInGO.GetComponent<INVCommand>().StageName);
            GameObject target = SDEUtility.Find(objectname);
            if (target == null)
                throw new NullReferenceException("Could not find object at path:" + objectname);
            Image targetimg = SDEUtility.Find(target, "Image").GetComponent<Image>();
            if (targetimg == null)
                throw new NullReferenceException();

            targetimg.color = fromColor;
            vars.startTime = -1.0f;

            return Observable
                .EveryUpdate()
                .TakeUntilDestroy(target)
                .TakeUntilDestroy(target.gameObject)
               .Select(_ =>
               {
                   if (vars.startTime < 0)
                       vars.startTime = Time.time;
                   return (Time.time - vars.startTime) / duration;
               })
               .Select(t => {
                   // The target is shown from the first frame, with its colour already at the
                   // start of the fade.
                   target.gameObject.SetActive(true);
                   // Color.Lerp clamps its factor to 0..1, so frames past the end hold toColor;
                   // the completion handler then sets it exactly.
                   targetimg.color = Color.Lerp(fromColor, toColor, Tweening.Linear(0, 1, t));
                   return t;
               })
                .Where(t => { return t > 1.0f; })
                .FirstOrDefault()
               .DoOnCompleted(() =>
               {
                   targetimg.color = toColor;
               })
               .Select(_ => { return true; })
               ;
        }

        public string Name()
        {
            return "NVFadeFromBlack";
        }
    }
}
