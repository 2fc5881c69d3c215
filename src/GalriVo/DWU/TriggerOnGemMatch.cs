/*
 * Casts the configured ability when the gem-match event names this object's own gem.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnGemMatch : MonoBehaviour, IGameAttributeInterface, IGameStatusAtGemMatch {
        protected int abilityID;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }

        IObservable<Unit> IGameStatusAtGemMatch.Trigger(GameObject gem) {
            // A match on any other gem returns a plain unit.
            if (gem != gameObject) {
                return Observable.ReturnUnit();
            }
            
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // Ids of zero or below end the sequence without a value; the cast
                                // itself waits for subscription.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
