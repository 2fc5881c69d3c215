/*
 * Casts the configured ability when the no-match event names this object.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnGemNoMatch : MonoBehaviour, IGameAttributeInterface, IGameStatusAtGemNoMatch {
        protected int abilityID;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }

        IObservable<Unit> IGameStatusAtGemNoMatch.Trigger(GameObject gem) {
            if (gem != gameObject) {
                return Observable.ReturnUnit();
            }
            
            // There is no id check here: any abilityID, zero included, goes to Cast once the
            // result is subscribed.
            return Observable.ReturnUnit()
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
