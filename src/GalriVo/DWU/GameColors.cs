/*
 * Holds a list of color strings read from the first attribute parameter.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GameColors: MonoBehaviour, IGameAttributeInterface
    {
        protected List<string> colors;
        
        System.IObservable<UniRx.Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<List<string>>(0, ref colors);
            return null;
        }
    }
}
