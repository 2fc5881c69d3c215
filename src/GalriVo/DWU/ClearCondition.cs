/*
 * Goal that tracks board gems or appendices carrying any configured flag, in two modes. With a
 * positive target, each matching gem destroyed, or changed in change mode, flies an effect to the
 * goal icon and adds one until the target is reached. With a target of zero or less, the counter
 * holds how many matches remain on the board and the goal completes when none do. Init runs first,
 * then the icon and label bindings, then the status triggers. Completion is emitted once, and a
 * voice line may play after a random number of counted flights.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
    /// <summary>
    /// 条件
    /// </summary>
    public class ClearCondition : MonoBehaviour, IGameAttributeInterface, IGameConditionInterface, IGameStatusAtDestroyDone, IGameStatusAtPlayerPhaseBegin, IGameStatusAtPlayerPhaseFinish, IGameStatusAtWaveBegin, IGameStatusAtGemChanged, IGameStatusAtGemBoardOneMatch
    {
        /// <summary>
        /// Value shown in the label: matches counted so far in target mode, or matching objects
        /// still on the board in clear-all mode.
        /// </summary>
        protected UniRx.ReactiveProperty<int> currentClearQty;
        /// <summary>
        /// Target from slot 1; zero or less selects the clear-all-remaining mode.
        /// </summary>
        protected int clearQty;
        protected List<string> flags;
        /// <summary>
        /// True counts gems on change events; false counts them on destroy events.
        /// </summary>
        protected bool changeMode;

        protected UniRx.Subject<Unit> complete;

        /// <summary>
        /// UI item whose ConditionImage and ConditionText children are the flight target and the
        /// popping label.
        /// </summary>
        protected GameObject conditionItem;
        
        /// <summary>
        /// 完成
        /// </summary>
        protected bool isDone;
        
        /// <summary>
        /// 图片被设置Flag
        /// </summary>
        protected bool isSetImage;

        protected bool voTriggered;
        /// <summary>
        /// Counted flights left before the voice line plays; each counted flight lowers it by one
        /// while this is a win condition.
        /// </summary>
        protected int voQty;

        /// <summary>
        /// 构造
        /// </summary>
        public ClearCondition()
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            // Created before the parameters are read so InitText can bind to it.
            currentClearQty = new ReactiveProperty<int>();
            
            attribute.InitParameter(0, ref flags);
            attribute.InitParameter(1, ref clearQty);
            attribute.InitParameter(2, ref changeMode);
            
            // Integer Range excludes its upper bound, so the draw is 1 to clearQty inclusive;
            // target 4 draws 1, 2, 3 or 4. In clear-all mode the draw waits for CheckAllClear.
            if (clearQty > 0)
            {
                voQty = UnityEngine.Random.Range(1, clearQty + 1);
            }
            
            complete = new UniRx.Subject<Unit>();

            return Observable.ReturnUnit();
        }

        void IGameConditionInterface.SetItem(GameObject item)
        {
            conditionItem = item;
        }

        void IGameConditionInterface.InitImage(Image image)
        {
            // Hidden until a matching skin sprite loads; the first attempt runs at once.
            image.gameObject.SetActive(false);
            
            InitImage(image);
            
            //每秒判定图片是否有效
            Observable.Interval(TimeSpan.FromSeconds(1f))
            .Where((_) =>
            {
                // Each one-second tick retries; returning isSetImage lets FirstOrDefault end the
                // poll at the first success, and AddTo stops it when this component is destroyed.
                InitImage(image);
                return isSetImage;
            }).FirstOrDefault().Subscribe().AddTo(this);
        }

        void IGameConditionInterface.InitText(TextMeshProUGUI text)
        {
            currentClearQty.Select(v =>
            {
                // Clear-all mode shows only the remaining count.
                if (clearQty <= 0)
                {
                    return v.ToString();
                }
                var value = currentClearQty.Value;
                // The shown value is clamped at the target, so a count of 7 with target 5 reads
                // 5/5.
                if (value > clearQty)
                {
                    value = clearQty;
                }
                return value + "/" + clearQty;
            })
            .Do(v =>
            {
                text.text = v;
            })
            .TakeUntilDestroy(this.gameObject)
            .Subscribe().AddTo(this);
        }

        IObservable<Unit> IGameConditionInterface.Complete()
        {
            return this.complete.AsObservable();
        }
        
        /// <summary>
        /// Wave start needs no work for this goal.
        /// </summary>
        IObservable<Unit> IGameStatusAtWaveBegin.Trigger()
        {
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGameStatusAtPlayerPhaseBegin.Trigger()
        {
            // In clear-all mode the board is recounted at both player phase start and finish, so
            // the label and completion follow the remaining count.
            if (clearQty <= 0)
            {
                CheckAllClear();
            }
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGameStatusAtPlayerPhaseFinish.Trigger()
        {
            if (clearQty <= 0)
            {
                CheckAllClear();
            }
            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Single matches do not count toward this goal.
        /// </summary>
        IObservable<Unit> IGameStatusAtGemBoardOneMatch.Trigger(OneMatchData matchData)
        {
            return Observable.ReturnUnit();
        }

        /// <summary>
        /// 初始化图标
        /// </summary>
        protected void InitImage(Image image)
        {
            // Uses the skin of the first board object that has both a skin and any configured
            // flag; after one success this does nothing.
            if (isSetImage == false)
            {
                if (image != null)
                {
                    var gemItems = GameRxUtil.GetGameObjects(GameObjectType.Gem|GameObjectType.Appendix);
                    GameSkin found = null;
                    foreach (var gemItem in gemItems)
                    {
                        var gameSkin = gemItem.GetComponent<GameSkin>();
                        if (gameSkin == null)
                        {
                            continue;
                        }
                        var gameFlags = gemItem.GetComponent<GameFlags>();
                        if (gameFlags == null)
                        {
                            continue;
                        }
                        foreach (var flag in flags)
                        {
                            if (gameFlags.HasFlag(flag))
                            {
                                found = gameSkin;
                                break;
                            }
                        }

                        if (found != null)
                        {
                            break;
                        }
                    }

                    Sprite sprite = null;
                    if (found != null)
                    {
                        sprite = Resources.Load<Sprite>(found.filename);
                        image.sprite = sprite;
                        image.gameObject.SetActive(true);
                        isSetImage = true;
                    }

                    // Reached when no object matched or the load returned no sprite; isSetImage
                    // stays false, so the next tick tries again.
                    if (sprite == null)
                    {
                        image.gameObject.SetActive(false);
                    }
                }
            }
        }

        IObservable<Unit> IGameStatusAtGemChanged.Trigger(GameObject obj)
        {
            // Changed gems count only in change mode.
            if (this.changeMode == true)
            {
                return CheckOne(obj);
            }
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGameStatusAtDestroyDone.Trigger(GameObject obj)
        {
            // Destroy mode: clear-all recounts at once, while target mode counts the destroyed
            // object.
            if (this.changeMode == false)
            {
                if (clearQty <= 0)
                {
                    CheckAllClear();
                    // The one-frame delay makes the trigger's caller wait until the next frame
                    // before continuing.
                    return Observable.ReturnUnit().DelayFrame(1);
                }
                else
                {
                    return CheckOne(obj);
                }

            }
            return Observable.ReturnUnit();
        }

        protected IObservable<Unit> CheckOne(GameObject obj)
        {
            // Nothing to animate once done or without a positive target.
            if (this.clearQty <= 0 || isDone == true)
            {
                return Observable.ReturnUnit();
            }
            return Observable.Return(obj)
                .Where(o =>
                {
                    // Lets through only a live object that carries any configured flag while the
                    // count is below the target; a filtered object yields an empty sequence that
                    // completes without any flight.
                    if (o == null)
                    {
                        return false;
                    }
                    var gemFlags = o.GetComponent<GameFlags>();
                    if (gemFlags == null)
                    {
                        return false;
                    }
                    var match = false;
                    foreach (var flag in this.flags)
                    {
                        if (gemFlags.HasFlag(flag))
                        {
                            match = true;
                            break;
                        }
                    }
                    if (match == false)
                    {
                        return false;
                    }

                    if (clearQty > 0)
                    {
                        if (currentClearQty.Value >= clearQty)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (currentClearQty.Value <= 0)
                        {
                            return false;
                        }
                    }

                    return true;
                })
                .SelectMany(o => PlayToCondition(o))
                .AsUnitObservable();
        }

        /// <summary>
        /// Adds one per flag hit on each gem or appendix, so an object carrying two configured
        /// flags counts twice. Stores the count, draws voQty from it the first time voQty is still
        /// zero, and finishes the goal when nothing remains. Returns true only on the call that
        /// completes.
        /// </summary>
        protected bool CheckAllClear()
        {
            if (isDone == false)
            {
                int count = 0;
                var gemItems = GameRxUtil.GetGameObjects(GameObjectType.Gem | GameObjectType.Appendix);
                foreach (var gemItem in gemItems)
                {
                    var gemFlags = gemItem.GetComponent<GameFlags>();
                    if (gemFlags == null)
                    {
                        continue;
                    }
                    foreach (var flag in flags)
                    {
                        if (gemFlags.HasFlag(flag))
                        {
                            count++;
                        }
                    }
                }
                currentClearQty.Value = count;

                // For count 3 the draw is 1, 2 or 3.
                if (voQty == 0 && count > 0)
                {
                    voQty = UnityEngine.Random.Range(1, count + 1);
                }

                // Zero ends the goal: isDone blocks later recounts and counting, and completing
                // the subject means it emits just once.
                if (currentClearQty.Value <= 0)
                {
                    isDone = true;
                    complete.OnNext(Unit.Default);
                    complete.OnCompleted();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After one frame, flies an effect from the object to the goal icon along a three-point
        /// curve, then updates progress and plays feedback. The returned sequence emits once, 0.3
        /// seconds after landing, so the calling trigger waits for the flight. If the goal is done
        /// before that frame, nothing flies and the sequence completes empty.
        /// </summary>
        protected IObservable<Unit> PlayToCondition(GameObject obj)
        {
            return Observable.Return(obj)
                .Where(_ => isDone == false)
                .DelayFrame(1)
                .SelectMany(o =>
                {
                    var effect = EffectManager.GetInstance().Play("Prefabs/Effects/Condition_Flying", o);
                    var item = this.conditionItem.transform.Find("ConditionImage").gameObject;
                    var posEffect = effect.transform.position;
                    var posItem = item.transform.position;
                    var heightOffsetCoef = 1f;

                    var gemGrid = o.GetComponent<GemGrid>();
                    // Objects in row 0 arc down a little instead of up: the lift is reversed and
                    // scaled to 0.3.
                    if (gemGrid != null && gemGrid.rowIndex == 0)
                    {
                        heightOffsetCoef = -0.3f;
                    }

                    // The middle point sits 20% of the way to the icon plus a random lift.
                    // Example: effect at (0,0), icon at (10,5) gives x 2 and y 1 plus 1.5 to 2.5,
                    // so y lands between 2.5 and 3.5, or between 0.25 and 0.55 in row 0.
                    var middle = new Vector3(posEffect.x + ((posItem.x - posEffect.x) * 0.2f), posEffect.y + ((posItem.y - posEffect.y) * 0.2f) + UnityEngine.Random.Range(1.5f * heightOffsetCoef, 2.5f * heightOffsetCoef));
                    var pts = new List<Vector3>();
                    pts.Add(o.transform.position);
                    pts.Add(middle);
                    pts.Add(item.transform.position);
                    SoundManager.GetInstance().Play("game/global/gem/SkillEnergy");
                    return Observable.Create<Unit>(observer =>
                    {
                        // The tween lasts a random 0.5 to 0.9 seconds, and the callback runs on
                        // arrival, doing all counting there rather than at launch.
                        iTween.MoveTo(effect, iTween.Hash("path", pts.ToArray(), "time", UnityEngine.Random.Range(0.5f, 0.9f), "orienttopath", true, "easetype", iTween.EaseType.easeInCubic, "oncomplete", new System.Action(() =>
                            {
                                EffectManager.GetInstance().Stop(effect, 0.2f);
                                // Checked again on arrival because flights that landed earlier may
                                // already have finished the goal.
                                if (!this.isDone)
                                {
                                    // The voice countdown moves only while this goal is a win
                                    // condition; when it reaches zero the line plays half a second
                                    // later.
                                    if (GemBoard.GetInstance().IsWinCondition(this) && this.voQty > 0)
                                    {
                                        this.voQty--;
                                        if (this.voQty == 0)
                                        {
                                            Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(0.5))
                                                .Subscribe(__ =>
                                                {
                                                    SoundManager.GetInstance().PlayCurrentInGameVO("SomethingRight", false);
                                                });
                                        }
                                    }
                                    
                                    // Target mode raises the count by one without ever passing the
                                    // target and completes when it equals the target; clear-all
                                    // mode recounts the board instead.
                                    if (clearQty > 0)
                                    {
                                        if (this.currentClearQty.Value < clearQty)
                                        {
                                            this.currentClearQty.Value++;
                                        }
                                        if (this.currentClearQty.Value == clearQty)
                                        {
                                            this.isDone = true;
                                            this.complete.OnNext(Unit.Default);
                                            this.complete.OnCompleted();
                                        }
                                    }
                                    else
                                    {
                                        CheckAllClear();
                                    }
                                }

                                // Every landing plays a progress sound, whose kind depends on
                                // whether this goal counts toward winning or losing, even after
                                // the goal is done.
                                if (GemBoard.GetInstance().IsWinCondition(this))
                                {
                                    SoundManager.GetInstance().Play("game/global/state/WinProg");
                                }
                                else
                                {
                                    SoundManager.GetInstance().Play("game/global/state/FailProg");
                                }

                                // Stops any running tween, resets the label scale, then pops it to
                                // double size and back, 0.2 seconds each.
                                Observable.Return(this.conditionItem.transform.Find("ConditionText").gameObject)
                                .Do(p =>
                                {
                                    p.transform.localScale = Vector3.one;
                                    p.GetComponent<UITween>().Stop();
                                })
                                .SelectMany(p => p.GetComponent<UITween>().DoScale(0.2f, 2, 2, iTween.EaseType.easeOutCirc).Select(_ => p))
                                .SelectMany(p => p.GetComponent<UITween>().DoScale(0.2f, 1, 1, iTween.EaseType.easeInCirc).Select(_ => p))
                                .Subscribe();

                                // Releasing the observer 0.3 seconds after landing lets the label
                                // pop start before the caller continues.
                                Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(0.3f))
                                    .Do(_ =>
                                    {
                                        observer.OnNext(Unit.Default);
                                        observer.OnCompleted();
                                    })
                                    .Subscribe();
                            })));
                        // Disposal does nothing, so unsubscribing leaves the tween and its
                        // callbacks running.
                        return Disposable.Create(() => { });
                    });
                });
        }
    }
}
