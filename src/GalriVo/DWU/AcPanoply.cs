/*
 * Plays a separately loaded scene as an ability cast and waits for it to end before tearing it
 * down. Attribute init stores the scene name and hides the skip button. Cast init then silences
 * scene audio listeners, subscribes to the Tardis end event and loads the scene additively, first
 * from an asset bundle and, if that fails, from build resources. It then waits for either the end
 * event or a skip click, stops all audio, restores listener states, and unloads the scene and any
 * bundle it loaded. The listener snapshot, the finish subject and the loaded bundle path are
 * fields shared across these steps, so attribute init must run before a cast.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using Miverix.Panoply;
using UniRx;
using UnityEngine.UI;
using GalriVo.DWU.UI;

namespace GalriVo.DWU
{
    public class AcPanoply : MonoBehaviour, IGameAttributeInterface, IAbilityCastInterface
    {
        /// <summary>
        /// Scene name from attribute parameter 0; used to find the bundle entry (ignoring case) and
        /// to load and unload the scene.
        /// </summary>
        protected string filename = string.Empty;
        /// <summary>
        /// Gates for the two load sources in the cast chain: the bundle source runs first when
        /// enabled, and resources run only when the bundle source is off or has failed.
        /// </summary>
        protected bool allowLoadFromResource = true;
        protected bool allowLoadFromAssetbundle = true;
        /// <summary>
        /// Set only after a bundle scene load finishes; the cast's last step unloads it and resets
        /// it to null, so null means there is nothing to unload.
        /// </summary>
        protected string loadedAssetBundle;
        /// <summary>
        /// Visible only between the end of loading and the end of the wait; a click on it ends the
        /// wait just as the Tardis end event does.
        /// </summary>
        protected GameObject skipButton;
        protected Subject<Unit> panoplyFinishOBS;
        /// <summary>
        /// Enabled state of each listener found when the cast starts, so ResetEnvironment can put
        /// every one back as it was.
        /// </summary>
        protected Dictionary<AudioListener, bool> audioListenerStatus = new Dictionary<AudioListener, bool>();

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            // A fresh subject per attribute init, and another per cast (RegisterPanoplyFinish); it
            // completes after the first finish signal.
            panoplyFinishOBS = new Subject<Unit>();
            // Hidden here so it cannot be clicked before a cast has loaded its scene.
            skipButton = GameWorld.Find("OverlayUI/SkipButton");
            skipButton.SetActive(false);

            attribute.InitParameter(0, ref filename);

            return Observable.ReturnUnit();
        }

        IObservable<Unit> IAbilityCastInterface.Init(GameObject caster)
        {
            // Order matters: listeners are snapshotted and silenced before loading, the finish
            // handler is attached before the scene can raise its end event, and the scene is
            // unloaded only after listeners are restored. If a step throws (ResetEnvironment does
            // when more than one Tardis exists), the chain ends in an error and the later teardown
            // steps do not run.
            return Observable.ReturnUnit()
                .Do(_ => InitEnvironment())
                .Do(_ => RegisterPanoplyFinish())
                .Do(_ => Bootstrap.Instance.ShowMiniLoadingOverlay(true))
                .SelectMany( _ => SuperHackyAudioListenerCode() )
                .SelectMany(_ => Observable.Return(true)
                    .SelectMany(v => {
                        // v is always true here, so the branch depends only on
                        // allowLoadFromAssetbundle; the result is inverted into "still needs
                        // loading", so a bundle load that succeeds passes false on and the
                        // resources step is skipped.
                        if(v && allowLoadFromAssetbundle) {
                            return PlayWithAssetbundle().Select(result => !result);
                        } else {
                            return Observable.Return(true);
                        }
                    })
                    .SelectMany(isNeedLoad => {
                        // Reached with true when the bundle step is off or failed; the value
                        // passed on from here is not checked later, so the chain moves on to the
                        // wait in either case.
                        if(isNeedLoad && allowLoadFromResource) {
                            return PlayWithResources().Select(result => !result);
                        } else {
                            return Observable.Return(true);
                        }
                    })
                )
                .Do(_ => skipButton.SetActive(true))
                .Do(_ => Bootstrap.Instance.ShowMiniLoadingOverlay(false))
                .SelectMany( _ => OnPanoplyFinish() )
                .Do(_ => UnRegisterPanoplyFinish())
                .Do(_ => Fabric.EventManager.Instance.PostEvent("Stop/ALL"))
                .Do(_ => ResetEnvironment())
                .SelectMany(_ => {
                    // Unloaded by the same name it was loaded with, whichever source loaded it.
                    var op = SceneManager.UnloadSceneAsync(filename);
                    return op.AsAsyncOperationObservable();
                })
                .Do(_ => {
                    if(!string.IsNullOrEmpty(loadedAssetBundle)) {
                        // unload asset bundle
                        AssetBundles.AssetBundleManager.UnloadAssetBundle(loadedAssetBundle);
                        loadedAssetBundle = null;
                    }
                })
                .AsUnitObservable();
        }

        /// <summary>
        /// Returns true once the scene has loaded from a bundle; any exception along the way, such
        /// as a failed download or a scene missing from the index, is caught and becomes false so
        /// the caller can fall back to resources.
        /// </summary>
        private IObservable<bool> PlayWithAssetbundle()
        {
            return Observable.ReturnUnit()
                .Do(_ => AssetBundles.AssetBundleManager.SetSourceAssetBundleDirectory("/AssetBundles/" + AssetBundles.Utility.GetPlatformName()) )
                .SelectMany(_ => {
                    // An existing "AssetBundleManager" object means the manager was already set
                    // up, so initialization runs only when it is absent.
                    if(GameObject.Find("AssetBundleManager") == null) {
                        var op = AssetBundles.AssetBundleManager.Initialize();
                        // Polls every 0.1 s until the operation reports done; a null operation
                        // counts as done at once.
                        return Observable.Interval(TimeSpan.FromSeconds(.1f))
                            .Where(__ => op == null ? true : op.IsDone())
                            .First()
                            .AsUnitObservable();
                    } else {
                        return Observable.ReturnUnit();
                    }
                })
                .SelectMany(_ => {
                    var url = GalriVo.Utility.Path.ReadSystem("storypacks_assetbundles.json");
                    return UniRx.ObservableWWW.GetWWW(url)
                        .Select(www => {
                            // The index is a JSON object of groups, each a list of entries with
                            // "filename" and "path" keys; the first entry whose filename matches,
                            // ignoring case, supplies the bundle path.
                            var json = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, string>>>>(www.text);
                            foreach(var group in json) {
                                foreach(var entry in group.Value) {
                                    if(entry["filename"].ToLower() == filename.ToLower()) {
                                        return entry["path"];
                                    }
                                }
                            }
                            // Caught by the Catch below, so an unlisted scene yields false rather
                            // than an error.
                            throw new Exception("scene not found in assetbundle");
                        });
                })
                .SelectMany(path => {
                    // Polled the same way as initialization; the path is stored only after the
                    // load finishes, so a load that fails leaves nothing for the cast to unload.
                    var op = AssetBundles.AssetBundleManager.LoadLevelAsync(path, filename, true);
                    return Observable.Interval(TimeSpan.FromSeconds(.1f))
                            .Where(__ => op == null ? true : op.IsDone())
                            .First()
                            .Do(_ => {
                                loadedAssetBundle = path;
                            });
                })
                .Select(_ => {
                    return true;
                })
                .Catch<bool, Exception>(err => {
                    return Observable.Return(false);
                });
        }

        /// <summary>
        /// Loads the scene additively from the build by name; any exception from the load is caught
        /// and turns into false.
        /// </summary>
        private IObservable<bool> PlayWithResources()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => {
                    var op = SceneManager.LoadSceneAsync(filename, LoadSceneMode.Additive);
                    return op.AsAsyncOperationObservable();
                })
                .Select(op => op == null || op.isDone)
                .Select(_ => {
                    return true;
                })
                .Catch<bool, Exception>(err => {
                    return Observable.Return(false);
                });
        }

        IObservable<List<GameObject>> IAbilityCastInterface.Search(GameObject caster)
        {
            // This cast selects no targets and yields a single null list.
            return Observable.Return((List<GameObject>)null);
        }

        protected void InitEnvironment()
        {
            // Cleared so that listeners recorded by an earlier cast are not restored again.
            audioListenerStatus.Clear();

            // to prevent more than one listener running
            var audioListeners = FindObjectsOfType<AudioListener>();
            if(audioListeners != null) {
                foreach (var listener in audioListeners) {
                    // Recorded before disabling, so a listener that was already off stays off
                    // after restore.
                    audioListenerStatus[listener] = listener.enabled;
                    listener.enabled = false;
                }
            }

            if(skipButton != null) {
                skipButton.SetActive(false);
            }
        }

        protected void ResetEnvironment()
        {
            // More than one Tardis throws before any listener is restored, which ends the cast
            // chain with an error.
            var tardises = FindObjectsOfType<Tardis>();
            if (tardises != null && tardises.Length > 1)
                throw new Exception("Only one TARDIS should exist.");

            // rollback
            foreach(var pair in audioListenerStatus) {
                // Puts back the states recorded at cast start, which also undoes the listener that
                // SuperHackyAudioListenerCode turned on.
                pair.Key.enabled = pair.Value;
            }

            if(skipButton != null) {
                skipButton.SetActive(false);
            }
        }

        protected void RegisterPanoplyFinish()
        {
            // Removing the handler first keeps it from being attached twice when casts repeat; the
            // last cast's subject has completed, so each cast signals a fresh one.
            UnRegisterPanoplyFinish();
            panoplyFinishOBS = new Subject<Unit>();
            Tardis.panoplyEnded += OnPanoplyFinishFromTardis;
        }

        protected void UnRegisterPanoplyFinish()
        {
            Tardis.panoplyEnded -= OnPanoplyFinishFromTardis;
        }

        /// <summary>
        /// Tardis end-event handler: it detaches itself, then emits once and completes the current
        /// subject, which releases the wait in OnPanoplyFinish.
        /// </summary>
        protected void OnPanoplyFinishFromTardis()
        {
            UnRegisterPanoplyFinish();
            panoplyFinishOBS.OnNext(Unit.Default);
            panoplyFinishOBS.OnCompleted();
        }

        /// <summary>
        /// Finds the highest step index at which any Panel, Caption or Artwork state script holds
        /// something other than "Hold", then checks every frame until PanoplyCore.interpolatedStep
        /// passes that point.
        /// </summary>
        protected IObservable<Unit> OnPanoplyFinishByDetect()
        {
            return Observable.ReturnUnit()
                .SelectMany(_ => {
                    var index_last = 0;

                    var panels = FindObjectsOfType<Panel>();
                    foreach(var panel in panels) {
                        for(var i = 0; i < panel.frameStateScript.Count; i++) {
                            if(panel.frameStateScript[i] != "Hold") {
                                if(i > index_last)
                                    index_last = i;
                            }
                        }
                    }

                    var captions = FindObjectsOfType<Caption>();
                    foreach(var caption in captions) {
                        for(var i = 0; i < caption.stateScript.Count; i++) {
                            if(caption.stateScript[i] != "Hold") {
                                if(i > index_last)
                                    index_last = i;
                            }
                        }
                    }

                    var arts = FindObjectsOfType<Artwork>();
                    foreach(var art in arts) {
                        for(var i = 0; i < art.stateScript.Count; i++) {
                            if(art.stateScript[i] != "Hold") {
                                if(i > index_last)
                                    index_last = i;
                            }
                        }
                    }

                    var sequencer = FindObjectOfType<PanoplySequencer>();
                    var scene = FindObjectOfType<PanoplyScene>();
                    var task = Observable.EveryUpdate()
                        .Where(__ => {
                            // If every entry is "Hold" or every list is empty, index_last stays 0
                            // and this never emits.
                            if(index_last <= 0) 
                                return false;

                            // Example: the last non-Hold entry at index 4 gives 3.999, so the
                            // signal fires once the step exceeds 3.999.
                            var last = (float)(index_last - 1f + .999);

                            return PanoplyCore.interpolatedStep > last;
                        })
                        .AsUnitObservable();

                    return task.First();
                });
        }

        /// <summary>
        /// Emits once, on whichever comes first, the finish subject or a skip button click, and
        /// then completes; without a skip button only the Tardis event can end the wait.
        /// </summary>
        protected IObservable<Unit> OnPanoplyFinish()
        {
            var win = Observable.Merge(panoplyFinishOBS);
            if(skipButton != null) {
                win = Observable.Merge(win, skipButton.GetComponent<Button>().OnClickAsObservable());
            }

            return win.FirstOrDefault();
        }

        /// <summary>
        /// Enables only listeners on an object named exactly "PF_FabricMAnager" (case-sensitive
        /// compare) and disables all others; because InitEnvironment already recorded their states,
        /// ResetEnvironment undoes this.
        /// </summary>
        IObservable<Unit> SuperHackyAudioListenerCode()
        {
            // only one instance, keep others disable
            var audioListeners = FindObjectsOfType(typeof(AudioListener));
            if(audioListeners == null) {
                Debug.LogWarning("SuperHacky code found no audio listeners in the scene!");
                return Observable.ReturnUnit();
            }

            for (int i = 0; i < audioListeners.Length; i++)
            {
                // Entries that are not AudioListener instances come out null and are skipped.
                var listener = audioListeners[i] as AudioListener;

                if( listener == null ) { continue; }

                if( string.Compare(listener.gameObject.name, "PF_FabricMAnager") == 0 )
                {
                    listener.enabled = true;
                }
                else
                {
                    listener.enabled = false;
                }
            }
            return Observable.ReturnUnit();
        }
    }
}
