/*
 * Plays a sound and a visual effect on its own object when it is damaged, using the configured
 * names unless the config is missing or marked default. Unlike the cast and destroy effects, it
 * completes at once without a delay.
 */
using System;
using UnityEngine;

using UniRx;

namespace GalriVo.DWU
{
    public class GameDamagedEffect: MonoBehaviour, IGameAttributeInterface
    {
        protected EffectConfig effectConfig = null;

        System.IObservable<UniRx.Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<EffectConfig>(0, ref effectConfig);
            return null;
        }

        public System.IObservable<UniRx.Unit> Cast(GameObject obj)
        {
            return Observable.ReturnUnit()
            .Do(_ => {
                string effectName = "Prefabs/Effects/GemDamaged_Normal"; 
                string soundName =  "gdc/OrangeLaser";
                if (effectConfig != null && !effectConfig.isDefault) {
                    effectName = effectConfig.effectName;
                    soundName = effectConfig.soundName;
                }
                SoundManager.GetInstance().Play (soundName);
                EffectManager.GetInstance().Play(effectName, this.gameObject, 0,  this.gameObject);
            });
        }
    }
}
