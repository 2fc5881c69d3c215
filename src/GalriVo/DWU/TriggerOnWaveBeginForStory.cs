/*
 * Casts the configured ability from this object when the story variant of wave begin fires.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnWaveBeginForStory : MonoBehaviour, IGameAttributeInterface, IGameStatusAtWaveBeginForStory {
        protected int abilityID;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        
        IObservable<Unit> IGameStatusAtWaveBeginForStory.Trigger() {            
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // When the id is zero or less, the unit is dropped and the
                                // sequence completes empty. Otherwise the cast runs on
                                // subscription and its values become units.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
