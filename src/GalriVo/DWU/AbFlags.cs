/*
 * When cast, adds each flag in addFlags and then removes each flag in removeFlags on every target.
 * It creates a GameFlags component wherever one is missing, and both lists come from init
 * parameters 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
	public class AbFlags : MonoBehaviour, IGameAttributeInterface, IAbilityInterface
	{ 
		protected List<string> addFlags = new List<string>();
		protected List<string> removeFlags = new List<string>();

		#region IGameAttributeInterface
		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter (0, ref addFlags);
			attribute.InitParameter (1, ref removeFlags);

			return null;
		}
		#endregion

		#region IAbilityInterface
		IObservable<Unit> IAbilityInterface.Cast(GameObject caster, List<GameObject> targets)
		{
			// The flag changes happen in Do, so they run only once the returned observable is
			// subscribed.
			return Observable.Return(targets)
				.Do(objs => {
					for(int i = 0; i < objs.Count; i ++)
					{
						GameFlags gameFlags = objs[i].GetComponent<GameFlags>();
						if(gameFlags == null)
						{
							gameFlags = objs[i].AddComponent<GameFlags>();
						}

						// Additions run before removals, so a flag listed in both ends up going
						// through RemoveFlag last.
						foreach(string f in addFlags)
						{
							gameFlags.AddFlag(f);
						}

						foreach(string f in removeFlags)
						{
							gameFlags.RemoveFlag(f);
						}
					}
				})
				.AsUnitObservable();
		}
		#endregion

    }
}
