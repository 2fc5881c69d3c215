/*
 * Casts the configured ability from this object each time IGameStatusAtFillFinish fires.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnFillFinish : MonoBehaviour, IGameAttributeInterface, IGameStatusAtFillFinish {
        protected int abilityID;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        
        IObservable<Unit> IGameStatusAtFillFinish.Trigger() {
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // A non-positive id ends the sequence with no value. Cast is
                                // deferred until subscription, and its output is mapped to Unit.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
