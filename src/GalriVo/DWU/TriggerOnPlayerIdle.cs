/*
 * Casts an ability after an idle wait that starts whenever the touch status event reports true.
 * Each Trigger call first cancels any pending wait held in disposable. A true status then
 * schedules a new one-shot chain that rerolls myIdleTime, waits and casts. ResetSetting turns the
 * configured minimum and maximum into a whole number of seconds.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnPlayerIdle : MonoBehaviour, IGameAttributeInterface, IGameStatusAtPlayerTouchStatus {
        protected int abilityID;
        protected float minIdleTime = 1f;
        protected float maxIdleTime;
        /// <summary>
        /// Overwritten by ResetSetting during Init.
        /// </summary>
        protected float myIdleTime = 10f;
        protected bool retrigger;
        protected IDisposable disposable;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            attribute.InitParameter(1, ref minIdleTime);
            attribute.InitParameter(2, ref maxIdleTime);
            attribute.InitParameter(3, ref retrigger);
            ResetSetting();
            return Observable.ReturnUnit();
        }
        IObservable<Unit> IGameStatusAtPlayerTouchStatus.Trigger(bool touchStatus) {
            return Observable.Return(touchStatus)
                             .Do((status)=> {
                                // Any status report cancels the pending wait, so a false status
                                // stops a scheduled cast.
                                if (disposable != null) {
                                    disposable.Dispose();
                                    disposable = null;
                                }
                                if (touchStatus) {
                                    // The Delay length is evaluated when this chain is built,
                                    // before its Do runs ResetSetting. Each wait therefore uses
                                    // the value from Init or from the previous touch, and the new
                                    // roll applies next time.
                                    disposable = Observable.ReturnUnit()
                                                .Do((_) => {
                                                    ResetSetting();
                                                })
                                                .Delay(TimeSpan.FromSeconds(myIdleTime))
                                                .SelectMany((_) => {
                                                    // First ends the chain after one cast value. Errors
                                                    // are swallowed, including First's error when a cast
                                                    // completes empty.
                                                    return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                                                })
                                                .First()
                                                .CatchIgnore((Exception err) => {
                                                    
                                                })
                                                .Subscribe();
                                }
                             })
                             .AsUnitObservable();
        }
        protected void ResetSetting() {
            float min = Math.Min(minIdleTime, maxIdleTime);
            float max = Math.Max(minIdleTime, maxIdleTime);
            float randomTime = 0f;
            // Zero means unset: both unset gives 1, and one unset uses the other. The defaults min
            // 1, max 0 become min 0, max 1, so the wait is 1.
            if (min == 0f && max == 0f) {
                randomTime = 1f;
            }
            else if (min == 0f) {
                randomTime = max;
            }
            else if (max == 0f) {
                randomTime = min;
            }
            else {
                randomTime = UnityEngine.Random.Range(min, max);
            }
            // The cast to int truncates: a roll of 2.7 waits 2 seconds, and a range of 0.5 to 0.9
            // always gives 0.
            myIdleTime = (int)randomTime;
        }
    }
}
