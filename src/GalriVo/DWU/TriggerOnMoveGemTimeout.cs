/*
 * Casts the configured ability whenever a move-gem timeout is reported.
 */
using UniRx;
using UnityEngine;
using System;

namespace GalriVo.DWU {
    public class TriggerOnMoveGemTimeout : MonoBehaviour, IGameAttributeInterface, IGameStatusAtMoveGemTimeout {
        protected int abilityID;
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            return null;
        }
        IObservable<Unit> IGameStatusAtMoveGemTimeout.Trigger() {
            // No id check or filtering is done, and Cast is invoked at call time, not at
            // subscription.
            return AbilityManager.GetInstance().Cast(abilityID, gameObject);
        }
    }
}
