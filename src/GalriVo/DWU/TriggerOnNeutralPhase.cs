/*
 * Casts an ability when the neutral phase whose number matches the configured one, 1 by default,
 * is reported.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnNeutralPhase : MonoBehaviour, IGameAttributeInterface, IGameStatusAtNeurtalPhase {
        protected int abilityID;
        /// <summary>
        /// Set from the second config value; the Trigger parameter of the same name hides it, hence
        /// this.phase below.
        /// </summary>
        protected int phase = 1;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            attribute.InitParameter(1, ref phase);
            return null;
        }

        IObservable<Unit> IGameStatusAtNeurtalPhase.Trigger(int phase) {
            // Example: with phase 1 configured, Trigger(2) returns a bare unit, and Trigger(1)
            // casts if abilityID is above zero.
            if (this.phase != phase) {
                return Observable.ReturnUnit();
            }
            
            return Observable.ReturnUnit()
                             .Where((_) => {
                                return abilityID > 0;
                             })
                             .SelectMany((_) => {
                                return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                             })
                             .AsUnitObservable();
        }
    }
}
