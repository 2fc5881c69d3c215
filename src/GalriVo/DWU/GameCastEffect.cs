/*
 * Plays a sound and a visual effect on its own object when it acts, using the configured names
 * unless the config is missing or marked default, then waits half a second before completing.
 */
using System;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GameCastEffect: MonoBehaviour, IGameAttributeInterface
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
                string effectName = "Prefabs/Effects/GemAct_Default";
                string soundName =  "game/dalek/gem/CreatedHologram";
                // Both names are replaced together, so a non-default config supplies both of them.
                if (effectConfig != null && !effectConfig.isDefault) {
                    effectName = effectConfig.effectName;
                    soundName = effectConfig.soundName;
                }
                SoundManager.GetInstance().Play (soundName);
                EffectManager.GetInstance().Play(effectName, this.gameObject, 1,  this.gameObject);
            })
            .Delay(System.TimeSpan.FromSeconds(0.5));
        }
    }
}
