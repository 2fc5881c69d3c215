/*
 * Casts a list of abilities by id when this ability is cast, either all at the same time or one
 * after another. Attribute init reads the id list and a mode, and the cast combines the streams
 * returned by AbilityManager.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using GalriVo.Utility;
using Debug = GalriVo.DWU.Debug;

namespace GalriVo.DWU
{
	// Cast several abilities, either all together or one after another
	public class AcAbilityAll : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
	{
		/// <summary>
		/// Ability ids from parameter 0. Cast is called for each id, in list order, as soon as the
		/// cast Init runs, before the combined stream is subscribed.
		/// </summary>
		protected List<int> abilities = new List<int>();
		protected int type = 1;


		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter(0, ref abilities);
			attribute.InitParameter(1, ref type);
			return Observable.ReturnUnit();
		}

		#region implemented abstract members of AbilityInterface

		IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
		{
			var casts = new List<IObservable<Unit>>();
			abilities.ForEach(delegate(int id){casts.Add(AbilityManager.GetInstance().Cast(id, caster));});
			var obs = Observable.ReturnUnit();
			// Type 1 subscribes all casts together and emits once every one has finished. Any
			// other value runs them in sequence and emits after the last completes.
			if (this.type == 1)
			{
				obs = obs.SelectMany(_ => Observable.WhenAll(casts));
			}
			else
			{
				obs = obs.SelectMany(_ => Observable.Concat(casts).LastOrDefault());
			}
			return obs;
		}

		IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
		{
			return Observable.Return((null as List <GameObject>));
		}

		#endregion
	}
}
