/*
 * Fills the gem board when cast, using attribute configs given as parameter 0. At cast time those
 * attributes are first initialized onto this object. Then FillGems is called on each component
 * that implements IGemBoardFillInterface.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using GalriVo.Utility;
using Debug = GalriVo.DWU.Debug;

namespace GalriVo.DWU
{
	// Fill gems.

	public class AcFill : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
	{
		protected List<AttributeConfig> attributes;

		#region implemented abstract members of AttributeInterface

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter(0, ref attributes);
			return Observable.ReturnUnit();
		}

		#endregion

		#region implemented abstract members of AbilityInterface

		IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
		{
            // The attributes are added on subscription, so each cast initializes them again on
            // this object.
            return Observable.ReturnUnit()
                .SelectMany(_ => GameRxUtil.DoRxInitAttributes(this.gameObject, this.attributes))
                .SelectMany(_ => {
                    var fills = this.gameObject.CallComponentsFuncAsObservables<IGemBoardFillInterface, bool>("FillGems", null, "self");
                    // The fill calls run one after another. LastOrDefault emits once even when
                    // there are no fill components, so the cast still completes.
                    return Observable.Concat(fills).LastOrDefault();
                })
                .AsUnitObservable();
		}

		IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
		{
			return Observable.Return((null as List <GameObject>));
		}

		#endregion
	}
}
