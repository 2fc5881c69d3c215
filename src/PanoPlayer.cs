/*
 * Lists the scenes of one of four hard-coded packs as buttons and plays a chosen scene additively,
 * trying an asset bundle first and the built-in scene list second. Start instantiates the audio
 * prefabs and, one frame later, fills the list with the "dalek" pack. PlayScene records
 * activeSceneName before loading ends. Stop clears that name and unloads the scene through
 * AsyncStop, which then either plays the next scene of the pack, wrapping to the first, or shows
 * the browser again. Update enables the play button and toggles only while a single scene is
 * loaded.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using AssetBundles;
using GalriVo.DWU;
using GalriVo.Utility;
using Newtonsoft.Json;
using TMPro;

public class PanoPlayer : MonoBehaviour
{
    [SerializeField]
    private GameObject sceneButton;
    
    [SerializeField]
    private GameObject scrollViewContent;

    [SerializeField]
    private GameObject browser;

    [SerializeField]
    private GameObject packSelector;
    
    [SerializeField]
    private Button playButton;
    
    [SerializeField]
    private GameObject subtitleToggle;
    
    [SerializeField]
    private GameObject autoNextToggle;
    
    /// <summary>
    /// When true, AsyncStop moves on to the next name in currentPack instead of showing the
    /// browser; StopPressed clears it, but a stop from the Tardis event keeps it.
    /// </summary>
    private bool autoNextEnabled;

    /// <summary>
    /// Empty means nothing is playing, which makes Stop do nothing.
    /// </summary>
    private string activeSceneName = string.Empty;

    private string activeScene;

    /// <summary>
    /// Path of the bundle holding the current scene; null or empty when none is held, so
    /// UnloadCurrentAssetBundle can be called more than once.
    /// </summary>
    private string loadedAssetBundle;

    /// <summary>
    /// Names shown as buttons and walked by auto next; null until SwitchToPack first runs, one
    /// frame after Start.
    /// </summary>
    private string[] currentPack;

    /// <summary>
    /// Resource paths that Start instantiates once each.
    /// </summary>
    private string[] fabricPrefabs = {"Prefabs/Audio/PF_Story01_Dalek", "Prefabs/Audio/PF_VO_01Dalek", "Prefabs/Audio/PF_Story02_PolyOptra", "Prefabs/Audio/PF_VO_02PolyOptra", "Prefabs/Audio/PF_Story03_LoTL", "Prefabs/Audio/PF_VO_03LotL", "Prefabs/Audio/PF_VO_04SilentStreets"};

    /// <summary>
    /// This array and the three below list scene names in button and auto-next order;
    /// PlayWithAssetbundle matches each against the json filenames ignoring case.
    /// </summary>
    private string[] dalek =   {"Dalek_S1", "Dalek_S2", "Dalek_S3",  "Dalek_S4",  "Dalek_S5",  "Dalek_S6",  "Dalek_S7",  "Dalek_S8",  "Dalek_S9",  "Dalek_S10", "Dalek_S11", "Dalek_S12", "Dalek_S13", "Dalek_S14", "Dalek_S15", "Dalek_S17", "Dalek_S19", "Dalek_S22", "Dalek_S23a", "Dalek_S23b", "Dalek_S24a", "Dalek_S24b", "Dalek_S24c", "Dalek_S24d", "Dalek_S25", "Dalek_S26", "Dalek_S27", "Dalek_S28", "Dalek_S29", "Dalek_S30", "Dalek_S31", "Dalek_S32", "Dalek_S33", "Dalek_PaidS1",  "Dalek_PaidS2a",  "Dalek_PaidS2b",  "Dalek_PaidS3",  "Dalek_PaidS4",  "Dalek_PaidS5",  "Dalek_PaidS8",  "Dalek_PaidS10",  "Dalek_PaidS13", "Dalek_PaidS18", "Dalek_PaidS24", "Dalek_PaidS25", "Dalek_PaidS26", "Dalek_PaidS26b", "Dalek_PaidS26c", "Dalek_PaidS27", "Dalek_PaidS29", "Dalek_PaidS31", "Dalek_PaidS37", "Dalek_PaidS39", "Dalek_PaidS43", "Dalek_PaidS44", "Dalek_PaidS51", "Dalek_PaidS52", "Dalek_PaidS54", "Dalek_PaidS56", "Dalek_PaidS59", "Dalek_PaidS60", "Dalek_PaidS63"};
    
    private string[] orphans = {"002_S1", "002_S2", "002_S3", "002_S4", "002_S5", "002_S7", "002_S8", "002_S8b", "002_S9", "002_S10a", "002_S10a2", "002_S10b", "002_S11", "002_S13", "002_S14", "002_S15", "002_S18a", "002_S18b", "002_S19", "002_s21", "002_s23", "002_S25", "002_S26", "002_S27", "002_S29", "002_S30", "002_S32", "002_S32b", "002_S34", "002_S35"};

    private string[] lady = {"003_S1", "003_S2", "003_S4", "003_S5", "003_S6", "003_S7", "003_S8", "003_S9a", "003_S9b", "003_S10", "003_S12", "003_S13", "003_S14", "003_S15a", "003_S15b", "003_S17", "003_S18", "003_S18b", "003_S19", "003_S20", "003_S23", "003_S24", "003_S25", "003_S26", "003_S27", "003_S28", "003_S30", "003_S32", "003_S34", "003_S34b", "003_S37"};

    private string[] barry =   {"004_S1", "004_S1a", "004_S1b", "004_S2", "004_S3a", "004_S3b", "004_S4", "004_S5", "004_S6a", "004_S6b", "004_S8", "004_S9", "004_S10", "004_S10a", "004_S11", "004_S13", "004_S14", "004_S15", "004_S16", "004_S18", "004_S19", "004_S19a", "004_S20", "004_S20a", "004_Newspaper1", "004_Newspaper2", "004_Newspaper3", "004_Newspaper4", "004_Newspaper5"};

    void Awake()
    {
        // Subscribes with an empty handler so the returned observable runs.
        Main.Init(true, null).Subscribe(_ => {});
    }

    void Start()
    {
        Main.LoadFabricPrefab();

        for (int i = 0; i < fabricPrefabs.Length; ++i) {
            Instantiate(Resources.Load(fabricPrefabs[i]));
        }
        
        // Builds the dalek pack's buttons one frame after Start rather than during it.
        Observable.ReturnUnit().DelayFrame(1).Subscribe(_ => { SwitchToPack("dalek"); });

        // Every panoplyEnded raised by Tardis calls Stop, which is what lets auto next continue
        // from scene to scene.
        Tardis.panoplyEnded += OnPanoplyFinishFromTardis;

        TardisSubtitler.EnableSubtitles = true;
    }

    void Update()
    {
        // sceneCount is 1 when only the player scene is loaded, so these controls are usable only
        // when no story scene is open; each reference may be left unassigned, hence the null
        // checks.
        if(playButton != null)
            playButton.interactable = SceneManager.sceneCount == 1;
        
        if(packSelector != null)
            packSelector.gameObject.SetActive(SceneManager.sceneCount == 1);
        
        if(subtitleToggle != null)
            subtitleToggle.SetActive(SceneManager.sceneCount == 1);

        if(autoNextToggle != null)
            autoNextToggle.SetActive(SceneManager.sceneCount == 1);
    }

    void SetBrowserVisible(bool visible)
    {
        browser.SetActive(visible);
    }
    
    /// <summary>
    /// PlayWithAssetbundle emits true on success; negating it makes isNeedLoad true only on
    /// failure, which falls back to PlayWithResources. Example: the json has no entry for the name,
    /// the bundle stream emits false, isNeedLoad is true, and the built-in scene is loaded. The
    /// browser is hidden at once, not when loading ends.
    /// </summary>
    public void PlayScene(string sceneName)
    {
        // Built-in scenes are loaded only when the asset bundle path reports false.
        Observable.ReturnUnit().SelectMany(_ => 
        {
            return Observable.Return(true).SelectMany(v=>
            {
                return PlayWithAssetbundle(sceneName).Select(result => !result);
            }).SelectMany(isNeedLoad =>
            {
                if(isNeedLoad)
                    return PlayWithResources(sceneName).Select(result => !result);
                
                return Observable.Return(true);
            });
        }).Subscribe(_ =>
        {
            // Stopped while it was still loading: Stop found nothing to unload, so the scene and
            // its bundle are unloaded now that it has loaded.
            if(activeSceneName != sceneName && SceneManager.GetSceneByName(sceneName).isLoaded)
                SceneManager.UnloadSceneAsync(sceneName).AsAsyncOperationObservable().Subscribe(__ => UnloadCurrentAssetBundle());
        });
        
        // Set before loading finishes, so a Stop while it loads clears it and the scene is unloaded
        // once loaded.
        activeSceneName = sceneName;
        Debug.LogFormat("playing scene {0}", activeSceneName);
        SetBrowserVisible(false);
    }

    /// <summary>
    /// Clears auto next first, so a stop by the user shows the browser instead of starting the next
    /// scene.
    /// </summary>
    public void StopPressed()
    {
        OnAutoNextToggleChange(false);
        Stop();
    }

    public void Stop()
    {
        // An empty name means nothing is playing or a stop has already begun, so repeated calls do
        // nothing.
        if(!string.IsNullOrEmpty(activeSceneName))
        {
            // Stops all audio events before the scene is unloaded.
            Fabric.EventManager.Instance.PostEvent("Stop/ALL");
            // Only logs each loaded scene; no state changes here.
            int c = SceneManager.sceneCount;
            for(int i=0; i<c; ++i)
            {
                Debug.LogFormat("active scene {0} name {1}",
                    i, SceneManager.GetSceneAt(i).name);
            }

            // The name is passed as an argument because the field is cleared on the next line
            // while the coroutine is still running.
            StartCoroutine(AsyncStop(activeSceneName));

            activeSceneName = string.Empty;
        }
    }

    /// <summary>
    /// Polls the unload once per frame, releases the scene's bundle, then either plays the next
    /// scene or shows the browser.
    /// </summary>
    private IEnumerator AsyncStop(string sceneName)
    {
        // Unity returns null when the scene is not loaded yet; PlayScene unloads it and its bundle
        // once it has loaded.
        AsyncOperation op = SceneManager.UnloadSceneAsync(sceneName);
        if(op != null)
        {
            Debug.Log("waiting for unloadsceneasync...");
            while(!op.isDone)
            {
                yield return null;
            }

            UnloadCurrentAssetBundle();
        }

        if(autoNextEnabled)
        {
            // Example: with the lady pack (31 names), stopping "003_S37" at index 30 gives 31,
            // which wraps to 0 and plays "003_S1".
            int idx = Array.IndexOf(currentPack, sceneName);
            // idx is -1 when the scene is not in currentPack, for example after a pack switch
            // during playback; the browser is then shown, but autoNextEnabled stays set.
            if(idx >= 0)
            {
                ++idx;
                if(idx >= currentPack.Length)
                    idx = 0;
                
                PlayScene(currentPack[idx]);
                // Ending here skips showing the browser, so it stays hidden while the next scene
                // loads.
                yield break;
            }
            else
                Debug.LogFormat("Couldn't find scene:{0} in current pack.  Stopping auto next...", sceneName);
        }

        SetBrowserVisible(true);
    }

    public void SwitchToPack(string packName)
    {
        // An unrecognised name leaves currentPack unchanged, and the buttons are rebuilt from it.
        switch(packName)
        {
        case "dalek":
            currentPack = dalek;
            break;
        case "orphans":
            currentPack = orphans;
            break;
        case "lady":
            currentPack = lady;
            break;
        case "barry":
            currentPack = barry;
            break;
        }

        CreateButtons(currentPack, scrollViewContent);
    }

    /// <summary>
    /// Reuses content's children by index, instantiating sceneButton only when there are fewer
    /// children than names, and hides extra children rather than destroying them. Example: 30
    /// children and 29 names reuse 29 and hide the last one.
    /// </summary>
    public void CreateButtons(string[] sceneNames, GameObject content)
    {
        for(int i=0; i<sceneNames.Length; ++i)
        {
            if(i >= content.transform.childCount)
            {
                GameObject go = Instantiate(sceneButton);
                go.transform.SetParent(content.transform, false);
            }

            Transform t = content.transform.GetChild(i);
            t.GetComponentInChildren<Text>().text = sceneNames[i];
            t.gameObject.SetActive(true);
            // A fresh local on each pass, so each listener captures its own scene name rather than
            // the loop variable.
            var s = sceneNames[i];
            // Removes the listener from the previous pack, so a reused button plays only its new
            // scene.
            t.GetComponent<Button>().onClick.RemoveAllListeners();
            t.GetComponent<Button>().onClick.AddListener(() =>
            {
                PlayScene(s);
            });
        }

        for(int i=sceneNames.Length; i<content.transform.childCount; ++i)
        {
            content.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handler for Tardis.panoplyEnded; it leaves autoNextEnabled as it is, so the pack can
    /// continue.
    /// </summary>
    protected void OnPanoplyFinishFromTardis()
    {
        Stop();
    }

    public void OnSubtitleToggleChange(bool state)
    {
        // Start turns this static flag on; the subtitle toggle switches it afterwards.
        TardisSubtitler.EnableSubtitles = state;
    }

    public void OnAutoNextToggleChange(bool state)
    {
        autoNextEnabled = state;
    }

    /// <summary>
    /// Calls to Log are compiled away unless ENABLE_DEBUG_PRINTS is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_PRINTS")]
    private void Log(string s)
    {
        Debug.Log(s);
    }
    
    /// <param name="filename">filename without extension as known to assetbundle</param>
    private IObservable<bool> PlayWithAssetbundle(string filename)
    {
        // Points the manager at the platform's bundle folder, initializes it if no
        // AssetBundleManager object exists, finds filename in storypacks_assetbundles.json, loads
        // the level from the matching path, then emits true. Any exception on the way, including a
        // name absent from the json, is logged and becomes false.
        return Observable.ReturnUnit().Do(_ => {
            // Set the source to the builds folder in the project root
            AssetBundleManager.SetSourceAssetBundleDirectory("/AssetBundles/" + AssetBundles.Utility.GetPlatformName());
        })
        .SelectMany(_ => 
        {
            // First we need to make sure the AssetBundleManager is initialized
            // because it is needed to do dependency resolution and
            // get a proper loadName to load actual asset

            // Poll every 100ms
            
            if( GameObject.Find("AssetBundleManager") == null)
            {
                AssetBundleLoadManifestOperation op = AssetBundleManager.Initialize();
                // A null operation counts as finished, so First ends the wait at the first tick.
                return Observable.Interval(TimeSpan.FromSeconds(0.1f))
                    .Where(__ => op == null || op.IsDone())
                    .First()
                    .AsUnitObservable();
            }

            return Observable.ReturnUnit();
        })
        .SelectMany( _ => {
            // The json maps group names to lists of entries, each with filename and path keys; the
            // first entry whose filename matches, ignoring case, supplies the path.
            string url = Path.ReadSystem("storypacks_assetbundles.json");
            return ObservableWWW.GetWWW(url).Select(www => 
            {
                var scenes = JsonConvert.DeserializeObject<Dictionary<string,List<Dictionary<string, string>>>>(www.text);
                foreach(var group in scenes)
                    foreach(var entry in group.Value)
                        if(entry["filename"].ToLower() == filename.ToLower())
                            return entry["path"];

                // Caught by the Catch below, which emits false so PlayScene falls back to the
                // built-in scene.
                throw new Exception("scene not found in assetbundle");
            });
        })
        .SelectMany( path => {
            // Then ask AssetBundleManager to load required asset
            AssetBundleLoadOperation op = AssetBundleManager.LoadLevelAsync(path, filename, true);
                
            // The bundle path is recorded only once the level has loaded, and
            // UnloadCurrentAssetBundle later releases it.
            return Observable.Interval(TimeSpan.FromSeconds(0.1f))
                .Where(__ => op == null || op.IsDone()).First().Do(_ => {

                loadedAssetBundle = path;
                
            });
        })
        .Select(_ => true)
        .Catch((Exception err) => {
            Debug.LogFormat("Unable to load scene {0} from assetbundle", filename);
            return Observable.Return(false);
        });
    }
    
    private IObservable<bool> PlayWithResources(string filename)
    {
        // Loads the scene from the build's scene list additively and emits true once the operation
        // completes; an exception in the stream is logged and becomes false.
        return Observable.ReturnUnit().SelectMany(_ => 
        {
            AsyncOperation op = SceneManager.LoadSceneAsync(filename, LoadSceneMode.Additive);
            return op.AsAsyncOperationObservable();
        })
        .Select(op => op == null || op.isDone)
        .Select(_ => true)
        .Catch((Exception err) => {
            Debug.LogFormat("Unable to load scene {0} from resources", filename);
            return Observable.Return(false);
        });
    }

    /// <summary>
    /// Called after a scene unload from both AsyncStop and PlayScene; clearing the path afterwards
    /// makes a second call do nothing.
    /// </summary>
    public void UnloadCurrentAssetBundle()
    {
        if(!string.IsNullOrEmpty(loadedAssetBundle))
        {
            AssetBundleManager.UnloadAssetBundle(loadedAssetBundle);
            loadedAssetBundle = null;
        }
    }
}
