/*
 * Pools particle effect objects by resource path. Play reuses an inactive instance or loads a new
 * one, scales it to the board, parents it under EffectRoot and marks it as taken. Stop and
 * StopForce deactivate an effect and put it back on its path's free list. Each played effect is
 * polled every 0.1 seconds and released once its particles die. The ability methods use Play to
 * fly an effect from a caster to targets, and leaving the board discards both pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU {

	public class EffectManager
	{
		protected static EffectManager instance;
        /// <summary>
        /// Inactive instances waiting for reuse, keyed by the path given to Resources.Load.
        /// </summary>
        private Dictionary<string, List<GameObject>> freePool = new Dictionary<string, List<GameObject>>();


        /// <summary>
        /// Maps each effect in play to its path, so Stop knows which free list gets it back; an
        /// object absent here counts as already returned.
        /// </summary>
        private Dictionary<GameObject, string> takePool = new Dictionary<GameObject, string>();

        private EffectManager()
        {
            // Both maps are reset together, so any key found in takePool still has its free list.
            GemBoard.GetInstance().OnExit().Subscribe(_ => {
                freePool = new Dictionary<string, List<GameObject>>();
                takePool = new Dictionary<GameObject, string>();
            });
        }

		public static EffectManager GetInstance()
		{
			if(instance == null) 
				instance = new EffectManager();
			
			return instance;
		}

        public GameObject Play(string resource, GameObject atObj = null, float liveTime = 0, GameObject scaleRef = null) {
            if (freePool.ContainsKey(resource) == false) {
                freePool[resource] = new List<GameObject>();
            }

            // Destroyed objects compare equal to null in Unity, so they are dropped here rather
            // than handed out again.
            int i = 0;
            while (i < freePool[resource].Count) {
                if (freePool[resource][i] == null) {
                    freePool[resource].RemoveAt(i);
                }
                else {
                    i++;
                }
            }

            GameObject effect = null;

            if (freePool[resource].Count > 0) {
                effect = freePool[resource][0];
                freePool[resource].RemoveAt(0);
            }
            else {
                GameObject loaded = (GameObject)Resources.Load(resource);
                // A missing prefab returns null without touching the taken map.
                if (loaded == null) return null;
                effect = GameObject.Instantiate(loaded);
                // Only fresh instances get these components; reused ones already carry them.
                effect.AddComponent<ScaleParticles>();
                effect.AddComponent<UITween>();
                
            }

			Transform parent = GameWorld.Find ("EffectRoot").transform;
			effect.transform.SetParent (parent);

            InitScaleValue(effect, scaleRef);

            // On the first tick where the object is gone, has no ParticleSystem, has stopped, or
            // was already released, Stop runs once and polling ends. An effect without a
            // ParticleSystem is therefore returned at the first tick. The first check comes after
            // takePool is set below.
            Observable.Return(effect).SelectMany((GameObject pooled) => {
                return Observable.Interval(TimeSpan.FromSeconds(0.1f)).Where(_ => {
                    if (pooled == null) return true;
                    var ps = pooled.GetComponent<ParticleSystem>();
                    if(ps == null) return true;
                    if (ps.IsAlive() == false) return true;
                    if (takePool.ContainsKey(pooled) == false) return true;
                    return false;
                }).FirstOrDefault().Do(_ => {
                    Stop(pooled);
                });
            }).Subscribe();

            takePool[effect] = resource;




            // A pooled effect is inactive, and an inactive system does not play.
            effect.SetActive(true);
            var p = effect.GetComponent<ParticleSystem>();
            if (p != null) p.Play();

			if(atObj!=null) {
				 effect.transform.position = atObj.transform.position;
			}
            if (liveTime > 0)
                Observable.Return(effect).Delay(TimeSpan.FromSeconds(liveTime)).Do(o => {
                    Stop(o);
                }).Subscribe();

			return effect;
        }

        /// <summary>
        /// Sets the ScaleParticles factor so an effect sized for one cell of a six-column board
        /// covers scaleRef: a boss counts numCols gems, a plain gem one, anything else keeps scale
        /// 1. Example: width 650, edge 10, gap 6 give cellWidth (650-20-30)/6 = 100; gem width 90
        /// and a two-column boss give 90*2 + 5*2 = 190, so scale 1.9.
        /// </summary>
        protected void InitScaleValue(GameObject obj, GameObject scaleRef)
        {
			
            int length = 0;
            if (scaleRef != null)
            {
                GemBoss boss = scaleRef.GetComponent<GemBoss>();
                if (boss != null)
                {
                    length = boss.numCols;
                }
                if (length == 0 && scaleRef.GetComponent<GemBase>() != null)
                {
                    length = 1;
                }
            }


			float scale = 1;
            // On a 6x6 board a single gem already matches the reference cell.
            if (length != 0 && !(GemBoard.GetInstance().numCols == 6 && GemBoard.GetInstance().numRows == 6 && length == 1))
            {
                float boardWidth = GemBoard.GetInstance().GetGemBoardSize().x;
                float edge = GemBoard.GetInstance().GetGemBoardEdgeSize();
                var gap = GemBoard.GetInstance().GetGemGap();
                var cellWidth = (boardWidth - edge * 2 - 5 * gap) / 6;

                float targetWidth = GemBoard.GetInstance().GetGemSize().x;

                targetWidth = targetWidth * length + (gap - 1) * length;

                scale = targetWidth/cellWidth;
            }

            obj.GetComponent<ScaleParticles>().Set(scale);
        }

        /// <summary>
        /// Unlike Stop, cuts particles off at once rather than waiting for them to die.
        /// </summary>
        public void StopForce(GameObject obj)
        {
            if (takePool.ContainsKey(obj) == false) return;
            var p = obj.GetComponent<ParticleSystem>();
            if (p != null) p.Stop();
            obj.SetActive(false);
            string name = takePool[obj];
            takePool.Remove(obj);
            freePool[name].Add(obj);


            Transform parent = GameWorld.Find("EffectRoot").transform;
            obj.transform.SetParent(parent);
        }


        public void Stop(GameObject obj, float delay = 0)
        {
            if (obj == null) return;
            // A positive delay reruns Stop with no delay after that many seconds.
            if (delay > 0)
            {
                Observable.Return(obj).Delay(TimeSpan.FromSeconds(delay)).Do(o =>
                {
                    Stop(o);
                }).Subscribe();
                return;
            }

            ParticleSystem particle = obj.GetComponent<ParticleSystem>();
            if (particle != null && particle.IsAlive())
            {
                // Stopping emission lets live particles finish; the end-of-frame poll reruns Stop
                // once they are gone, reaching the deactivate branch. If the poll throws, the
                // error is swallowed and Stop is not rerun.
                particle.Stop();
                Observable.EveryEndOfFrame().Where(_ => {
                    return particle.IsAlive() == false;
                }).Take(1).CatchIgnore((Exception err) => {

                }).Do(_ => {
                    Stop(obj);
                }).Subscribe();
                return;
            }

			// Removing the takePool entry makes a repeated Stop return here without adding the
			// object to the free list twice.
			obj.SetActive(false);
            if (takePool.ContainsKey(obj) == false) return;
            string name = takePool[obj];
            takePool.Remove(obj);
            freePool[name].Add(obj);
			Transform parent = GameWorld.Find ("EffectRoot").transform;
			obj.transform.SetParent(parent);
        }

		/// <summary>
		/// Nothing plays until the result is subscribed; target i starts i frames later, and the
		/// result emits once all flights finish.
		/// </summary>
		public IObservable<Unit> PlayAbilityEffectToTargets (string resource, GameObject caster, List<GameObject> targets)
		{
			return Observable.Return (targets).SelectMany ((List<GameObject> objs) => {
                List<IObservable <Unit>> observables = new List<IObservable<Unit>>();
                for (int i = 0; i < targets.Count; i++)
                {
                    var call = Observable.Return(targets[i]).DelayFrame(i).SelectMany((GameObject obj) => {
                        return PlayAbilityEffectToTarget(resource, caster, obj);
                    });
                    observables.Add(call);
                }

                return Observable.WhenAll(observables).AsUnitObservable();
			});
		}

		public IObservable<Unit> PlayAbilityEffectToTarget (string resource, GameObject caster, GameObject target)
		{
            // Without a caster nothing plays and the result completes at once.
            if (caster == null)
            {
                return Observable.ReturnUnit();
            }
            
			return Observable.Return (target).Select (( GameObject obj) => {
                GameObject effect = GetInstance().Play(resource);
                return new GameObject[] { obj, effect };
			}).SelectMany ((GameObject[] objs) => {
				IObservable<Unit> process = Observable.ReturnUnit();
				if (caster != null) {
					process = process.Do ((_) => {
						objs [1].transform.position = caster.transform.position;
					}).SelectMany ((_) => {
						// Flies the effect from the caster to the target over 0.5 seconds.
						return objs [1].GetComponent<UITween> ().DoMove (0.5f, objs [0], iTween.EaseType.easeInQuad);
					}).AsUnitObservable (); 
				} else {
					process = process.Do ((_) => {
						objs [1].transform.position = objs [0].transform.position;
					}).Delay(TimeSpan.FromSeconds(0.5)).AsUnitObservable ();
				}

				// After arrival, emission stops and Stop returns the effect once its particles
				// die.
				return process.Do ((_) => {
					var p = objs [1].GetComponent<ParticleSystem> ();
					if (p != null) p.Stop ();
                    GetInstance ().Stop (objs [1]);
				});
			});
		}
    }
}
