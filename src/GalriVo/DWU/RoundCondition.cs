/*
 * Tracks a round count as a game condition against a limit. Init reads the limit into value and
 * creates round and complete, so it must run before the other members. Each player-phase start
 * raises round by one. The text binding redraws "shown/limit" whenever round changes. complete
 * fires once the count passes the limit.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
    public class RoundCondition : MonoBehaviour, IGameAttributeInterface, IGameConditionInterface, IGameStatusAtPlayerPhaseBegin
    {
        private Subject<Unit> complete;

        protected ReactiveProperty<int> round;

        protected int value = 1;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            // With two or more parameters, only the second is kept, so index 0 below reads it.
            if (attribute.parameters.Count >= 2)
            {
                attribute.parameters = new List<object>
                {
                    attribute.parameters[1]
                };
            }
            attribute.InitParameter(0, ref value);
            round = new ReactiveProperty<int>(0);
            complete = new Subject<Unit>();
            return Observable.ReturnUnit();
        }

        void IGameConditionInterface.SetItem(GameObject item)
        {
        }

        void IGameConditionInterface.InitImage(Image image)
        {
            image.sprite = Resources.Load<Sprite>("Sprites/round");
        }

        void IGameConditionInterface.InitText(TextMeshProUGUI text)
        {
            round.Select(delegate (int v)
            {
                // Clamped to 1..value, so with value 5, round 0 shows "1/5" and round 7 shows
                // "5/5".
                int shownRound = round.Value;
                if (shownRound > value)
                {
                    shownRound = value;
                }
                if (shownRound < 1)
                {
                    shownRound = 1;
                }
                // The first emission is at round 0, so it shows "1/limit" with no sound or jump.
                // From round 2 on, each change plays a sound and a jump.
                if (shownRound > 1)
                {
                    if (GemBoard.GetInstance().IsWinCondition(this))
                    {
                        SoundManager.GetInstance().Play("game/global/state/WinProg");
                    }
                    else
                    {
                        SoundManager.GetInstance().Play("game/global/state/FailProg");
                    }
                    text.GetComponent<UITween>().DoJump(0.3f).Subscribe();
                }
                return shownRound + "/" + value;
            }).Do(delegate (string v)
            {
                text.text = v;
            }).TakeUntilDestroy(base.gameObject)
                .Subscribe()
                .AddTo(this);
        }

        IObservable<Unit> IGameConditionInterface.Complete()
        {
            return complete.AsObservable();
        }

        IObservable<Unit> IGameStatusAtPlayerPhaseBegin.Trigger()
        {
            return Observable.ReturnUnit().Do(delegate (Unit _)
            {
                round.Value++;
                // With a limit of 5, the warning voice plays when round becomes 3, but only while
                // IsWinCondition is false.
                if (!GemBoard.GetInstance().IsWinCondition(this) && value > 1 && value - round.Value == 2)
                {
                    SoundManager.GetInstance().PlayCurrentInGameVO("TurnLimit", false);
                }
                // With a limit of 5, complete first fires on the sixth trigger and then again on
                // every later one.
                if (round.Value > value)
                {
                    complete.OnNext(Unit.Default);
                }
            });
        }
    }
}
