/*
 * Forwards phase-start events to this object's IGameStatusAtMyPhase components only when the phase
 * belongs to the object. The player phase belongs to GameWorld's Player or to any object whose
 * name starts with "#PHASE#PLAYER#". The enemy phase works the same way with Enemy and
 * "#PHASE#ENEMY#", and the neutral phase belongs to objects that own neither. Each trigger is
 * lazy: the ownership check, the notification and the phaseEventCount increment run only when the
 * returned sequence is subscribed. The static Init adds the attribute through GameRxUtil only if
 * the component is absent.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class NotifyOnMyPhase : MonoBehaviour, IGameAttributeInterface, IGameStatusAtWaveBegin, IGameStatusAtPlayerPhaseBegin, IGameStatusAtNeurtalPhase, IGameStatusAtEnemyPhaseBegin {
        /// <summary>
        /// Raised by wave begin and by each handled phase trigger, once per value that reaches the
        /// Do.
        /// </summary>
        protected int phaseEventCount;

        public static IObservable<Unit> Init(GameObject obj) {
            // An object that already has the component gets an immediate completed unit instead of
            // a second attribute init.
            if (obj.GetComponent<NotifyOnMyPhase>() != null) {
                return Observable.ReturnUnit();
            }
            return GameRxUtil.DoRxInitAttribute(obj, new AttributeConfig("NotifyOnMyPhase"));
        }
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            // Nothing to configure; the deferred sequence just emits one unit when subscribed.
            return Observable.Defer(() => {
                return Observable.ReturnUnit();
            });
        }
        protected bool IsAtPlayerPhase() {
            if (gameObject == GameWorld.GetInstance().Player) {
                return true;
            }

            // IndexOf == 0 means the name starts with the marker; the marker appearing later in
            // the name does not count.
            if (gameObject.name.IndexOf("#PHASE#PLAYER#") == 0) {
                return true;
            }

            return false;
        }
        protected bool IsAtEnemyPhase() {
            if (gameObject == GameWorld.GetInstance().Enemy) {
                return true;
            }

            if (gameObject.name.IndexOf("#PHASE#ENEMY#") == 0) {
                return true;
            }

            return false;
        }
        protected bool IsAtNeutralPhase() {
            // Neutral ownership is derived, so changing the player or enemy rules changes it too.
            if (IsAtPlayerPhase() || IsAtEnemyPhase()) {
                return false;
            }

            return true;
        }
        IObservable<Unit> IGameStatusAtWaveBegin.Trigger() {
            return Observable.ReturnUnit()
                             .Do((_)=> {
                                phaseEventCount++;
                             });
        }
        IObservable<Unit> IGameStatusAtPlayerPhaseBegin.Trigger() {
            return Observable.ReturnUnit()
                             .SelectMany((_) => {
                                // A non-owner still emits one unit, so the chain goes on and the
                                // count still rises.
                                if (IsAtPlayerPhase()) {
                                    return Notify();
                                }
                                return Observable.ReturnUnit();
                             })
                             .Do((_) => {
                                // Runs for each value coming out of SelectMany, so the count is
                                // taken after the notification, not before it.
                                phaseEventCount++;
                             });
        }
        /// <summary>
        /// Only the configured neutral phase, 1 when no GameNeutralPhase component exists, is
        /// handled; other phases return early without counting in phaseEventCount.
        /// </summary>
        IObservable<Unit> IGameStatusAtNeurtalPhase.Trigger(int phase) {
            int neutralPhase = 1;
            GameNeutralPhase gameNeutralPhase = GetComponent<GameNeutralPhase>();
            if (gameNeutralPhase != null) {
                neutralPhase = gameNeutralPhase.GetNeutralPhase();
            }

            // A phase number other than the configured one returns a bare unit before anything is
            // counted.
            if (neutralPhase != phase) {
                return Observable.ReturnUnit();
            }

            return Observable.ReturnUnit()
                             .SelectMany((_) => {
                                if (IsAtNeutralPhase()) {
                                    return Notify();
                                }
                                return Observable.ReturnUnit();
                             })
                             .Do((_) => {
                                phaseEventCount++;
                             });
        }
        IObservable<Unit> IGameStatusAtEnemyPhaseBegin.Trigger() {
            return Observable.ReturnUnit()
                             .SelectMany((_) => {
                                if (IsAtEnemyPhase()) {
                                    return Notify();
                                }
                                return Observable.ReturnUnit();
                             })
                             .Do((_) => {
                                phaseEventCount++;
                             });
        }
        /// <summary>
        /// Hands this object and the method name "Trigger" to GameRxUtil.DoRxComponentsBySequence
        /// for the IGameStatusAtMyPhase components.
        /// </summary>
        private IObservable<Unit> Notify() {
            return GameRxUtil.DoRxComponentsBySequence<IGameStatusAtMyPhase, Unit>(gameObject, "Trigger");
        }
    }
}
