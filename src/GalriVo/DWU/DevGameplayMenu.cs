/*
 * A developer panel that browses the stage folders, loads a stage or wave, and injects game events
 * for testing. Start binds the panel's labels and buttons, then opens the current folder through
 * GoStage. GoStage either hands a wave selection to listeners as GS_GO_STAGE, or clears the list
 * and rebuilds it one frame later from the folder or stage file. Each rebuilt button calls GoStage
 * again with its label appended to currentFilePath. Other components exchange GameStatus values
 * through statusSubject, which only exists once Start has run.
 */
using System;
using System.Collections.Generic;
using GalriVo.Utility;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GalriVo.DWU  {
public class DevGameplayMenu : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so GetInstance returns null before any panel has woken and returns the latest
    /// one after that.
    /// </summary>
    private static DevGameplayMenu instance;

    protected GameObject stageContentObject;
    protected bool closed = true;
    /// <summary>
    /// The panel's x position at Start, taken as its closed position; ToggleMenu slides between
    /// this and the open position.
    /// </summary>
    protected float closedX;
    protected ReactiveProperty<string> currentFilePath;
    protected Subject<GameStatus> statusSubject;
    /// <summary>
    /// Set by GoStage just before GS_GO_STAGE is emitted, so listeners read the stage path and wave
    /// number from these fields.
    /// </summary>
    public string GoParamPath;
    public int GoParamWave;

    void Awake () {
        instance = this;
    }

    public static DevGameplayMenu GetInstance () {
        return instance;
    }

    // Use this for initialization
    void Start () {
        statusSubject = new Subject<GameStatus> ();
        closedX = GetComponent<RectTransform> ().localPosition.x;
        stageContentObject = GameObject.Find ("StageContent");

        // Seeded from StageManager's path once; after that only GoStage updates it.
        currentFilePath = new ReactiveProperty<string> (StageManager.GetInstance ().CurrentPath.Value);
        currentFilePath.Subscribe (p => {
            GameObject.Find ("StagePath").GetComponent<TextMeshProUGUI> ().text = p;
        });
        StageManager.GetInstance ().CurrentStageName.Subscribe (p => {
            GameObject.Find ("StageName").GetComponent<TextMeshProUGUI> ().text = p;
        });

        Dropdown localeList = GameObject.Find ("LocaleList").GetComponent<Dropdown> ();
        // Preselects the dropdown entry whose text equals the active locale code; if none matches,
        // the dropdown keeps its default.
        for (int j = 0; j < localeList.options.Count; j++) {
            if (localeList.options[j].text == LocaleTable.GetInstance ().code) {
                localeList.value = j;
                break;
            }
        }
        localeList.onValueChanged.AsObservable ().Subscribe (_ => {
            LocaleTable.GetInstance ().SetLanguageCode (localeList.options[localeList.value].text);
        });
        // SelectMany subscribes to the Refresh observable for each click, so the reload runs on
        // every press.
        GameObject.Find ("ReloadLocaleButton").GetComponent<Button> ().OnClickAsObservable ()
            .SelectMany (_ => LocaleTable.GetInstance ().Refresh ())
            .Subscribe (_ => {

            });

        GameObject.Find ("ReloadStageListButton").GetComponent<Button> ().OnClickAsObservable ()
            .Do (_ => {
                statusSubject.OnNext (GameStatus.GS_RELOAD);
            })
            .Subscribe (_ => {

            });
        GameObject.Find ("NextWaveButton").GetComponent<Button> ().OnClickAsObservable ()
            .Do (_ => {
                statusSubject.OnNext (GameStatus.GS_GO_NEXT_WAVE);
            })
            .Subscribe (_ => {

            });
        GameObject.Find ("WinButton").GetComponent<Button> ().OnClickAsObservable ()
            .Do (_ => {
                GemBoard.GetInstance ().NotifyWin ();
            })
            .Subscribe (_ => {

            });
        GameObject.Find ("LoseButton").GetComponent<Button> ().OnClickAsObservable ()
            .Do (_ => {
                GemBoard.GetInstance ().NotifyLose ();
            })
            .Subscribe (_ => {

            });

        // Opens the folder StageManager reports as current, so the list matches the stage already
        // loaded.
        GoStage (StageManager.GetInstance ().CurrentFolder.Value);
    }

    /// <summary>
    /// statusSubject is created in Start, so calling this or ReceiveGameStatus earlier fails.
    /// </summary>
    public void SendGameStatus (GameStatus status) {
        statusSubject.OnNext (status);
    }

    public IObservable<GameStatus> ReceiveGameStatus () {
        // AsObservable hides the Subject, so subscribers can listen but cannot push statuses
        // through the returned stream.
        return statusSubject.AsObservable ();
    }

    protected void ToggleMenu () {
        // Stops any running slide first, so a toggle during an animation starts from the current
        // position.
        GetComponent<UITween> ().Stop ();
        RectTransform rectTransform = GetComponent<RectTransform> ();
        if (closed) {
            GameWorld.Find ("ToggleMenu").GetComponent<CanvasGroup> ().alpha = 1f;
            // The open target is the closed x plus the panel width plus a 5-unit gap; with closedX
            // -300 and width 250 the panel slides to -45.
            GetComponent<UITween> ().DoMove (0.3f, closedX + rectTransform.sizeDelta.x + 5f, rectTransform.localPosition.y, iTween.EaseType.easeInQuad)
                .Subscribe (_ => { });
        } else {
            GameWorld.Find ("ToggleMenu").GetComponent<CanvasGroup> ().alpha = 0f;
            GetComponent<UITween> ().DoMove (0.3f, closedX, rectTransform.localPosition.y, iTween.EaseType.easeInQuad)
                .Subscribe (_ => { });
        }
        closed = !closed;
    }

    protected void ClearStageItems () {
        // Destroy takes effect only after the current frame, so childCount stays fixed during the
        // loop and each index is visited.
        for (int i = 0; i < stageContentObject.transform.childCount; i++) {
            Transform child = stageContentObject.transform.GetChild (i);
            Destroy (child.gameObject);
        }
    }

    /// <summary>
    /// Returns false when the KeepWave object or its Toggle is missing, not only when it is
    /// unchecked.
    /// </summary>
    public bool IsKeepWave () {
        GameObject keepWaveObj = GameObject.Find ("KeepWave");
        if (keepWaveObj == null) {
            return false;
        }
        Toggle keepWaveToggle = keepWaveObj.GetComponent<Toggle> ();
        if (keepWaveToggle == null) {
            return false;
        }
        return keepWaveToggle.isOn;
    }

    protected void GoStage (string p) {
        // Strips ".json" so paths match the list labels, which carry no extension.
        p = p.Replace (".json", string.Empty);
        if (p.IndexOf ("/Wave:") >= 0) {
            // The +6 skips the "/Wave:" marker; "Stages/A/S1/Wave:3" yields 3. The stage path is
            // taken from currentFilePath, not from p.
            int waveStartIndex = p.IndexOf ("/Wave:") + 6;
            int waveNumber = int.Parse (p.Substring (waveStartIndex));
            GoParamPath = currentFilePath.Value;
            GoParamWave = waveNumber;
            statusSubject.OnNext (GameStatus.GS_GO_STAGE);
            return;
        }
        Observable.ReturnUnit ()
            .Do (_ => { ClearStageItems (); })
            .DelayFrame (1) // wait for game destroyed
            .Do (_ => {
                // "Stages/A/.." becomes "Stages/A" and is cut at its last slash to "Stages", which
                // is opened again by a recursive GoStage.
                if (p.IndexOf ("/..") >= 0) {
                    p = p.Replace ("/..", string.Empty);
                    // A path that reduces to "Stages/" returns here without opening anything.
                    if (p != "Stages/") {
                        int lastIndex = p.LastIndexOf ("/");
                        if (lastIndex >= 0) {
                            p = p.Substring (0, lastIndex);
                            GoStage (p);
                        }
                    }
                    return;
                }
                currentFilePath.Value = p;
                StageManager.GetInstance ().IsStage (p)
                    .Do (isStage => {
                        List<string> items = new List<string> ();
                        // Only the root "Stages" folder gets no ".." entry.
                        if (p != "Stages") {
                            items.Add ("..");
                        }
                        if (isStage) {
                            // A stage shows one "Wave:N" item per wave in its JSON config,
                            // numbered from 1; a folder shows its child node names.
                            string stageUrl = Path.ReadSystem (p + ".json");

                            ObservableWWW.GetWWW (stageUrl)
                                .Do (www => {
                                    GameConfig config = Newtonsoft.Json.JsonConvert.DeserializeObject<GameConfig> (www.text);
                                    for (int i = 1; i <= config.gemboard.waves.Count; i++) {
                                        items.Add ("Wave:" + i);
                                    }
                                    CreateStageItems (items);

                                })
                                .Subscribe (www => { });
                        } else {
                            StageManager.GetInstance ().GetStageListByPath (p)
                                .Do (nodes => {
                                    foreach (StageNode node in nodes) {
                                        items.Add (node.name);
                                    }
                                    CreateStageItems (items);

                                })
                                .Subscribe (_ => { });

                        }
                    })
                    .Subscribe (_ => { });

            })
            .Subscribe (_ => { });

    }

    protected void CreateStageItems (List<string> items) {
        foreach (string item in items) {
            GameObject button = GameObject.Instantiate ((GameObject) Resources.Load ("Prefabs/Dev/StageButton"));
            button.transform.SetParent (stageContentObject.transform, false);
            button.GetComponentInChildren<Text> ().text = item;
            button.GetComponent<Button> ().OnClickAsObservable ()
                .Subscribe (_ => {
                    // The label is read when the button is clicked, and the new path is passed to
                    // GoStage, which treats ".." and "Wave:N" labels as special cases.
                    string selected = button.GetComponentInChildren<Text> ().text;
                    GoStage (currentFilePath + "/" + selected);
                });
        }
    }
}
}
