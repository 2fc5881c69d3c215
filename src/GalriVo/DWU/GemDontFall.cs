/*
 * Attribute component that takes no parameters and has no behaviour of its own.
 */
using System;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GemDontFall : MonoBehaviour, IGameAttributeInterface
    {

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            return null;
        }
    }
}
