/*
 * Lose-or-win condition tied to one character's life. Init reads whether to watch the player or
 * the enemy, then polls the game world every 0.1 seconds until that character has a GameHP
 * component, and fires the completion subject once its Dead stream first emits. InitText runs the
 * same poll and writes each hit point value into the label with a jump tween. Init must run before
 * Complete, because the subject is created there.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
    public class CharacterHPCondition : MonoBehaviour, IGameAttributeInterface, IGameConditionInterface
    {
        protected bool isPlayer = true;
        
        private UniRx.Subject<Unit> complete;
        
        protected IDisposable deadDispose; 
        protected IDisposable hpDispose;

        public CharacterHPCondition()
        {
        }

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            // Slot 0 picks the watched character; it stays true, meaning the player, unless the
            // attribute overrides it.
            attribute.InitParameter(0, ref isPlayer);
        
            complete = new UniRx.Subject<Unit>();
            
            // The first First stops polling at the first non-null GameHP, and the second First
            // takes only the first Dead emission, so the subject emits once and then completes.
            deadDispose = Observable.Interval(TimeSpan.FromSeconds(0.1f))
                .Select(_ => {
                    GameHP hp = null;
                    if (isPlayer == true)
                    {
                        hp = (GameWorld.GetInstance().Player.GetComponent<GameHP>());
                    }
                    else
                    {
                        hp = (GameWorld.GetInstance().Enemy.GetComponent<GameHP>());
                    }
                    return hp;
                })
                .Where(hp => hp != null)
                .First()
                .SelectMany(hp => hp.Dead)
                .First()
                .Do(_ =>
                {
                    complete.OnNext(Unit.Default);
                    complete.OnCompleted();
                })
                .Subscribe();

            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Stops both polling chains so they no longer query the world singleton after this object
        /// is gone; nulling the fields keeps a second call harmless.
        /// </summary>
        private void OnDestroy()
        {
            if (deadDispose != null)
            {
                deadDispose.Dispose();
                deadDispose = null;
            }

            if (hpDispose != null)
            {
                hpDispose.Dispose();
                hpDispose = null;
            }
        }
        
        void IGameConditionInterface.SetItem(GameObject item)
        {
        }

        void IGameConditionInterface.InitImage(Image image)
        {
        }

        void IGameConditionInterface.InitText(TextMeshProUGUI text)
        {
            // The label stays blank until the first hit point value arrives.
            text.text = string.Empty;
            
            hpDispose = Observable.Interval(TimeSpan.FromSeconds(0.1f))
                .Select(_ => {
                    GameHP hp = null;
                    if (isPlayer == true)
                    {
                        hp = (GameWorld.GetInstance().Player.GetComponent<GameHP>());
                    }
                    else
                    {
                        hp = (GameWorld.GetInstance().Enemy.GetComponent<GameHP>());
                    }
                    return hp;
                })
                .Where(hp => hp != null)
                .First()
                .SelectMany(hp => hp.hp)
                .Do(v =>
                {
                    // No First follows the hp stream here, so every change rewrites the text and
                    // replays the 0.3 second jump.
                    text.text = v.ToString();

                    text.GetComponent<UITween>().DoJump(0.3f).Subscribe();
                })
                .Subscribe();
        }

        IObservable<Unit> IGameConditionInterface.Complete()
        {
            return complete.AsObservable();
        }
    }
}
