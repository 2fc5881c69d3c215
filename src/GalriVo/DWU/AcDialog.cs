/*
 * Runs a ValvaRel script by file name while a skip button is shown, and completes when the script
 * ends or the button is pressed. The button is looked up during attribute init, so that init must
 * run before the cast.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;
using ValvaRel;
using UniRx.Triggers;

namespace GalriVo.DWU
{
	// Run a ValvaRel script. 
	// It will display the "Skip button", you can skip the script by press this button
	
	public class AcDialog : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
	{
		protected string filename = string.Empty;

		protected GameObject skipButton;

		#region implemented abstract members of AttributeInterface

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			skipButton = GameWorld.Find("OverlayUI/SkipButton");
			attribute.InitParameter(0, ref filename);
			return Observable.ReturnUnit();
		}

		#endregion

		#region implemented abstract members of AbilityInterface

		IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
		{
			return Observable.ReturnUnit().SelectMany(
				_ => {
					skipButton.SetActive(true);
					var o = NVRunner.Instance.LoadAndRunAsObservable(filename);
					// Merge races the script against button clicks, and a click stops the script.
					// First ends the stream on whichever emits first, and the following Do hides
					// the button again.
					return Observable.Merge(o, skipButton.GetComponent<Button>().OnClickAsObservable().Do(__ => NVRunner.Instance.StopScript())).First();
				}).Do(_ => skipButton.SetActive(false));
		}

		IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
		{
			return Observable.Return((null as List <GameObject>));
		}

		#endregion
	}
}
