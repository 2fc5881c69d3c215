/*
 * Creates a new named, tagged UI object under the summon root on each cast and runs a nested list
 * of attribute configs on it. Attribute init reads the name, phase and nested configs, then adds a
 * phase marker in front of the name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;

namespace GalriVo.DWU
{
    public class AcSummon : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        protected GameObject summonObj;
        protected string summonName = "SummonObject";
        protected int phase = 2;
        protected List<AttributeConfig> attributes;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref summonName);
            attribute.InitParameter(1, ref phase);
            attribute.InitParameter(2, ref attributes);

            var phasePrefix = string.Empty;

            // 1 = player phase, 2 = neutral phase, 3 = enemy phase
            if (phase == 1)
            {
                phasePrefix = "#PHASE#PLAYER#";
            }
            else if (phase == 2)
            {
                phasePrefix = "#PHASE#NEUTRAL#";
            }
            else
            {
                phasePrefix = "#PHASE#ENEMY#";
            }

            summonName = phasePrefix + summonName;

            return Observable.ReturnUnit();
        }

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            return Observable.ReturnUnit()
                .SelectMany(_ =>
                {
                    // A new object is made on every cast; summonObj holds only the latest one.
                    this.summonObj = new GameObject(this.summonName, typeof(RectTransform));

                    this.summonObj.tag = "AttachObject";
                    this.summonObj.AddComponent<UITween>();
                    this.summonObj.AddComponent<CanvasGroup>();
                    // Passing false keeps the object's local transform values instead of its world
                    // position when it is reparented.
                    this.summonObj.transform.SetParent(GameWorld.GetInstance().SummonRoot.transform, false);

                    // The cast completes when the nested attributes finish initializing on the new
                    // object.
                    return GameRxUtil.DoRxInitAttributes(this.summonObj, this.attributes);
                });
        }

        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            return Observable.Return((List<GameObject>)null);
        }
    }
}
