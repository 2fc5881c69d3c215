/*
 * Extension methods that fade a CanvasGroup in or out frame by frame through UniRx. Each method
 * subscribes to its own animation before returning, so the animation runs whether or not the
 * caller subscribes, and the returned stream only lets callers observe its progress. Both stop
 * early if the CanvasGroup is destroyed, and a null group yields a single 1 instead of an
 * animation.
 */
using System;
using UniRx;
using UnityEngine;
using ValvaRel;

namespace GalriVo.DWU.UI
{
    public static class CanvasGroupUtil
    {
        public static IObservable<float> Appear (this CanvasGroup cg)
        {
            if ( cg == null )
            {
                Debug.LogWarning ("CanvasGroupUtil.Appear failed because CanvasGroup was null");
                return Observable.Return (1f);
            }
            var duration = 0.35f;
            var starttime = -1f;

            // Input stays blocked for the whole fade-in and is re-enabled only on completion.
            cg.alpha = 0;
            cg.interactable = false;
            var observable = Observable.EveryUpdate ()
                .TakeUntilDestroy(cg)
                .Select (t => {
                    // The start time is taken, and the object activated, on the first frame rather
                    // than at call time. Progress is elapsed time over 0.35 seconds, so at 0.175 s
                    // t is 0.5: alpha is 0.5 and scale is eased between 0.7 and 1.
                    if (starttime < 0) {
                        starttime = Time.time;
                        cg.gameObject.SetActive (true);
                    }
                    return (Time.time - starttime) / duration;
                })
                .TakeWhile (t => t < 1f)
                .Do (t => {
                    cg.alpha = t;
                    var f = Tweening.EaseOutBack(0.7f, 1f, t);
                    cg.transform.localScale = new Vector3(f, f, 1f);
                })
                .DoOnCompleted (() => {
                    // Snaps to the final values, because the last frame handled stops short of t
                    // reaching 1.
                    cg.alpha = 1;
                    cg.transform.localScale = Vector3.one;
                    cg.interactable = true;
                })
                ;

            observable.Subscribe ();
            return observable;
        }

        public static IObservable<float> Disappear (this CanvasGroup cg)
        {
            if ( cg == null )
            {
                Debug.LogWarning ("CanvasGroupUtil.Disappear failed because CanvasGroup was null");
                return Observable.Return (1f);
            }
            
            cg.alpha = 1;
            cg.interactable = false;
            var targetscale = 0.97f;
            var duration = 0.1f;
            var starttime = -1f;
            var observable = Observable
                .EveryUpdate ()
                .TakeUntilDestroy(cg)
                .Select (t => {
                    if (starttime < 0) {
                        starttime = Time.time;
                    }
                    // Elapsed seconds are compared with 0.1 before being normalised, so at 0.05 s
                    // alpha is 0.5 and scale eases from 1 toward 0.97.
                    return (Time.time - starttime);
                })

                .TakeWhile (t => t <= duration)
                .Select (t => t / duration)
                .Do (t => {
                    cg.alpha = 1f - t;
                    var f = Tweening.EaseOutQuint(1f, targetscale, t);
                    cg.transform.localScale = new Vector3(f, f, 1f);
                })
                .DoOnCompleted (() => {
                    cg.alpha = 0;
                    cg.transform.localScale = new Vector3(targetscale, targetscale, 1f);
                    cg.transform.gameObject.SetActive (false);
                }
                );
            // Also ends the fade if the parent transform is destroyed.
            observable = observable.TakeUntilDestroy(cg.transform.parent);
            observable.Subscribe ();
            return observable;
        }
    }
}
