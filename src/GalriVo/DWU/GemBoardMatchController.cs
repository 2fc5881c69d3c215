/*
 * Runs one match pass over the gem board. DoMatch clears the shared OneMatchData, lets each
 * match-rule component on this GameObject fill it one after another, sends a no-match trigger to
 * every unmatched board gem when some match exists, runs board-check triggers for player moves,
 * and yields true after clearing matches or false when none were found. DoMatchWhenHasMatch lets
 * gems with match-damage HP absorb the match, triggers match status on the rest, then plays
 * effects and scaling, fires one-match triggers, counts cleared gems toward a random voice-line
 * threshold and finally destroys the gems. OneMatchData pairs a list for order with a dictionary
 * for lookups.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UniRx;
using System.Collections.Generic;
using System.Linq;

namespace GalriVo.DWU
{
	public class GemBoardMatchController : MonoBehaviour ,IGameAttributeInterface
	{
		/// <summary>
		/// Matched-gem count at which the random voice line plays; redrawn by ResetRandomMatchQty.
		/// </summary>
		protected int randomMatchVOQty;
		protected int currentMatchVOQty;


		/// <summary>
		/// A single instance reused for every pass; the match rules, triggers and filters all read
		/// and edit it.
		/// </summary>
		protected OneMatchData matchData = new OneMatchData();

		IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
		{
			List<IObservable<Unit>> obss = new List<IObservable<Unit>>();
            
            obss.Add(this.gameObject.DoRxInitAttribute(new AttributeConfig("GRVertical", 3)));
			obss.Add(this.gameObject.DoRxInitAttribute(new AttributeConfig("GRHorizontal", 3)));

			this.ResetRandomMatchQty();

			return Observable.WhenAll(obss.ToArray());
		}

		protected void ResetRandomMatchQty()
		{
			// The integer overload of Random.Range excludes the upper bound, so the threshold is
			// 10 to 30 inclusive, and the counter restarts at 0.
			this.randomMatchVOQty = Random.Range(10, 31);
			this.currentMatchVOQty = 0;
		}

		public IObservable<bool> DoMatch(bool playerMatch = false)
		{
			// Defer moves the clear and rule collection to subscription time, so each subscription
			// starts a fresh pass.
			return Observable.Defer(() =>
				{
					//fill match data
					this.matchData.Clear();

					List<IObservable< Unit>> obss = new List<IObservable< Unit>>();

					IGemBoardMatchRuleInterface[] matchRules = this.GetComponents<IGemBoardMatchRuleInterface>();

					foreach (IGemBoardMatchRuleInterface matchRule in matchRules)
					{
						obss.Add(matchRule.DoMatch(matchData));
					}

					// Concat runs the rules in sequence on the same matchData; LastOrDefault gives
					// one value after all finish, and with no rules still emits a default Unit so
					// the chain continues.
					return Observable.Concat(obss).LastOrDefault();
				})
				.SelectMany((_) =>
				{
					if (this.matchData.HasMatch())
					{

						// gems builds a new list on each read, so matched gems are removed from
						// this copy only, and the index moves on only when nothing was removed.
						List<GameObject> gemList = GemBoard.GetInstance().gems;

						for (int i = 0; i < gemList.Count; )
						{
							if (this.matchData.HasGem(gemList[i]))
							{
								gemList.RemoveAt(i);
							}
							else
							{
								i++;
							}
						}

						List<IObservable< Unit>> obss = new List<IObservable< Unit>>();
						foreach( GameObject gem in gemList)
						{
							// Each unmatched gem runs its IGameStatusAtGemNoMatch components in
							// order, and gems follow one another through Concat.
							IObservable<Unit> obs = gem.DoRxComponentsBySequence<IGameStatusAtGemNoMatch, Unit>("Trigger", gem);
							obss.Add(obs);
						}

						return Observable.Concat(obss).LastOrDefault();
					}

					return Observable.ReturnUnit();
						
				})

				.SelectMany((_) =>
					{
							IObservable<Unit> obs = null;
							if (playerMatch)
							{
								// Board-check triggers get matchData only when the player caused
								// this pass; other passes skip straight on.
								obs = GameRxUtil.DoRxComponentsBySequence<IGameStatusAtGemBoardCheckMatch, Unit>(GameObjectType.ALL, "Trigger", new object[] { matchData }, null);
							}
							else
							{
								obs = Observable.ReturnUnit();
							}

							if (obs == null)
							{
								obs = Observable.ReturnUnit();
							}

							//if has match do match
							if (this.matchData.HasMatch())
							{
								// True is emitted only after the whole clearing sequence
								// completes; with no match, false follows the board-check
								// triggers.
								return obs.SelectMany(__ => {

									return this.DoMatchWhenHasMatch();

								}).Select( __ => { return true; });

							}
							else
							{
								//has no match
								return obs.Select( __ => { return false; });
							}
					});

		}

		protected IObservable<Unit> DoMatchWhenHasMatch()
		{
			return Observable.ReturnUnit()
				.SelectMany(_ =>
					{
						//Gem HP
						this.matchData.FilterRemovedGems();

						List<IObservable< Unit>> obss = new List<IObservable< Unit>>();

						// Iterates a copy because matchData.Remove edits matchData.gems inside the
						// loop.
						List<GameObject> gemList = new List<GameObject>(this.matchData.gems.ToArray());

						foreach (GameObject go in gemList)
						{
							GameHP gHP = go.GetComponent<GameHP>();
							// Gems whose GameHP takes match damage run its DoMatch and leave the
							// match, so the later steps do not clear them.
							if (gHP != null && gHP.matchDamage)
							{
								obss.Add( gHP.DoMatch());
								this.matchData.Remove(go);
							}
						}
						
						return Observable.Concat(obss).LastOrDefault();
					})
					.SelectMany((_) =>
						{
							this.matchData.FilterRemovedGems();

							List<IObservable< Unit>> obss = new List<IObservable< Unit>>();

							foreach (GameObject go in this.matchData.gems)
							{
								IObservable<Unit> obs = go.DoRxComponentsBySequence<IGameStatusAtGemMatch, Unit>("Trigger", go);
								obss.Add( obs);
							}
							
							return Observable.Concat(obss).LastOrDefault();
						})
					.SelectMany((_) =>
					{
						this.matchData.FilterRemovedGems();

						List<IObservable< Unit>> obssScale = new List<IObservable< Unit>>();
						List<IObservable< Unit>> obssMatchEffect = new List<IObservable< Unit>>();
						List<IObservable< Unit>> obssDestroy = new List<IObservable< Unit>>();
						
						foreach (GameObject go in this.matchData.gems)
						{
							// Waits a frame, skips gems that are gone or removed, adds a default
							// GemMatchEffect when missing, casts it and tweens the gem's scale;
							// nothing runs until scaleOBS subscribes it.
							IObservable<Unit> matchEffectOBS =
							Observable.Return(go)
								.DelayFrame(1)
								.Where(obj =>
								{
									return obj != null;
								})
								.Where(obj =>
								{
									return !GemBoard.GetInstance().isRemoved(obj);
								})
								.Do(obj => 
								{
									GemMatchEffect matchFX = obj.GetComponent<GemMatchEffect>();

									if (matchFX == null)
									{

										EffectConfig effect = new EffectConfig();
										effect.isDefault = true;

										// Subscribed at once so the following GetComponent can
										// pick up the new effect component.
										obj.DoRxInitAttribute(new AttributeConfig("GemMatchEffect", effect)).Select( __ => { return obj; }).Subscribe();
										matchFX = obj.GetComponent<GemMatchEffect>();
									}

									if (matchFX != null)
									{
										matchFX.Cast(obj).Subscribe();
									}
								})
								.SelectMany( obj => 
								{ 

									return obj.GetComponent<UITween>().DoScale(0.3f, 0f, 0f, iTween.EaseType.easeInBack).Select( __ => { return obj; });
								})
								.AsUnitObservable();

							// After a frame, runs destroy triggers, waits 0.1 s, runs match-done
							// triggers, starts the match effect without waiting for it (errors
							// ignored), then runs destroy-done triggers.
							IObservable<Unit> scaleOBS = 
								Observable.Return(go)
									.DelayFrame(1)
									.SelectMany( obj => {

										IObservable<GameObject> trigger = 
											GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroy, Unit>(GameObjectType.ALL, "Trigger", new object[] { obj }, null).Select( __ => { return obj; });
										

										return Observable.Delay(trigger, System.TimeSpan.FromSeconds(0.1f));
									})
									.Where(obj =>
									{
										return obj != null;
									})
									.SelectMany(obj => 
										{ 
											return GameRxUtil.DoRxComponentsBySequence<IGameStatusAtGemMatchDone, Unit>(GameObjectType.ALL, "Trigger", new object[] { obj }, obj).Select( __ => { return obj; }); 
										})
								.SelectMany(obj =>
										{
											matchEffectOBS.CatchIgnore().Subscribe();

											return GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroyDone, Unit>(GameObjectType.ALL, "Trigger", new object[] { obj }, obj).Select( __ => { return obj; } ); 
										})
								.AsUnitObservable();
								
							// Cold chain: its 0.2 s delay and the board destroy start only when
							// subscribed at the end of the sequence.
							IObservable<Unit> destroyOBS =
								Observable.Return(go)
									.Where(obj =>
									{
										return obj != null;
									})
									.Where(obj =>
									{
										return !GemBoard.GetInstance().isRemoved(obj);
									})
									.Delay(System.TimeSpan.FromSeconds(0.2f))
									.SelectMany(obj => 
									{
										return GemBoard.GetInstance().Destroy(obj);
									});
							
							obssScale.Add(scaleOBS);
							obssDestroy.Add(destroyOBS);
						}
						
						// Order matters: every scale chain completes before filtering, the
						// one-match trigger and the voice count, and the gems are destroyed last.
						return Observable.WhenAll(obssScale)
							.SelectMany( __ =>
								{
									return Observable.WhenAll(obssMatchEffect);
								})
							.Do( __ =>
								{
									this.matchData.FilterRemovedGems();
								})
							.SelectMany(__ => { return GameRxUtil.DoRxComponents<IGameStatusAtGemBoardOneMatch, Unit>(GameObjectType.ALL, "Trigger", new object[] { matchData }, null); })
							.Do(__ => 
								{
									// Counts gems left after filtering. Example: threshold 12,
									// count 9, four cleared gives 13, so the voice line plays and
									// a new threshold is drawn.
									this.currentMatchVOQty += this.matchData.gems.Count;

									if (this.currentMatchVOQty >= this.randomMatchVOQty)
									{
										SoundManager.GetInstance().PlayCurrentInGameVO("Random", false);
										this.ResetRandomMatchQty();
									}
								})

							.SelectMany(__ => {

								return Observable.WhenAll(obssDestroy);
							});
					});
		}
    }

	public class OneMatchData
	{
		/// <summary>
		/// Match order is kept here; gemDict mirrors it for constant-time lookups and duplicate
		/// checks, so every change updates both.
		/// </summary>
		public List<GameObject> gems = new List<GameObject>();


		protected Dictionary<GameObject, GameObject> gemDict = new Dictionary<GameObject, GameObject>();

		public OneMatchData()
		{

		}


		public void Clear()
		{
			this.gems.Clear();

			this.gemDict.Clear();

		}

		public void AddGem(GameObject gem)
		{
			// Duplicate adds are ignored, so a gem found by both rules appears once.
			if (!this.gemDict.ContainsKey(gem))
			{
				this.gemDict[gem] = gem;
				this.gems.Add(gem);
			}
		}

		public bool HasGem(GameObject gem)
		{
			return this.gemDict.ContainsKey(gem);
		}

		public bool HasMatch()
		{
			return this.gems.Count > 0;
		}

		public void FilterRemovedGems()
		{
			// The index moves only when nothing was removed, so no element is skipped after
			// RemoveAt.
			for (int i = 0; i < this.gems.Count; )
			{
				if (GemBoard.GetInstance().isRemoved(this.gems[i]))
				{
					this.gemDict.Remove(this.gems[i]);
					this.gems.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		public void Remove(GameObject gem)
		{
			// Scans the whole list; since AddGem blocks duplicates, at most one entry is removed.
			for (int i = 0; i < this.gems.Count; )
			{
				if (this.gems[i] == gem)
				{
					this.gemDict.Remove(this.gems[i]);
					this.gems.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}
	}
}
