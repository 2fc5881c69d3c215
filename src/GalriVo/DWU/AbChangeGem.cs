/*
 * Replaces the gems in a set of target cells. Cast collects each target's GemGrid.grid object,
 * skipping targets without one. DestroyGems then fades out and destroys the current gem in each
 * cell. After that, BuildGems creates a gem at the same column and row and fades it in. The new ID
 * is either changeGemID or a weighted pick from data, and a random board gem is taken when that ID
 * is over its limit. With bringHP set, each old gem's HP is stored in bringHPDict during
 * destruction and then applied to the matching replacement, so the destroy step must finish first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
	public class AbChangeGem : MonoBehaviour, IGameAttributeInterface, IAbilityInterface
	{
		protected int changeGemID = 1;
		protected List<GemChance> data;
		protected bool isRandomize;
		/// <summary>
		/// Carries HP from destroyed gems to their replacements; it is cleared at the start of each
		/// DestroyGems run and read in BuildGems.
		/// </summary>
		protected Dictionary<GemGrid, int> bringHPDict = new Dictionary<GemGrid, int> ();
		protected EffectConfig effectConfig;
        protected bool bringHP;

        #region IGameAttributeInterface
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			// Parameter order: 0 fixed gem ID, 1 randomize switch, 2 weighted chance list, 3
			// effect settings, 4 whether HP carries over.
			attribute.InitParameter (0, ref changeGemID);
			attribute.InitParameter (1, ref isRandomize);
			attribute.InitParameter (2, ref data);
			attribute.InitParameter (3, ref effectConfig);
			attribute.InitParameter (4, ref bringHP);

			return null;
		}
		#endregion

		#region IAbilityInterface
		IObservable<Unit> IAbilityInterface.Cast(GameObject caster, List<GameObject> targets)
		{
			List<GameObject> grids = new List<GameObject> ();
			foreach (var t in targets) {
				GemGrid grid = t.GetComponent<GemGrid> ();
				if (grid == null) {
					continue;
				}

				GameObject obj = grid.grid;

				if (obj == null) {
					continue;
				}

				grids.Add(obj);
			}

			// SelectMany delays building until DestroyGems emits, which happens after all destroy
			// tasks, so bringHPDict is complete when BuildGems reads it.
			return DestroyGems (grids)
				.SelectMany (_ => BuildGems (grids));
		}

		IObservable<Unit> DestroyGems(List<GameObject> grids)
		{
			return Observable.Return (grids)
				.SelectMany (objs => {
                    bringHPDict.Clear ();

                    List<IObservable<Unit>> destroyTasks = new List<IObservable<Unit>> ();
					foreach (var o in objs) {
						GemGrid gemGrid = o.GetComponent<GemGrid>();
						if(gemGrid == null)
						{
							continue;
						}
						GameObject obj = gemGrid.main;
						if(obj == null)
						{
							continue;
						}
						if(obj.GetComponent<GemBase>() == null)
						{
							continue;
						}

						IObservable<Unit> destroyTask = Observable.Return(obj)
						.Do(o_ =>{
							string effect = "Prefabs/Effects/GemCreate_Ally";
							string sound = "game/global/gem/Transform";

							// A non-default effectConfig replaces both the effect prefab and the
							// sound path.
							if(effectConfig != null && !effectConfig.isDefault)
							{
								effect = effectConfig.effectName;
								sound = effectConfig.soundName;
							}

							EffectManager.GetInstance().Play(effect, o_);
							SoundManager.GetInstance().Play(sound);
						})
						.SelectMany(o_ => o_.GetComponent<UITween>().DoFade(0.5f, 0f, iTween.EaseType.easeInQuad).Select(_ => o_))
						.SelectMany(o_ => GameRxUtil.DoRxComponents<IGameStatusAtGemChanged, Unit>(GameObjectType.ALL, "Trigger", new object[]{o_}).Select(_ => o_))
						.Do(o_ => {
							// HP is read after the fade and the gem-changed triggers have run, so
							// any HP change those triggers make is carried over.
							if(bringHP == true)
							{
								GameHP gameHP = o_.GetComponent<GameHP> ();
								if (gameHP != null) {
									GemGrid grid = o_.GetComponent<GemGrid> ().grid.GetComponent<GemGrid> ();
									bringHPDict [grid] = gameHP.hp.Value;
								}
							}
						})
						.CatchIgnore((Exception ex) => {
						})
						.Do(o_ => GameObject.Destroy(o_))
						.AsUnitObservable();
						
						// If any step of a task throws, CatchIgnore ends that task without a
						// value, so the final Destroy is skipped and the gem stays in place.
						destroyTasks.Add(destroyTask);
					}

					return destroyTasks.WhenAll();
				});
		}

		IObservable<Unit> BuildGems(List<GameObject> grids)
		{
			return Observable.Return (grids)
				.SelectMany (objs => {
					List<IObservable<Unit>> fadeIns = new List<IObservable<Unit>>();

					foreach(var o in objs)
					{
						GemGrid gemGrid = o.GetComponent<GemGrid>();
						if(gemGrid == null)
						{
							continue;
						}

						GameObject obj;

						int id = changeGemID;
						if(isRandomize)
						{
							id = GetRandomGemID();
						}

						// When the chosen ID is already over its board limit, a random gem is
						// taken for this cell instead of building that ID.
						if(GemBoard.GetInstance().IsGemFlagOverLimit(id))
						{
							obj = GemBoard.GetInstance().TakeRandomGem(gemGrid.colIndex, gemGrid.rowIndex);
						}
						else
						{
							obj = GemBoard.GetInstance().BuildGem(id, gemGrid.colIndex, gemGrid.rowIndex);
						}

						// A CanvasGroup at alpha 0 keeps the new gem hidden until the 0.3 s fade
						// to full opacity.
						var canvasGroup = obj.AddComponent<CanvasGroup>();
						canvasGroup.alpha = 0f;

						// Stored HP is written into an existing GameHP, or a GameHP attribute is
						// initialised with it when the gem has none.
						if(bringHPDict.Count > 0 && bringHPDict.ContainsKey(gemGrid))
						{
							int hp = bringHPDict[gemGrid];

							GameHP gameHP = obj.GetComponent<GameHP>();
							if(gameHP != null)
							{
								gameHP.hp.Value = hp;
							}
							else
							{
								GameRxUtil.DoRxInitAttribute(obj, new AttributeConfig("GameHP", new object[]{hp}));
								gameHP = obj.GetComponent<GameHP>();
							}
						}

						IObservable<Unit> fadeIn = obj.GetComponent<UITween> ().DoFade (0.3f, 1f, iTween.EaseType.easeInQuad);
						fadeIns.Add (fadeIn);
					}

					return fadeIns.WhenAll();
				});
		}
		#endregion

		#region API
		/// <summary>
		/// Makes a weighted pick among entries whose ID is not over its limit, and returns 1 when
		/// the list is empty or every entry is banned. E.g. A chance 1 and B chance 3 with none
		/// banned: the roll falls in [0,4], a value up to 1 picks A and a higher value picks B.
		/// </summary>
		public int GetRandomGemID()
		{
			List<GemChance> cs = data;
			if(cs.Count == 0)
			{
				return 1;
			}

			List<int> ban = new List<int>();
			foreach(var c in cs)
			{
				if(GemBoard.GetInstance().IsGemFlagOverLimit(c.id))
				{
					ban.Add(c.id);
				}
			}
			if(ban.Count == cs.Count)
			{
				return 1;
			}

			float chances = 0f;
			foreach(var c in cs)
			{
				if(ban.Exists(x => x == c.id))
				{
					continue;
				}

				chances += c.chance;
			}

			// If the second loop selects nothing, the first entry's ID is returned.
			int id = cs[0].id;
			float value = UnityEngine.Random.Range(0f, chances);
			chances = 0f;
			foreach(var c in cs)
			{
				if(ban.Exists(x => x == c.id))
				{
					continue;
				}
				
				chances += c.chance;
				if(value <= chances)
				{
					id = c.id;
					break;
				}
			}

			return id;
		}
		#endregion
    }
}
