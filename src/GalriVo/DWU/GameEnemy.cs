/*
 * Drives the enemy's rotating ability: the list from the enemy config, a cooldown counted in enemy
 * turns, and the UI that shows it. Init filters the list and calls InitAbility, which loads the
 * cooldown and description of the current ability. Each enemy phase lowers the cooldown through
 * Trigger. Cast fires the ability once it reaches zero and then moves on to the next ability. Both
 * UI subscriptions on cd redraw the counter and button on each change.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;

namespace GalriVo.DWU  {
public class GameEnemy : MonoBehaviour, IGameStatusAtEnemyPhaseBegin {
    protected static GameEnemy instance;
    protected GameObject abilityObj;
    protected EnemyConfig config;
    protected int currentAbilityIndex;
    protected List<EnemyConfig.Ability> abilities;

    /// <summary>
    /// Turns left before the current ability can be cast; 0 means ready.
    /// </summary>
    protected ReactiveProperty<int> cd = new ReactiveProperty<int> (0);

    public static GameEnemy GetInstance () {
        return instance;
    }

    void Awake () {
        instance = this;
        // Adds the CharacterController in Awake so that Cast can use it later through
        // GetComponent.
        this.gameObject.AddComponent<CharacterController> ();
        GetComponent<CharacterController> ().Init ("Enemy", false);
        abilityObj = GameObject.Find ("EnemyAbility");
        InitUI ();
    }

    protected void InitUI () {
        // cooldown effect
        cd.Do (_ => {})
            .Where (_ => GameObject.Find ("EnemyAbilityTurnProgress") != null)
            .Subscribe (turn => {
                // UniRx sends the current value to a new subscriber, so the starting 0 hides the
                // counter at once.
                if (turn > 0) {
                    SoundManager.GetInstance ().Play ("game/global/skills/EnemyTickCount");
                    GameObject.Find ("EnemyAbilityProgress").GetComponent<CanvasGroup> ().alpha = 1f;
                    GameObject.Find ("EnemyAbilityTurnProgress").GetComponent<LocaleText> ().SetParameter (0, turn);

                    GameObject.Find ("EnemyAbilityTurnProgress").GetComponent<UITween> ()
                        .DoJump (0.3f)
                        .Subscribe (_ => { });
                } else {
                    GameObject.Find ("EnemyAbilityProgress").GetComponent<CanvasGroup> ().alpha = 0f;
                }
            });

        // cooldown effect
        cd
            .Where (_ => GameObject.Find ("EnemyAbilityButton") != null)
            .Select (turn => turn <= 0)
            .Subscribe (isActive => {
                GameObject.Find ("EnemyAbilityButton").GetComponent<Image> ().color = isActive ? Color.white : Color.gray;
            });
    }

    public void Init (EnemyConfig config) {
        this.config = config;
        // Uses the config's own list, so the id-0 entries removed below are also removed from the
        // config.
        if (this.config != null && this.config.abilities != null) {
            abilities = this.config.abilities;
        } else {
            abilities = new List<EnemyConfig.Ability> ();
        }
        // The index only advances when nothing is removed, so adjacent zeros are all dropped: ids
        // [0,5,0,7] become [5,7].
        for (int i = 0; i < abilities.Count;) {
            if (abilities[i].id == 0) {
                abilities.RemoveAt (i);
            } else {
                i++;
            }
        }
        currentAbilityIndex = 0;
        InitAbility ();
    }

    protected void InitAbility () {
        if (abilities.Count > 0) {
            abilityObj.SetActive (true);
            // Wraps back to the first ability after the last one, so the abilities repeat in
            // order.
            if (currentAbilityIndex >= abilities.Count) {
                currentAbilityIndex = 0;
            }
            cd.Value = abilities[currentAbilityIndex].cd;

            GameObject descriptionObj = GameObject.Find ("EnemyAbilityDescription");
            if (descriptionObj != null) {
                AbilityConfig first = null;
                foreach (AbilityConfig abilityConfig in StageManager.GetInstance ().Config.abilities) {
                    if (abilityConfig.id == abilities[currentAbilityIndex].id) {
                        first = abilityConfig;
                        break;
                    }
                }
                if (first != null) {
                    string localeId = first.name;
                    // Uses the part of the ability name after '#' as the locale id, so
                    // "boss#fireball" gives "fireball"; names without '#' are used whole.
                    int hashIndex = localeId.IndexOf ('#');
                    if (hashIndex >= 0) {
                        localeId = localeId.Substring (hashIndex + 1);
                    }
                    descriptionObj.GetComponent<LocaleText> ().SetLocaleID (localeId);
                }
            }
        } else {
            abilityObj.SetActive (false);
        }
    }

    IObservable<Unit> IGameStatusAtEnemyPhaseBegin.Trigger () {
        // Stops at 0, so extra enemy phases cannot push the cooldown below zero.
        if (cd.Value > 0) {
            cd.Value--;
        }
        return Observable.ReturnUnit ();
    }

    public IObservable<Unit> Cast () {
        // Casts only when the cooldown is 0; otherwise the index and cooldown stay as they are.
        if (abilities.Count > 0 && cd.Value == 0) {
            return Observable.ReturnUnit ()
                .DelayFrame (1)
                .SelectMany (_ => {
                    // A non-null limit message skips the cast, but the Do below still advances to
                    // the next ability.
                    if (AbilityManager.GetInstance ().GetCastLimitMessage (abilities[currentAbilityIndex].id) == null) {
                        IObservable<Unit> castProcess = AbilityManager.GetInstance ().Cast (abilities[currentAbilityIndex].id, null);
                        SoundManager.GetInstance ().Play ("game/global/skills/Enemy");
                        return GetComponent<CharacterController> ().Cast (castProcess);
                    }
                    return Observable.ReturnUnit ();
                }).Do (_ => {
                    // Advancing resets cd to the next ability's cooldown; with cooldowns [2,3], a
                    // cast of the first leaves 3 turns before the second.
                    currentAbilityIndex++;
                    InitAbility ();
                });
        }
        return Observable.ReturnUnit ();
    }
}
}
