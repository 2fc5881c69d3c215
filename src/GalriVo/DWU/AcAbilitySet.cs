/*
 * Casts every AbCustomAbility component that PreCast attaches to this object from an ability
 * config, either together or in sequence. Attribute init reads only the type. The cast interface's
 * Init does nothing, so the work happens when PreCast's stream is subscribed. First the custom
 * ability attributes are initialized one by one, then each component's config is cast.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using GalriVo.Utility;
using Debug = GalriVo.DWU.Debug;
using GalriVo.DWU.UI;
using System.Linq;
using UniRx.Triggers;

namespace GalriVo.DWU
{
    public class AcAbilitySet : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        protected List<int> abilities = new List<int>();
        protected int type = 1;


        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref type);
            return Observable.ReturnUnit();
        }

        #region implemented abstract members of AbilityInterface

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            return Observable.ReturnUnit();
        }

        public IObservable<Unit> PreCast(AbilityConfig abilityConfig, GameObject caster)
        {
            // Both stages sit inside SelectMany, so no attribute is initialized and nothing is
            // cast until subscription.
            return Observable.ReturnUnit().SelectMany(_ => {
                List<IObservable<Unit>> attributeInits = new List<IObservable<Unit>>();
                foreach (var attr in abilityConfig.attributes)
                {
                    // Only attributes named AbCustomAbility are initialized here, and any other
                    // attribute in the config is skipped.
                    if (attr.name == "AbCustomAbility")
                    {
                        attributeInits.Add(gameObject.DoRxInitAttribute(attr));
                    }
                }
                // Concat runs the inits in order. LastOrDefault still emits once when there are
                // none, so the cast stage runs anyway.
                return Observable.Concat(attributeInits).LastOrDefault();
            }).SelectMany(_ => {
                // This reads every AbCustomAbility component on the object, including any that
                // were attached before this call.
                var customAbilities = this.gameObject.GetComponents<AbCustomAbility>();
                var casts = new List<IObservable<Unit>>();
                foreach (var customAbility in customAbilities)
                {
                    casts.Add(AbilityManager.GetInstance().Cast(customAbility.abilityConfig, caster));
                }

                // Type 1 runs all casts together and waits for all of them. Any other value runs
                // them in component order.
                if (this.type == 1)
                {
                    return Observable.WhenAll(casts);
                }
                else
                {
                    return Observable.Concat(casts).LastOrDefault();
                }
            });
        }

        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            return Observable.Return((null as List<GameObject>));
        }

        #endregion
    }
}
