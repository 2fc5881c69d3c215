/*
 * Drives the player's ability charge. Awake registers the singleton, adds a CharacterController
 * and looks up the ability UI objects, then InitUI subscribes two pipelines that redraw the UI
 * whenever Init fires initSubject or the ability id or progress values change. Init must run after
 * Awake, because it pushes the config's ability id and resets progress before signalling
 * initSubject. Destroyed gems reach ChargeAbility through IGameStatusAtDestroyDone: a gem of the
 * required colour flies to the resource icon and, on landing, adds one to progress, capped at
 * requireQty. Once progress reaches requireQty the button turns white, and Cast resets progress
 * and runs the ability.
 */
using System;
using System.Collections.Generic;

using UnityEngine.UI;
using TMPro;

using UnityEngine;
using UniRx;
using GalriVo.Utility;

namespace GalriVo.DWU {
	public class GamePlayer : MonoBehaviour, IGameStatusAtDestroyDone {
		/// <summary>
		/// Set by the most recent Awake; GetInstance returns null before any GamePlayer has woken.
		/// </summary>
		protected static GamePlayer instance;

		public static GamePlayer GetInstance()
		{
			return instance;
		}

		protected GameObject abilityObj;
		protected GameObject abilityProgressObj;
		protected GameObject abilityProgressImageObj;
		protected GameObject abilityProgressTextObj;
		protected GameObject abilityDescritionObj;
		protected GameObject abilityButtonObj;
		protected GameObject abilityButtonEffect;
		protected PlayerConfig config;
		
		/// <summary>
		/// Gems collected toward the ability. The progress pipeline shows -1 instead when there is
		/// no config, the config's ability id is 0, or the value is negative.
		/// </summary>
		protected ReactiveProperty<int> progress;
		/// <summary>
		/// Set by the ability pipeline from the first positive entry of config.ability.colors, with
		/// requireColor being that entry's 1-based index; e.g. colors [0, 5, 3] gives requireColor
		/// 2 and requireQty 5.
		/// </summary>
		protected int requireQty;
		protected int requireColor;
		/// <summary>
		/// Set each time the progress pipeline runs; TriggerFullCharged clears it, so each full
		/// charge notifies the full-charged components once.
		/// </summary>
		protected bool isFullChargedHint;
		/// <summary>
		/// ReactiveProperty publishes only changed values, so Init fires this to refresh both
		/// pipelines even when ability and progress keep their values.
		/// </summary>
		protected Subject<Unit> initSubject;
		protected ReactiveProperty<int> ability;

		protected IDisposable abilityReadySoundDisposable;

		void Awake()
		{
			instance = this;
			// Cast later fetches this same component to run the ability task.
			gameObject.AddComponent<CharacterController>().Init("Player", true);
			abilityObj = GameWorld.Find("PlayerAbility");
			abilityProgressObj = GameWorld.Find("PlayerAbilityProgress");
			abilityProgressImageObj = GameWorld.Find("PlayerAbilityResImage");
			abilityProgressTextObj = GameWorld.Find("PlayerAbilityResProgress");
			abilityDescritionObj = GameWorld.Find("PlayerAbilityDescription");
			abilityButtonObj = GameWorld.Find("PlayerAbilityButton");
			progress = new ReactiveProperty<int> (0);
			ability = new ReactiveProperty<int> (0);
			initSubject = new Subject<Unit> ();
			// Must follow the field setup above, since the subscriptions read ability and progress
			// at once; with config still null the button starts gray, because -1 >= 0 is false.
			InitUI ();
		}

		public IObservable<Unit> TriggerFullCharged()
		{
			// Notifies every IGameStatusAtFullCharged component on all objects only while the hint
			// is set; otherwise returns a single completed unit.
			if (isFullChargedHint) {
				isFullChargedHint = false;
				return GameRxUtil.DoRxComponents<IGameStatusAtFullCharged, Unit>(GameObjectType.ALL, "Trigger");
			}
			return Observable.ReturnUnit();
		}

		protected void InitUI()
		{
			// Ability pipeline. A positive id shows the panel and sets the button title and
			// description; then requireColor, requireQty and the resource sprite are derived from
			// the config.
			initSubject
				.AsObservable ()
				.Merge (ability.AsUnitObservable ())
				.Select (_ => ability.Value)
				.Do (id => {
					abilityObj.SetActive (id > 0);
					if (id > 0) {
						AbilityConfig abilityConfig = null;
						foreach (AbilityConfig c in StageManager.GetInstance().Config.abilities) {
							if (c.id == id) {
								abilityConfig = c;
								break;
							}
						}
						if (abilityConfig != null) {
							var name = abilityConfig.name;
							// Only the text after the first '#' serves as the locale key; e.g.
							// "Fire#BLAST" gives description key "BLAST" and title key
							// "BLAST_TITLE", with "ABILITY_START" used when that title key does
							// not exist.
							int index = name.IndexOf ('#');
							if (index >= 0) {
								name = name.Substring (index + 1);
							}
							string title = name + "_TITLE";
							if (LocaleTable.GetInstance ().HasString (title)) {
								abilityButtonObj.GetComponentInChildren<LocaleText> ().SetLocaleID (title);
							} else {
								abilityButtonObj.GetComponentInChildren<LocaleText> ().SetLocaleID ("ABILITY_START");
							}
							abilityDescritionObj.GetComponent<LocaleText> ().SetLocaleID (name);
						}
						else {
							abilityDescritionObj.GetComponent<LocaleText> ().SetLocaleID ("Invalid");
						}
					}
					if (config != null) {
						// Reset first, so an id of 0, or colours with no positive entry, leaves
						// requireQty and requireColor at 0.
						requireQty = 0;
						requireColor = 0;
						if (id > 0) {
							for (int i = 0; i < config.ability.colors.Count; i++) {
								if (config.ability.colors [i] > 0) {
									requireQty = config.ability.colors [i];
									requireColor = i + 1;
									break;
								}
							}
						}

						// Uses the first gem that lists requireColor and whose first GameSkin
						// attribute has a "sprite" type. A GameSkin of another type moves the
						// search to the next gem, and the image is cleared to null if nothing
						// matches.
						Sprite resImage = null;
						for (int i = 0; i < StageManager.GetInstance().GemBoardConfig.gems.Count; i++) {
							var gem = StageManager.GetInstance().GemBoardConfig.gems [i];
							bool found = false;
							for (int j = 0; j < gem.colors.Count; j++) {
								if (gem.colors [j] == requireColor) {
									found = true;
									break;
								}
							}
							if (!found)
								continue;

							for (int j = 0; j < gem.attributes.Count; j++) {
								var attribute = gem.attributes [j];
								if (attribute.name == "GameSkin") {
									string paramType = string.Empty;
									string paramValue = string.Empty;
									
									attribute.InitParameter (0, ref paramType);
									attribute.InitParameter (1, ref paramValue);
									if (paramType == "sprite") {
										resImage = Resources.Load<Sprite> (paramValue);
									}
									break;
								}
							}
							if (resImage != null)
								break;
						}
						abilityProgressImageObj.GetComponent<Image> ().sprite = resImage;
					}
				})
				.Subscribe ();

			// Progress pipeline. It is subscribed after the ability pipeline, so an initSubject
			// signal updates requireQty before it is read here.
			initSubject
					.Merge (progress.AsUnitObservable ())
					.Select (_ => progress.Value)
					.Select (v => (config == null || config.ability.id==0 || progress.Value < 0)? (-1): v)
					.Do (v => {
						// E.g. with requireQty 5, a value of 4 keeps the button gray and 5 turns
						// it white; OnAbilityClicked tests this colour to accept or reject clicks.
						bool fullCharged = (v >= requireQty);
						isFullChargedHint = fullCharged;
						abilityButtonObj.GetComponent<Image> ().color = (fullCharged ? Color.white : Color.gray);
						if (fullCharged) {
							SoundManager.GetInstance ().Play ("game/global/skills/PlayerCharged");
							// The charge-complete effect is created once and kept until progress
							// drops or HideAbility stops it.
							if (abilityButtonEffect == null) {
								abilityButtonEffect = (EffectManager.GetInstance ().Play ("Prefabs/Effects/Ability_ChargeComplete", GameObject.Find ("PlayerAbilityButton")));
							}
							SoundManager.GetInstance().Play("game/global/skills/PlayerReady");						
						} else {
							if (abilityButtonEffect != null) {
								EffectManager.GetInstance ().StopForce (abilityButtonEffect);
								abilityButtonEffect = null;
							}
							if (abilityReadySoundDisposable != null) {
								abilityReadySoundDisposable.Dispose ();
								abilityReadySoundDisposable = null;
							}
						}
						// The progress panel stays invisible (alpha 0) whenever no colour is
						// required.
						abilityProgressObj.GetComponent<CanvasGroup> ().alpha = (requireQty > 0 ? 1f : 0f);
						abilityProgressTextObj.GetComponent<TextMeshProUGUI> ().text = v + "/" + requireQty;

						// Each positive value resets the scale and stops any running tween before
						// pulsing the text to scale 2 and back to 1, so rapid increments restart
						// the pulse.
						if (v > 0) {
							Observable.ReturnUnit()
									.Do (_ => {
										abilityProgressTextObj.transform.localScale = Vector3.one;
										abilityProgressTextObj.GetComponent<UITween> ().Stop ();
									})
									.SelectMany (p_ => abilityProgressTextObj.GetComponent<UITween> ().DoScale (0.2f, 2f, 2f, iTween.EaseType.easeOutCirc))
									.SelectMany (_ => abilityProgressTextObj.GetComponent<UITween> ().DoScale (0.2f, 1f, 1f, iTween.EaseType.easeInCirc))
									.Subscribe ();
						}
					abilityProgressTextObj.GetComponent<TextMeshProUGUI>().text = v + "/" + requireQty;
				})
				.Subscribe ();

		}

		/// <summary>
		/// A null config keeps the previous ability id, but the progress pipeline then shows -1.
		/// </summary>
		public void Init(PlayerConfig config)
		{
			this.config = config;
			if (this.config != null) {
				ability.Value = config.ability.id;
			}

			progress.Value = 0;

			initSubject.OnNext (Unit.Default);
		}

		/// <summary>
		/// Stops only the charge-complete effect. The button state and progress stay as they are.
		/// </summary>
		public void HideAbility()
		{
			if (abilityButtonEffect != null) {
				EffectManager.GetInstance ().StopForce (abilityButtonEffect);
				abilityButtonEffect = null;
			}
		}

		IObservable<Unit> IGameStatusAtDestroyDone.Trigger(GameObject obj)
		{
			return ChargeAbility (obj);
		}
		/// <summary>
		/// Returns a completed unit at once. The progress increment happens later in the tween's
		/// oncomplete, so callers don't wait for the flight.
		/// </summary>
		public IObservable<Unit> ChargeAbility(GameObject obj)
		{
			if (ability.Value <= 0)
				return Observable.ReturnUnit ();

			GemBase gemBase = obj.GetComponent<GemBase> ();
			if (gemBase == null)
				return Observable.ReturnUnit ();

			bool hasColor = gemBase.HasColor (requireColor);
			if (!hasColor)
				return Observable.ReturnUnit ();

			GameObject effect = EffectManager.GetInstance().Play ("Prefabs/Effects/GemMatch_Flying"+obj.GetComponent<GemBase>().GetColorName(), obj);
			GameObject resObj = GameObject.Find ("PlayerAbilityResImage");

			Vector3 from = effect.transform.position;
			Vector3 to = resObj.transform.position;
			// The control point lies 20% of the way to the icon and is raised by a random 1.5 to
			// 2.5 units, so the path arcs upward.
			Vector3 middle = new Vector3 (from.x + (to.x - from.x) * 0.2f, from.y + (to.y - from.y) * 0.2f + UnityEngine.Random.Range(1.5f, 2.5f));
			List<Vector3> paths = new List<Vector3> ();
			paths.Add (obj.transform.position);
			paths.Add (middle);
			paths.Add (resObj.transform.position);
			SoundManager.GetInstance ().Play ("game/global/gem/SkillEnergy");
			iTween.MoveTo (effect, iTween.Hash ("path", paths.ToArray (), "time", UnityEngine.Random.Range (0.5f, 0.9f), "orienttopath", true,
				"easetype", iTween.EaseType.easeInCubic,
				"oncomplete", (Action)(()=>{
					EffectManager.GetInstance ().Stop (effect, 0.2f);

					SoundManager.GetInstance ().Play ("game/global/skills/PlayerInc");
					// The ability is read again on landing, since it may change during the flight;
					// the cap keeps progress at or below requireQty.
					if (ability.Value > 0 && hasColor && progress.Value < requireQty) {
						++progress.Value;
						abilityProgressTextObj.GetComponent<UITween> ().DoJump(0.3f).Subscribe ();
					}
				})));

			return Observable.ReturnUnit ();
		}

		public IObservable<Unit> ShowAbilityIndicator()
		{
			// The indicator is shown only when fully charged.
			if (ability.Value > 0 && progress.Value >= requireQty) {
				return AbilityManager.GetInstance ().ShowIndicator (gameObject, ability.Value);
			}
			return Observable.ReturnUnit ();
		}

		public IObservable<Unit> HideAbilityIndicator()
		{
			return AbilityManager.GetInstance ().HideIndicator ();
		}

		/// <summary>
		/// When not charged, Where drops the unit and the result completes without casting. When
		/// charged, progress goes to 0 before the cast, which turns the button gray through the
		/// progress pipeline.
		/// </summary>
		public IObservable<Unit> Cast()
		{
			return Observable.ReturnUnit ()
				.Where (_ => ability.Value > 0 && progress.Value >= requireQty)
				.Do (_ => progress.Value = 0)
				.SelectMany (_ => {
					AnalyticsManager.Wave.UseAbility(ability.Value);
					var task = AbilityManager.GetInstance ().Cast (ability.Value);
					return GetComponent<CharacterController>().Cast(task);
				});
		}

		public IObservable<Unit> OnAbilityClicked()
		{
			// The button is looked up by name on every call. If it is missing, the result
			// completes without ever emitting.
			GameObject checker = GameObject.Find ("PlayerAbilityButton");
			if (checker != null) {
				Button button = checker.GetComponent<Button> ();
				return button.OnClickAsObservable ()
					.Where (_ => {
					if (abilityButtonObj.GetComponent<Image> ().color == Color.gray) {
						SoundManager.GetInstance ().Play ("game/global/skills/UseFail");
						return false;
					}
					SoundManager.GetInstance ().Play ("game/global/skills/UseSuccess");
					return true;
				});
			}
			return Observable.Empty<Unit> ();
		}
	}
}
