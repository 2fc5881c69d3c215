/*
 * Plays the opening cutscene once. On the first run it loads and instantiates the cutscene's
 * Fabric audio prefabs, then loads the cutscene scene additively and shows the skip button once
 * that scene has loaded. Either the Tardis.panoplyEnded event or an earlier viewing leads to
 * OnPanoplyEnd, which stops all audio, loads the home view and records the scene as viewed.
 */
using UnityEngine;
using GalriVo.DWU;
using UnityEngine.SceneManagement;
using UniRx;
using UnityEngine.UI;

namespace FrontEnd.DWU
{
    public class FE_StartingPanoply : MonoBehaviour
    {
        [SerializeField] public Button skipBtn;
        void Start()
        {
            if (Main.DidDoOnetimeEvent(Main.OneTimeSettings.ViewedMissyOpeningScene))
            {
                OnPanoplyEnd();
                return;
            }

            const string filename = "FE_OpeningPanoply";
            var prefabsPaths = new[]
            {
                "Prefabs/Audio/PF_Story01_Dalek", "Prefabs/Audio/PF_VO_01Dalek"
            };

            // The skip button stays hidden while the cutscene's audio prefabs and scene load, and
            // shows once the scene has loaded.
            skipBtn.gameObject.SetActive(false);

            var prefabs = Main.LoadFabricPrefabs(prefabsPaths)
                                .Select(r => {
                                    for (var i = 0; i < r.Length; i++)
                                    {
                                        Instantiate(r[i].asset);
                                    }
                                    return Observable.ReturnUnit();
                                });

            // The scene load and the panoplyEnded subscription sit in this callback, so they start
            // only after the audio prefabs have been instantiated.
            Observable.ReturnUnit().SelectMany(_ => prefabs)
            .Subscribe(_ => {
                var asyncEvent =  SceneManager.LoadSceneAsync(filename, LoadSceneMode.Additive);
                Tardis.panoplyEnded += OnPanoplyEnd;
                asyncEvent.AsAsyncOperationObservable().Subscribe(___ => skipBtn.gameObject.SetActive(true));
            });
        }

        private void OnPanoplyEnd()
        {
            Fabric.EventManager.Instance.PostEvent("Stop/ALL", this.gameObject);
            // Unsubscribing keeps a later panoplyEnded from rerunning this; on the already-viewed
            // path nothing was subscribed, and removing an absent handler does nothing.
            Tardis.panoplyEnded -= OnPanoplyEnd;
            SceneManager.LoadScene(FE_Constants.FE_HomeView);
            Main.SetOnetimeEvent(Main.OneTimeSettings.ViewedMissyOpeningScene);
        }
    }
}
