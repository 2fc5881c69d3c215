/*
 * Plays the visual and sound effect for a matched gem. Cast builds a stage-specific effect path
 * from the current stage folder and the gem's colour ID. A non-default EffectConfig replaces both
 * the effect and the sound with its own.
 */
using System;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GemMatchEffect : MonoBehaviour, IGameAttributeInterface
    {
        protected EffectConfig effectConfig;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<EffectConfig>(0, ref effectConfig);

            return null;
        }

        public IObservable<Unit> Cast(GameObject obj)
        {
            // The work sits in Do, so nothing plays until the result is subscribed. An object
            // without GemBase plays nothing but still emits a Unit.
            return Observable.ReturnUnit()
                .Do(_ => {
                    GemBase gemBase = gameObject.GetComponent<GemBase>();
                    if (gemBase != null)
                    {
                        string defaultEffect = "Prefabs/Effects/GemMatch_Normal" + gameObject.GetComponent<GemBase>().GetColorName();
                        string soundEffect = "game/global/gem/Match";
                        // The "Stages/" prefix is stripped from the folder. Folder "Stages/Forest"
                        // with colour ID 3 gives "Prefabs/Effects/GemMatch/Forest/3".
                        string effect = "Prefabs/Effects/GemMatch/" + StageManager.GetInstance().CurrentFolder.Value.Replace("Stages/", string.Empty) + "/" + gameObject.GetComponent<GemBase>().GetColorID();
                        if (effectConfig != null && !effectConfig.isDefault)
                        {
                            effect = effectConfig.effectName;
                            soundEffect = effectConfig.soundName;
                        }
                        
                        // A null result from Play falls back to the normal effect for the gem's
                        // colour name. The sound plays either way.
                        if (EffectManager.GetInstance().Play(effect, gameObject, 0f, gameObject) == null)
                        {
                            EffectManager.GetInstance().Play(defaultEffect, gameObject, 0f, gameObject);
                        }
                        
                        SoundManager.GetInstance().Play(soundEffect);
                    }
                });
        }
    }
}
