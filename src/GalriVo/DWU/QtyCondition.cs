/*
 * Goal that completes when the board holds at least a target number of gems or appendices carrying
 * any configured flag. Each board check recounts the matches. Below the target, the label shows
 * the current count. At or above it, every match flies an effect to the goal icon, and then the
 * label is set to the target and pops, and the completion subject emits and completes. Init must
 * run before the other methods because it creates the subject and reads the flags and the target.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
    public class QtyCondition : MonoBehaviour, IGameAttributeInterface, IGameConditionInterface, IGameStatusAtCheckGemBoard
    {
        /// <summary>
        /// Shown as count/target; each short check sets it, and meeting the goal sets it to the
        /// target.
        /// </summary>
        protected UniRx.ReactiveProperty<int> currentQty = new UniRx.ReactiveProperty<int>(0);
        /// <summary>
        /// Target from slot 1; at zero or less every check passes the count test, even on an empty
        /// board.
        /// </summary>
        protected int clearQty;
        protected List<string> flags;

        protected UniRx.Subject<Unit> complete;
        
        protected GameObject conditionItem;
        
        /// <summary>
        /// 图片被设置Flag
        /// </summary>
        protected bool isSetImage;

        /// <summary>
        /// 构造
        /// </summary>
        public QtyCondition()
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref flags);
            attribute.InitParameter(1, ref clearQty);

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
                // Retries each second until a sprite is set; FirstOrDefault ends the poll at the
                // first success, and AddTo stops it when this component is destroyed.
                InitImage(image);
                return isSetImage;
            }).FirstOrDefault().Subscribe().AddTo(this);
        }

        void IGameConditionInterface.InitText(TextMeshProUGUI text)
        {
            // A ReactiveProperty emits its current value on subscribe, so the label reads 0/target
            // before any check.
            currentQty.Subscribe(v =>
            {
                text.text = v.ToString() + "/" + clearQty.ToString();
            });
        }

        IObservable<Unit> IGameConditionInterface.Complete()
        {
            return this.complete.AsObservable();
        }

        /// <summary>
        /// The count is checked only when the board check event fires.
        /// </summary>
        IObservable<Unit> IGameStatusAtCheckGemBoard.Trigger()
        {
            return CheckQty();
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
                    var gemItems = GameRxUtil.GetGameObjects(GameObjectType.Gem | GameObjectType.Appendix);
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

                    // Covers no match and a failed load alike, leaving isSetImage false so the
                    // next tick retries.
                    if (sprite == null)
                    {
                        image.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// 检查数量
        /// </summary>
        protected IObservable<Unit> CheckQty()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ =>
                {
                    //检查每个
                    List<GameObject> matches = new List<GameObject>();
                    // The inner break counts each object once, however many configured flags it
                    // carries.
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
                                matches.Add(gemItem);
                                break;
                            }
                        }
                    }

                    // Example: with target 3, four matches fly all four and complete; two matches
                    // set the label to 2/3.
                    if (matches.Count >= clearQty)
                    {
                        //try to play a sequence
                        return PlayToCondition(matches).Select(__ => true);
                    }
                    // A short check emits false, so the Do below leaves the subject open for later
                    // checks.
                    return Observable.ReturnUnit()
                            .Do(__ =>
                            {
                                currentQty.Value = matches.Count;
                            })
                            .Select(__ => false)
                            ;
                })
                .Do(result =>
                {
                    if (result == true)
                    {
                        // The Do inside PlayToCondition has sent complete; the subject ends here.
                        complete.OnCompleted();
                    }
                })
                .AsUnitObservable();
        }

        /// <summary>
        /// Starts one flight per match at the same time and waits for all of them with WhenAll. It
        /// then plays the progress sound, sets the counter to the target, pops the label and emits
        /// the completion value. The caller's Do completes the subject right after, so the emit
        /// comes before the completion.
        /// </summary>
        protected IObservable<Unit> PlayToCondition(List<GameObject> objs)
        {
            List<IObservable<Unit>> observables = new List<IObservable<Unit>>();
            foreach (var obj in objs)
            {
                observables.Add(PlayToCondition(obj));
            }
            return Observable.WhenAll(observables)
                .SelectMany(_ =>
                {
                    // The sound depends on whether this goal counts toward winning or losing.
                    if (GemBoard.GetInstance().IsWinCondition(this))
                    {
                        SoundManager.GetInstance().Play("game/global/state/WinProg");
                    }
                    else
                    {
                        SoundManager.GetInstance().Play("game/global/state/FailProg");
                    }

                    return Observable.Return(this.conditionItem.transform.Find("ConditionText").gameObject)
                    .Do(p =>
                    {
                        // Setting the counter to the target makes the label read target/target
                        // even if more objects matched.
                        currentQty.Value = clearQty;

                        // Resets the scale and stops any running tween before the label pops to
                        // double size and back, 0.2 seconds each.
                        p.transform.localScale = Vector3.one;
                        p.GetComponent<UITween>().Stop();
                    })
                    .SelectMany(p => p.GetComponent<UITween>().DoScale(0.2f, 2, 2, iTween.EaseType.easeOutCirc).Select(__ => p))
                    .SelectMany(p => p.GetComponent<UITween>().DoScale(0.2f, 1, 1, iTween.EaseType.easeInCirc).Select(__ => p))
                    .AsUnitObservable();
                })
                .Do(_ =>
                {
                    complete.OnNext(Unit.Default);
                });
        }

        /// <summary>
        /// Flies an effect from the object to the goal icon along a three-point curve. There is no
        /// frame delay and no counting; the sequence emits once when the tween's completion
        /// callback runs, after the effect is told to stop in 0.2 seconds.
        /// </summary>
        protected IObservable<Unit> PlayToCondition(GameObject obj)
        {
            return Observable.Return(obj)
                .SelectMany(o =>
                {
                    var effect = EffectManager.GetInstance().Play("Prefabs/Effects/Condition_Flying", o);
                    var item = this.conditionItem.transform.Find("ConditionImage").gameObject;
                    var posEffect = effect.transform.position;
                    var posItem = item.transform.position;
                    var heightOffsetCoef = 1f;

                    var gemGrid = o.GetComponent<GemGrid>();
                    // Objects in row 0 arc slightly down instead of up, with the lift reversed and
                    // scaled to 0.3.
                    if (gemGrid != null && gemGrid.rowIndex == 0)
                    {
                        heightOffsetCoef = -0.3f;
                    }
                    
                    // Example: effect at (0,0), icon at (10,5) puts the middle at x 2 and y 1 plus
                    // a random 1.5 to 2.5, or plus minus 0.45 to minus 0.75 in row 0.
                    var middle = new Vector3(posEffect.x + ((posItem.x - posEffect.x) * 0.2f), posEffect.y + ((posItem.y - posEffect.y) * 0.2f) + UnityEngine.Random.Range(1.5f * heightOffsetCoef, 2.5f * heightOffsetCoef));
                    var pts = new List<Vector3>();
                    pts.Add(o.transform.position);
                    pts.Add(middle);
                    pts.Add(item.transform.position);
                    return Observable.Create<Unit>(observer =>
                    {
                        // The random duration of 0.5 to 0.9 seconds makes the flights of several
                        // matches land at different times; WhenAll waits for the slowest.
                        iTween.MoveTo(effect, iTween.Hash("path", pts.ToArray(), "time", UnityEngine.Random.Range(0.5f, 0.9f), "orienttopath", true, "easetype", iTween.EaseType.easeInCubic, "oncomplete", new System.Action(() =>
                        {
                            EffectManager.GetInstance().Stop(effect, 0.2f);

                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();                            
                        })));
                        // Disposal does nothing, so unsubscribing does not stop the tween or its
                        // callback.
                        return Disposable.Create(() => {});
                    });
                });
        }
    }
}
