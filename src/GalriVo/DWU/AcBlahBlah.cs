/*
 * Plays an in-game voice line, or speaks a sound and shows text as a toast for a given time.
 * Attribute init reads the text, the sound name and the duration. The cast does its work on
 * subscription and completes when the toast stream does, or after the wait when there is no text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using GalriVo.Utility;
using Debug = GalriVo.DWU.Debug;
using GalriVo.DWU.UI;

namespace GalriVo.DWU
{
	// Show some texts and speak for given seconds
	// Currently we use Toast to show text( Because Toast is easy to with other scene )
	// We use SoundManager's voice track to speak

	public class AcBlahBlah : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
	{
		protected string text;
		protected string sound;
		protected float second;
		/// <summary>
		/// True while the toast stream is running, and reset to false when it emits.
		/// </summary>
		protected bool toastShowed;

		#region implemented abstract members of AttributeInterface

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter(0, ref text);
			attribute.InitParameter(1, ref sound);
			attribute.InitParameter(2, ref second);

			return Observable.ReturnUnit();
		}

		#endregion

		#region implemented abstract members of AbilityInterface

		IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
		{
			return Observable.ReturnUnit().SelectMany(
				_ => {
					// Text that starts with the #INGAME# marker is a voice key. The marker is
					// stripped, the voice plays, and the stream completes at once with no sound,
					// toast or wait.
					if (text.IndexOf("#INGAME#") == 0)
					{
						var t = text.Replace("#INGAME#", string.Empty);
						SoundManager.GetInstance().PlayCurrentInGameVO(t, false);
						return Observable.ReturnUnit();
					}

					if (!string.IsNullOrEmpty(sound))
					{
						SoundManager.GetInstance().PlayVO(sound, true);
					}

					if (!string.IsNullOrEmpty(text))
					{
						return Observable.ReturnUnit()
                            .Do(__ => this.toastShowed = true)
							.SelectMany(__ => {
								var t = text;
								// Text that is a locale key is replaced by its LanguageForced
								// string, and any other text is shown as given.
								if (LocaleTable.GetInstance().HasString(t))
								{ 
									t = LocaleTable.GetInstance().LanguageForced(t);
								}
								return Bootstrap.Instance.RxShowToast(t, second);
							})
                        .Do(__ => this.toastShowed = false);
					}
					// With no text, only the wait remains. For example, second 2.5 completes after
					// 2.5 seconds while any sound keeps playing.
					return Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(second));
				});
		}

		IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
		{
			return Observable.Return((null as List <GameObject>));
		}

		#endregion
	}
}
