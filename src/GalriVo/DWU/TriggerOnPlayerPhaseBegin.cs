/*
 * Casts the configured ability from this object whenever a player phase begins.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnPlayerPhaseBegin : MonoBehaviour, IGameAttributeInterface, IGameStatusAtPlayerPhaseBegin {
        protected int abilityID;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        
        IObservable<Unit> IGameStatusAtPlayerPhaseBegin.Trigger() {
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // Non-positive ids filter the unit away so nothing is cast; a
                                // positive id casts on subscription.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
