/*
 * Lets an ability cast another ability: the ID read from init parameter 0 is passed to
 * AbilityManager once for each target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
	public class AbAbilityAssign : MonoBehaviour, IGameAttributeInterface, IAbilityInterface
	{
		protected int abilityID;

		#region IGameAttributeInterface
		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter (0, ref abilityID);

			return null;
		}
		#endregion

		#region IAbilityInterface
		IObservable<Unit> IAbilityInterface.Cast(GameObject caster, List<GameObject> targets)
		{
			List<IObservable<Unit>> casts = new List<IObservable<Unit>> ();

			for (int i = 0; i < targets.Count; i++) {
				casts.Add (AbilityManager.GetInstance ().Cast (abilityID, targets [i]));
			}

			// Concat subscribes the per-target casts one after another; LastOrDefault emits the
			// final value, or a default when there are no targets.
			return casts.Concat().LastOrDefault();
		}
		#endregion

    }
}
