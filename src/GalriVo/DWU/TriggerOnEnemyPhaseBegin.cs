/*
 * Casts the configured ability from this object at the start of every enemy phase.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnEnemyPhaseBegin : MonoBehaviour, IGameAttributeInterface, IGameStatusAtEnemyPhaseBegin {
        protected int abilityID;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        
        IObservable<Unit> IGameStatusAtEnemyPhaseBegin.Trigger() {
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // Ids of zero or less make the sequence complete empty without
                                // casting. Otherwise Cast is called on subscription and its values
                                // are reduced to units.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
