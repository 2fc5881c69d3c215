/*
 * Delays an ability cast by a configured number of seconds and selects no targets. Parameter 0
 * gives the seconds, and the cast emits once after that delay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;

namespace GalriVo.DWU
{
    public class AcWait : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        protected float second;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref this.second);

            return Observable.ReturnUnit();
        }

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            return Observable.ReturnUnit()
                .Delay(TimeSpan.FromSeconds(this.second))
                .AsUnitObservable();
        }

        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            // Yields a single null list, so no targets are chosen.
            return Observable.Return((List<GameObject>)null);
        }
    }
}
