/*
 * Sets the use limit of one ability, chosen by id, when cast. Both values come from the attribute
 * parameters.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using GalriVo.Utility;
using Debug = GalriVo.DWU.Debug;
using GalriVo.DWU.UI;

namespace GalriVo.DWU
{
	// Change some ability's times limit.
	
	public class AcModifyAbilityLimit : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
	{
		protected int id;
		protected int limit;

		#region implemented abstract members of AttributeInterface

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter(0, ref id);
			attribute.InitParameter(1, ref limit);
			return Observable.ReturnUnit();
		}

		#endregion

		#region implemented abstract members of AbilityInterface

		IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
		{
			// The change is made in Do, so it happens each time the stream is subscribed, not when
			// Init is called.
			return Observable.ReturnUnit().Do(_ => {AbilityManager.GetInstance().ModifyAbilityLimit(id, limit);});
		}

		IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
		{
			return Observable.Return((null as List <GameObject>));
		}

		#endregion
	}
}
