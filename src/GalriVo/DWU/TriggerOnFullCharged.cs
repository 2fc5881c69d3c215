/*
 * Casts an ability on full-charge events once GameRxUtil.AllowTriggerFromQty accepts the running
 * count.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnFullCharged : MonoBehaviour, IGameAttributeInterface, IGameStatusAtFullCharged {
        protected int abilityID;
        public int qty;
        protected int currentQty;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            attribute.InitParameter(1, ref qty);
            return null;
        }
        
        IObservable<Unit> IGameStatusAtFullCharged.Trigger() {
            // The count rises as soon as Trigger is called, before anything subscribes. The rule
            // receives this object, the count and the field name "qty", and Cast is called at once
            // when allowed.
            currentQty++;
            
            if (GameRxUtil.AllowTriggerFromQty(this, currentQty, "qty")) {
                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
            }
            return Observable.ReturnUnit();
        }
    }
}
