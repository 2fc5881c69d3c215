/*
 * Boots a debugging scene for running conversation scripts. Start hides the browser view,
 * initialises the fabric event manager, then, outside the scene named "Gameplay", refreshes the
 * locale table and forces US English, then, when no GameWorld object exists, loads and
 * instantiates the listed audio prefabs before setting the debug UI. Only after that chain emits
 * is the browser view shown again. Public handlers forward run and stop requests to NVRunner and
 * toggle the browser view and subtitles.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using GalriVo.Utility;
using UniRx;
using FrontEnd.DWU;
using GalriVo.DWU;

using ValvaRel;

public class SDEInfinity : MonoBehaviour
{
    [SerializeField] public GameObject testConvo;
    [SerializeField] public string testConvoPath;
    [SerializeField] GameObject rootCanvas;
    [SerializeField] GameObject browserView;

    void Start()
    {
        if (browserView != null)
        {
            // Hidden until the load chain below completes.
            browserView.SetActive(false);
        }

        IObservable<Unit> loadlang = Observable.ReturnUnit();

        // to run outside the gameplay scene with debug UI only 
        if (SceneManager.GetActiveScene().name != "Gameplay")
        {
            // Refresh runs first so the language is set on a loaded table.
            loadlang =
            Observable.ReturnUnit().SelectMany(_ => GalriVo.Utility.LocaleTable.GetInstance().Refresh())
                  .Do(_ =>
                  {
                      GalriVo.Utility.LocaleTable.GetInstance().SetLanguageCountry(LanguageCodes.Country.EnglishUS);
                  });
        }

        // With a GameWorld present the audio prefabs are not loaded here; only the debug UI
        // visibility is set.
        var loadfabric =
            GameObject.Find("GameWorld") == null ? Main.LoadFabricPrefabs(new string[] {
                    "Prefabs/Audio/PF_FabricMAnager",
                    "Prefabs/Audio/PF_Story01_Dalek",
                    "Prefabs/Audio/PF_Story02_PolyOptra",
                    "Prefabs/Audio/PF_Story03_LoTL",
                    "Prefabs/Audio/PF_VO_01Dalek",
                    "Prefabs/Audio/PF_VO_02PolyOptra",
                    "Prefabs/Audio/PF_VO_03LotL" })
                    .Select(prefabs =>
                 {
                     for (var i = 0; i < prefabs.Length; i++)
                     {
                         Instantiate(prefabs[i].asset);
                     }

                     EnableDebugUI();

                     return Observable.ReturnUnit();
                 })
            : Observable.ReturnUnit().Select(__ =>
            {
                EnableDebugUI();

                return Observable.ReturnUnit();
            });

        // Each SelectMany starts its step only after the previous one emits, giving the order:
        // event manager, language, audio.
        Observable.ReturnUnit()
            .SelectMany(___ => FE_FabricEventManager.Init())
            .SelectMany(___ => loadlang)
            .SelectMany(___ => loadfabric)
            .Subscribe(___ =>
            {
                if (browserView != null)
                {
                    browserView.SetActive(true);
                }
            });
    }

    void EnableDebugUI()
    {
        GameObject DebugUI = GameWorld.Find("SDECanvas/SDERoot/DebugUI");

        // The debug UI shows only in the editor when no GameWorld exists; in every other case it
        // is hidden.
        if (Application.isEditor && !GameObject.Find("GameWorld"))
        {
            if (DebugUI != null)
            {
                DebugUI.SetActive(true);
            }
        }
        else
        {
            if (DebugUI != null)
            {
                DebugUI.SetActive(false);
            }
        }
    }

    public void OnRunGOAtPathClicked()
    {
        // Loads the script from the configured path; the second argument is passed as null.
        NVRunner.Instance.LoadAndRun(testConvoPath, null);
    }

    public void OnRunGOClicked()
    {
        NVRunner.Instance.RunScript(testConvo, null);

    }

    public void OnStopClicked()
    {
        NVRunner.Instance.StopScript();
        Debug.Log("STOP!");
    }

    public void OnBrowserClicked()
    {
        // Flips the browser view between shown and hidden.
        browserView.SetActive(!(browserView.gameObject.activeSelf));
    }

    public void OnToggleSubtitles(bool state)
    {
        // Sets a static flag shared by all subtitle output.
        TardisSubtitler.EnableSubtitles = state;
    }
}
