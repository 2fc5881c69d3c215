/*
 * Supplies the player or the enemy as the one target of a cast. Casting itself does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using GalriVo.Utility;

namespace GalriVo.DWU
{
	// Choose the player or the enemy as target
	// DON'T USE IT FOR NOW

	public class AcChoseCharacter : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
	{
		public bool isPlayer = true;
		#region implemented abstract members of AttributeInterface

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter(0, ref isPlayer);
			return Observable.ReturnUnit();
		}

		#endregion

		#region implemented abstract members of AbilityInterface

		IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
		{
			return Observable.ReturnUnit();
		}

		/// <summary>
		/// Returns a one-element list holding the world's Player when isPlayer is true, or its
		/// Enemy otherwise. The list is built when Search is called, not on subscription.
		/// </summary>
		IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
		{
			var result = new List<GameObject>();
			if (isPlayer)
			{
				result.Add(GameWorld.GetInstance().Player);
			}
			else
			{
				result.Add(GameWorld.GetInstance().Enemy);
			}
			return Observable.Return(result);
		}

		#endregion
	}
}
