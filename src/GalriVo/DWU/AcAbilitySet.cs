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
    /// <summary>
    /// Casts every AbCustomAbility attribute found in the ability config, either together or in
    /// order.
    /// </summary>
    public class AcAbilitySet : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        protected List<int> abilities = new List<int>();
        protected int type = 1;


        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            // Only the mode is read here; the ability list comes from the config handed to
            // PreCast.
            attribute.InitParameter(0, ref type);
            return Observable.ReturnUnit();
        }

        #region implemented abstract members of AbilityInterface

        /// <summary>
        /// Casting does nothing here; the work happens in PreCast.
        /// </summary>
        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            return Observable.ReturnUnit();
        }

        public IObservable<Unit> PreCast(AbilityConfig abilityConfig, GameObject caster)
        {
            return Observable.ReturnUnit().SelectMany(_ => {
                List<IObservable<Unit>> obs_attrs = new List<IObservable<Unit>>();
                foreach (var attr in abilityConfig.attributes)
                {
                    // Only AbCustomAbility attributes are attached here; other attribute names are
                    // ignored.
                    if (attr.name == "AbCustomAbility")
                    {
                        obs_attrs.Add(gameObject.DoRxInitAttribute(attr));
                    }
                }
                // Components are attached one after another so they all exist before the next step
                // reads them.
                return Observable.Concat(obs_attrs).LastOrDefault();
            }).SelectMany(_ => {
                // This reads every AbCustomAbility on the object, including any added by earlier
                // PreCast calls.
                var ccs = this.gameObject.GetComponents<AbCustomAbility>();
                var obss = new List<IObservable<Unit>>();
                foreach (var cc in ccs)
                {
                    obss.Add(AbilityManager.GetInstance().Cast(cc.abilityConfig, caster));
                }

                // Type 1 runs the casts in parallel; any other value runs them one by one.
                if (this.type == 1)
                {
                    return Observable.WhenAll(obss);
                }
                else
                {
                    return Observable.Concat(obss).LastOrDefault();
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
