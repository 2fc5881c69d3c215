/*
 * Counts destroyed objects whose GameFlags match the configured flags, from any object and not
 * only this one. It casts an ability when the count reaches a target drawn by ResetSetting. With
 * retrigger, the count and target reset after each cast; without it, triggered latches after the
 * first cast.
 */
using UniRx;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace GalriVo.DWU {
    public class TriggerOnTagDestroy : MonoBehaviour, IGameAttributeInterface, IGameStatusAtDestroy {
        protected int abilityID;
        protected List<string> flags;
        protected int minQty;
        protected int maxQty = 0;
        protected bool retrigger;
        protected int qty;
        protected int current;
        protected bool triggered;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            attribute.InitParameter(1, ref flags);
            attribute.InitParameter(2, ref minQty);
            attribute.InitParameter(3, ref maxQty);
            attribute.InitParameter(4, ref retrigger);
            ResetSetting();
            return null;
        }
        
        IObservable<Unit> IGameStatusAtDestroy.Trigger(GameObject obj) {
            GameFlags gameFlags = obj.GetComponent<GameFlags>();
            // Objects without GameFlags or without the flags are ignored, and once triggered is
            // set nothing more is counted.
            if (qty != 0 && !triggered && gameFlags != null && gameFlags.HasFlags(this.flags, true)) {
                current++;
                if (current >= qty) {
                    if (retrigger) {
                        ResetSetting();
                    }
                    else {
                        triggered = true;
                    }
                    // The reset or latch happens before Cast, which is called immediately rather
                    // than on subscription.
                    return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                }
            }
            return Observable.ReturnUnit();
        }
        
        protected void ResetSetting() {
            current = 0;
            int min = Math.Min(minQty, maxQty);
            int max = Math.Max(minQty, maxQty);
            // Zero means unset. Example: min 2, max 4 calls Range(2, 5), whose upper bound is
            // excluded, so qty is 2, 3 or 4. Only min 3 set gives 3, and neither set gives 1.
            if (min == 0 && max == 0) {
                qty = 1;
            }
            else if (min == 0) {
                qty = max;
            }
            else if (max == 0) {
                qty = min;
            }
            else {
                qty = UnityEngine.Random.Range(min, max + 1);
            }
        }
    }
}
