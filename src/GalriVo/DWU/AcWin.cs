/*
 * Ability that, once cast, tells the gem board singleton that the game is won. Its attribute setup
 * reads one float parameter. Both Init methods finish with a single unit, and its target search
 * yields no targets.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    public class AcWin : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        protected float second;
        public AcWin()
        {
        }

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref second);

            return Observable.ReturnUnit();
        }

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            // Defer holds the win notification until something subscribes, so calling Init without
            // subscribing notifies nothing.
            return Observable.Defer(() =>
            {
                GemBoard.GetInstance().NotifyWin();
                return Observable.ReturnUnit();
            });
        }

        /// <summary>
        /// Ret only null
        /// </summary>
        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            return Observable.Return<List<GameObject>>(null);
        }
    }
}
