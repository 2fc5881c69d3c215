/*
 * Stores an AbilityConfig from init parameter 0; Init and Cast both return a single-Unit
 * observable, and Cast does nothing with its caster or targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
	public class AbCustomAbility : MonoBehaviour, IGameAttributeInterface, IAbilityInterface
	{
		public AbilityConfig abilityConfig;

		#region IGameAttributeInterface
		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter (0, ref abilityConfig);

			return Observable.ReturnUnit ();
		}
		#endregion

		#region IAbilityInterface
		IObservable<Unit> IAbilityInterface.Cast(GameObject caster, List<GameObject> targets)
		{
			return Observable.ReturnUnit ();
		}
		#endregion

	}
}
