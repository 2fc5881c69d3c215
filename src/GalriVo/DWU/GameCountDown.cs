/*
 * Counts down on each of the object's own phases and casts an ability when the count reaches zero,
 * optionally only a limited number of times. Init reads the parameters and sets the starting
 * count. For visible gems it also attaches a countdown label that follows the count. Each trigger
 * lowers the count, and on zero the ability is cast. After that the count resets, or, once the
 * repeat budget is spent, the component and its label are destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UniRx;

namespace GalriVo.DWU
{
    public class GameCountDown: MonoBehaviour, IGameAttributeInterface, IGameStatusAtMyPhase
    {
        protected int abilityID = 1;
        protected int countDown = 3;
        /// <summary>
        /// Replaces countDown for the first cycle only, and only when it is above zero.
        /// </summary>
        protected int firstCountDown;
        protected GameObject cdGameObject; // 从Resources目录加载的倒计时UI
        protected bool visible = true;

        private ReactiveProperty<int> currentCountDown;
        private int repeatCount;
        private ReactiveProperty<int> currentRepeatCount;

        System.IObservable<UniRx.Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<int>(0, ref abilityID);
            attribute.InitParameter<int> (1, ref countDown);
            attribute.InitParameter<int> (2, ref repeatCount);
            // With exactly five parameters, firstCountDown and visible are at 3 and 4. Otherwise
            // they are read from 4 and 5, and parameter 3 is not read.
            if (attribute.parameters.Count == 5) {
                attribute.InitParameter<int>(3, ref firstCountDown);
                attribute.InitParameter<bool>(4, ref visible);
            } else {
                attribute.InitParameter<int> (4, ref firstCountDown);
                attribute.InitParameter<bool> (5, ref visible);
            }
            int startCountDown = countDown;
            if (firstCountDown > 0) startCountDown = firstCountDown;
            currentCountDown = new ReactiveProperty<int>(startCountDown);
            currentRepeatCount = new ReactiveProperty<int>(repeatCount);
            if (visible) {
                // An object without a GemBase stays visible only if it is in the list of Gem game
                // objects.
                if (this.GetComponent<GemBase>() == null) {
                    bool isGem = false;
                    List<GameObject> gemObjects = GameRxUtil.GetGameObjects (GameObjectType.Gem);
                    foreach (GameObject gem in gemObjects) {
                        if (gem == this.gameObject) {
                            isGem = true;
                            break;
                        }
                    }
                    if (!isGem) {
                        visible = false;
                    }
                }
            }

            if (visible) {
                GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/CountDown");
                cdGameObject = GameObject.Instantiate(prefab);
                cdGameObject.transform.localScale = Vector3.one;
                // Anchor and pivot are set to the top-left and the size to one gem. SetParent with
                // false keeps these local values under the parent, and the label then shows the
                // count clamped at zero.
                cdGameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                cdGameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
                cdGameObject.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
                cdGameObject.GetComponent<RectTransform>().sizeDelta = GemBoard.GetInstance().GetGemSize();
                cdGameObject.transform.localPosition = Vector3.zero;
                cdGameObject.transform.SetParent(gameObject.transform, false);
                // 监听倒计时变化，更新显示
                currentCountDown.Select(v => (v < 0) ? 0 : v)
                .TakeUntilDestroy(cdGameObject)
                .Subscribe(v => {
                    cdGameObject.GetComponent<TextMeshProUGUI>().text = v.ToString ();
                });
            }

            /* 监听棋子阶段的变化 */
            return NotifyOnMyPhase.Init(this.gameObject);
        }

        System.IObservable<UniRx.Unit> IGameStatusAtMyPhase.Trigger()
        {
            return DoCountDown();
        }

        private IObservable<Unit> DoCountDown()
        {
            return Observable.ReturnUnit()
            .SelectMany(_ =>
            {
                currentCountDown.Value--;
                if (currentCountDown.Value <= 0)
                {
                    return Observable.ReturnUnit()
                    .SelectMany(__ => {
                        return AbilityManager.GetInstance().Cast(abilityID, this.gameObject);
                    })
                    .Do(__ => {
                        // A repeatCount of 0 is never decremented, so the ability repeats forever.
                        // Example: countDown 3, firstCountDown 1 and repeatCount 2 cast on the
                        // first phase and reset to 3. The ability is cast again on the fourth
                        // phase, and then the component removes itself.
                        if (currentRepeatCount.Value >= 1) {
                            currentRepeatCount.Value--;
                            if (currentRepeatCount.Value <= 0) {
                                Destroy(this); 
                                Destroy (cdGameObject); 
                                return;// 执行完成一定次数的能力后，结束复读机，并移除 cdGameObject
                            }
                        }
                        currentCountDown.Value = countDown;
                    });
                }
                else
                {
                    return Observable.ReturnUnit();
                }
            });
        }
    }
}
