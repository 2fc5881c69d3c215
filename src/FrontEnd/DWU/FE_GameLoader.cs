/*
 * Loading screen shown before the chosen story scene. Awake copies any background and foreground
 * sprites set in FE_Model, fades in the canvas group, and starts a coroutine that fills the
 * circular image in random steps. Each frame, Update shows the fill as a percentage. Once the fill
 * reaches 1, it fades out and loads FE_Model.m_SelectedStoryGameScene. back() sets
 * FE_Model.m_Completed and leaves for the home view through the same fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GalriVo.Utility;
using TMPro;

namespace FrontEnd.DWU
{
	public class FE_GameLoader: MonoBehaviour 
	{
		[SerializeField]
		private Image m_Background;

		[SerializeField]
		private Image m_Foreground;

        [SerializeField]
        private Transform m_Canvas;

        [SerializeField]
        private CanvasGroup m_Tardis;

        [SerializeField]
        private Image circularSilder;

        [SerializeField]
        private Image circularSilderMiddle;

        [SerializeField]
        private TextMeshProUGUI m_ProgressPercentage;

        private bool launchingGameplay = false;
        private float fillUpdatePeriod = 0.5f;
        
    	private void Awake()
        {
            if (FE_Model.m_BackgroundImage)
            {
                m_Background.sprite = FE_Model.m_BackgroundImage;
            }

            if (FE_Model.m_ForegroundImage)
            {
                m_Foreground.sprite = FE_Model.m_ForegroundImage;
            }
            circularSilder.fillAmount = 0f;
            m_ProgressPercentage.text = "0%";

            StartCoroutine(General.FadeIn(m_Tardis.GetComponent<CanvasGroup>()));

            StartCoroutine(FakeLoading(circularSilder));
        }

        private void Start()
        {
            // Applies the saved subtitle choice to the subtitler only when a save is loaded.
            if (GalriVo.DWU.Main.ActiveSave != null)
            {
                TardisSubtitler.EnableSubtitles = GalriVo.DWU.Main.ActiveSave.subtitleVisibled;
            }
        }

        private void Update()
        {
            // Rounds the fill to a whole percent, e.g. 0.376 becomes "38%".
            m_ProgressPercentage.text = Mathf.RoundToInt(circularSilder.fillAmount * 100f).ToString() + "%";

            // The fill stays at 1 on every later frame, so the flag makes sure the fade and scene
            // load start only once.
            if (!launchingGameplay && circularSilder.fillAmount >= 1)
            {
                launchingGameplay = true;
                Debug.Log("Load game scene: " + FE_Model.m_SelectedStoryGameScene);

                if (FE_Model.m_SelectedStoryGameScene != null)
                {
                    StartCoroutine(FadeOutAndBack(m_Tardis.GetComponent<CanvasGroup>(), FE_Model.m_SelectedStoryGameScene));
                }
            }
        }

        public void back()
        {
            FE_Model.m_Completed = true;
            StartCoroutine(FadeOutAndBack(m_Tardis.GetComponent<CanvasGroup>(), FE_Constants.FE_HomeView));
        }


        /// <summary>
        /// Alpha drops by deltaTime * speed / 1 each frame, so with speed 1 the fade lasts about
        /// one second and with speed 2 about half a second. All Fabric audio is then stopped before
        /// the scene is loaded.
        /// </summary>
        public static IEnumerator FadeOutAndBack(CanvasGroup cg, string sceneName, float speed = 1)
        {
            cg.alpha = 1;
            float time = 1;
            while (cg.alpha > 0)
            {
                cg.alpha -= Time.deltaTime / time * speed;
                yield return null;
            }
            FE_FabricEventManager.PostEvent("Stop/ALL");
            SceneManager.LoadScene(sceneName);
        }

        /// <summary>
        /// Each step waits 0.05 to 0.3 s and adds 0.05 to 0.15, so a full bar takes between 7 and
        /// 20 steps.
        /// </summary>
        public static IEnumerator FakeLoading(Image circularSlider)
        {
            while (circularSlider.fillAmount < 1f)
            {
                yield return new WaitForSeconds(Random.Range(0.05f, 0.3f));
                circularSlider.fillAmount += Random.Range(0.05f, 0.15f);
            }
            // Pins the end value to exactly 1, so the ">= 1" check in Update is met.
            circularSlider.fillAmount = 1f;
        }
	}
}
