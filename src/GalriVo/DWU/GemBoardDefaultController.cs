/*
 * Runs a match-gem battle as UniRx observable chains. Run prepares the first wave and the UI, then
 * calls RunWave. RunWave sets up a wave (pack purchase check, story triggers, characters, board
 * fills), runs the player, neutral and enemy turn loop, and races that against the board's finish
 * signal and the dev menu to get an outcome. Each outcome handler re-initialises or loads a wave
 * and calls RunWave again, so waves follow one another through nested RunWave calls. The selected
 * gem, round counter, move countdown, retry flag, lose count and next-character flag are written
 * by the turn and outcome methods and read by RunWave and by the UI subscriptions that InitUI
 * installs.
 */
namespace GalriVo.DWU
{
    using System;
    using System.Collections.Generic;
    using GalriVo;
    using GalriVo.Utility;
    using UnityEngine;
    using UnityEngine.UI;
    using UniRx;
    using Object = UnityEngine.Object;
    using Debug = UnityEngine.Debug;
    using TMProText = TMPro.TextMeshProUGUI;

    /// <summary>
    /// Controller for one gem board scene. Its methods return cold observables, so nothing runs
    /// until a caller subscribes. The exceptions are statements outside the lambdas, such as the
    /// analytics calls at the top of the win, lose and retry handlers, which run as soon as the
    /// method is called.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class GemBoardDefaultController : MonoBehaviour, IGemBoardControllerInterface
    {
        /// <summary>
        /// The gem the player is currently dragging. DoPlayerMoveGem sets it on mouse down, and the
        /// drag, swap and countdown code reads it. It is never cleared here, so it keeps pointing
        /// at the last dragged gem between turns.
        /// </summary>
        protected GameObject selectedGem;
        /// <summary>
        /// Turn counter for the current wave. SetupUILayuout resets it to 0, RunWaveLoop adds one
        /// at the start of each player turn, and InitUI shows it in RoundMessage.
        /// </summary>
        protected ReactiveProperty<int> currentRound;
        /// <summary>
        /// Seconds left before the held gem's move times out. MoveGemCountDownUI sets it to 5 and
        /// counts it down. The drag code sets it back to 0 when a drag ends. The InitUI
        /// subscription turns changes into the slider display.
        /// </summary>
        protected ReactiveProperty<float> moveCountDown;
        /// <summary>
        /// Slider shown over the dragged gem while the countdown runs. It is created on first use
        /// by the moveCountDown subscription and is then reused, moving from gem to gem.
        /// </summary>
        protected GameObject countDownSlider;
        /// <summary>
        /// Set to true just before a wave is re-run (retry, reload). RunWave reads it once and
        /// clears it, so story, objective and stage analytics are skipped and the lose count is
        /// kept.
        /// </summary>
        public bool isRetryWave;
        /// <summary>
        /// Number of losses since the wave was last entered fresh. Retries keep adding to it
        /// because RunWave resets it only when isRetryWave is false. For example, lose, retry,
        /// lose, retry, lose gives 3, and the defeat dialog then offers a skip.
        /// </summary>
        protected int loseCount;
        /// <summary>
        /// Set after a wave is won or skipped into the next one. RunWave then calls
        /// PlayNextCharacter instead of SetCharacter(true) when it shows the characters.
        /// </summary>
        protected bool playNextCharacterAnim;

        /// <summary>
        /// Creates both reactive properties, starting at zero, so that InitUI has something to
        /// subscribe to.
        /// </summary>
        private GemBoardDefaultController()
        {
            currentRound = new ReactiveProperty<int>(0);
            moveCountDown = new ReactiveProperty<float>(0);
        }

        /// <summary>
        /// Does no setup of its own; it emits a single unit and completes.
        /// </summary>
        IObservable<Unit> IGemBoardControllerInterface.Init()
        {
            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Entry point. The board builds its first wave, InitUI wires the UI, then RunWave starts.
        /// SelectMany makes each step wait for the previous one to emit.
        /// </summary>
        IObservable<Unit> IGemBoardControllerInterface.Run()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => GemBoard.GetInstance().InitFirstWave())
                .SelectMany(_ => InitUI())
                .SelectMany(_ => RunWave());
        }

        /// <summary>
        /// Sets up the current wave, plays it, and maps its outcome to the follow-up work. Most
        /// branches end by calling RunWave again, either directly or through a handler.
        /// TakeUntilDestroy ends the chain if the controller's GameObject is destroyed mid-wave.
        /// </summary>
        protected IObservable<Unit> RunWave()
        {
            // Setup pipeline for the wave. It tells the board the old wave is left, frees memory,
            // decides whether this is a first play, checks the pack purchase, runs story and
            // character setup, fills the board, and then enters the turn loop. The resulting
            // GameStatus comes from RunWaveLoop.
            IObservable<GameStatus> waveFinishEvent = Observable.ReturnUnit()
                .Do(_ => GemBoard.GetInstance().NotifyLeaveWave())
                .Do(_ =>
                {
                    // release memory after wave
                    Resources.UnloadUnusedAssets();
                    // The forced collection runs after Resources.UnloadUnusedAssets has released
                    // assets that are no longer referenced.
                    System.GC.Collect();
                    // Builds a new ability each wave and passes its key to a player-idle trigger
                    // attribute attached to this GameObject. The trigger's numeric arguments are
                    // passed through as given.
                    AbilityConfig abilityConfig = new AbilityConfig();
                    abilityConfig.cast = new AttributeConfig("AcBlahBlah", "#INGAME#Idle", string.Empty, "0");
                    abilityConfig.attributes = new List<AttributeConfig>();
                    int abilityKey = AbilityManager.GetInstance().CreateAbility(abilityConfig);
                    GameRxUtil.DoRxInitAttribute(this.gameObject, new AttributeConfig("TriggerOnPlayerIdle", abilityKey, "60", "300", "false")).Subscribe();
                })
                .Select(_ =>
                {
                    // The result becomes firstPlayWave for the later steps. It is true for a fresh
                    // entry and false for a retry or reload. Clearing isRetryWave here makes the
                    // flag apply to one wave start only.
                    bool result = true;
                    if (isRetryWave)
                    {
                        result = false;
                        isRetryWave = false;
                    }
                    else
                    {
                        // Stage analytics start only on a fresh entry to wave index 0. A retry of
                        // the first wave does not restart them.
                        loseCount = 0;
                        if (GemBoard.GetInstance().currentWaveIndex.Value == 0)
                        {
                            AnalyticsManager.Stage.Init(StageManager.GetInstance().CurrentDisplayPath.Value);
                            AnalyticsManager.Stage.Play();
                        }
                    }
                    // Wave numbers in analytics count from 1, so currentWaveIndex 0 is reported as
                    // wave 1.
                    AnalyticsManager.Wave.Init(StageManager.GetInstance().CurrentDisplayPath.Value, GemBoard.GetInstance().currentWaveIndex.Value + 1);
                    return result;
                })
                .SelectMany(firstPlayWave =>
                {
                    // If the pack is neither free nor bought, the purchase flow runs first.
                    // firstPlayWave is passed through unchanged on both paths, so the purchase
                    // step does not affect how the wave starts.
                    return StageManager.GetInstance().IsPackProgressFreeOrPurchased()
                        .SelectMany(allow =>
                        {
                            if (allow)
                            {
                                return Observable.Return(firstPlayWave);
                            }
                            return PurchaseCurrentPack().Select(_ => firstPlayWave);
                        });
                })
                .SelectMany(firstPlayWave =>
                {
                    // Story triggers, background, music, character display and the objective
                    // dialog apply only to a first play. A retry just resets the characters'
                    // status.
                    IObservable<Unit> result = Observable.ReturnUnit();
                    if (firstPlayWave)
                    {
                        // When any object carries a wave-begin story trigger, the scene mask goes
                        // up, music stops and the characters are hidden, with one frame before and
                        // after, before the story triggers run in sequence. Without one, the story
                        // triggers run directly.
                        if (this.HasComponentInGameWorld<TriggerOnWaveBeginForStory>())
                        {
                            result = result
                                .DelayFrame(1)
                                .Do(__ =>
                                {
                                    SetStoryReadyStatus(true);
                                    StopBGM();
                                    HideCharacters();
                                    // After a story, characters are shown with SetCharacter(true)
                                    // rather than the next-character animation, even when coming
                                    // from a won wave.
                                    playNextCharacterAnim = false;
                                })
                                .DelayFrame(1)
                                .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtWaveBeginForStory, Unit>(GameObjectType.STORY, "Trigger"));
                        }
                        else
                        {
                            result = result
                                .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtWaveBeginForStory, Unit>(GameObjectType.STORY, "Trigger"));
                        }
                        // After the story, the wave background is applied, the mask is removed and
                        // music restarts. The step then waits for every character animation in the
                        // list before continuing.
                        result = result
                            .DelayFrame(1)
                            .SelectMany(_ =>
                            {
                                AcBackground.Set(GemBoard.GetInstance().currentWave.background, 0).Subscribe();
                                SetStoryReadyStatus(false);
                                PlayBGM();
                                // Only the controllers that exist are added to the list, so a side
                                // without a CharacterController is skipped, not treated as an
                                // error.
                                if (playNextCharacterAnim == true)
                                {
                                    playNextCharacterAnim = false;
                                    List<IObservable<Unit>> animationObjects = new List<IObservable<Unit>>();
                                    if (GameWorld.GetInstance().Player.GetComponent<CharacterController>() != null)
                                    {
                                        animationObjects.Add(GameWorld.GetInstance().Player.GetComponent<CharacterController>().PlayNextCharacter());
                                    }
                                    if (GameWorld.GetInstance().Enemy.GetComponent<CharacterController>() != null)
                                    {
                                        animationObjects.Add(GameWorld.GetInstance().Enemy.GetComponent<CharacterController>().PlayNextCharacter());
                                    }
                                    return Observable.WhenAll(animationObjects);
                                }
                                else
                                {
                                    List<IObservable<Unit>> animationObjects = new List<IObservable<Unit>>();
                                    if (GameWorld.GetInstance().Player.GetComponent<CharacterController>() != null)
                                    {
                                        animationObjects.Add(GameWorld.GetInstance().Player.GetComponent<CharacterController>().SetCharacter(true));
                                    }
                                    if (GameWorld.GetInstance().Enemy.GetComponent<CharacterController>() != null)
                                    {
                                        animationObjects.Add(GameWorld.GetInstance().Enemy.GetComponent<CharacterController>().SetCharacter(true));
                                    }
                                    return Observable.WhenAll(animationObjects);
                                }
                            });
                        // The objective dialog appears only when entering the first wave of a
                        // stage, one frame after the characters are ready.
                        if (GemBoard.GetInstance().currentWaveIndex.Value == 0)
                        {
                            result = result.DelayFrame(1).SelectMany(_ => ShowObjectiveDialog());
                        }
                    }
                    else
                    {
                        // Retry path. Each present character controller has its status reset
                        // instead of replaying the story and entry animations.
                        if (GameWorld.GetInstance().Player.GetComponent<CharacterController>() != null)
                        {
                            GameWorld.GetInstance().Player.GetComponent<CharacterController>().ResetStatus();
                        }
                        if (GameWorld.GetInstance().Enemy.GetComponent<CharacterController>() != null)
                        {
                            GameWorld.GetInstance().Enemy.GetComponent<CharacterController>().ResetStatus();
                        }
                    }
                    // Next in the chain: the round counter is reset, the board fills using its
                    // initial fill setup, the wave-begin triggers run, the board switches to
                    // normal fill and fills again, and then the turn loop starts.
                    return result;
                })
                .SelectMany(_ => SetupUILayuout())
                .SelectMany(_ => GemBoard.GetInstance().SetupInitFill())
                .SelectMany(_ => GemBoard.GetInstance().FillGems())
                .SelectMany(_ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtWaveBegin, Unit>(GameObjectType.ALL, "Trigger"))
                .SelectMany(_ => GemBoard.GetInstance().SetupNormalFill())
                .SelectMany(_ => GemBoard.GetInstance().FillGems())
                .SelectMany(_ => SetupUIConditions())
                .SelectMany(_ => RunWaveLoop());

            // The first status from any of the three sources decides the wave. The wave pipeline,
            // the dev menu (win and lose are excluded here, so they only come from the board) and
            // the board's Finish (true maps to win, false to lose) are merged. First() then
            // unsubscribes from the rest.
            return Observable.Merge(new IObservable<GameStatus>[]
                {
                    waveFinishEvent,
                    DevGameplayMenu.GetInstance().ReceiveGameStatus()
                        .Where(receivedStatus => receivedStatus != GameStatus.GS_WIN && receivedStatus != GameStatus.GS_LOSE),
                    GemBoard.GetInstance().Finish()
                        .Select(isWin => isWin ? GameStatus.GS_WIN : GameStatus.GS_LOSE)
                })
                .First()
                .Do(_ => AnalyticsManager.Wave.StopTimer())
                .SelectMany(status =>
                {
                    // Every case returns the next piece of work. Win and lose go to their
                    // handlers, and the other cases reload or re-initialise a wave and call
                    // RunWave again.
                    IObservable<Unit> resultCmd = null;
                    switch(status)
                    {
                        case GameStatus.GS_WIN:
                            resultCmd = DoWaveFinishWhenWin();
                            break;
                        case GameStatus.GS_LOSE:
                            resultCmd = DoWaveFinishWhenLose();
                            break;
                        // Handled like a retry chosen from the defeat dialog: the same wave runs
                        // again, keeping the lose count.
                        case GameStatus.GS_RETRY:
                            resultCmd = DoWaveRetry();
                            break;
                        // Reloads the current stage, which LoadStage is given as an empty path,
                        // then re-initialises the same wave. isRetryWave is set before the reload
                        // so that the new RunWave skips the story and the objective dialog.
                        case GameStatus.GS_RELOAD:
                            resultCmd = Observable.ReturnUnit()
                                .Do(_ => isRetryWave = true)
                                .SelectMany(_ => StageManager.GetInstance().LoadStage(string.Empty))
                                .SelectMany(_ => GemBoard.GetInstance().InitWaveAgain())
                                .SelectMany(_ => RunWave());
                            break;
                        // The dev menu gives a 1-based wave number, so GoParamWave 3 becomes
                        // InitWave(2).
                        case GameStatus.GS_GO_STAGE:
                            resultCmd = StageManager.GetInstance().LoadStage(DevGameplayMenu.GetInstance().GoParamPath)
                                .SelectMany(__ => GemBoard.GetInstance().InitWave(DevGameplayMenu.GetInstance().GoParamWave - 1))
                                .SelectMany(__ => RunWave());
                            break;
                        // Skips straight to the next wave without the win or finish triggers.
                        case GameStatus.GS_GO_NEXT_WAVE:
                            resultCmd = GemBoard.GetInstance().InitNextWave()
                                .SelectMany(_ => RunWave());
                            break;
                        // In direct mode, exit goes to the achievement screen for the current
                        // story pack. Otherwise it goes through the board's ordinary Exit.
                        case GameStatus.GS_EXIT:
                            if(StageManager.GetInstance().IsDirectMode())
                            {
                                resultCmd = GemBoard.GetInstance().ExitToAchievement(StageManager.GetInstance().GetStoryPack().m_PackKey);
                            }
                            else
                            {
                                resultCmd = GemBoard.GetInstance().Exit();
                            }
                            break;
                        // Any other status restarts the current stage from its first wave.
                        default:
                            resultCmd = StageManager.GetInstance().LoadStage(string.Empty)
                                .SelectMany(__ => GemBoard.GetInstance().InitFirstWave())
                                .SelectMany(__ => RunWave());
                            break;
                    }
                    return resultCmd;
                })
                .TakeUntilDestroy(this.gameObject)
                .AsUnitObservable();
        }

        /// <summary>
        /// Repeats one full round until the board finishes or this GameObject is destroyed. A round
        /// is the player phase (begin, turn, finish), three neutral phases numbered 1 to 3 (each
        /// refilling until a fill changes nothing), then the enemy phase (begin, turn). There is a
        /// frame delay between phases.
        /// </summary>
        protected IObservable<GameStatus> RunWaveLoop()
        {
            // Each completed round is mapped to GS_NONE, which the First filter skips. This stream
            // therefore keeps the rounds going, and the wave's outcome is picked up by the Finish
            // source merged in RunWave.
            return Observable.Merge(
                Observable.ReturnUnit()
                .SelectMany(_ => GemBoard.GetInstance().SetupNormalFill())
                .Do(_ => 
                {
                    // The first increment of a wave, from 0 to 1, also starts the wave timer in
                    // analytics. Every round adds one turn to the analytics count.
                    currentRound.Value += 1;
                    if (currentRound.Value == 1)
                    {
                        AnalyticsManager.Wave.Play();
                    }
                    AnalyticsManager.Wave.AddTurn();
                })
                .Do(_ => SoundManager.GetInstance().Play("game/global/state/TurnPlayer"))
                .SelectMany(_ => TriggerStatusToAllAndFillGems<IGameStatusAtPlayerPhaseBegin>())
                .DelayFrame(1)
                .SelectMany(_ => DoPlayerTurn())
                .DelayFrame(1)
                .SelectMany(_ => TriggerStatusToAllAndFillGems<IGameStatusAtPlayerPhaseFinish>())
                .DelayFrame(1)

                .SelectMany(_ => TriggerStatusToAllAndFillGems<IGameStatusAtNeurtalPhase>(new object[]{1}, true))
                .DelayFrame(1)
                .SelectMany(_ => TriggerStatusToAllAndFillGems<IGameStatusAtNeurtalPhase>(new object[]{2}, true))
                .DelayFrame(1)
                .SelectMany(_ => TriggerStatusToAllAndFillGems<IGameStatusAtNeurtalPhase>(new object[]{3}, true))

                .DelayFrame(1)
                .Do(_ => SoundManager.GetInstance().Play("game/global/state/TurnEnemy"))
                .SelectMany(_ => TriggerStatusToAllAndFillGems<IGameStatusAtEnemyPhaseBegin>())
                .DelayFrame(1)
                .SelectMany(_ => DoEnemyTurn())
                .DelayFrame(1)
                .TakeUntil(GemBoard.GetInstance().Finish())
                .RepeatUntilDestroy(this.gameObject)
                .Select(_ => GameStatus.GS_NONE),
                new IObservable<GameStatus>[] { }
            ).First(status => status != GameStatus.GS_NONE);
        }
        
        /// <summary>
        /// Asks the player to buy the current story pack. It recurses until the purchase succeeds
        /// or the player declines; declining leads to PurchaseExit. While offline, a true dialog
        /// result waits one frame and re-enters this method, so reachability is checked again each
        /// time.
        /// </summary>
        protected IObservable<Unit> PurchaseCurrentPack()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return GameWorld.Find("DialogUI/ConfirmCancelDialog").GetComponent<ConfirmCancelDialog>()
                    .Open(LocaleTable.GetInstance().LanguageForced("IAP_INGAME_OFFLINE_TITLE"),
                        LocaleTable.GetInstance().LanguageForced("IAP_INGAME_OFFLINE_MESSAGE"),
                        "IAP_CONTINUE_NOT_YET","IAP_CONTINUE_OFFLINE_RETRY_BUTTON")
                    .SelectMany(buy =>
                    {
                        if (buy == true)
                        {
                            return Observable.ReturnUnit()
                                .DelayFrame(1)
                                .SelectMany(_ => PurchaseCurrentPack());
                        }
                        return PurchaseExit();
                    });
            }
            // Online path. The localized price of the pack's product code is inserted into the
            // localized message format before the confirm dialog opens.
            return Observable.ReturnUnit()
                .SelectMany(_ =>
                {
                    string title = LocaleTable.GetInstance().LanguageForced("IAP_INGAME_TITLE");
                    string messageFormat = LocaleTable.GetInstance().LanguageForced("IAP_INGAME_MESSAGE");
                    string price = Purchaser.Instance.GetProductLocalizedPriceWithID(StageManager.GetInstance().GetStoryPack().m_PayDetails.m_IAPCode);
                    string message = string.Format(messageFormat, price);
                    return GameWorld.Find("DialogUI/ConfirmCancelDialog").GetComponent<ConfirmCancelDialog>().Open(title, message, "IAP_CONTINUE_NOT_YET","id_fe_yes");
                })
                .SelectMany(buy =>
                {
                    if (buy == true)
                    {
                        return Purchaser.Instance.RxBuyNonConsumable(StageManager.GetInstance().GetStoryPack().m_PayDetails.m_IAPCode)
                            .SelectMany(result =>
                            {
                                // A failed or cancelled store purchase opens the dialog again
                                // instead of continuing the wave. A success emits once, and
                                // RunWave goes on with the wave.
                                if (result.success == false)
                                {
                                    return PurchaseCurrentPack();
                                }                                    
                                
                                return Observable.ReturnUnit();
                            });
                    }
                    return PurchaseExit();
                }).AsUnitObservable();
        }

        /// <summary>
        /// Shows the alert about leaving without the pack and exits the board once the dialog is
        /// dismissed.
        /// </summary>
        protected IObservable<Unit> PurchaseExit()
        {
            return GameWorld.Find("DialogUI/ConfirmDialog").GetComponent<ConfirmDialog>().Open(string.Empty, "IAP_INGAME_EXIT_ALERT")
                .SelectMany(_ => GemBoard.GetInstance().Exit());
        }

        /// <summary>
        /// Installs long-lived subscriptions. ReactiveProperty sends its current value to each new
        /// subscriber, so the labels update at once and then on every change. The setting button
        /// opens the setting dialog on every click.
        /// </summary>
        protected IObservable<Unit> InitUI()
        {
            GemBoard.GetInstance().currentWaveIndex.Subscribe(_ => 
                {
                    GameObject go = GameObject.Find("WaveMessage");
                    if (go != null)
                    {
                        // Shown 1-based: index 0 is displayed as wave 1.
                        go.GetComponent<LocaleText>().SetParameter(0, GemBoard.GetInstance().currentWaveIndex.Value + 1);
                    }
                });
            
            currentRound.Subscribe(_ =>
                {
                    // The round shown is never below 1. A value of 0 (just reset) or 1 both
                    // display 1, and from 2 on the real value is shown.
                    int round = 1;
                    if (currentRound.Value >= 2)
                    {
                        round = currentRound.Value;
                    }
                    GameObject go = GameObject.Find("RoundMessage");
                    if (go != null)
                    {
                        go.GetComponent<LocaleText>().SetParameter(0, round);
                    }
                });

            moveCountDown.Subscribe(_ =>
                {
                    // The slider is only handled while a gem is selected. It uses a 5-second
                    // scale, the same value MoveGemCountDownUI starts from.
                    if (selectedGem != null)
                    {
                        float currentCount = moveCountDown.Value;
                        if (countDownSlider == null)
                        {
                            countDownSlider = Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + "UI/CountDownSlider"));
                            countDownSlider.SetActive(false);
                        }
                        // The slider is attached to the gem being dragged the first time the count
                        // is at 5 or below while the slider is hidden. Its width is set to one
                        // gem's width, and its height is kept.
                        if (currentCount <= 5.0f && (!countDownSlider.activeSelf))
                        {
                            countDownSlider.transform.SetParent(selectedGem.transform, false);
                            countDownSlider.SetActive(true);
                            Vector2 oriDelta = countDownSlider.GetComponent<RectTransform>().sizeDelta;
                            countDownSlider.GetComponent<RectTransform>().sizeDelta = new Vector2(GemBoard.GetInstance().GetGemSize().x, oriDelta.y);
                        }
                        // The drag code writes exactly 0 when a drag ends, and that hides the
                        // slider.
                        if (currentCount == 0.0f)
                        {
                            countDownSlider.SetActive(false);
                        }
                        // The fill ratio is count / 5, so 2.5 seconds left shows a half-full
                        // slider.
                        countDownSlider.GetComponent<Slider>().value = currentCount / 5.0f;
                    }
                });

            GameObject.Find("SettingButton").GetComponent<Button>()
                .OnClickAsObservable()
                .SelectMany(_ => ShowSettingDialog())
                    .Subscribe();
            return Observable.ReturnUnit();
        }

        /// <summary>
        /// The scene mask stays up while story content plays.
        /// </summary>
        protected void SetStoryReadyStatus(bool visible)
        {
            GameWorld.Find("UI/SceneMask").SetActive(visible);
        }

        /// <summary>
        /// Checks every object returned for GameObjectType.ALL and stops at the first object that
        /// has a T component.
        /// </summary>
        protected bool HasComponentInGameWorld<T>()
        {
            List<GameObject> objects = GameRxUtil.GetGameObjects(GameObjectType.ALL);
            foreach (var o in objects)
            {
                if (o.GetComponent<T>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        protected void PlayBGM()
        {
            SoundManager.GetInstance().PlayMusicWithCurrentStage();
        }

        protected void StopBGM()
        {
            SoundManager.GetInstance().StopMusic(string.Empty);
            SoundManager.GetInstance().StopVO(string.Empty);
        }

        /// <summary>
        /// Whether gems can be touched is encoded by whether GemRoot has a Canvas component:
        /// disabling touch adds one, enabling touch removes it. Each branch checks first, so
        /// repeated calls do not add or remove twice. DestroyImmediate removes the Canvas before
        /// the method returns.
        /// </summary>
        public void SetTouchGemEnabled(bool enabled)
        {
            Canvas gemCanvas = GameWorld.GetInstance().GemRoot.GetComponent<Canvas>();
            if (enabled)
            {
                if (gemCanvas != null)
                {
                    Object.DestroyImmediate(gemCanvas);
                }
            }
            else
            {
                if (gemCanvas == null)
                {
                    GameWorld.GetInstance().GemRoot.AddComponent<Canvas>();
                }
            }
        }

        /// <summary>
        /// Resets the round counter at wave start, so the first RunWaveLoop increment gives round
        /// 1.
        /// </summary>
        protected IObservable<Unit> SetupUILayuout()
        {
            return Observable.ReturnUnit()
                .Do(_ => currentRound.Value = 0);
        }

        /// <summary>
        /// Emits one unit at once. RunWave waits on it just before the turn loop.
        /// </summary>
        protected IObservable<Unit> SetupUIConditions()
        {
            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Hides the ability indicator, the player's ability and both characters before a story
        /// plays. This assumes the Player and Enemy objects have the components used here.
        /// </summary>
        protected void HideCharacters()
        {
            GamePlayer.GetInstance().HideAbilityIndicator().Subscribe();
            GameWorld.GetInstance().Player.GetComponent<GamePlayer>().HideAbility();
            GameWorld.GetInstance().Player.GetComponent<CharacterController>().Hide();
            GameWorld.GetInstance().Enemy.GetComponent<CharacterController>().Hide();
        }

        /// <summary>
        /// Shared end-of-wave step for both the win path and the skip path. Wave-finish story
        /// triggers run (with mask, music stop and hidden characters when a finish story trigger
        /// exists). Then, if the save has a pending tutorial hint, the flag is cleared, saved, and
        /// the completion message is shown once.
        /// </summary>
        protected IObservable<Unit> DoFinishWave()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ =>
                {
                    IObservable<Unit> result = Observable.ReturnUnit();
                    if (this.HasComponentInGameWorld<TriggerOnWaveFinishForStory>())
                    {
                        result = result
                            .Do(__ =>
                            {
                                SetStoryReadyStatus(true);
                                StopBGM();
                                HideCharacters();
                            })
                            .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtWaveFinishForStory, Unit>(GameObjectType.STORY, "Trigger"));
                    }
                    else
                    {
                        result = result
                            .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtWaveFinishForStory, Unit>(GameObjectType.STORY, "Trigger"));
                    }
                    return result;
                })
                .SelectMany(_ =>
                {
                    if (Main.ActiveSave != null && Main.ActiveSave.HasPassTutorialHint == true)
                    {
                        Main.ActiveSave.HasPassTutorialHint = false;
                        // The save is started and not waited on; the dialog opens while it runs.
                        SaveManager.SaveToPlayerPrefs(Main.ActiveSave).Subscribe();
                        return GameWorld.Find("DialogUI/ConfirmDialog").GetComponent<ConfirmDialog>().Open(string.Empty, "TUTORIAL_COMPLETE_MESSAGE");
                    }
                    return Observable.ReturnUnit();
                });
        }

        /// <summary>
        /// Clears the pack in StageManager. If that reports true, the front end's completed flag is
        /// set. Both outcomes exit the board.
        /// </summary>
        protected IObservable<Unit> DoClearPack()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => 
                {
                    bool showStatus = StageManager.GetInstance().ClearPack();
                    if (showStatus == true)
                    {
                        FrontEnd.DWU.FE_Model.m_Completed = true;
                    }
                    return GemBoard.GetInstance().Exit();
                });
        }

        /// <summary>
        /// Win handler. Win triggers run, then one frame passes, then wave-finish triggers run,
        /// then 0.3 seconds pass. On the last wave the stage is cleared and the victory dialog is
        /// shown. After DoFinishWave the chain moves to the next wave, the next stage, or pack
        /// completion.
        /// </summary>
        protected IObservable<Unit> DoWaveFinishWhenWin()
        {
            AnalyticsManager.Wave.Win();
            return Observable.ReturnUnit()
                .SelectMany(_ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtWin, Unit>(GameObjectType.ALL, "Trigger").DelayFrame(1))
                .SelectMany(_ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtWaveFinish, Unit>(GameObjectType.ALL, "Trigger")).Delay(TimeSpan.FromSeconds(0.3f))
                .SelectMany(_ =>
                {
                    SoundManager.GetInstance().Play("game/global/state/WaveVictory");
                    // Last wave test: a stage with 3 waves is finished when currentWaveIndex is 2,
                    // since 3 == 2 + 1.
                    if (StageManager.GetInstance().Config.gemboard.waves.Count == GemBoard.GetInstance().currentWaveIndex.Value + 1)
                    {
                        StageManager.GetInstance().ClearStage();
                        bool isRandom = false;
                        // The win voice line is played in random mode only when the voice type
                        // currently playing is one of the two listed.
                        if (SoundManager.GetInstance().playingCurrentVOType == "SomethingRight" || SoundManager.GetInstance().playingCurrentVOType == "Random")
                        {
                            isRandom = true;
                        }
                        SoundManager.GetInstance().PlayCurrentInGameVO("Win", isRandom);
                        return ShowVictoryDialog();
                    }
                    return Observable.ReturnUnit();
                })
                .SelectMany(_ => DoFinishWave())
                .SelectMany(_ => 
                {
                    // Dev option: the same wave is re-initialised and treated as having a next
                    // wave. Otherwise InitNextWave reports whether another wave exists.
                    if (DevGameplayMenu.GetInstance().IsKeepWave())
                    {
                        return GemBoard.GetInstance().InitWaveAgain().Select(__ => true);
                    }
                    return GemBoard.GetInstance().InitNextWave();
                })
                .SelectMany(hasNext =>
                {
                    if (hasNext == true)
                    {
                        // The next wave starts with the next-character animation.
                        playNextCharacterAnim = true;
                        return RunWave();
                    }
                    else
                    {
                        AnalyticsManager.Stage.Win();
                        if (StageManager.GetInstance().IsDirectMode())
                        {
                            return GemBoard.GetInstance().ExitToAchievement(StageManager.GetInstance().GetStoryPack().m_PackKey);
                        }

                        // The path is read before LoadNextStage, so the development-mode branch
                        // can reload the stage that was just finished.
                        string currentPath = StageManager.GetInstance().CurrentPath.Value;
                        return StageManager.GetInstance().LoadNextStage()
                            .SelectMany(config =>
                            {
                                // A null config means no next stage. Development mode replays the
                                // finished stage from its first wave, and any other mode completes
                                // the pack.
                                if (config == null)
                                {
                                    if (StageManager.GetInstance().IsDevelopmentMode() == true)
                                    {
                                        return StageManager.GetInstance().LoadStage(currentPath)
                                            .SelectMany(__ => GemBoard.GetInstance().InitFirstWave())
                                            .SelectMany(__ => RunWave());
                                    }
                                    else
                                    {
                                        return DoClearPack();
                                    }
                                }
                                return GemBoard.GetInstance().InitFirstWave()
                                    .SelectMany(__ => RunWave());
                            });
                    }
                });
        }

        /// <summary>
        /// Lose handler. loseCount goes up when the method is called, not when it is subscribed.
        /// Lose triggers receive the new count, and after 0.3 seconds the lose voice and sound play
        /// and the defeat dialog decides what follows.
        /// </summary>
        protected IObservable<Unit> DoWaveFinishWhenLose()
        {
            loseCount++;
            return Observable.ReturnUnit()
                .SelectMany(_ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtLose, Unit>(GameObjectType.ALL, "Trigger", new object[] { loseCount })).Delay(TimeSpan.FromSeconds(0.3f))
                .Do(_ => SoundManager.GetInstance().PlayCurrentInGameVO("Lose", false))
                .SelectMany(_ => 
                {
                    AnalyticsManager.Wave.Lose();
                    SoundManager.GetInstance().Play("game/global/state/WaveFail");
                    string message = "LEVEL_FAILURE_MESSAGE";
                    // A wave's own lose message, when set, replaces the default failure text.
                    if (string.IsNullOrEmpty(GemBoard.GetInstance().currentWave.loseMessage) == false)
                    {
                        message = GemBoard.GetInstance().currentWave.loseMessage;
                    }
                    bool isSkip = false;
                    // Skipping is offered from the third loss on (loseCount 3 or more) and never
                    // in direct mode.
                    if (StageManager.GetInstance().IsDirectMode() == false && loseCount >= 3)
                    {
                        isSkip = true;
                    }
                    return Observable.Return(isSkip)
                        .SelectMany(skip => ShowDefeatedDialog("LEVEL_FAILURE_TITLE", message, skip))
                        .SelectMany(button =>
                        {
                            // Dialog button codes: 2 retries the wave, 3 skips to the next wave or
                            // stage, and anything else leaves the board (to achievements in direct
                            // mode).
                            if(button == 2)
                            {
                                return DoWaveRetry();
                            }
                            else if (button == 3)
                            {
                                return DoNextWaveOrStage();
                            }
                            else if (StageManager.GetInstance().IsDirectMode())
                            {
                                return GemBoard.GetInstance().ExitToAchievement(StageManager.GetInstance().GetStoryPack().m_PackKey);
                            }
                            return GemBoard.GetInstance().Exit();
                        })
                        .AsUnitObservable();
                });
        }

        /// <summary>
        /// Records the retry and sets isRetryWave before re-initialising the same wave, so RunWave
        /// skips story and objective and keeps loseCount. Both statements run when the method is
        /// called.
        /// </summary>
        protected IObservable<Unit> DoWaveRetry()
        {
            AnalyticsManager.Wave.Retry();
            isRetryWave = true;
            return GemBoard.GetInstance().InitWaveAgain()
                .SelectMany(_ => RunWave());
        }

        /// <summary>
        /// Skip path after repeated losses. It works like the win path but without win triggers or
        /// the victory dialog. On the last wave it calls TryClearTutorial(true). With no next stage
        /// it always completes the pack, with no development-mode replay or direct-mode exit.
        /// </summary>
        protected IObservable<Unit> DoNextWaveOrStage()
        {
            return Observable.ReturnUnit()
                .Do(_ =>
                {
                    if (StageManager.GetInstance().Config.gemboard.waves.Count == GemBoard.GetInstance().currentWaveIndex.Value + 1)
                    {
                        StageManager.GetInstance().TryClearTutorial(true);
                    }
                })
                .SelectMany(_ => DoFinishWave())
                .SelectMany(_ =>
                {
                    if (DevGameplayMenu.GetInstance().IsKeepWave())
                    {
                        return GemBoard.GetInstance().InitWaveAgain().Select(__ => true);
                    }
                    return GemBoard.GetInstance().InitNextWave();
                })
                .SelectMany(hasNext =>
                {
                    if (hasNext == true)
                    {
                        playNextCharacterAnim = true;
                        return RunWave();
                    }
                    else
                    {
                        string currentPath = StageManager.GetInstance().CurrentPath.Value;
                        return StageManager.GetInstance().LoadNextStage()
                            .SelectMany(config =>
                            {
                                if (config != null)
                                {
                                    return GemBoard.GetInstance().InitFirstWave()
                                        .SelectMany(__ => RunWave());
                                }
                                return DoClearPack();
                            });
                    }
                });
        }

        /// <summary>
        /// Runs the T phase triggers with the given parameters, refills the board, then runs the
        /// board-check triggers. With triggerFillFinish the refill repeats through
        /// FillAndTriggerFillFinish. Without it, a single FillGems call is made.
        /// </summary>
        protected IObservable<Unit> TriggerStatusToAllAndFillGems<T>(object[] parameters = null, bool triggerFillFinish = false)
        {
            return Observable.ReturnUnit()
                .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<T, Unit>(GameObjectType.ALL, "Trigger", parameters))
                .SelectMany(__ =>
                {
                    if (triggerFillFinish == true)
                    {
                        return FillAndTriggerFillFinish();
                    }
                    return GemBoard.GetInstance().FillGems().AsUnitObservable();
                })
                .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtCheckGemBoard, Unit>(GameObjectType.ALL, "Trigger"))
                .AsUnitObservable();
        }

        /// <summary>
        /// Fills, waits a frame, runs the fill-finish triggers, waits a frame, and starts again
        /// while the last FillGems reported a fill. It stops after the first pass in which the fill
        /// changed nothing.
        /// </summary>
        protected IObservable<Unit> FillAndTriggerFillFinish()
        {
            return GemBoard.GetInstance().FillGems()
                .DelayFrame(1)
                .SelectMany(hasFill => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtFillFinish, Unit>(GameObjectType.ALL, "Trigger")
                    .Select(_ => hasFill))
                .DelayFrame(1)
                .SelectMany(hasFill =>
                {
                    if (hasFill == true)
                    {
                        return FillAndTriggerFillFinish();
                    }
                    return Observable.ReturnUnit();
                });
        }

        /// <summary>
        /// Slides the ClearMessage text in from x = -700 while it fades to fully visible over 0.3
        /// seconds, holds it for 1 second, then slides it to x = +700 while it fades out over 0.3
        /// seconds.
        /// </summary>
        protected IObservable<Unit> PlayClearMessage()
        {
            float moveInOutTime = 0.3f;
            float offsetX = 700;
            TMProText text = GameObject.Find("ClearMessage").GetComponent<TMProText>();
            return Observable.ReturnUnit()
                .Do(_ =>
                {
                    text.GetComponent<CanvasGroup>().alpha = 0.0f;
                    text.gameObject.transform.localPosition = new Vector3(-offsetX, 0.0f, 0.0f);
                })
                .SelectMany(_ => Observable.WhenAll(text.GetComponent<UITween>().DoMove(moveInOutTime, 0.0f, 0.0f, iTween.EaseType.easeInQuad), text.GetComponent<UITween>().DoFade(moveInOutTime, 1.0f, iTween.EaseType.easeInQuad)))
                .Delay(TimeSpan.FromSeconds(1))
                .SelectMany(_ => Observable.WhenAll(text.GetComponent<UITween>().DoMove(moveInOutTime, offsetX, 0.0f, iTween.EaseType.easeInQuad), text.GetComponent<UITween>().DoFade(moveInOutTime, 0.0f, iTween.EaseType.easeInQuad)));
        }

        /// <summary>
        /// Gem touch is turned off for as long as the victory dialog is open. The message key is
        /// the stage's "&lt;name&gt;_VICTORY" key if the locale table has it, then the wave's
        /// victoryMessage, then the default.
        /// </summary>
        protected IObservable<Unit> ShowVictoryDialog()
        {
            VictoryDialog dialog = GameWorld.Find("DialogUI/VictoryDialog").GetComponent<VictoryDialog>();
            return Observable.ReturnUnit()
                .Do(_ => SetTouchGemEnabled(false))
                .SelectMany(_ =>
                {
                    string message = "WAVE_VICTORY_MESSAGE";
                    string victoryKey = StageManager.GetInstance().Config.name + "_VICTORY";
                    if(LocaleTable.GetInstance().HasString(victoryKey))
                    {
                        message = victoryKey;
                    }else if(string.IsNullOrEmpty(GemBoard.GetInstance().currentWave.victoryMessage) == false)
                    {
                        message = GemBoard.GetInstance().currentWave.victoryMessage;
                    }

                    CharacterController playerController = GamePlayer.GetInstance().GetComponent<CharacterController>();
                    string path = playerController.GetMainCharacterPath();
                    string objectiveImageKey = "OBJECTIVE_" + StageManager.GetInstance().Config.name + "_IMAGE";
                    // The image is the localized objective image path if the stage defines one,
                    // otherwise the player's main character path.
                    if(LocaleTable.GetInstance().HasString(objectiveImageKey))
                    {
                        objectiveImageKey = LocaleTable.GetInstance().LanguageForced(objectiveImageKey);
                    }
                    else
                    {
                        objectiveImageKey = path;
                    }
                    return dialog.Open("WAVE_VICTORY_TITLE", message, objectiveImageKey);
                })
                .Do(_ => SetTouchGemEnabled(true));
        }

        /// <summary>
        /// Opens the stage objective dialog with touch disabled. The image and the title and
        /// message keys are derived from the stage name. An empty pack name or stage name falls
        /// back to the default keys. The image lookup, dialog lookup and SetImage run when the
        /// method is called; the sound and the dialog run on subscription.
        /// </summary>
        protected IObservable<Unit> ShowObjectiveDialog()
        {
            ObjectiveDialog dialog = GameWorld.Find("DialogUI/ObjectiveDialog").GetComponent<ObjectiveDialog>();
            string storyInfo = StageManager.GetInstance().Config.name;
            string packname = StageManager.GetInstance().GetCurrentPackLocName();
            if(string.IsNullOrEmpty(packname))
            {
                packname = "STORY_PACK_DEFAULT_TITLE";
            }
            string title = "OBJECTIVE_DEFAULT_TITLE";
            string message = "OBJECTIVE_DEFAULT_MESSAGE";

            // The image key is built from the stage name even when it is empty. In that case the
            // lookup is for "OBJECTIVE__IMAGE", and the dialog gets no image when that key is
            // missing.
            string objectiveImageKey = "OBJECTIVE_" + storyInfo + "_IMAGE";
            if(LocaleTable.GetInstance().HasString(objectiveImageKey))
            {
                string path = LocaleTable.GetInstance().LanguageForced(objectiveImageKey);
                Sprite image = ObjectiveDialog.GetObjectiveImage(path);
                dialog.SetImage(image);
            }
            else
            {
                dialog.SetImage(null);
            }
            
            if(string.IsNullOrEmpty(storyInfo) == false)
            {
                title = "OBJECTIVE_" + storyInfo + "_TITLE";
                message = "OBJECTIVE_" + storyInfo + "_MESSAGE";
            }

            return Observable.ReturnUnit()
                .Do(_ => SoundManager.GetInstance().Play("game/global/state/LevelStart"))
                .Do(_ => SetTouchGemEnabled(false))
                .SelectMany(_ => dialog.Open(packname, title, message))
                .Do(_ => SetTouchGemEnabled(true));
        }

        /// <summary>
        /// Fills the setting dialog with the same pack name, objective title, message and image
        /// keys as the objective dialog, without the level-start sound. Gem touch is disabled while
        /// it is open.
        /// </summary>
        protected IObservable<Unit> ShowSettingDialog()
        {
            SettingDialog dialog = GameWorld.Find("DialogUI/SettingDialog").GetComponent<SettingDialog>();
            string storyInfo = StageManager.GetInstance().Config.name;
            string packname = StageManager.GetInstance().GetCurrentPackLocName();
            if(string.IsNullOrEmpty(packname))
            {
                packname = "STORY_PACK_DEFAULT_TITLE";
            }
            string title = "OBJECTIVE_DEFAULT_TITLE";
            string message = "OBJECTIVE_DEFAULT_MESSAGE";

            string objectiveImageKey = "OBJECTIVE_" + storyInfo + "_IMAGE";
            if(LocaleTable.GetInstance().HasString(objectiveImageKey))
            {
                string path = LocaleTable.GetInstance().LanguageForced(objectiveImageKey);
                Sprite image = ObjectiveDialog.GetObjectiveImage(path);
                dialog.SetImage(image);
            }
            else
            {
                dialog.SetImage(null);
            }
            
            if(string.IsNullOrEmpty(storyInfo) == false)
            {
                title = "OBJECTIVE_" + storyInfo + "_TITLE";
                message = "OBJECTIVE_" + storyInfo + "_MESSAGE";
            }

            return Observable.ReturnUnit()
                .Do(_ => SetTouchGemEnabled(false))
                .SelectMany(_ => dialog.Open(packname, title, message))
                .Do(_ => SetTouchGemEnabled(true));
        }

        /// <summary>
        /// Emits the button code chosen in the defeat dialog, with gem touch disabled while it is
        /// open. DoWaveFinishWhenLose interprets the code.
        /// </summary>
        protected IObservable<int> ShowDefeatedDialog(string titleID, string messageID, bool skip)
        {
            DefeatedDialog dialog = GameWorld.Find("DialogUI/DefeatedDialog").GetComponent<DefeatedDialog>();
            return Observable.ReturnUnit()
                .Do(_ => SetTouchGemEnabled(false))
                .SelectMany(_ => dialog.Open(titleID, messageID, skip))
                .Do(_ => SetTouchGemEnabled(true));
        }

        /// <summary>
        /// One player action. After the full-charge check, moving a gem (1) races clicking the
        /// ability (2), and the first to emit wins. A move resolves matches and refills and ends
        /// the turn. A cast refills and then calls DoPlayerTurn again, so the turn ends only once a
        /// gem has been moved.
        /// </summary>
        private IObservable<Unit> DoPlayerTurn()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => GamePlayer.GetInstance().TriggerFullCharged())
                .SelectMany(_ => 
                {
                    GamePlayer.GetInstance().ShowAbilityIndicator().Subscribe();
                    return Observable.Merge(
                        Observable.ReturnUnit().SelectMany(__ => DoPlayerMoveGem()).Select(__ => 1),
                        GamePlayer.GetInstance().OnAbilityClicked().Select(__ => 2));
                })
                .FirstOrDefault()
                .Do(_ => GamePlayer.GetInstance().HideAbilityIndicator().Subscribe())
                .SelectMany(op =>
                {
                    // Move path. The first match pass uses the player's initial fill setup when
                    // anything matched, then the player's normal fill setup for the match-and-fill
                    // cascade. The board is set back to normal fill for the following phases.
                    if(op == 1)
                    {
                        return Observable.ReturnUnit()
                            .SelectMany(__ => GemBoard.GetInstance().MatchGems(true))
                            .SelectMany(hasMatch =>
                            {
                                if(hasMatch == true)
                                {
                                    return GemBoard.GetInstance().SetupPlayerInitFill()
                                        .SelectMany(___ => GemBoard.GetInstance().FillGems())
                                        .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtCheckGemBoard, Unit>(GameObjectType.ALL, "Trigger"))
                                        .AsUnitObservable();
                                }
                                return Observable.ReturnUnit();
                            })
                            .SelectMany(__ => GemBoard.GetInstance().SetupPlayerNormalFill())
                            .SelectMany(__ => GemBoard.GetInstance().MatchAndFillGemsUntilFinish())
                            .SelectMany(__ => GemBoard.GetInstance().SetupNormalFill());
                    }
                    else
                    {
                        return GamePlayer.GetInstance().Cast()
                            .SelectMany(__ => GemBoard.GetInstance().FillGems())
                            .SelectMany(__ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtCheckGemBoard, Unit>(GameObjectType.ALL, "Trigger"))
                            .SelectMany(__ => DoPlayerTurn());
                    }
                });
        }

        /// <summary>
        /// Entry animation over 5 seconds (0.5 × 10). The board rises into place from y = 50, and
        /// the player and enemy move in from x = -20 and x = 20 with an overshoot. Objects are
        /// hidden at once and shown on the first update, when the start time is taken. For example,
        /// 2.5 seconds in gives t = 0.5.
        /// </summary>
        private IObservable<Unit> DoEnterWaveAnim()
        {
            GameObject gemboard = GameWorld.Find("GameWorld/GemBoardFrame");
            Vector3 gemboardpos = gemboard.transform.position;
            GameObject successconditionobj = GameWorld.Find("UI/WaveSuccessCondition");
            Vector3 successconditionpos = successconditionobj.transform.position;
            GameObject player = GameWorld.Find("GameWorld/Player");
            Vector3 playerpos = player.transform.position;
            GameObject enemy = GameWorld.Find("GameWorld/Enemy");
            Vector3 enemypos = enemy.transform.position;
            gemboard.SetActive(false);
            player.SetActive(false);
            enemy.SetActive(false);
            float duration = 0.5f * 10.0f;
            float start = -1.0f;
            return Observable.EveryUpdate()
                .Select(_ =>
                {
                    if(start < 0)
                    {
                        gemboard.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                        start = Time.time;
                        gemboard.SetActive(true);
                        player.SetActive(true);
                        enemy.SetActive(true);
                    }
                    // t is the fraction of the duration that has passed. TakeWhile ends the
                    // animation once t reaches 1.
                    return (Time.time - start) / duration;
                })
                .TakeWhile(t => t < 1.0f)
                .Do(t =>
                {
                    gemboard.transform.position = new Vector3(gemboardpos.x, ValvaRel.Tweening.EaseInOutCubic(50, gemboardpos.y, t), gemboardpos.z);
                    player.transform.position = new Vector3(ValvaRel.Tweening.EaseOutBack(-20, playerpos.x, t), playerpos.y, playerpos.z);
                    enemy.transform.position = new Vector3(ValvaRel.Tweening.EaseOutBack(20, enemypos.x, t), enemypos.y, enemypos.z);
                })
                .DoOnCompleted(() =>
                {
                    // On completion the objects snap to their recorded positions, removing any
                    // leftover from the last eased frame.
                    gemboard.transform.position = gemboardpos;
                    player.transform.position = playerpos;
                    enemy.transform.position = enemypos;
                })
                .FirstOrDefault(_ => (Time.time - start) >= duration)
                .SelectMany(_ => Observable.ReturnUnit());
        }

        /// <summary>
        /// Raises the touch-on status, then waits for the first mouse-down frame that hits a gem
        /// that is not blocked. That gem becomes selectedGem, is drawn on top of its siblings and
        /// has its tween stopped. The touch-off status is then raised and the drag begins.
        /// </summary>
        private IObservable<Unit> DoPlayerMoveGem()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => GameRxUtil.DoRxComponents<IGameStatusAtPlayerTouchStatus, Unit>(GameObjectType.ALL, "Trigger", new object[] { true }))
                .SelectMany(x => Observable.EveryUpdate()
                    .Where(_ => Input.GetMouseButtonDown(0))
                    .SelectMany(_ => Observable.Return(GemBoard.GetInstance().CatchGemInMousePosition()))
                    .Where(gem => gem != null)
                    .Where(gem => gem.GetComponent<GemBase>().block == false)
                    .First()

                    .Do(gem =>
                    {
                        selectedGem = gem;
                        selectedGem.transform.SetAsLastSibling();
                        selectedGem.GetComponent<UITween>().Stop();
                    })
                )
                .SelectMany(_ => GameRxUtil.DoRxComponents<IGameStatusAtPlayerTouchStatus, Unit>(GameObjectType.ALL, "Trigger", new object[] { false }))
                .SelectMany(_ => DoPlayerMoveGemAfterCatchGem());
        }

        /// <summary>
        /// Races up to three ways for a drag to end: the per-frame follow, mouse release, and (when
        /// the save enables the timer) a 5-second countdown that starts once the gem crosses a grid
        /// cell. The winner's flag is carried through the 0.1-second tween of the gem back into its
        /// cell and the countdown reset. True sends the player back to pick a gem again.
        /// </summary>
        private IObservable<Unit> DoPlayerMoveGemAfterCatchGem()
        {
            List<IObservable<bool>> dragEnds = new List<IObservable<bool>>();
            dragEnds.Add(Observable.ReturnUnit().SelectMany(_ => UpdateGemToMousePosiion()).Select(_ => false));
            dragEnds.Add(MouseUpWithMoveGemCountDownTrigger());
            if(Main.ActiveSave != null && Main.ActiveSave.timerVisibled == true)
            {
                dragEnds.Add(MoveGemCountDownTrigger().SelectMany(_ => MoveGemCountDownUI()).Select(_ => false));
            }
            return Observable.Merge(dragEnds)
                .First()
                .SelectMany(keepTryMoveGem => selectedGem.GetComponent<GemMovement>().MoveBackAsObservable(0.1f).Select(_ => keepTryMoveGem))
                .SelectMany(keepTryMoveGem =>
                {
                    // Writing 0 also hides the countdown slider through the InitUI subscription.
                    moveCountDown.Value = 0;

                    if(keepTryMoveGem == true)
                    {
                        return DoPlayerMoveGem();
                    }
                    return Observable.ReturnUnit();
                });
        }
        
        /// <summary>
        /// Completes once the mouse has crossed into a different grid cell since subscription.
        /// Defer takes the starting board-local mouse position at subscribe time, and each frame
        /// MoveCrossGemGrid compares it with the current position.
        /// </summary>
        protected IObservable<Unit> MoveGemCountDownTrigger()
        {
            return Observable.Defer(() => {

                    Vector2 selectedGemPosInGemBoard = Coordinate.GetLocalPositionAtMousePosition(GameObject.Find("GemBoard"));
                    return Observable.Return(selectedGemPosInGemBoard);
                })
                .SelectMany(local => Observable.EveryUpdate()
                    .Where(_ =>
                    {
                        Vector2 currentLocal = Coordinate.GetLocalPositionAtMousePosition(GameObject.Find("GemBoard"));
                        return GemBoard.GetInstance().MoveCrossGemGrid(local, currentLocal);
                    })
                    .First()
                )
                .AsUnitObservable();
        }

        /// <summary>
        /// Starts the count at 5 and subtracts each frame's deltaTime, so the value can end
        /// slightly below 0. Once it reaches 0 or less, the move-timeout triggers run in sequence.
        /// At 60 fps that takes about 300 frames.
        /// </summary>
        protected IObservable<Unit> MoveGemCountDownUI()
        {
            return Observable.Defer(() => {

                    moveCountDown.Value = 5.0f;
                    return Observable.Return(moveCountDown.Value);
                })
                .SelectMany(t => Observable.EveryUpdate()
                    .Where(_ => 
                    {
                        moveCountDown.Value -= Time.deltaTime;
                        return moveCountDown.Value <= 0;
                    })
                    .First()
                    .SelectMany(_ => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtMoveGemTimeout, Unit>(GameObjectType.ALL, "Trigger"))
                );
        }

        /// <summary>
        /// Moves the held gem every frame through SwitchGemFromSelectedToMouseByXYFollow and
        /// completes on the first frame that step returns false.
        /// </summary>
        protected IObservable<Unit> UpdateGemToMousePosiion()
        {
            return Observable.EveryUpdate()
                .Select(_ => SwitchGemFromSelectedToMouseByXYFollow())
                .Where(isRunFullPath => isRunFullPath == false)
                .First()
                .AsUnitObservable();
        }

        /// <summary>
        /// Emits true if the button is released before the gem crosses a cell, meaning no move was
        /// made and the player picks again. Emits false on the release that follows a cell
        /// crossing, meaning the move is done.
        /// </summary>
        protected IObservable<bool> MouseUpWithMoveGemCountDownTrigger()
        {
            return Observable.Merge(
                MoveGemCountDownTrigger().Select(_ => true),
                Observable.EveryUpdate()
                    .Where(_ => Input.GetMouseButtonUp(0))
                    .Select(_ => false)
                )
                .First()
                .SelectMany(isTrigger =>
                {
                    if (isTrigger == false)
                    {
                        return Observable.Return(true);
                    }
                    return Observable.EveryUpdate()
                        .Where(_ => Input.GetMouseButtonUp(0))
                        .Select(_ => false);
                })
                .First();
        }

        /// <summary>
        /// The enemy casts, then the board refills. No board-check triggers run here.
        /// </summary>
        private IObservable<Unit> DoEnemyTurn()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => GameEnemy.GetInstance().Cast())
                .SelectMany(_ => GemBoard.GetInstance().FillGems())
                .AsUnitObservable();
        }

        /// <summary>
        /// Moves the held gem to the mouse, clamped to the rectangle between the centers of cell
        /// (0,0) and the last cell. It then walks from the held gem toward the gem under the mouse
        /// using GetNextGem with GD_DOWN, swapping the held gem with each gem on the way. Returns
        /// false when no cell is under the mouse or the path breaks, and true otherwise.
        /// </summary>
        protected bool SwitchGemFromSelectedToMouse()
        {
            if (GemBoard.GetInstance().FindGemInMousePositionGrid(true) == null)
            {
                return false;
            }

            Vector2 selectedGemPosInGemBoard = Coordinate.GetLocalPositionAtMousePosition(GameObject.Find("GemBoard"));
            // Check on out gem board
            Vector2 left_top_pos = GemBoard.GetInstance().GetGemPosition(0, 0);
            Vector2 right_bottom_pos = GemBoard.GetInstance().GetGemPosition(GemBoard.GetInstance().numCols - 1, GemBoard.GetInstance().numRows - 1);
            if (selectedGemPosInGemBoard.x < left_top_pos.x)
            {
                selectedGemPosInGemBoard.x = left_top_pos.x;
            }
            if (selectedGemPosInGemBoard.x > right_bottom_pos.x)
            {
                selectedGemPosInGemBoard.x = right_bottom_pos.x;
            }
            // The clamps treat row 0 as the top, so y decreases toward the last row and the last
            // cell gives the lower y bound.
            if (selectedGemPosInGemBoard.y < right_bottom_pos.y)
            {
                selectedGemPosInGemBoard.y = right_bottom_pos.y;
            }
            if (selectedGemPosInGemBoard.y > left_top_pos.y)
            {
                selectedGemPosInGemBoard.y = left_top_pos.y;
            }
            selectedGem.transform.localPosition = new Vector3(selectedGemPosInGemBoard.x, selectedGemPosInGemBoard.y, 0);

            GameObject from = selectedGem;
            // This target comes from the GemBoard found on the parent objects rather than from
            // GemBoard.GetInstance().
            GameObject to = base.GetComponentInParent<GemBoard>().FindGemInMousePositionGrid(true);
            if (to == null)
            {
                return false;
            }

            if (from == to)
            {
                return true;
            }

            List<GameObject> gemList = new List<GameObject>();
            GameObject stepGem = from;
            while (stepGem != null && stepGem != to)
            {
                GemMovement gemMovement = stepGem.GetComponent<GemMovement>();
                stepGem = gemMovement.GetNextGem(to.GetComponent<GemGrid>().colIndex, to.GetComponent<GemGrid>().rowIndex, GemDirection.GD_DOWN);
                gemList.Add(stepGem);
            }

            // The path is collected first. A null entry stops the loop, but swaps already made
            // stay in place.
            for (int step = 0; step < gemList.Count; step++)
            {
                GameObject tochange = gemList[step];
                if (tochange == null)
                {
                    return false;
                }
                
                GemBoard.GetInstance().SwapGem(from, tochange);
                tochange.GetComponent<GemMovement>().MoveBack(0.1f);
                AnalyticsManager.Wave.AddMoveGemStep();
                SoundManager.GetInstance().Play("game/global/gem/Swap");
            }

            return true;
        }

        /// <summary>
        /// Same clamped move as SwitchGemFromSelectedToMouse, but the held gem swaps directly with
        /// whatever gem is under the mouse, with no path walk. A missing target, a non-gem target
        /// or a blocked target returns false.
        /// </summary>
        protected bool SwitchGemFromSelectedToMouseAllowAngle()
        {
            if (GemBoard.GetInstance().FindGemInMousePositionGrid(true) == null)
            {
                return false;
            }

            Vector2 selectedGemPosInGemBoard = Coordinate.GetLocalPositionAtMousePosition(GameObject.Find("GemBoard"));
            // Check on out gem board
            Vector2 left_top_pos = GemBoard.GetInstance().GetGemPosition(0, 0);
            Vector2 right_bottom_pos = GemBoard.GetInstance().GetGemPosition(GemBoard.GetInstance().numCols - 1, GemBoard.GetInstance().numRows - 1);
            if (selectedGemPosInGemBoard.x < left_top_pos.x)
            {
                selectedGemPosInGemBoard.x = left_top_pos.x;
            }
            if (selectedGemPosInGemBoard.x > right_bottom_pos.x)
            {
                selectedGemPosInGemBoard.x = right_bottom_pos.x;
            }
            if (selectedGemPosInGemBoard.y < right_bottom_pos.y)
            {
                selectedGemPosInGemBoard.y = right_bottom_pos.y;
            }
            if (selectedGemPosInGemBoard.y > left_top_pos.y)
            {
                selectedGemPosInGemBoard.y = left_top_pos.y;
            }
            selectedGem.transform.localPosition = new Vector3(selectedGemPosInGemBoard.x, selectedGemPosInGemBoard.y, 0);

            GameObject from = selectedGem;
            GameObject to = GemBoard.GetInstance().FindGemInMousePositionGrid(true);
            if (to == null || to.GetComponent<GemBase>() == null || to.GetComponent<GemBase>().block == true)
            {
                return false;
            }

            if (from == to)
            {
                return true;
            }

            GemBoard.GetInstance().SwapGem(from, to);
            to.GetComponent<GemMovement>().MoveBack(0.1f);
            AnalyticsManager.Wave.AddMoveGemStep();
            SoundManager.GetInstance().Play("game/global/gem/Swap");
            return true;
        }

        /// <summary>
        /// Tells whether checkValue lies beyond limitValue in the direction of sign. For example,
        /// with sign 1, 5 vs 4 is true; with sign -1, 3 vs 4 is true; with sign 0 it is equality
        /// only.
        /// </summary>
        protected bool IsOverBySign(float checkValue, float limitValue, int sign = 1)
        {
            if (sign > 0)
            {
                return checkValue > limitValue;
            }
            else if (sign < 0)
            {
                return checkValue < limitValue;
            }
            return checkValue == limitValue;
        }

        /// <summary>
        /// Per-frame drag step. The held gem moves toward the mouse by at most 30 units on each
        /// axis. It stops at the edge of a blocked or empty cell and stays inside the board. If it
        /// lands in another cell, it is swapped along the path to that cell. Returns true on every
        /// path shown.
        /// </summary>
        protected bool SwitchGemFromSelectedToMouseByXYFollow()
        {
            Vector2 mouseGemBoardPos = GemBoard.GetInstance().GetMousePositionInGemBoard();
            Vector2 gemBoardPos = new Vector2(selectedGem.transform.localPosition.x, selectedGem.transform.localPosition.y);
            Vector2 oriGemSize = GemBoard.GetInstance().GetGemSize();
            float stepDeltaLength = 30.0f;
            GridData selectedGridData = GemBoard.GetInstance().GetGridByPosition(gemBoardPos);
            int selectedColIndex = selectedGridData.colIndex;
            int selectedRowIndex = selectedGridData.rowIndex;

            Vector2 left_top_pos = GemBoard.GetInstance().GetGemPosition(0, 0);
            Vector2 right_bottom_pos = GemBoard.GetInstance().GetGemPosition(GemBoard.GetInstance().numCols - 1, GemBoard.GetInstance().numRows - 1);
            
            GridData mousePosInGridData = GemBoard.GetInstance().GetGridByPosition(mouseGemBoardPos);
            
            Vector2 selectedTweenTargetPos = new Vector2(gemBoardPos.x, gemBoardPos.y);
            // X
            GridData startGridDataBySelectedPosX, endGridDataByTweenPosX;

            // Direction toward the mouse on x. A mouse exactly level with the gem counts as +1.
            int tweenSignX = (mouseGemBoardPos.x < gemBoardPos.x ? -1 : 1);
            float startColPosX = gemBoardPos.x;
            // The step ends 30 units away, or at the mouse if that is closer. For example, gem at
            // x = 100 and mouse at 200 gives 130; mouse at 110 gives 110.
            float endColPosX = gemBoardPos.x + (stepDeltaLength * tweenSignX);
            if(IsOverBySign(endColPosX, mouseGemBoardPos.x, tweenSignX))
            {
                endColPosX = mouseGemBoardPos.x;
            }

            startGridDataBySelectedPosX = GemBoard.GetInstance().GetGridByPosition(new Vector2(startColPosX, gemBoardPos.y));
            endGridDataByTweenPosX = GemBoard.GetInstance().GetGridByPosition(new Vector2(endColPosX, gemBoardPos.y));
            // Walks columns from the gem's column to the column of the step end. Each open cell
            // lets the gem reach the step end. A closed neighbour limits it to the current cell's
            // edge (center ± half a gem width, clamped to the board). An empty or blocked cell
            // ends the walk.
            for(int currentColIndex = startGridDataBySelectedPosX.colIndex; IsOverBySign(currentColIndex, endGridDataByTweenPosX.colIndex, tweenSignX) == false; currentColIndex += tweenSignX)
            {
                GameObject gem = GemBoard.GetInstance().GetGem(currentColIndex, selectedRowIndex);
                if(gem == null || gem.GetComponent<GemBase>().block == true)
                {
                    break;
                }
                bool nextCellOpen = true;
                GameObject nextGem = GemBoard.GetInstance().GetGem(currentColIndex + tweenSignX, selectedRowIndex);
                if(nextGem == null || nextGem.GetComponent<GemBase>().block == true)
                {
                    nextCellOpen = false;
                }
                selectedTweenTargetPos.x = GemBoard.GetInstance().GetGemPosition(currentColIndex, selectedRowIndex).x + (oriGemSize.x / 2) * tweenSignX;
                if(selectedTweenTargetPos.x < left_top_pos.x)
                {
                    selectedTweenTargetPos.x = left_top_pos.x;
                }
                if(selectedTweenTargetPos.x > right_bottom_pos.x)
                {
                    selectedTweenTargetPos.x = right_bottom_pos.x;
                }
                if(nextCellOpen == true || IsOverBySign(selectedTweenTargetPos.x, endColPosX, tweenSignX))
                {
                    selectedTweenTargetPos.x = endColPosX;
                }
            }
            
            // Y
            GridData startGridDataBySelectedPosY, endGridDataByTweenPosY;

            // Same stepping for y. Rows run opposite to y, so moving up (tweenSignY = 1) walks row
            // indices downward, and the neighbour checked is currentRowIndex - tweenSignY.
            int tweenSignY = (mouseGemBoardPos.y < gemBoardPos.y ? -1 : 1);
            float startRowPosY = gemBoardPos.y;
            float endRowPosY = gemBoardPos.y + (stepDeltaLength * tweenSignY);
            if(IsOverBySign(endRowPosY, mouseGemBoardPos.y, tweenSignY))
            {
                endRowPosY = mouseGemBoardPos.y;
            }

            startGridDataBySelectedPosY = GemBoard.GetInstance().GetGridByPosition(new Vector2(gemBoardPos.x, startRowPosY));
            endGridDataByTweenPosY = GemBoard.GetInstance().GetGridByPosition(new Vector2(gemBoardPos.x, endRowPosY));
            // With tweenSignY = 1 the condition uses sign -1, so the loop runs while
            // currentRowIndex is at or above the end row index, decreasing each pass.
            for(int currentRowIndex = startGridDataBySelectedPosY.rowIndex; IsOverBySign(currentRowIndex, endGridDataByTweenPosY.rowIndex, -tweenSignY) == false; currentRowIndex -= tweenSignY)
            {
                GameObject gem = GemBoard.GetInstance().GetGem(selectedColIndex, currentRowIndex);
                if(gem == null || gem.GetComponent<GemBase>().block == true)
                {
                    break;
                }
                bool nextCellOpen = true;
                GameObject nextGem = GemBoard.GetInstance().GetGem(selectedColIndex, currentRowIndex - tweenSignY);
                if(nextGem == null || nextGem.GetComponent<GemBase>().block == true)
                {
                    nextCellOpen = false;
                }
                selectedTweenTargetPos.y = GemBoard.GetInstance().GetGemPosition(selectedColIndex, currentRowIndex).y + (oriGemSize.y / 2) * tweenSignY;
                if(selectedTweenTargetPos.y < right_bottom_pos.y)
                {
                    selectedTweenTargetPos.y = right_bottom_pos.y;
                }
                if(selectedTweenTargetPos.y > left_top_pos.y)
                {
                    selectedTweenTargetPos.y = left_top_pos.y;
                }
                if(nextCellOpen == true || IsOverBySign(selectedTweenTargetPos.y, endRowPosY, tweenSignY))
                {
                    selectedTweenTargetPos.y = endRowPosY;
                }
            }
            
            // Process count cross grids when TWEEN
            GridData targetGridData = GemBoard.GetInstance().GetGridByPosition(selectedTweenTargetPos);
            // Swaps happen only when the clamped target lies in a cell other than the one the held
            // gem is registered in.
            if((selectedGem.GetComponent<GemGrid>().colIndex != targetGridData.colIndex) || (selectedGem.GetComponent<GemGrid>().rowIndex != targetGridData.rowIndex))
            {
                GameObject from = selectedGem;
                GameObject to = GemBoard.GetInstance().GetGem(targetGridData.colIndex, targetGridData.rowIndex);
                List<GameObject> gemList = new List<GameObject>();
                GameObject stepGem = from;
                while (stepGem != null && stepGem != to)
                {
                    GemMovement gemMovement = stepGem.GetComponent<GemMovement>();
                    // An empty target cell breaks the path at once.
                    stepGem = to == null ? null : gemMovement.GetNextGem(to.GetComponent<GemGrid>().colIndex, to.GetComponent<GemGrid>().rowIndex, GemDirection.GD_DOWN);
                    gemList.Add(stepGem);
                }

                // Each swap moves the held gem one cell along the path, and the displaced gem
                // tweens into its new cell over 0.1 seconds. Every swap adds one analytics step
                // and plays the swap sound, so crossing three cells gives three of each.
                for (int step = 0; step < gemList.Count; step++)
                {
                    GameObject tochange = gemList[step];
                    // A break in the path keeps the gem within half a cell of the cell it now
                    // occupies. Swaps already made stay in place.
                    if (tochange == null)
                    {
                        int colIndex = selectedGem.GetComponent<GemGrid>().colIndex;
                        int rowIndex = selectedGem.GetComponent<GemGrid>().rowIndex;
                        Vector2 selectedGridPos = GemBoard.GetInstance().GetGemPosition(colIndex, rowIndex);
                        if(selectedTweenTargetPos.x < (selectedGridPos.x - (oriGemSize.x / 2)))
                        {
                            selectedTweenTargetPos.x = selectedGridPos.x - (oriGemSize.x / 2);
                        }
                        if(selectedTweenTargetPos.x > (selectedGridPos.x + (oriGemSize.x / 2)))
                        {
                            selectedTweenTargetPos.x = selectedGridPos.x + (oriGemSize.x / 2);
                        }
                        if(selectedTweenTargetPos.y < (selectedGridPos.y - (oriGemSize.y / 2)))
                        {
                            selectedTweenTargetPos.y = selectedGridPos.y - (oriGemSize.y / 2);
                        }
                        if(selectedTweenTargetPos.y > (selectedGridPos.y + (oriGemSize.y / 2)))
                        {
                            selectedTweenTargetPos.y = selectedGridPos.y + (oriGemSize.y / 2);
                        }
                        break;
                    }
                    
                    GemBoard.GetInstance().SwapGem(from, tochange);
                    tochange.GetComponent<GemMovement>().MoveBack(0.1f);
                    AnalyticsManager.Wave.AddMoveGemStep();
                    SoundManager.GetInstance().Play("game/global/gem/Swap");
                }
            }

            // The held gem is placed at the computed target even when no swap happened, so it
            // follows the mouse within the allowed range.
            selectedGem.transform.localPosition = new Vector3(selectedTweenTargetPos.x, selectedTweenTargetPos.y, 0);
            return true;
        }
    }
}
