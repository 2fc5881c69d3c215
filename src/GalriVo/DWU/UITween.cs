/*
 * Wraps iTween animations on this GameObject as UniRx observables that emit one Unit and complete
 * when the tween's oncomplete callback fires. Each method uses Observable.Create, so nothing runs
 * until subscription, and every subscription starts its own tween. Shake is the only case with
 * shared state: shakeObserver holds the subscriber of the shake in progress, so a new shake first
 * completes the old subscriber and stops the running tweens. DoJump resets the scale and then
 * chains two DoScale calls, and Stop halts every iTween on the object.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    public class UITween : MonoBehaviour
    {


        #region - shake -

        /// <summary>
        /// Subscriber of the shake now running, or null. It is set when a shake starts and cleared
        /// when that shake ends or is replaced.
        /// </summary>
        private IObserver<Unit> shakeObserver;

        public IObservable<Unit> DoShake(float time = .5f, float x = 20f, float y = 5f)
        {

            return Observable.Create<Unit>(observer =>
            {

                // A shake is already running. Its subscriber gets its Unit and completion now.
                // Then iTween.Stop removes every tween on this object, not just the shake, before
                // the new shake starts.
                if (shakeObserver != null)
                {
                    shakeObserver.OnNext(Unit.Default);
                    shakeObserver.OnCompleted();

                    shakeObserver = null;

                    iTween.Stop(gameObject);
                    
                }

                shakeObserver = observer;

                // The offsets are in local position space. With the defaults, the object shakes up
                // to 20 units on x and 5 on y for half a second.
                iTween.ShakePosition(gameObject, iTween.Hash("time", time, "x", x, "y", y,
                    "islocal", true, "oncomplete", (Action)(() =>
                    {

                        if(shakeObserver != null)
                        {
                            // The field is copied and cleared before notifying, so a subscriber
                            // that starts another shake from OnNext keeps its new observer in
                            // shakeObserver.
                            IObserver<Unit> obs = shakeObserver;
                            shakeObserver = null;

                            obs.OnNext(Unit.Default);
                            obs.OnCompleted();

                        }

                    })));


                return Disposable.Create(() =>
                {
                    
                });

            });

        }
        #endregion

        #region - rotate -

        public IObservable<Unit> DoRotateTo(float time = .5f, float degree = 90, iTween.EaseType easeType = iTween.EaseType.easeInQuad)
        {

            return Observable.Create<Unit>(observer =>
            {

                // Rotates to an absolute z angle in degrees, not by a relative amount. The
                // defaults turn to 90 over 0.5 s with easeInQuad.
                iTween.RotateTo(gameObject, iTween.Hash(
                        "time",
                        time,
                        "z",
                        degree,
                        "easetype",
                        easeType,
                        "oncomplete",
                        (Action)(() =>
                        {
                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                        })
                        )
                    );

                return Disposable.Create(() =>
                {

                });

            });
        }

        #endregion

        #region - scale -

        public IObservable<Unit> DoScale(float time, float x, float y, iTween.EaseType easeType = iTween.EaseType.easeInQuad)
        {

            return Observable.Create<Unit>(observer =>
            {

                // Only the x and y scale are passed, so the z scale keeps its current value.
                iTween.ScaleTo(gameObject, iTween.Hash("time", time, "x", x, "y", y, "islocal", true, "easetype", easeType, "oncomplete", (Action)(() =>
                { //complete
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                })));
                
                return Disposable.Create(() =>
                {

                });

            });
        }


        #endregion

        #region - move -

        public IObservable<Unit> DoMove(float time, GameObject target, iTween.EaseType easeType = iTween.EaseType.easeInQuad)
        {

            return Observable.Create<Unit>(observer =>
            {

                // The target's world position is read once, at subscription, so later movement of
                // the target is not followed. z is not passed, so it keeps its value.
                iTween.MoveTo(gameObject, iTween.Hash("time", time, "x", target.transform.position.x,
                    "y", target.transform.position.y, "islocal", false,
                    "easetype", easeType, "oncomplete", (Action)(() => {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    })));
                
                return Disposable.Create(() =>
                {
                    
                });

            });
        }

        public IObservable<Unit> DoMove(float time, float x, float y, iTween.EaseType easeType = iTween.EaseType.easeInQuad)
        {

            return Observable.Create<Unit>(observer =>
            {

                // Unlike the other overload, x and y here are a local position.
                iTween.MoveTo(gameObject, iTween.Hash("time", time, "x", x,
                    "y", y, "islocal", true,
                    "easetype", easeType, "oncomplete", (Action)(() => {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    })));
                
                return Disposable.Create(() =>
                {
                    
                });

            });
        }

        #endregion

        #region - fade -

        public IObservable<Unit> DoFade(float time, float alpha, iTween.EaseType easeType = iTween.EaseType.easeInQuad)
        {

            return Observable.Create<Unit>(observer =>
            {

                // Reuses the object's CanvasGroup, or adds one, and starts from its current alpha.
                // For example, fading to 0 from 0.6 animates 0.6 → 0.
                float from = 0f;
                CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
                if(canvasGroup==null) canvasGroup= gameObject.AddComponent<CanvasGroup>();

                from = canvasGroup.alpha;

                iTween.ValueTo(gameObject, iTween.Hash("time", time, "from", from, "to", alpha, 
                    "easetype", easeType,
                    "onupdate", (Action<System.Object>)((System.Object value) => {
                        // The CanvasGroup is fetched again on each update and skipped if it was
                        // removed during the fade.
                        canvasGroup = gameObject.GetComponent<CanvasGroup>();
                        if(canvasGroup!=null){
                            canvasGroup.alpha = (float)value;
                        }
                    }),
                    "oncomplete", (Action)(() => {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    })
                ));

                return Disposable.Create(() =>
                {

                });

            });

        }

        #endregion

        #region - jump -

        public IObservable<Unit> DoJump(float time)
        {
            // Wrapping time in Observable.Return defers the stop and the scale reset until
            // subscription.
            return Observable.Return(time).
                    SelectMany(t =>
                    {
                        // Example with time 1: the scale grows 1 → 2 in 0.5 s with easeOutCirc,
                        // then shrinks back to 1 in 0.5 s with easeInCirc. The second step starts
                        // only after the first emits.
                        return Observable.ReturnUnit().
                                Do(_ => {
                                    // Stops every tween on the object and resets the scale to 1,
                                    // so each jump starts from the same size.
                                    Stop();
                                    gameObject.transform.localScale = Vector3.one;
                                }).
                                SelectMany(_ => { return gameObject.GetComponent<UITween>().DoScale(t / 2f,2f,2f, iTween.EaseType.easeOutCirc); }).
                                SelectMany(_ => { return gameObject.GetComponent<UITween>().DoScale(t / 2f,1f,1f, iTween.EaseType.easeInCirc); }).
                                AsUnitObservable();
                    });


        }
        #endregion

        /// <summary>
        /// Halts every iTween on this object. shakeObserver is not cleared here, so a stopped
        /// shake's subscriber is completed only when the next DoShake starts.
        /// </summary>
        public void Stop() {

            iTween.Stop(gameObject);

        }
    }
}
