/*
 * Casts a repeating sequence of abilities on the object's own phase, each after its own count of
 * phases. Each trigger adds one to currentCD. When it reaches the current entry's cd, that entry's
 * ability is cast, the counter resets and the index moves on, wrapping back to the first entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GameAbilitySequence : MonoBehaviour, IGameAttributeInterface, IGameStatusAtMyPhase
    {
        protected int currentIndex = 0;
        protected int currentCD = 0;

        private class AbilitySet
        {
            public int id;
            public int cd;
        }
        private List<AbilitySet> abilities;

        System.IObservable<UniRx.Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<List<AbilitySet>>(0, ref abilities);
            /* 监听棋子阶段的变化 */
            return NotifyOnMyPhase.Init(this.gameObject);
        }

        System.IObservable<UniRx.Unit> IGameStatusAtMyPhase.Trigger()
        {
            return DoCountDown();
        }

        private IObservable<Unit> DoCountDown()
        {
            return Observable.ReturnUnit()
            .SelectMany(_ =>
            {
                currentCD++;
                // Example: cds of 2 and 1 cast the first ability on phase two, the second on phase
                // three, and the first again on phase five.
                if (currentCD >= abilities[currentIndex].cd)
                {
                    return Observable.ReturnUnit()
                    .SelectMany(__ => {
                        return AbilityManager.GetInstance().Cast(abilities[currentIndex].id, this.gameObject);
                    })
                    .Do(__ => {
                        currentCD = 0;
                        currentIndex++;
                        if (currentIndex >= abilities.Count) currentIndex = 0;
                    });
                }
                else
                {
                    return Observable.ReturnUnit();
                }
            });
        }
    }
}
