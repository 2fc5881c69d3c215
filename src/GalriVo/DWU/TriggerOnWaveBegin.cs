/*
 * Casts the configured ability from this object each time a wave begins.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnWaveBegin : MonoBehaviour, IGameAttributeInterface, IGameStatusAtWaveBegin {
        protected int abilityID;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        
        IObservable<Unit> IGameStatusAtWaveBegin.Trigger() {            
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // A non-positive id filters the unit out, so no cast happens;
                                // otherwise Cast is deferred to subscription and mapped to Unit.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
