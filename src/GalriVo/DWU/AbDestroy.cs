/*
 * Destroys target objects. Cast removes each target from the GemBoard, except those whose name
 * starts with "#GRID#". For each one it then runs a chain that can wait, play a hit effect when
 * the caster is a grid or boss, show damage FX on the linked character, fire destroy triggers and
 * finally call Die. Die plays a GameDestroyEffect and fires the destroy-done triggers. It then
 * fades the object out and asks the board to destroy it. Cast completes once every target's chain
 * has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
	public class AbDestroy : MonoBehaviour, IGameAttributeInterface, IAbilityInterface
	{
		protected bool effectEnabled = true;
		protected bool delayEnabled;
		protected float delayTime = 1.0f;

		#region IGameAttributeInterface
		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			attribute.InitParameter (0, ref effectEnabled);
			attribute.InitParameter (1, ref delayEnabled);
			attribute.InitParameter (2, ref delayTime);

			return null;
		}
		#endregion

		#region IAbilityInterface
		IObservable<Unit> IAbilityInterface.Cast(GameObject caster, List<GameObject> targets)
		{
			// Wrapping the work in ReturnUnit and SelectMany means nothing, not even board
			// removal, happens until the result is subscribed.
			return Observable.ReturnUnit ()
				.SelectMany (_ => {
					List<IObservable<GameObject>> tweens = new List<IObservable<GameObject>> ();
					for (int i = 0; i < targets.Count; i++) {
						if(targets[i].name.IndexOf("#GRID#") == 0)
						{
							continue;
						}

						// Board removal happens right away, before any delay or effect for this
						// target.
						GemBoard.GetInstance().RemoveObj(targets[i]);

						IObservable<GameObject> tween = Observable.Return (targets [i]);

						if (delayEnabled) {
							// The delay grows with list index, so skipped entries still count:
							// with delayTime 1.0, the target at index 2 waits 2 s.
							tween = tween.Delay (TimeSpan.FromSeconds (i * delayTime));
						}

						if(effectEnabled && caster != null)
						{
							// The hit effect plays only for casters that have a GemGrid or GemBoss
							// component.
							if(caster.GetComponent<GemGrid>() != null || caster.GetComponent<GemBoss>() != null)
							{
								tween = tween.SelectMany(o => {
									SoundManager.GetInstance().Play("gdc/OrangeLaser");
									return EffectManager.GetInstance().PlayAbilityEffectToTarget ("Prefabs/Effects/Gem_HPDamaged", caster, o)
										.Select(__ => o);
								});
							}
						}

						tween = tween.Do (o => {
							GemDamagedToCharacter gemDamagedToCharacter = o.GetComponent<GemDamagedToCharacter>();
							if(gemDamagedToCharacter != null)
							{
								CharacterController controller = null;
								if(gemDamagedToCharacter.IsPlayer())
								{
									controller = GamePlayer.GetInstance().GetComponent<CharacterController>();
								}
								else
								{
									controller = GameEnemy.GetInstance().GetComponent<CharacterController>();
								}

								if(controller != null)
								{
									// The damage FX is subscribed without being awaited, so the
									// chain does not wait for it to finish.
									controller.DoDamagedFX().Subscribe();
								}

							}
						}).SelectMany (o => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroy, Unit>(GameObjectType.ALL, "Trigger", new object[]{o}, o).Select(__ => o))
						.SelectMany (o => Die(o).Select(__ => o));

						tweens.Add (tween);
					}

					return tweens.WhenAll ()
						.AsUnitObservable ();
				});
		}

		/// <summary>
		/// Also callable on its own. It adds a GameDestroyEffect when the object has none, and a
		/// null obj is filtered out, so the result completes without a value.
		/// </summary>
		public static IObservable<Unit> Die(GameObject  obj)
		{

			return Observable.Return (obj)
				.Where (o => o != null)
				.SelectMany (o => {
					GameDestroyEffect gameDestroyEffect = o.GetComponent<GameDestroyEffect>();
					if(gameDestroyEffect == null) {
						gameDestroyEffect = o.AddComponent<GameDestroyEffect>();
					}

					return gameDestroyEffect.Cast(o)
						.Select(_ => o);
				})
				.SelectMany (o => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroyDone, Unit>(GameObjectType.ALL, "Trigger", new object[]{obj}, obj).Select(__ => obj))
				.SelectMany (o => {
					// The fade and the 0.5 s wait run together, so this step lasts at least 0.5 s
					// although the fade takes 0.3 s.
					IObservable<Unit>[] tweens = new IObservable<Unit>[]{
						o.GetComponent<UITween> ().DoFade (0.3f, 0f, iTween.EaseType.easeInBack),
						Observable.Delay (Observable.ReturnUnit (), TimeSpan.FromSeconds (0.5f))
					};

					return Observable.WhenAll (tweens).Select(__ => o);
				})
				.SelectMany (o => GemBoard.GetInstance().Destroy(obj));
		}
		#endregion
	}
}
