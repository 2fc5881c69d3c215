/*
 * Plays the damaged effect on the player or the enemy, chosen by a boolean parameter. The target
 * is resolved inside Defer, so each subscription looks up the current singleton's
 * CharacterController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using GalriVo.Utility;

namespace GalriVo.DWU
{
	// Show damaged effects on characters
	
	public class AcCharacterDamagedFX : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
	{
		/// <summary>
		/// Starts true, which selects the player. False selects the enemy.
		/// </summary>
		protected bool isPlayer = true;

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
			return Observable.Defer(
				() => {
					CharacterController controller = null;
					if (isPlayer)
					{
						controller = GamePlayer.GetInstance().GetComponent<CharacterController>();
					}
					else
					{
						controller = GameEnemy.GetInstance().GetComponent<CharacterController>();
					}
					// If the object has no such component, the cast completes at once and shows
					// nothing.
					if (controller != null)
					{
						return controller.DoDamagedFX();
					}
					return Observable.ReturnUnit(); 
				});
		}

		IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
		{
			return Observable.Return((null as List <GameObject>));
		}

		#endregion
	}
}
