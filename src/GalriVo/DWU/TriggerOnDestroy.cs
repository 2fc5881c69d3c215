/*
 * Casts the configured ability when the IGameStatusAtDestroy event reports this very object; Init
 * reads only the ability id.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnDestroy : MonoBehaviour, IGameAttributeInterface, IGameStatusAtDestroy {
        protected int abilityID;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        
        IObservable<Unit> IGameStatusAtDestroy.Trigger(GameObject obj) {
            // The destruction of any other object yields a plain unit and casts nothing.
            if (obj != gameObject) {
                return Observable.ReturnUnit();
            }
            
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // An id of zero or below filters the unit out, so the sequence
                                // completes with no value. Otherwise Cast runs only once the
                                // result is subscribed.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
