/*
 * Deals damage to each target that has a GameHP, optionally staggering the hits and first playing
 * an effect from the caster to the target. One observable per target is built when the result is
 * subscribed, and all of them run together through WhenAll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class AbHPDamage: MonoBehaviour, IGameAttributeInterface, IAbilityInterface
    {
        protected int damage = 1;
        protected bool effectEnabled = true;
        protected bool delayEnabled = false;
        protected float delayTime = 1f;
        
        System.IObservable<UniRx.Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<int>(0, ref damage);
            attribute.InitParameter<bool>(1, ref effectEnabled);
            attribute.InitParameter<bool>(2, ref delayEnabled);
            attribute.InitParameter<float>(3, ref delayTime);
            return null;
        }

        System.IObservable<UniRx.Unit> IAbilityInterface.Cast(GameObject caster, List<GameObject> targets)
        {
            /* 拷贝 targets，避免 remove 操作影响到了原队列 */
            targets = new List<GameObject>(targets.ToArray());

            /* 去除没有 GameHP 组件的 Gem，防止报错 */
            int i = 0;
            while (i < targets.Count) {
                if (targets[i].GetComponent<GameHP>() == null) {
                    targets.RemoveAt (i);
                } else {
                    i++;
                }
            }

            IObservable<GameObject[]> iob = Observable.ReturnUnit()
            .SelectMany(_ => {
                List<IObservable<GameObject>> tasks = new List<IObservable<GameObject>>();
                for (int targetIndex = 0; targetIndex < targets.Count; targetIndex++)
                {
                    IObservable<GameObject> task = Observable.Return(targets[targetIndex]);
                    // Start times are staggered by index: with delayTime 1, three targets are hit
                    // at 0, 1 and 2 seconds.
                    if (delayEnabled) task = task.Delay(System.TimeSpan.FromSeconds(targetIndex * delayTime));
                    if (effectEnabled && caster != null) {
                        // The sound and effect play only for casters on the grid or boss casters;
                        // otherwise the hit happens without them.
                        if (caster.GetComponent<GemGrid>() != null || caster.GetComponent<GemBoss>() != null) {
                            task = task.SelectMany(o => {
                                SoundManager.GetInstance().Play ("gdc/OrangeLaser");
                                return EffectManager.GetInstance().PlayAbilityEffectToTarget("Prefabs/Effects/Gem_HPDamaged", caster, o)
                                .Select(__ => o);
                            });
                        }
                    }
                    task = task.SelectMany(o => {
                        // A target that this damage will kill is taken off the board before DoHurt
                        // runs on it.
                        if (o.GetComponent<GameHP>().IsWillDie(damage)) GemBoard.GetInstance().RemoveObj(o);
                        return o.GetComponent<GameHP>().DoHurt(caster, damage)
                        .Select(__ => o);
                    });
                    tasks.Add(task);
                }
                // Completes once every target's hurt observable has finished, and the array result
                // is then reduced to Unit.
                return Observable.WhenAll(tasks);
            });
            return iob.AsUnitObservable();
        }
    }
}
