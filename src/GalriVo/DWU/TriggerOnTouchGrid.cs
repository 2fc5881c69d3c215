/*
 * Casts the configured ability when the touch-grid event names this object's own grid.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnTouchGrid : MonoBehaviour, IGameAttributeInterface, IGameStatusAtTouchGrid {
        protected int abilityID;
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        IObservable<Unit> IGameStatusAtTouchGrid.Trigger(GameObject grid) {
            // A touch on any other grid returns a plain unit.
            if (grid != gameObject) {
                return Observable.ReturnUnit();
            }
            return Observable.ReturnUnit()
                             .Where((_) => {
                                // Ids of zero or below complete the sequence empty. Otherwise the
                                // cast starts when the result is subscribed.
                                return abilityID > 0;
                             })
                             .SelectMany((_) => AbilityManager.GetInstance().Cast(abilityID, gameObject))
                             .AsUnitObservable();
        }
    }
}
