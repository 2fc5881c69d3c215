/*
 * Casts an ability on loss when GameRxUtil.AllowTriggerFromQty accepts the count that the event
 * supplies.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnLose : MonoBehaviour, IGameAttributeInterface, IGameStatusAtLose {
        protected int abilityID;
        public int qty;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            attribute.InitParameter(1, ref qty);
            return null;
        }
        IObservable<Unit> IGameStatusAtLose.Trigger(int currentQty) {
            // currentQty comes from the caller, so this class keeps no count of its own. Cast is
            // called immediately when allowed.
            if (GameRxUtil.AllowTriggerFromQty(this, currentQty, "qty")) {
                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
            }
            return Observable.ReturnUnit();
        }
    }
}
