/*
 * Attribute components that objects receive through IGameAttributeInterface.Init, each reading
 * positional parameters from an AttributeConfig by index. GameHP keeps a reactive hit-point value
 * and builds an HP label for gems or for the player and enemy characters. It also turns damage
 * into an observable chain of effects, board removal and a one-shot Dead signal. GameObjEffect
 * loads a shared effect table from JSON on first use, then initializes four effect attributes on
 * the same object in sequence. GameSkin adds a sprite child drawn behind the object's other
 * children, optionally tinted by the gem's first color, and GameNeutralPhase only stores an
 * integer.
 */
namespace GalriVo.DWU
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using UniRx;
    using UniRx.Triggers;
    using System;
    using GalriVo.Utility;
    using Newtonsoft.Json;
    using TMPro;
    /// <summary>
    /// Hit points for a gem or a character; Init must run before DoHurt, DoMatch or IsWillDie,
    /// since hp and Dead are created there.
    /// </summary>
    public class GameHP : MonoBehaviour,IGameAttributeInterface
    {
        /// <summary>
        /// Holds the starting value from Init; damage only changes hp, never this field.
        /// </summary>
        public int OrignalHp = 0;
        public ReactiveProperty<int> hp;
        /// <summary>
        /// When true, DoMatch deals 1 damage to this object.
        /// </summary>
        public bool matchDamage = false;
        /// <summary>
        /// Fires once when hp reaches 0 or below and then completes, so late subscribers only see
        /// completion.
        /// </summary>
        public Subject<Unit> Dead = null;
        GameObject ui = null;
        /// <summary>
        /// Set when the GameObject is destroyed, so the pending damage and match chains stop
        /// instead of touching a dead object.
        /// </summary>
        protected bool destroyed = false;
        protected bool hpVisibled = true;

        /// <summary>
        /// hpInit starts at 1 and is passed by ref, so whatever InitParameter leaves in it becomes
        /// both hp and OrignalHp. Returns null, so callers must accept a null observable.
        /// </summary>
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            int hpInit = 1;
            attribute.InitParameter<int>(0, ref hpInit);
            hp = new ReactiveProperty<int>(hpInit);
            OrignalHp = hpInit;
            attribute.InitParameter<bool>(1, ref matchDamage);
            attribute.InitParameter<bool>(2, ref hpVisibled);
            Dead = new Subject<Unit>();

            // A gem gets the small HP prefab pinned to its bottom-right corner and sized to one
            // board cell. The player or enemy gets a centered CharacterHP label. Any other object
            // gets no label and ui stays null.
            if (gameObject.GetComponent<GemBase>() != null)
            {
                GameObject uiprefab = (GameObject)Resources.Load("Prefabs/UI/HP");
                ui = GameObject.Instantiate(uiprefab);
                ui.transform.localScale = Vector3.one;
                ui.GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
                ui.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
                ui.GetComponent<RectTransform>().pivot = new Vector2(1, 0);
                ui.GetComponent<RectTransform>().sizeDelta = GemBoard.GetInstance().GetGemSize();
                ui.transform.localPosition = Vector3.zero;
                // worldPositionStays is false, so the anchors and zero position set above stay
                // relative to the new parent.
                ui.transform.SetParent(gameObject.transform, false);
                if (!hpVisibled)
                {
                    // The label is hidden by alpha rather than deactivated, so DoHurt can fade it
                    // in briefly when the gem is hit.
                    ui.GetComponent<CanvasGroup>().alpha = 0f;
                }
                // ReactiveProperty pushes its current value on subscribe, so the label shows the
                // initial HP at once. Negative values display as 0: hp -2 shows "0".
                hp.Select(v=> v<0?0:v).Subscribe(v =>
                {
                    ui.GetComponentInChildren<TextMeshProUGUI>().text = v.ToString();
                });
            }
            else if(gameObject == GameWorld.GetInstance().Player || gameObject == GameWorld.GetInstance().Enemy)
            {
                GameObject uiprefab = (GameObject)Resources.Load("Prefabs/UI/CharacterHP");
                ui = GameObject.Instantiate(uiprefab);
                ui.transform.localScale = Vector3.one;
                ui.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
                ui.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
                ui.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                ui.transform.SetParent(gameObject.transform, false);
                if (!hpVisibled)
                {
                    ui.GetComponent<CanvasGroup>().alpha = 0f;
                }
                hp.Select(v => v < 0 ? 0 : v).Subscribe(v =>
                {
                    ui.GetComponentInChildren<TextMeshProUGUI>().text = "HP: "+v.ToString();
                });
            }

            gameObject.OnDestroyAsObservable().Subscribe(_=> 
            {
                destroyed = true;
            });
            return null;
        }

        /// <summary>
        /// The label is a child of this object; it is destroyed as soon as this component goes
        /// away.
        /// </summary>
        private void OnDestroy()
        {
            if (ui != null)
            {
                GameObject.DestroyImmediate(ui);
            }
        }
        /// <summary>
        /// With matchDamage, deals 1 damage through DoHurt. If the object survives the damage
        /// chain, all IAbilityFXInterface components are then stripped from it. If it was
        /// destroyed, the Where filter ends the stream without a value. Otherwise it completes
        /// immediately with one unit.
        /// </summary>
        public IObservable<Unit> DoMatch()
        {
            if (matchDamage)
            {
                
                return Observable.ReturnUnit()
                .SelectMany(_=>DoHurt(null,1))
                .Where(_=>!destroyed)
                .Do(_=>
                {
                    IAbilityFXInterface[] fxs = gameObject.GetComponents<IAbilityFXInterface>();
                    foreach (var fx in fxs)
                    {
                        GameObject.Destroy((Component)fx);
                    }
                })
                .AsUnitObservable();
            }
            else
            {
                return Observable.ReturnUnit();
            }
        }

        /// <summary>
        /// Predicts death without changing hp: hp 3 with damage 3 gives true, with damage 2 gives
        /// false.
        /// </summary>
        public bool IsWillDie(int damage)
        {
            if (hp.Value - damage <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The work is deferred: hp only drops when the returned observable is subscribed, so
        /// callers must subscribe. The first check skips already-dead objects at call time. The
        /// second check repeats it at subscription time, because another hit may have landed in
        /// between.
        /// </summary>
        public IObservable<Unit> DoHurt(GameObject attacker,int damage)
        {
            if(hp.Value <= 0)
            {
                return Observable.ReturnUnit();
            }
            return Observable.ReturnUnit()
                    .SelectMany(_=> 
                    {
                        if (hp.Value <= 0)
                        {
                            return Observable.ReturnUnit();
                        }

                        IObservable<Unit> task = Observable.ReturnUnit();
                        
                        // Gems and bosses lose hp here; the player and enemy use the branch below.
                        // Any other object takes no damage.
                        if (this.GetComponent<GemBase>() != null || this.GetComponent<GemBoss>() != null)
                        {
                            // A gem linked to a character makes that character's controller play
                            // its damaged FX too. That FX is fire-and-forget and is not part of
                            // the returned task.
                            var damageToChar = this.GetComponent<GemDamagedToCharacter>();
                            if (damageToChar != null)
                            {
                                CharacterController controller = null;
                                if(damageToChar.IsPlayer())
                                {
                                    controller = GamePlayer.GetInstance().GetComponent<CharacterController>();
                                }
                                else
                                {
                                    controller = GameEnemy.GetInstance().GetComponent<CharacterController>();
                                }
                                if (controller != null)
                                {
                                    controller.DoDamagedFX().Subscribe();
                                }
                            }

                            // hp drops before any effect plays, so the label and IsWillDie see the
                            // new value at once.
                            hp.Value -= damage;
                            // Runs when the task is subscribed. It adds a GameDamagedEffect if
                            // none exists and casts it, and flashes a hidden HP label: fade in
                            // over 0.3s, hold 1s, fade out over 0.3s. The fade is tied to this
                            // component through AddTo. The task then waits only on the shake.
                            task = task.SelectMany(__ =>
                            {
                                //Play Damage FX
                                var damagedFX = this.GetComponent<GameDamagedEffect>();
                                if (damagedFX == null)
                                {
                                    damagedFX = this.gameObject.AddComponent<GameDamagedEffect>();
                                }
                                damagedFX.Cast(gameObject).Subscribe();
      
                                if (!hpVisibled)
                                {
                                    Observable.ReturnUnit()
                                    .SelectMany(x => ui.GetComponent<UITween>().DoFade(0.3f, 1, iTween.EaseType.easeInQuad))
                                    .Delay(TimeSpan.FromSeconds(1f))
                                    .SelectMany(x => ui.GetComponent<UITween>().DoFade(0.3f, 0f, iTween.EaseType.easeInQuad))
                                    .Subscribe().AddTo(this);
                                }

                                // Needs a UITween on the gem itself; this method does not add one.
                                return gameObject.GetComponent<UITween>().DoShake(0.3f, 20, 5f);
                            });

                            // Death follows the shake in order. First the gem is removed from the
                            // board. Then every IGameStatusAtDestroy component runs its Trigger in
                            // sequence. Finally AbDestroy.Die is called, unless one of those
                            // triggers already destroyed the object.
                            if (hp.Value <= 0)
                            {
                                
                                //Remove from Board
                                task = task.Do(__ => 
                                {
                                    GemBoard.GetInstance().RemoveObj(this.gameObject);
                                })
                                .SelectMany(__=>GameRxUtil.DoRxComponentsBySequence<IGameStatusAtDestroy,Unit>(GameObjectType.ALL, "Trigger",new object[]{gameObject}, gameObject))
                                .Where(v=>!destroyed)
                                .SelectMany(__=>AbDestroy.Die(gameObject));
                            }
                        }
                        else if (this.gameObject == GameWorld.GetInstance().Player || this.gameObject == GameWorld.GetInstance().Enemy)
                        {
                            // For a character, the task waits for both the damaged FX and a jump
                            // of the HP text, then adds a 0.1s delay.
                            hp.Value -= damage;
                            task = task.SelectMany(__ => 
                                {
                                    return Observable.WhenAll(
                                        GetComponent<CharacterController>().DoDamagedFX(),
                                        ui.GetComponentInChildren<TextMeshProUGUI>().gameObject.GetComponent<UITween>().DoJump(0.3f));
                                })
                                .Delay(TimeSpan.FromSeconds(0.1f));
                        }
                        // Dead fires synchronously at subscription, before the returned task's
                        // effects or board removal have run. The hp guards above keep it from
                        // firing twice.
                        if (hp.Value <= 0)
                        {
                            Dead.OnNext(Unit.Default);
                            Dead.OnCompleted();
                        }
                        return task;
                    });
        }
    }

    /// <summary>
    /// Stores parameter 0, defaulting to 1, for other components to read via GetNeutralPhase.
    /// </summary>
    public class GameNeutralPhase : MonoBehaviour, IGameAttributeInterface
    {
        protected int neutralPhase = 1;
        
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<int>(0, ref neutralPhase);
            return null;
        }

        public int GetNeutralPhase()
        {
            return neutralPhase;
        }
    }

    public class GameObjEffect : MonoBehaviour, IGameAttributeInterface
    {
        /// <summary>
        /// One row of Config/effect.json: an id plus a prefab name and a sound name for each of the
        /// activated, damaged, dead and matched events.
        /// </summary>
        public class ObjEffectConfig
        {
            public int id;
            public string activatedPrefab;
            public string activatedFabric;

            public string damagedPrefab;
            public string damagedFabric;

            public string deadPrefab;
            public string deadFabric;

            public string matchedPrefab;
            public string matchedFabric;
        }

        /// <summary>
        /// Static, so one table is shared by every instance and stays loaded after the first
        /// successful read.
        /// </summary>
        public static List<ObjEffectConfig> objEffectList;

        protected int effectID;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<int>(0, ref effectID);

            var task = Observable.ReturnUnit();
            // The load is only added to the chain if the table is still null when Init runs.
            if (objEffectList == null)
            {
                task = task.SelectMany(_ =>
                {
                    var url = Path.ReadSystem("Config/effect.json");

                    return ObservableWWW.GetWWW(url).Do(www =>
                    {
                        objEffectList = JsonConvert.DeserializeObject<List<ObjEffectConfig>>(www.text);
                    }).AsUnitObservable();
                });
            }

            // Takes the first entry whose id equals effectID. If no entry matches, nothing is
            // configured and a single unit is returned.
            task = task.SelectMany(_ =>
            {
                ObjEffectConfig objEffect = null;
                foreach (var e in objEffectList)
                {
                    if (e.id == effectID)
                    {
                        objEffect = e;
                        break;
                    }
                }

                var subTask = Observable.ReturnUnit();
                if (objEffect != null)
                {
                    // The four SelectMany steps run strictly one after another: cast, damaged,
                    // destroy, then match effect. Each attribute init waits for the previous one
                    // to finish.
                    subTask = subTask.SelectMany(__ =>
                    {
                        EffectConfig effectCfg = new EffectConfig();
                        effectCfg.isDefault = false;
                        // Prefab names are relative to Resources/Prefabs/Effects: a name of
                        // "spark" becomes "Prefabs/Effects/spark".
                        effectCfg.effectName = "Prefabs/Effects/" + objEffect.activatedPrefab;
                        effectCfg.soundName = objEffect.activatedFabric;
                        return GameRxUtil.DoRxInitAttribute(gameObject, new AttributeConfig("GameCastEffect",effectCfg));
                    });

                    subTask = subTask.SelectMany(__ =>
                    {
                        EffectConfig effectCfg = new EffectConfig();
                        effectCfg.isDefault = false;
                        effectCfg.effectName = "Prefabs/Effects/" + objEffect.damagedPrefab;
                        effectCfg.soundName = objEffect.damagedFabric;

                        return GameRxUtil.DoRxInitAttribute(gameObject, new AttributeConfig("GameDamagedEffect", effectCfg));
                    });

                    subTask = subTask.SelectMany(__ =>
                    {
                        EffectConfig effectCfg = new EffectConfig();
                        effectCfg.isDefault = false;
                        effectCfg.effectName = "Prefabs/Effects/" + objEffect.deadPrefab;
                        effectCfg.soundName = objEffect.deadFabric;

                        return GameRxUtil.DoRxInitAttribute(gameObject, new AttributeConfig("GameDestroyEffect",effectCfg));
                    });

                    subTask = subTask.SelectMany(__ =>
                    {
                        EffectConfig effectCfg = new EffectConfig();
                        effectCfg.isDefault = false;
                        effectCfg.effectName = "Prefabs/Effects/" + objEffect.matchedPrefab;
                        effectCfg.soundName = objEffect.matchedFabric;

                        return GameRxUtil.DoRxInitAttribute(gameObject, new AttributeConfig("GemMatchEffect", effectCfg));
                    });
                }

                return subTask;
            });

            // The returned chain is cold, so neither the download nor the attribute inits happen
            // until the caller subscribes.
            return task;
        }
    }

    /// <summary>
    /// Visual skin for a board object, built as a child UI image.
    /// </summary>
    public class GameSkin : MonoBehaviour,IGameAttributeInterface
    {
        public bool useColor = false;
        public string type = "sprite";
        public string filename = "gem";
        protected string objName = "default";
        public GameObject skin = null;
        
        
        /// <summary>
        /// Parameters in order are type, resource path, whether to tint, and the name suffix for
        /// the child object.
        /// </summary>
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<string>(0, ref type);
            attribute.InitParameter<string>(1, ref filename);
            attribute.InitParameter<bool>(2, ref useColor);
            attribute.InitParameter<string>(3, ref objName);

            // Only "sprite" builds a skin. For any other type skin stays null, and FadeIn needs a
            // built skin.
            switch (type)
            {
                case "sprite":
                    Sprite sprite = Resources.Load<Sprite>(filename);
                    skin = new GameObject("SKIN#"+objName,typeof(RectTransform));
                    skin.AddComponent<CanvasGroup>();
                    skin.AddComponent<UITween>();
                    skin.transform.SetParent(gameObject.transform);
                    skin.transform.localPosition = Vector3.zero;
                    skin.transform.localScale = UnityEngine.Vector3.one;
                    // Anchors spanning 0 to 1 with zero offsets make the skin stretch to fill its
                    // parent exactly.
                    skin.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
                    skin.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
                    skin.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
                    skin.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
                    // Being the first sibling, it renders behind the parent's other UI children,
                    // such as the HP label.
                    skin.transform.SetAsFirstSibling();
                    var image = skin.AddComponent<Image>();
                    image.sprite = sprite;
                    if(useColor)
                    {
                        image.color = GetColor();
                    }
                    break;
                default:
                    
                    break;
            }
       
   
            return null;
        }

        /// <summary>
        /// Starts the skin at 2.5x scale and alpha 0. Over 0.5s it fades to 1 and shrinks to scale
        /// 1 at the same time, and emits once both tweens finish.
        /// </summary>
        public IObservable<Unit> FadeIn()
        {
            return Observable.Return(0.5f).Do(_=> 
            {
                skin.transform.localScale = new Vector3(2.5f, 2.5f, 0);
                skin.GetComponent<CanvasGroup>().alpha = 0f;
            }).SelectMany(t=>Observable.WhenAll(
                    skin.GetComponent<UITween>().DoFade(t, 1, iTween.EaseType.easeInQuad),
                    skin.GetComponent<UITween>().DoScale(t, 1, 1, iTween.EaseType.easeInQuad)
            ));
        }

        /// <summary>
        /// Maps the gem's first color id to a board color: colors [2,4] gives BlueColor. Id 0, an
        /// unknown id, an empty color list or a missing GemBase all yield white.
        /// </summary>
        public Color GetColor()
        {
            Color ret = Color.white;
            if(GetComponent<GemBase>() != null)
            {
                if(GetComponent<GemBase>().colors.Count > 0)
                {
                    int color = GetComponent<GemBase>().colors[0];
                
                    switch(color)
                    {
                        case 0:
                            ret = Color.white;
                            break;
                        case 1:
                            ret = GemBoard.GetInstance().RedColor;
                            break;
                        case 2:
                            ret = GemBoard.GetInstance().BlueColor;
                            break;
                        case 3:
                            ret = GemBoard.GetInstance().YellowColor;
                            break;
                        case 4:
                            ret = GemBoard.GetInstance().GreenColor;
                            break;
                        case 5:
                            ret = GemBoard.GetInstance().BlackColor;
                            break;
                        default:
                            
                            break;
                    }
                }
            }   
            return ret;
        }
    }    
}
