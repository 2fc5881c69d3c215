/*
 * Runs a Unity gem-matching board as a single shared instance that other code reaches through
 * GetInstance. Init adds the controller components and has them initialise, and Run has them start
 * play. InitWave tears down the previous wave and rebuilds the grid cells, player, enemy, board
 * attributes, win/lose conditions and a pool of spare gems. Board contents are tracked in two
 * linked maps: cell key to objects and object to cell. SetObjPosition and RemoveObj keep those
 * maps in step. Layout helpers convert between column/row indices and local positions using the
 * board's size, edge and gap, and subjects broadcast win, lose, exit and leave-wave events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UniRx;
using UniRx.Triggers;
using GalriVo.Utility; 

using UnityEngine.EventSystems;

using UnityEngine.UI;
using TMPro;

namespace GalriVo.DWU
{
    //for game board default component, please see GemBoardDefaultController.cs

    public class GemBoard : MonoBehaviour
    {
        [SerializeField]
        public Color RedColor;
        [SerializeField]
        public Color BlueColor;
        [SerializeField]
        public Color YellowColor;
        [SerializeField]
        public Color GreenColor;
        [SerializeField]
        public Color BlackColor; 

        /// <summary>
        /// Set in Awake to whichever GemBoard woke last. GetInstance returns it, so it is null
        /// until some board has run Awake.
        /// </summary>
        protected static GemBoard instance = null;

        public String backgroundPath = String.Empty;
        /// <summary>
        /// This flag is true only while InitNextWave is running InitWave for the following wave. It
        /// is false at all other times.
        /// </summary>
        public bool nextWaveMode = false;

        public float gemGap = 5f; //gap between gems
        public float gemScale = 1f; //scale of the grid size of each gem
        public float gemBoardEdgeSize = 10f; //space from border

        /// <summary>
        /// Running counter appended to every created gem's name ("#Gem#1", "#Gem#2", ...).
        /// CreateGem bumps it once per gem, and Init resets it to 1. CatchGemInMousePosition
        /// recognises gems by the "#Gem#" prefix.
        /// </summary>
        public int useGemID = 1;

        /// <summary>
        /// A value of -1 means no wave is set up yet. currentWave, numCols, numRows and
        /// GetRandomGemID index the wave list with this value, so they need a wave initialised
        /// first; a -1 index throws.
        /// </summary>
        public ReactiveProperty<int> currentWaveIndex = new ReactiveProperty<int>(-1);

        /// <summary>
        /// Holds the subscription that waits for the first success or failure condition of the
        /// running wave. It is disposed and replaced each time InitWave wires up new conditions.
        /// </summary>
        protected IDisposable passWaveIDisposable = null;

        /// <summary>
        /// Parent object for the cell-highlight markers. Init looks it up, and
        /// Show/HideGridIndicator fill, clear and toggle it.
        /// </summary>
        protected GameObject gridIndicator = null;
        /// <summary>
        /// Non-null exactly while the indicator has been switched on by ShowGridIndicator.
        /// HideGridIndicator disposes it and resets it to null.
        /// </summary>
        protected IDisposable gridIndicatorDisposable = null;

        /// <summary>
        /// Maps a cell key such as "3#5" (column#row) to every object placed in that cell,
        /// including the grid cell object, gems and dummy gems. Emptied lists are left in place.
        /// </summary>
        protected Dictionary<string, List<GameObject>> objDict = new Dictionary<string, List<GameObject>>();
        /// <summary>
        /// Reverse map from object to its cell. Any object here is also in objDict under its cell's
        /// key, because SetObjPosition and RemoveObj update both maps together.
        /// </summary>
        protected Dictionary<GameObject, GridData> objGridDict = new Dictionary<GameObject, GridData>();

        /// <summary>
        /// Emits true on a win and false on a loss. Finish exposes it, and it also ends the
        /// spare-gem refill timer started in InitWave.
        /// </summary>
        protected Subject<bool> finishSubject = new Subject<bool>();
        protected Subject<Unit> exitSubject = new Subject<Unit>();
        protected Subject<Unit> leaveWave = new Subject<Unit>();

        /// <summary>
        /// Pool of pre-built, inactive gems parked under GemPool. TakeRandomGem hands them out to
        /// cells, and InitWave refills the pool towards randomGemsLimit.
        /// </summary>
        protected List<GameObject> randomGems = new List<GameObject>();
        protected int randomGemsLimit = 50;

        /// <summary>
        /// Cells to highlight, kept free of duplicates and out-of-range cells by AddGridIndicator.
        /// </summary>
        protected List<GridData> gridIndicatorList = new List<GridData>();

        private void Awake()
        {
            // Registers this board as the shared instance before any Start or Init call can ask
            // for it.
            instance = this;
        }

        /// <summary>
        /// Returns a cold observable: the reset and controller set-up below only run when it is
        /// subscribed. The exit and toast subscriptions above it are made immediately on each call.
        /// </summary>
        public IObservable<Unit> Init()
        {
            //公共新处理
            //回合离开 清理状态
            GetInstance().OnExit().Subscribe(_ =>
            {
                // Leaving the game through NotifyExit stops both the music and the voice channels.
                SoundManager.GetInstance().StopMusic();
                SoundManager.GetInstance().StopVO();
            });

            GetInstance().OnLeaveWave().Subscribe(_ =>
            {
            });

            // A toast is cut off on either leaving a wave or exiting the game.
            Observable.Merge(GetInstance().OnLeaveWave(), GetInstance().OnExit())
                .Subscribe(_ =>
                {
                    UI.Bootstrap.Instance.StopToast();
                });

            // This resets the per-session state. The wave index becomes a fresh ReactiveProperty,
            // so subscribers to the previous property object no longer see wave changes. Layout
            // values go back to their defaults, and the grid root scale is reset to 1.
            return Observable.ReturnUnit()
                .Do(_ =>
                {
                    gridIndicator = GameWorld.Find("GridIndicator");
                    useGemID = 1;
                    currentWaveIndex = new ReactiveProperty<int>(-1);

                    gemGap = 5f; //gap between gems
                    gemScale = 1f; //scale of the grid size of each gem
                    gemBoardEdgeSize = 10f; //space from border

                    GameWorld.GetInstance().GridRoot.GetComponent<RectTransform>().localScale = Vector3.one;
                })
                .SelectMany(_ =>
                {
                    //set default
                    gameObject.AddComponent<GemBoardDefaultController>();

                    // The default controller is always added. The achievement controller is only
                    // added outside development mode, and then the "Init" step runs across the
                    // IGemBoardControllerInterface components, including these.
                    if(!StageManager.GetInstance().IsDevelopmentMode())
                        gameObject.AddComponent<InGameAchievementController>();
                
                    return this.gameObject.DoRxComponents<IGemBoardControllerInterface, Unit>("Init");
                });
        }

        /// <summary>
        /// Deferred like Init, so the "Run" step is applied to whatever controller components exist
        /// at subscribe time, not at call time.
        /// </summary>
        public IObservable<Unit> Run() 
        {
            return Observable.ReturnUnit()
                .SelectMany(_ =>
                {
                    return this.gameObject.DoRxComponents<IGemBoardControllerInterface, Unit>("Run");
                });
        }

        public static GemBoard GetInstance()
        {
            return instance;
        }

        public IObservable<Unit> OnExit()
        {
            return exitSubject.AsObservable();
        }

        public IObservable<Unit> OnLeaveWave()
        {
            return leaveWave.AsObservable();
        }

        /// <summary>
        /// Rebuilds the wave at the current index. Before any wave is set, that index is -1, which
        /// the wave lookups in InitWave cannot index.
        /// </summary>
        public IObservable<Unit> InitWaveAgain()
        {
            return InitWave(this.currentWaveIndex.Value);
        }

        public IObservable<Unit> InitFirstWave()
        {
            return InitWave(0);
        }

        /// <summary>
        /// Returns false and leaves everything unchanged when already on the last wave. For
        /// example, with 3 waves and index 2, the check 2 &gt;= 2 holds. Otherwise it advances the
        /// index, rebuilds that wave with nextWaveMode raised, and returns true.
        /// </summary>
        public IObservable<bool> InitNextWave()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ =>
                {
                    if (this.currentWaveIndex.Value >= StageManager.GetInstance().GemBoardConfig.waves.Count - 1)
                    {
                        return Observable.Return(false);
                    }
                    // The index is advanced before InitWave runs. InitWave writes the same value
                    // again, so subscribers to currentWaveIndex see the change once the advance
                    // happens.
                    this.currentWaveIndex.Value = this.currentWaveIndex.Value + 1;
                    return Observable.ReturnUnit()
                    .Do(__ => this.nextWaveMode = true)
                    .SelectMany(__ => InitWave(this.currentWaveIndex.Value))
                    .Do(__ => this.nextWaveMode = false)
                    .Select(__ => { return true; });
                });
        }

        public IObservable<Unit> InitWave(int waveIndex)
        {
            // Runs as a chain of stages on subscription. The stages fade out and destroy old gems,
            // strip old attribute components, build grid cells, and clear condition and hint UI.
            // They then set up the player, enemy, match controller and wave attributes, wire the
            // win/lose outcome and build condition UI, and finally fill and keep refilling the
            // spare-gem pool.
            return Observable.Return(waveIndex)
                .Do(index =>
                {
                    // The board is made invisible here and stays so until FillGems sets the
                    // CanvasGroup alpha back to 1.
                    CanvasGroup cg = this.GetComponent<CanvasGroup>();
                    if(cg != null)
                    {
                        cg.alpha = 0f;
                    }

                    // The index is set first because every later stage reads currentWave through
                    // it.
                    this.currentWaveIndex.Value = waveIndex;                                        
                })
                .SelectMany(_ =>
                {
                    //remove previuos gem and its link (in wave gems)
                    for(int i = 0; i < randomGems.Count; i++)
                    {
                        // Pool gems are destroyed at once rather than at frame end, so the pool is
                        // really empty before new gems are made.
                        DestroyImmediate(randomGems[i]);
                    }
                    randomGems.Clear();
                    
                    // Gathers everything to fade out. It takes every object registered in any cell
                    // and every GemRoot child that was never registered. It also adds whatever
                    // GameRxUtil reports as gem-type objects.
                    List<GameObject> objs = new List<GameObject>();
                    foreach (KeyValuePair<string, List<GameObject>> e in objDict)
                    {
                        foreach (var obj in e.Value)
                        {
                            objs.Add(obj);
                        }
                    }
                    GameObject gemRoot = GameWorld.Find("GemBoard/GemRoot");
                    for (int i = 0; i < gemRoot.transform.childCount; i++)
                    {
                        GameObject obj = gemRoot.transform.GetChild(i).gameObject;
                        if(!objGridDict.ContainsKey(obj))
                        {
                            objs.Add(obj);
                        }
                    }
                    // Clearing the cell map here means CreateGrid finds no existing cell objects
                    // later, so every grid for the new wave is created fresh.
                    objDict.Clear();

                    objs.AddRange (GameRxUtil.GetGameObjects(GameObjectType.GEM));
                    List<IObservable<Unit>> list = new List<IObservable<Unit>>();
                    foreach (GameObject obj in objs)
                    {
                        // Each object fades to zero alpha over 0.3 seconds if it has a UITween,
                        // and is then destroyed immediately. TakeUntilDestroy stops waiting on an
                        // object that something else destroys first.
                        IObservable<Unit> fadeOut = Observable.Return(obj)
                            .SelectMany(_obj => {
                                UITween uiTween = _obj.GetComponent<UITween>();
                                if(uiTween != null)
                                {
                                    return uiTween.DoFade(0.3f, 0f, iTween.EaseType.easeInQuad)
                                        .Select(__ => _obj);
                                }                                
                                return Observable.Return(_obj);
                                })
                            .TakeUntilDestroy(obj)
                            .Do(_obj => 
                            {
                                DestroyImmediate(_obj);
                            })
                            .AsUnitObservable();
                        list.Add(fadeOut);
                    }
                    objDict.Clear();

                    // Waits for every fade-out, then one more second. The next stage destroys the
                    // old attribute, condition, match and fill components one kind at a time, in
                    // the order listed, across the wave, board, player and enemy objects.
                    return Observable.WhenAll(list)
                        .Delay(TimeSpan.FromSeconds(1.0f));
                })
                .SelectMany(_ =>
                {
                    //remove previuos attributes
                    return Observable.ReturnUnit()
                        .SelectMany(__ => GameRxUtil.DestroyComponents <IGameAttributeInterface>(GameObjectType.WAVE))
                        .SelectMany(__ => GameRxUtil.DestroyComponents<IGameConditionInterface>(GameObjectType.CONDITIONS))
                        .SelectMany(__ => GameRxUtil.DestroyComponents<GemBoardMatchController>(GameObjectType.GEM_BOARD))
                        .SelectMany(__ => GameRxUtil.DestroyComponents<IGemBoardFillInterface>(GameObjectType.GEM_BOARD))
                        .SelectMany(__ => GameRxUtil.DestroyComponents<IGameAttributeInterface>(GameObjectType.GEM_BOARD))
                        .SelectMany(__ => GameRxUtil.DestroyComponents<IGameAttributeInterface>(GameObjectType.PLAYER))
                        .SelectMany(__ => GameRxUtil.DestroyComponents<IGameAttributeInterface>(GameObjectType.ENEMY));
                })
                .SelectMany(_ =>
                {
                    //build grids
                    List<IObservable<Unit>> list = new List<IObservable<Unit>>();

                    // Per-cell settings for the wave. Get returns null for cells with no entry,
                    // and those cells get a grid object but no attributes.
                    GridsConfig<GridConfig> gridsConfig = new GridsConfig<GridConfig>();
                    gridsConfig.Set(currentWave.grids, null);

                    List<GameObject> grids = new List<GameObject>();
                    // Builds the grid cells row by row. For example, a 3-row by 4-column wave
                    // creates 12 "#GRID#col#row" objects, each sized and placed by the current
                    // layout.
                    for (int rowIndex = 0; rowIndex < currentWave.numRows; rowIndex++)
                    {
                        for (int colIndex = 0; colIndex < currentWave.numCols; colIndex++)
                        {
                            GameObject grid = CreateGrid(colIndex, rowIndex);
                            grids.Add(grid);

                            GridConfig gridConfig = gridsConfig.Get(colIndex, rowIndex);
                            if (gridConfig != null)
                            {
                                list.Add(grid.DoRxInitAttributes(gridConfig.attributes));
                            }
                        }
                    }

                    // Waits until the attribute set-up of every configured cell has finished.
                    return Observable.WhenAll(list);
                })
                .Do(_ =>
                {
                    //clear hint
                    GameObject hintUI = GameWorld.Find("HintUI");
                    // Counts down, as DestroyImmediate shrinks the child count at once.
                    for (int i = hintUI.transform.childCount - 1; i >= 0; i--)
                    {
                        Transform child = hintUI.transform.GetChild (i);
                        DestroyImmediate(child.gameObject);
                    }

                    // Only the children (the ConditionItem UI from the previous wave) are removed.
                    // The success and failure objects themselves stay, since they host the
                    // condition components.
                    GameObject successUI = GameWorld.GetInstance().WaveSuccessCondition;
                    for (int i = successUI.transform.childCount - 1; i >= 0; i--)
                    {
                        Transform child = successUI.transform.GetChild (i);
                        DestroyImmediate(child.gameObject);
                    }

                    GameObject failureUI = GameWorld.GetInstance().WaveFailureCondition;
                    for (int i = failureUI.transform.childCount - 1; i >= 0; i--)
                    {
                        Transform child = failureUI.transform.GetChild (i);
                        DestroyImmediate(child.gameObject);
                    }
                })
                .SelectMany(_ =>
                {
                    //player
                    GamePlayer.GetInstance().Init(currentWave.player);
                    // The player is initialised from the wave config before its attributes are
                    // applied, and the enemy follows in the same order.
                    return GamePlayer.GetInstance().gameObject.DoRxInitAttributes(currentWave.player.attributes);
                })
                .SelectMany(_ =>
                {
                    //enemy
                    GameEnemy.GetInstance().Init(currentWave.enemy);
                    // After the enemy come three more stages. The match controller used by
                    // MatchGems is added by name, and then the wave's own attributes and its
                    // success and failure conditions are applied in that order.
                    return GameEnemy.GetInstance().gameObject.DoRxInitAttributes(currentWave.enemy.attributes);
                })
                .SelectMany(_ =>
                {
                    //grid board controller
                    return this.gameObject.DoRxInitAttribute(new AttributeConfig("GemBoardMatchController"));
                })
                .SelectMany(_ =>
                {
                    //board attributes
                    return Observable.ReturnUnit()
                        .SelectMany(__ => GameWorld.GetInstance().Wave.DoRxInitAttributes(currentWave.attributes))
                        .SelectMany(__ => GameWorld.GetInstance().WaveSuccessCondition.DoRxInitAttributes(currentWave.success))
                        .SelectMany(__ => GameWorld.GetInstance().WaveFailureCondition.DoRxInitAttributes(currentWave.failure))
                        .AsUnitObservable();
                })
                .Do(_ =>
                {
                    // The previous wave's outcome subscription is dropped, so a leftover condition
                    // from the old wave cannot report a result for the new one.
                    if (passWaveIDisposable != null)
                    {
                        passWaveIDisposable.Dispose();
                        passWaveIDisposable = null;
                    }

                    // Each success condition contributes its Complete stream, and any emission
                    // from them counts as a win (true).
                    List<IObservable<Unit>> successCompletes = new List<IObservable<Unit>>();
                    IGameConditionInterface[] successConditions = GameWorld.GetInstance().WaveSuccessCondition.GetComponents<IGameConditionInterface>();
                    foreach (var condition in successConditions)
                    {
                        successCompletes.Add(condition.Complete());
                    }
                    IObservable<bool> successResult = Observable.Merge(successCompletes)
                        .Select(__ => true);

                    List<IObservable<Unit>> failureCompletes = new List<IObservable<Unit>>();
                    IGameConditionInterface[] failureConditions = GameWorld.GetInstance().WaveFailureCondition.GetComponents<IGameConditionInterface>();
                    foreach (var condition in failureConditions)
                    {
                        failureCompletes.Add(condition.Complete());
                    }
                    IObservable<bool> failureResult = Observable.Merge(failureCompletes)
                        .Select(__ => false);

                    // Whichever condition completes first decides the outcome. FirstOrDefault ends
                    // the subscription after that first value, so each wave raises at most one
                    // NotifyWin or NotifyLose. With no conditions at all, the merged stream
                    // completes without a value and neither notification fires.
                    IObservable<Unit> passWave = Observable.Merge(successResult, failureResult)
                        .Do(v =>
                        {
                            if(v) NotifyWin();
                            else NotifyLose();
                        })
                        .AsUnitObservable();

                    passWaveIDisposable = Observable.Merge(passWave)
                        .FirstOrDefault()
                        .Subscribe();
                })
                .Do(_ =>
                {
                    //condition UI                    
                    Dictionary<IGameConditionInterface, GameObject> dict = new Dictionary<IGameConditionInterface, GameObject>();
                    // Records which UI parent each condition belongs to, so every condition gets
                    // exactly one ConditionItem under its own success or failure panel.
                    foreach(var cd in GameWorld.GetInstance().WaveSuccessCondition.GetComponents<IGameConditionInterface>())
                    {
                        dict[cd] = GameWorld.GetInstance().WaveSuccessCondition;
                    }
                    foreach(var cd in GameWorld.GetInstance().WaveFailureCondition.GetComponents<IGameConditionInterface>())
                    {
                        dict[cd] = GameWorld.GetInstance().WaveFailureCondition;
                    }
                    foreach (var entry in dict)
                    {
                        GameObject uiItemParent = entry.Value;
                        IGameConditionInterface cd = entry.Key;

                        // Each item is a fresh instance of the ConditionItem prefab. Because it is
                        // parented with worldPositionStays false, it keeps the prefab's local
                        // layout.
                        GameObject item = Instantiate((GameObject)Resources.Load("Prefabs/UI/ConditionItem"));
                        item.transform.SetParent(uiItemParent.transform, false);

                        cd.SetItem(item);

                        Sprite newSprite = null;
                        // A wave-level successImage or failureImage replaces the icon for every
                        // condition on that side. Only when none is set, or it fails to load, does
                        // the condition choose its own image.
                        if(IsWinCondition(cd))
                        {
                            if(!String.IsNullOrEmpty(currentWave.successImage))
                            {
                                newSprite = Resources.Load<Sprite>(currentWave.successImage);
                            }
                        }
                        else
                        {
                            if(!String.IsNullOrEmpty(currentWave.failureImage))
                            {
                                newSprite = Resources.Load<Sprite>(currentWave.failureImage);
                            }
                        }                        

                        if (newSprite != null)
                        {
                            Image itemImage = item.GetComponentInChildren<Image>();
                            itemImage.sprite = newSprite;
                        }
                        else
                        {
                            cd.InitImage(item.GetComponentInChildren<Image>());
                        }
                        
                        // The label text always comes from the condition itself, whatever image
                        // was chosen.
                        cd.InitText(item.GetComponentInChildren<TextMeshProUGUI>());
                    }
                })
                .Do(_ =>
                {
                    // Pre-fills the pool with up to randomGemsLimit (50) spare gems. If the wave
                    // lists no gem chances, IncreaseRandomGem creates nothing.
                    for (int i = 0; i < randomGemsLimit; i++)
                    {
                        IncreaseRandomGem();
                    }

                    // Every 0.5 seconds the pool is topped up by one gem while it is below the
                    // limit. The refill ticks map to 2 and are filtered out, so the first finish
                    // or exit signal (mapped to 1) completes First and stops the timer.
                    Observable.Merge(
                        Finish().Select(__ => 1),
                        exitSubject.Select(__ => 1),
                        Observable.Interval(TimeSpan.FromSeconds(0.5))
                            .Where(__ => randomGems.Count < randomGemsLimit)
                            .Do(__ => IncreaseRandomGem())
                            .Select(__ => 2)
                        )
                        .Where(v => v == 1)
                        .First()
                        .Subscribe();
                });
        }

        /// <summary>
        /// Deferred exit sequence. It fades in the scene mask over 0.5 seconds if the mask is not
        /// already showing. After a 0.5-second pause it deletes fabric prefabs and signals exit,
        /// which stops audio, toasts and the gem refill. It then waits another 0.5 seconds and
        /// loads the home scene.
        /// </summary>
        public IObservable<Unit> Exit()
        {
            GameObject mask = GameWorld.Find("UI/SceneMask");
            return Observable.Return(mask)
                .SelectMany(_mask =>
                {
                    // If the mask is already active, no fade runs and the sequence goes straight
                    // to the delay.
                    if(!_mask.gameObject.activeInHierarchy)
                    {
                        _mask.SetActive(true);
                        _mask.GetComponent<CanvasGroup>().alpha = 0f;
                        return _mask.GetComponent<UITween>().DoFade(0.5f, 1f, iTween.EaseType.easeInQuad);
                    }

                    return Observable.ReturnUnit();
                })
                .Delay(TimeSpan.FromSeconds(0.5))
                .Do(_ => 
                {
                    Main.DeleteFabricPrefabs();
                })
                .Do(_ => 
                {
                    NotifyExit();
                })
                .Delay(TimeSpan.FromSeconds(0.5))
                .Do(_ => 
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("FE_HomeView");
                });
        }

        /// <summary>
        /// Marks the level as finished for the front end before running the normal exit sequence.
        /// </summary>
        public IObservable<Unit> ExitToAchievement(string pack)
        {
            return Observable.ReturnUnit()
                .Do(_ => {
                    FrontEnd.DWU.FE_Model.m_FinishedLevel = true;
                })
                .SelectMany(_ => Exit())
                .AsUnitObservable();
        }

        /// <summary>
        /// Prepares the front end to open the pay modal for the given pack, then runs the normal
        /// exit sequence.
        /// </summary>
        public IObservable<Unit> ExitToPayModal(string pack)
        {
            return Observable.ReturnUnit()
                .Do(_ => {
                    FrontEnd.DWU.FE_Model.SetupNextStatePayModal(pack);
                })
                .SelectMany(_ => Exit())
                .AsUnitObservable();
        }

        /// <summary>
        /// Forgets all highlighted cells and hides the indicator.
        /// </summary>
        public void ResetGridIndicator()
        {
            gridIndicatorList.Clear();
            HideGridIndicator();
        }

        /// <summary>
        /// Queues a cell for highlighting. Cells outside the current wave are ignored; for example,
        /// on a 6-column board, column 6 or -1 is dropped. A cell already queued is not added
        /// again.
        /// </summary>
        public void AddGridIndicator(int colIndex, int rowIndex)
        {
            //check gemboard range
            if(colIndex < 0 || colIndex >= currentWave.numCols || rowIndex < 0 || rowIndex >= currentWave.numRows)
            {
                return;
            }

            //check duplicate
            foreach(var data in gridIndicatorList)
            {
                if(data.colIndex == colIndex && data.rowIndex == rowIndex)
                {
                    return;
                }
            }

            GridData gridData = new GridData(colIndex, rowIndex);
            gridIndicatorList.Add(gridData);
        }

        /// <summary>
        /// Rebuilds the markers from gridIndicatorList with the given Resources prefab path, one
        /// per cell, placed at that cell's centre. An empty list hides the indicator instead.
        /// </summary>
        public void ShowGridIndicator(string resource)
        {
            //clear old
            foreach(Transform childTransform in gridIndicator.transform)
            {
                // Destroy takes effect at the end of the frame, so old markers can briefly coexist
                // with the new ones added below.
                UnityEngine.Object.Destroy(childTransform.gameObject);
            }

            if(gridIndicatorList.Count > 0)
            {
                foreach(var gridData in gridIndicatorList)
                {
                    // Markers are named "#INDICATOR#col#row", for example "#INDICATOR#2#4".
                    string key = gridData.colIndex + "#" + gridData.rowIndex;

                    GameObject indicatorPrefab = Instantiate((GameObject)Resources.Load(resource));
                    indicatorPrefab.name = "#INDICATOR#" + key;
                    indicatorPrefab.transform.SetParent(gridIndicator.transform);
                    Vector2 gemPosition = GetInstance().GetGemPosition(gridData.colIndex, gridData.rowIndex);
                    indicatorPrefab.transform.localPosition = new Vector3(gemPosition.x, gemPosition.y, 0f);
                    indicatorPrefab.transform.localScale = new Vector3(1f, 1f, 1f);
                }

                // Switching on happens only the first time markers are shown. Later calls just
                // swap the markers while the indicator stays active.
                if(gridIndicatorDisposable == null)
                {
                    gridIndicatorDisposable =  Observable.ReturnUnit()
                    .Do(__ =>
                    {
                        gridIndicator.SetActive(true);
                    })
                    .Subscribe();
                }
            }
            else
            {
                HideGridIndicator();
            }
        }

        /// <summary>
        /// Removes all markers, clears the shown state and deactivates the indicator. It does not
        /// touch gridIndicatorList; ResetGridIndicator does that.
        /// </summary>
        public void HideGridIndicator()
        {
            //clear grid indicator
            foreach(Transform childTransform in gridIndicator.transform)
            {
                UnityEngine.Object.Destroy(childTransform.gameObject);
            }
            if(gridIndicatorDisposable != null)
            {
                gridIndicatorDisposable.Dispose();
                gridIndicatorDisposable = null;
            }
            gridIndicator.SetActive(false);
        }

        /// <summary>
        /// GetGrid goes through CreateGrid, so a missing cell object is created on demand. The
        /// "Trigger" step then runs on the cell's IGameStatusAtTouchGrid components in sequence,
        /// with the cell object passed as the argument.
        /// </summary>
        public IObservable<Unit> TouchGrid(int colIndex, int rowIndex)
        {
            GameObject gridHoster = GetGrid (colIndex, rowIndex);
            if(gridHoster == null)
            {
                return Observable.ReturnUnit();
            }

            return gridHoster.DoRxComponentsBySequence<IGameStatusAtTouchGrid, Unit>("Trigger", new object[] { gridHoster });
        }

        /// <summary>
        /// Rebuilt on every read by scanning every cell, so each access costs a full pass over the
        /// board. Any object carrying GemBase counts, dummy gems included. The empty setter ignores
        /// assignments.
        /// </summary>
        public List<GameObject> gems
        {
            get
            {
                List<GameObject> gs = new List<GameObject>();
                foreach (KeyValuePair<string, List<GameObject>> e in objDict)
                {
                    e.Value.ForEach(obj =>
                    {
                        if (obj.GetComponent<GemBase>() != null)
                        {
                            gs.Add(obj);
                        }
                    });
                }
                return gs;
            }
            private set { }
        }

        /// <summary>
        /// Like gems, this is rebuilt on each read. It keeps only cell objects whose names lie
        /// inside the current wave's dimensions, so cells left from a larger earlier layout are
        /// skipped.
        /// </summary>
        public List<GameObject> grids
        {
            get
            {
                List<GameObject> gs = new List<GameObject>();
                foreach (KeyValuePair<string, List<GameObject>> e in objDict)
                {
                    e.Value.ForEach(obj =>
                    {
                        if (obj.name.IndexOf("#GRID#") == 0)
                        {
                            // Splitting "#GRID#3#5" on '#' gives "", "GRID", "3", "5", so index 2
                            // is the column and index 3 is the row.
                            int colIndex = int.Parse(obj.name.Split('#')[2]);
                            int rowIndex = int.Parse(obj.name.Split('#')[3]);
                            if(colIndex >= 0 && colIndex < currentWave.numCols && rowIndex >= 0 && rowIndex < currentWave.numRows)
                            {
                                gs.Add(obj);
                            }                            
                        }
                    });
                }
                return gs;
            }
            private set { }
        }

        /// <summary>
        /// Cell key used by objDict, formatted as column then row, for example "3#5".
        /// </summary>
        protected string GetObjKey(int colIndex, int rowIndex)
        {
            return colIndex.ToString () + "#" + rowIndex.ToString ();
        }

        /// <summary>
        /// Moves the object's bookkeeping to a new cell. Removing it first guarantees it is listed
        /// in only one cell. It does not move the transform; callers such as InitGem and CreateGrid
        /// place it themselves.
        /// </summary>
        public void SetObjPosition(GameObject obj, int colIndex, int rowIndex)
        {
            RemoveObj(obj);

            objGridDict[obj] = new GridData(colIndex, rowIndex);

            string key = GetObjKey (colIndex, rowIndex);
            if(!objDict.ContainsKey(key))
            {
                objDict[key] = new List<GameObject>();
            }
            objDict[key].Add(obj);

            // Adds a GemGrid component when missing, so every placed object can report its own
            // cell.
            GemGrid gemGrid = obj.GetComponent<GemGrid> ();
            if (gemGrid == null)
            {
                gemGrid = obj.AddComponent<GemGrid> ();
            }
            gemGrid.SetPosition (colIndex, rowIndex);
        }

        /// <summary>
        /// Returns the live list held in objDict, not a copy, so changes to it alter the board's
        /// bookkeeping. It returns null for a cell never used, and possibly an empty list for a
        /// cell whose objects were removed.
        /// </summary>
        public List<GameObject> GetObjs(int colIndex, int rowIndex)
        {
            string key = GetObjKey (colIndex, rowIndex);
            if(objDict.ContainsKey(key))
            {
                return objDict[key];
            }
            return null;
        }

        /// <summary>
        /// Returns the stored GridData instance for the object, or null if the object is not on the
        /// board.
        /// </summary>
        public GridData GetObjPosition(GameObject obj)
        {
            if(objGridDict.ContainsKey(obj))
            {
                return objGridDict[obj];
            }
            return null;
        }

        /// <summary>
        /// Does nothing for an untracked object. Otherwise it removes every occurrence from its
        /// cell's list; the index only advances when nothing was removed, so adjacent duplicates
        /// are not skipped.
        /// </summary>
        public void RemoveObj(GameObject obj)
        {
            if(objGridDict.ContainsKey(obj))
            {
                GridData gridData = objGridDict[obj];
                string key = GetObjKey (gridData.colIndex, gridData.rowIndex);
                if(objDict.ContainsKey(key))
                {
                    for (int i = 0; i < objDict[key].Count; )
                    {                        
                        if(objDict[key][i] == obj)
                        {
                            objDict[key].RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }                        
                }
                objGridDict.Remove(obj);
            }
        }

        /// <summary>
        /// Also true for objects that were never placed at all.
        /// </summary>
        public bool isRemoved(GameObject obj)
        {
            return !objGridDict.ContainsKey(obj);
        }

        /// <summary>
        /// Returns the existing "#GRID#" object in that cell if there is one. Otherwise it creates,
        /// sizes, places and registers a new one. It does not check the indices against the board
        /// size.
        /// </summary>
        protected GameObject CreateGrid(int colIndex, int rowIndex)
        {
            string key = GetObjKey(colIndex, rowIndex);
            if(objDict.ContainsKey(key))
            {
                foreach(var obj in objDict[key])
                {
                    if(obj.name.IndexOf("#GRID#") == 0)
                    {
                       return obj;
                    }
                }
            }

            // The name carries the cell key, which the grids property and this method use to
            // recognise cell objects.
            GameObject grid = new GameObject("#GRID#" + key, typeof(RectTransform));
            grid.AddComponent<GemGrid>();
            grid.transform.SetParent(GameWorld.GetInstance().GridRoot.transform);
            Vector2 gemPosition = GetGemPosition(colIndex, rowIndex);
            grid.GetComponent<RectTransform>().sizeDelta = GetGemSize();
            grid.transform.localPosition = new Vector3(gemPosition.x, gemPosition.y, 0f);
            grid.transform.localScale = new Vector3(1f, 1f, 1f);
            SetObjPosition(grid, colIndex, rowIndex);

            return grid;
        }

        /// <summary>
        /// Same as CreateGrid, so it always returns a cell object and creates one if needed.
        /// </summary>
        public GameObject GetGrid(int colIndex, int rowIndex)
        {
            return CreateGrid(colIndex, rowIndex);
        }

        /// <summary>
        /// Swaps the recorded cells of two tracked gems. If either object lacks GemBase or is not
        /// on the board, nothing changes. Transforms are not moved here.
        /// </summary>
        public void SwapGem(GameObject gem1, GameObject gem2)
        {
            if(gem1.GetComponent<GemBase>() == null)
            {
                return;
            }

            if(gem2.GetComponent<GemBase>() == null)
            {
                return;
            }

            if(!objGridDict.ContainsKey(gem1))
            {
                return;
            }

            if(!objGridDict.ContainsKey(gem2))
            {
                return;
            }

            // Both cells are read before either move, because SetObjPosition replaces the map
            // entries.
            GridData gridData1 = objGridDict[gem1];
            GridData gridData2 = objGridDict[gem2];
            SetObjPosition(gem1, gridData2.colIndex, gridData2.rowIndex);
            SetObjPosition(gem2, gridData1.colIndex, gridData1.rowIndex);
        }

        /// <summary>
        /// Takes the object off the board at once. It then emits after the object is really gone,
        /// whether another caller destroys it first or the DestroyImmediate queued for the next
        /// frame does it. One further frame passes before the emission.
        /// </summary>
        public IObservable<Unit> Destroy(GameObject obj)
        {
            if(obj == null)
            {
                return Observable.ReturnUnit();
            }

            RemoveObj (obj);

            // Only the OnDestroy branch yields true, and the Where keeps just that. The delayed
            // DestroyImmediate itself raises OnDestroy, so the wait ends either way.
            return Observable.Merge(
                obj.OnDestroyAsObservable().Select(_ => { return true; }),
                Observable.ReturnUnit().DelayFrame(1).Do(_ => { DestroyImmediate(obj); }).Select(_ => { return false; })
                )
                .Where(destroyed => { return destroyed; })
                .FirstOrDefault()
                .DelayFrame(1)
                .AsUnitObservable();
        }

        /// <summary>
        /// Weighted pick from the wave's gem chances, returning id 1 when the wave lists none. For
        /// example, with chances A=1 and B=3, total is 4. A roll of 2.5 passes A (running total 1)
        /// and stops at B (running total 4), so B is picked with a 3-in-4 chance.
        /// </summary>
        public int GetRandomGemID()
        {
            WaveConfig waveCfg = StageManager.GetInstance().GemBoardConfig.waves[this.currentWaveIndex.Value];
            List<GemChance> chances = waveCfg.chances;
            
            if(chances.Count == 0)
            {
                return 1;
            }

            float total = 0f;
            foreach (GemChance gc in chances)
            {
                total += gc.chance;
            }
            int randomGemID = chances[0].id;
            float randomValue = UnityEngine.Random.Range(0f, total);
            float accumulateValue = 0f;
            foreach (GemChance gc in chances)
            {
                accumulateValue += gc.chance;
                if(randomValue <= accumulateValue)
                {
                    randomGemID = gc.id;
                    break;
                }
            }
            return randomGemID;
        }

        /// <summary>
        /// Rolls an id with the same weighting as GetRandomGemID and builds an inactive gem for the
        /// pool under GemPool. It returns null and adds nothing when the wave has no chances.
        /// </summary>
        public GameObject IncreaseRandomGem()
        {
            WaveConfig waveCfg = StageManager.GetInstance().GemBoardConfig.waves[this.currentWaveIndex.Value];
            List<GemChance> chances = waveCfg.chances;
            
            if(chances.Count == 0)
            {
                return null;
            }

            float total = 0f;
            foreach (GemChance gc in chances)
            {
                total += gc.chance;
            }
            int randomGemID = chances[0].id;
            float randomValue = UnityEngine.Random.Range(0f, total);
            float accumulateValue = 0f;
            foreach (GemChance gc in chances)
            {
                accumulateValue += gc.chance;
                if(randomValue <= accumulateValue)
                {
                    randomGemID = gc.id;
                    break;
                }
            }

            GameObject obj = CreateGem(randomGemID);            

            randomGems.Add(obj);                        

            obj.transform.SetParent (GameWorld.GetInstance ().GemPool.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;

            return obj;
        }

        /// <summary>
        /// Builds a gem outside the pool, re-rolling until the id is under its flag limits. The gem
        /// is parked inactive under GemPool and returned, not added to randomGems.
        /// </summary>
        public GameObject CreateSafeGem()
        {
            //random for unlimit
            List<GemChance> chances = StageManager.GetInstance().GemBoardConfig.waves[this.currentWaveIndex.Value].chances;
            int randomGemID = GetInstance().GetRandomGemID();
            // Keeps rolling until an id passes the flag limits. If every id that can be rolled is
            // over its limit, the last roll is taken.
            while(true)
            {
                // The loop stops when the roll is under its limits. It also stops when no id with
                // a positive chance is under its limits, since further rolls could not succeed.
                if(!GetInstance().IsGemFlagOverLimit(randomGemID) || !chances.Exists(gc => gc.chance > 0 && !GetInstance().IsGemFlagOverLimit(gc.id)))
                {
                    break;
                }
                randomGemID = GetInstance().GetRandomGemID();                
            }            
            
            //create
            GameObject obj = CreateGem(randomGemID);            

            obj.transform.SetParent (GameWorld.GetInstance ().GemPool.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;

            return obj;
        }

        /// <summary>
        /// Places a spare gem in the given cell. If the pool is empty, it first makes
        /// randomGemsLimit / 2 (25) new ones. It prefers the newest pooled gem whose flags are
        /// under their limits.
        /// </summary>
        public GameObject TakeRandomGem(int colIndex, int rowIndex)
        {            
            //create additional
            if(randomGems.Count == 0)
            {
                for(int i = 0;i < randomGemsLimit / 2;i++)
                {
                    IncreaseRandomGem();
                }
            }

            //check flag limit filter
            int randomIndex = randomGems.Count - 1;
            GameObject obj = null;
            // Scans from the end of the pool. Gems over a flag limit are removed from the pool and
            // destroyed at frame end, and the scan stops at the first acceptable gem.
            for (int i = randomGems.Count - 1; i >= 0; i--)
            {
                obj = randomGems[i];
                GemBase gem = obj.GetComponent<GemBase>();
                if(gem != null)
                {
                    if(!GetInstance ().IsGemFlagOverLimit(gem.config.id))
                    {
                        randomIndex = i;
                        break;
                    }
                    else
                    {
                        obj = randomGems[i];
                        randomGems.RemoveAt(i);
                        UnityEngine.Object.Destroy(obj);
                        continue;
                    }
                }
            }

            //if filter all gems (not able to create movable match)
            //create safe gem
            if(randomGems.Count == 0)
            {
                // Every pooled gem was discarded, so a fresh gem that respects the limits where
                // possible is built instead.
                obj = CreateSafeGem();
            }
            else
            {
                //get max match, last in the random list
                obj = randomGems[randomIndex];
                // The chosen gem leaves the pool before being placed, so it cannot be handed out
                // twice.
                randomGems.RemoveAt(randomIndex);
            }

            InitGem(obj, colIndex, rowIndex);

            return obj;
        }

        /// <summary>
        /// Activates the gem, registers it in the cell, then moves it under GemRoot at the cell's
        /// centre with unit scale.
        /// </summary>
        protected void InitGem(GameObject gem, int colIndex, int rowIndex)
        {
            gem.SetActive (true);
            SetObjPosition(gem, colIndex, rowIndex);
            Vector2 gemPosition = GetGemPosition(colIndex, rowIndex);
            gem.transform.SetParent (GameWorld.GetInstance ().GemRoot.transform);
            gem.transform.localPosition = new Vector3(gemPosition.x, gemPosition.y, 0f);
            gem.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        /// <summary>
        /// Builds a gem from config and places it straight into a cell, bypassing the spare pool
        /// and the flag limits.
        /// </summary>
        public GameObject BuildGem(int id, int colIndex, int rowIndex)
        {
            return BuildGem (StageManager.GetInstance().GemBoardConfig.GetGem(id), colIndex, rowIndex);
        }

        protected GameObject BuildGem(GemConfig gemConfig, int colIndex, int rowIndex)
        {
            GameObject gem = CreateGem(gemConfig);
            InitGem(gem, colIndex, rowIndex);
            return gem;
        }

        /// <summary>
        /// Deferred creation of a placeholder gem with an empty GemConfig, optionally linked to
        /// another object. It is registered in the cell but given no position, size or sprite. Its
        /// "#GEM#DUMMY#" name does not start with "#Gem#", so CatchGemInMousePosition never returns
        /// it.
        /// </summary>
        public IObservable<GameObject> CreateDummyGem(int colIndex, int rowIndex, GameObject link = null)
        {
            return Observable.ReturnUnit()
                .Select(_ => {
                    GameObject obj = new GameObject("#GEM#DUMMY#", typeof(RectTransform));
                    obj.transform.SetParent (GameWorld.GetInstance ().GemRoot.transform);
                    GemBase gem = obj.AddComponent<GemBase> ();
                    gem.Init(new GemConfig());
                    obj.AddComponent<GemMovement> ();
                    obj.AddComponent<UITween> ();
                    obj.AddComponent<GemDummy> ().SetLink(link);
                    obj.AddComponent<GemBlock> ();
                    obj.AddComponent<GemGrid> ();
                    GetInstance().SetObjPosition(obj, colIndex, rowIndex);
                    return obj;
                });
        }

        protected GameObject CreateGem(int id)
        {
            return CreateGem(StageManager.GetInstance().GemBoardConfig.GetGem(id));
        }

        /// <summary>
        /// Returns null for a null config. Otherwise it builds an inactive gem, names it with the
        /// next counter value and sizes it to one cell.
        /// </summary>
        protected GameObject CreateGem(GemConfig gemConfig)
        {
            if(gemConfig == null)
            {
                return null;
            }

            GameObject gem = new GameObject("#Gem#" + useGemID, typeof(RectTransform));
            gem.SetActive(false);
            // Whenever the gem is destroyed by any route, it is dropped from the board's cell
            // bookkeeping.
            gem.OnDestroyAsObservable()
            .Do(_ =>
            {
                RemoveObj(gem);
            })
            .First()
            .Subscribe();
            useGemID++;
            GemBase gemBase = gem.AddComponent<GemBase>();
            gemBase.Init(gemConfig);
            gem.AddComponent<GemMovement>();
            gem.AddComponent<UITween>();
            gem.AddComponent<GemGrid>();
            gem.GetComponent<RectTransform>().sizeDelta = GetGemSize();

            // Attribute set-up is started and not awaited, so it may still be running when the gem
            // is returned.
            gem.DoRxInitAttributes(gemConfig.attributes).Subscribe();
            
            return gem;
        }

        /// <summary>
        /// Read live from the stage config at the current index. The empty setter ignores
        /// assignments.
        /// </summary>
        public WaveConfig currentWave
        {
            get
            {
                return StageManager.GetInstance().GemBoardConfig.waves[currentWaveIndex.Value];
            }

            set{}
        }

        /// <summary>
        /// Returns null when the current wave is the last one.
        /// </summary>
        public WaveConfig nextWave
        {
            get
            {
                if(currentWaveIndex.Value + 1 >= StageManager.GetInstance().GemBoardConfig.waves.Count)
                {
                    return null;
                }
                return StageManager.GetInstance().GemBoardConfig.waves[currentWaveIndex.Value + 1];
            }

            set{}
        }

        public int numCols
        {
            get
            {
                return StageManager.GetInstance().GemBoardConfig.waves[currentWaveIndex.Value].numCols;
            }

            set{}
        }

        public int numRows
        {
            get
            {
                return StageManager.GetInstance().GemBoardConfig.waves[currentWaveIndex.Value].numRows;
            }

            set{}
        }

        /// <summary>
        /// Uses RectTransform.sizeDelta as the board size, which matches the drawn size only when
        /// the board's anchors meet at one point.
        /// </summary>
        public Vector2 GetGemBoardSize()
        {
            RectTransform rt = this.GetComponent<RectTransform>();
            return rt.sizeDelta;
        }

        public float GetGemBoardEdgeSize()
        {
            return gemBoardEdgeSize;
        }

        public float GetGemGap()
        {
            return gemGap;
        }

        /// <summary>
        /// Returns the first GemBase object in the cell, or null when the cell has none.
        /// </summary>
        public GameObject GetGem(int colIndex, int rowIndex)
        {
            List<GameObject> list = GetGems(colIndex, rowIndex);
            if(list.Count > 0)
            {
                return list[0];
            }else{
                return null;
            }
        }

        /// <summary>
        /// Returns a new list each call, holding only GemBase objects, so the grid cell object is
        /// left out.
        /// </summary>
        public List<GameObject> GetGems(int colIndex, int rowIndex)
        {
            List<GameObject> ret = new List<GameObject>();

            string key = GetObjKey(colIndex, rowIndex);
            if(objDict.ContainsKey(key))
            {
                foreach(var obj in objDict[key])
                {
                    if(obj.GetComponent<GemBase>() != null)
                    {
                        ret.Add(obj);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Lists the wave's flag limits that apply to the gem: those sharing at least one flag with
        /// the gem's config. Each limit is added once even if several flags match. An unknown gem
        /// id or a wave without limits gives an empty list.
        /// </summary>
        public List<FlagLimit> GetGemCurrentWaveFlagLimits(int GemID)
        {
            List<FlagLimit> rs = new List<FlagLimit>();

            if(currentWave.flagLimits == null)
            {
                return rs;
            }

            GemConfig config = StageManager.GetInstance().GemBoardConfig.GetGem(GemID);
            if(config != null)
            {        
                foreach(var limit in currentWave.flagLimits)
                {
                    foreach(var flag in limit.flags)
                    {
                        if(config.HasFlag(flag))
                        {
                            FlagLimit one = new FlagLimit();
                            one.flags = limit.flags;
                            one.limit = limit.limit;
                            rs.Add(one);
                            break;
                        }
                    }
                }
            }

            return rs;
        }

        /// <summary>
        /// Returns whether the flag appears in the list, by plain string equality.
        /// </summary>
        public bool FindInLimit(string flag, List<string> flags)
        {
            bool bFind = false;
            foreach(string f in flags)
            {
                if(flag == f)
                {
                    bFind = true;
                    break;
                }
            }

            return bFind;
        }

        /// <summary>
        /// Counts board gems carrying any flag of the limit, each gem once, and reports the limit
        /// as reached when the count is at or above it. For example, with a limit of 3, two
        /// matching gems give false and three give true, which blocks a fourth.
        /// </summary>
        public bool IsFlagOverLimit(FlagLimit flagLimit)
        {
            int gemCount = 0;
            foreach(GameObject obj in gems)
            {
                GemBase gemBase = obj.GetComponent<GemBase>();
                if(gemBase != null)
                {
                    foreach(String flag in gemBase.flags)
                    {
                        if(FindInLimit(flag, flagLimit.flags))
                        {
                            gemCount++;
                            break;
                        }
                    }
                }
            }

            if(gemCount >= flagLimit.limit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when any limit that applies to this gem id is already reached on the board.
        /// </summary>
        public bool IsGemFlagOverLimit(int GemID)
        {
            bool isOverLimit = false;
            if(currentWave.flagLimits != null)
            {
                List<FlagLimit> gemCurWLimits = GetGemCurrentWaveFlagLimits(GemID);
                foreach(FlagLimit limit in gemCurWLimits)
                {
                    if(IsFlagOverLimit(limit))
                    {
                        isOverLimit = true;
                        break;
                    }
                }
            }

            return isOverLimit;
        }    

        /// <summary>
        /// Converts a local position to a clamped cell. Note the result is (row, column), not
        /// (column, row). Rows are counted from the bottom, then flipped so row 0 is the top. For
        /// example, on a 600-wide board with edge 10, gap 5 and 6 columns, the pitch is 97.5, so x
        /// = -200 gives floor(90 / 97.5) = column 0.
        /// </summary>
        public Vector2 GetGemGridByPos(Vector2 pos)
        {
            Vector2 gemSize = GetGemSize();
            Vector2 gemBoardSize = GetGemBoardSize();

            int colIndex = (int)Math.Floor((pos.x - (-gemBoardSize.x / 2 + gemBoardEdgeSize)) / (gemSize.x + gemGap));
            int rowIndex = numRows - 1 - (int)Math.Floor((pos.y - (-gemBoardSize.y / 2 + gemBoardEdgeSize)) / (gemSize.y + gemGap));

            if (colIndex < 0)
            {
                colIndex = 0;
            }
            if (colIndex > numCols - 1)
            {
                colIndex = numCols - 1;
            }
            if (rowIndex < 0)
            {
                rowIndex = 0;
            }
            if (rowIndex > numRows - 1)
            {
                rowIndex = numRows - 1;
            }

            return new Vector2(rowIndex, colIndex);
        }

        /// <summary>
        /// Compares the clamped cells of the two positions. Dragging past the board edge therefore
        /// stays on the edge cell and does not count as a crossing.
        /// </summary>
        public bool MoveCrossGemGrid(Vector2 localPos, Vector2 currentPos)
        {
            Vector2 curGrid = GetGemGridByPos(localPos);
            Vector2 prevGrid = GetGemGridByPos(currentPos);

            return curGrid != prevGrid;
        }

        /// <summary>
        /// Centre of a cell in board-local coordinates, with the origin at the board centre and row
        /// 0 at the top. For example, with a 600-wide board, edge 10, 6 columns and gap 5, each
        /// cell is 92.5 wide. Column 0 sits at x = -243.75 and column 1 at -146.25.
        /// </summary>
        public Vector2 GetGemPosition(int colIndex, int rowIndex)
        {
            Vector2 gemSize = GetGemSize();
            Vector2 gemBoardSize = GetGemBoardSize();

            float gemX = -gemBoardSize.x / 2 + gemBoardEdgeSize + gemSize.x / 2
                + (gemSize.x + gemGap) * colIndex;
            float gemY = gemBoardSize.y / 2 - gemBoardEdgeSize - gemSize.y / 2
                - (gemSize.y + gemGap) * rowIndex;

            return new Vector2(gemX, gemY);
        }

        /// <summary>
        /// Cell size is the board size minus both edges and the gaps between cells, shared evenly.
        /// For example, (600 - 20 - 5 * 5) / 6 = 92.5 across.
        /// </summary>
        public Vector2 GetGemSize()
        {
            Vector2 gemBoardSize = GetGemBoardSize();
            return new Vector2((gemBoardSize.x - gemBoardEdgeSize * 2 - (numCols - 1) * gemGap)
                / numCols,
                (gemBoardSize.y - gemBoardEdgeSize * 2 - (numRows - 1) * gemGap) / numRows);
        }

        /// <summary>
        /// Finds the board object by the name "GemBoard" instead of using this component's own
        /// object.
        /// </summary>
        public Vector2 GetMousePositionInGemBoard()
        {
            return GalriVo.Utility.Coordinate.GetLocalPositionAtMousePosition(GameObject.Find("GemBoard"));
        }

        /// <summary>
        /// Same conversion as GetGemGridByPos but without clamping. It returns (column, row) and
        /// may give negative or too-large indices for points outside the board.
        /// </summary>
        public GridData GetGridByPosition(Vector2 pos)
        {
            Vector2 gemSize = GetGemSize();
            Vector2 gemBoardSize = GetGemBoardSize();

            int colIndex = (int)Math.Floor((pos.x - (-gemBoardSize.x / 2 + gemBoardEdgeSize)) / (gemSize.x + gemGap));
            int rowIndex = numRows - 1 - (int)Math.Floor((pos.y - (-gemBoardSize.y / 2 + gemBoardEdgeSize)) / (gemSize.y + gemGap));

            return new GridData(colIndex, rowIndex);
        }

        /// <summary>
        /// Finds the gem in the cell under the mouse, only if the pointer is close enough to the
        /// cell centre. With noOut true, no clamping is done, so a point off the board finds no
        /// gem. With noOut false, an off-board point is clamped to the nearest edge cell and its
        /// gem is returned without the distance test.
        /// </summary>
        public GameObject FindGemInMousePositionGrid(bool noOut = true)
        {
            GridData gridData = GetGridByPosition(GetMousePositionInGemBoard());
            Vector2 mousePosition = GetMousePositionInGemBoard();
            Vector2 gemSize = GetGemSize();

            int colIndex = gridData.colIndex;
            int rowIndex = gridData.rowIndex;

            bool isOuted = false;
            if (!noOut)
            {
                if (colIndex < 0)
                {
                    isOuted = true;
                    colIndex = 0;
                }
                if (colIndex > numCols - 1)
                {
                    isOuted = true;
                    colIndex = numCols - 1;
                }
                if (rowIndex < 0)
                {
                    isOuted = true;
                    rowIndex = 0;
                }
                if (rowIndex > numRows - 1)
                {
                    isOuted = true;
                    rowIndex = numRows - 1;
                }
            }

            //compare distance
            Vector2 pos = GetGemPosition(colIndex, rowIndex);

            // The catch area is half a cell plus one gap from the centre. For a 92.5-wide cell
            // with gap 5, that is 51.25 either side.
            if (isOuted ||
                (Math.Abs(pos.x - mousePosition.x) <= gemSize.x / 2 + gemGap
                && Math.Abs(pos.y - mousePosition.y) <= gemSize.y / 2 + gemGap))
            {

                return GetGem(colIndex, rowIndex);
            }

            return null;

        }

        /// <summary>
        /// Raycasts the UI under the mouse and returns the first hit whose name starts with
        /// "#Gem#", in the order the EventSystem reports the hits. Otherwise it returns null.
        /// </summary>
        public GameObject CatchGemInMousePosition()
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);
            foreach (var result in results)
            {
                if (result.gameObject.name.IndexOf("#Gem#") == 0)
                {
                    return result.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Pushes a win to Finish subscribers. This ends the spare-gem refill and tells listeners
        /// the wave is won.
        /// </summary>
        public void NotifyWin()
        {
            finishSubject.OnNext(true);
        }

        public void NotifyLose()
        {
            finishSubject.OnNext(false);
        }

        /// <summary>
        /// Raised by Exit. OnExit listeners stop audio and toasts, and the refill timer stops.
        /// </summary>
        public void NotifyExit()
        {
            exitSubject.OnNext(Unit.Default);
        }

        public void NotifyLeaveWave()
        {
            leaveWave.OnNext(Unit.Default);
        }

        public IObservable<bool> Finish()
        {
            return finishSubject.AsObservable();
        }

        /// <summary>
        /// Checks by reference whether the condition is one of the components on the success
        /// object.
        /// </summary>
        public bool IsWinCondition(IGameConditionInterface condition)
        {
            IGameConditionInterface[] successConditions = GameWorld.GetInstance().WaveSuccessCondition.GetComponents<IGameConditionInterface>();
            foreach (var cd in successConditions)
            {
                if(cd == condition)
                {
                    return true;
                }
            }
            return false;
        }

        public IObservable<Unit> SetupInitFill()
        {
            return SetupFill(currentWave.initFill);
        }

        public IObservable<Unit> SetupNormalFill()
        {
            return SetupFill(currentWave.normalFill);
        }

        public IObservable<Unit> SetupPlayerInitFill()
        {
            return SetupFill(currentWave.initPlayerFill);
        }

        public IObservable<Unit> SetupPlayerNormalFill()
        {
            return SetupFill(currentWave.normalPlayerFill);
        }

        /// <summary>
        /// Deferred on subscription. It first removes any fill components on the board. It then
        /// applies the given fill attributes, or adds GFRandom when the list is null or empty.
        /// Finally it adds GFFull if one is not already present.
        /// </summary>
        protected IObservable<Unit> SetupFill(List<AttributeConfig> attributes)
        {
            return Observable.Return(attributes)
                .SelectMany<List<AttributeConfig>, Unit>(attrs =>
                {
                    //little hack for auto cleaning components
                    ObjectUtils.DestroyComponents<IGemBoardFillInterface>(this.gameObject);

                    IObservable<Unit> obs = null;
                    if(attrs != null && attrs.Count > 0)
                    {
                        obs = this.gameObject.DoRxInitAttributes(attributes);
                    }
                    else
                    {
                        obs = Observable.ReturnUnit()
                                .Do(_ => 
                                {
                                    this.gameObject.AddComponent <GFRandom>();
                                });
                    }

                    return obs.Do(_ =>
                            {
                                if(this.gameObject.GetComponent<GFFull>() == null)
                                {
                                    this.gameObject.AddComponent <GFFull>();
                                }
                            });
                });
        }

        /// <summary>
        /// Repeats match-then-fill until the board settles. After a pass with a match and a fill,
        /// it fires the board-check triggers and recurses. When a pass has no match or no fill, it
        /// switches to the normal fill set and returns false. Any outer pass that recursed returns
        /// true. For example, two cascades give true, and a board with no match at all gives false.
        /// </summary>
        public IObservable<bool> MatchAndFillGemsUntilFinish()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => {
                    return MatchGems();
                })
                .SelectMany<bool, bool>(_hasMatch => {
                    if(_hasMatch)
                    {
                        return FillGems()
                            .SelectMany(
                                _v => GameRxUtil.DoRxComponentsBySequence<IGameStatusAtCheckGemBoard, Unit>(GameObjectType.ALL, "Trigger")
                                .Select(_ => _v)
                                );
                    }
                    else
                    {
                        return Observable.Return(false);
                    }
                })
                .SelectMany<bool, bool>(_hasFill => {
                    if(_hasFill)
                    {
                        return MatchAndFillGemsUntilFinish()
                            .Select(_ => true);
                    }
                    else
                    {
                        return SetupNormalFill().Select(__ => false);
                    }
                });
        }

        /// <summary>
        /// Makes the board visible again, undoing the hide in InitWave. It runs FillGems on each
        /// fill component one after another and reports true if any of them filled something. After
        /// a fill, every gem's GemBlockDisabler is removed.
        /// </summary>
        public IObservable<bool> FillGems()
        {
            return Observable.ReturnUnit()
                .Do(_ =>
                {
                    CanvasGroup cg = this.GetComponent<CanvasGroup>();
                    if(cg != null)
                    {
                        cg.alpha = 1f;
                    }
                })
                .SelectMany(_ =>
                {
                    List<IObservable<bool>> list = this.gameObject.CallComponentsFuncAsObservables<IGemBoardFillInterface, bool>("FillGems");
                    // Concat runs the fill components in turn, not at once, and ToArray gathers
                    // every result before they are checked.
                    return Observable.ToArray(Observable.Concat(list))
                        .SelectMany(hasFills =>
                        {
                            foreach(var hasFill in hasFills)
                            {
                                if(hasFill)
                                {
                                    return Observable.Return(true);
                                }
                            }
                            return Observable.Return(false);
                        });
                })
                .Do(hasFill =>
                {
                    if(hasFill)
                    {
                        foreach (var obj in gems)
                        {
                            GemBlockDisabler blockDisabler = obj.GetComponent<GemBlockDisabler>();
                            if (blockDisabler != null)
                            {
                                blockDisabler.Remove();
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Delegates to the match controller added by InitWave. Before that controller exists it
        /// simply reports no match.
        /// </summary>
        public IObservable<bool> MatchGems(bool playerMatch = false)
        {
            GemBoardMatchController matchController = this.GetComponent<GemBoardMatchController>();
            if(matchController != null)
            {
                return matchController.DoMatch(playerMatch);
            }
            return Observable.Return(false);
        }
    }
}
