/*
 * First front-end scene. Awake hides the progress bar, dialogs and intro groups, then runs
 * Main.Init. When Init completes, it creates the Player and hands the active save to the settings
 * panel. If no language is saved yet, the panel asks for one. The static FE_Settings events then
 * chain language, subtitles and saving into the one-time funding dialog and the logo splash. The
 * start button runs a timed audio and cover sequence that ends by loading the starting scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GalriVo.Utility;
using GalriVo.DWU;
using TMPro;
using UniRx;

namespace FrontEnd.DWU
{
	public class FE_LoadingScreen: MonoBehaviour 
	{
        [SerializeField]
        private CanvasGroup m_ImagePanel;

        [SerializeField]
        private Image circularSilder;

        [SerializeField]
        private Image circularSilderMiddle;

        [SerializeField]
        private TextMeshProUGUI m_ProgressPercentage;

        [SerializeField]
        private Transform m_SettingsPrefab;

        [SerializeField]
        private Text m_LanguageText;

        [SerializeField]
        private FE_AlertDialog m_EVLEDEXFundingDialog;

        [SerializeField]
        private GameObject m_StartGroup;
        [SerializeField]
        private GameObject m_AudioGroup;

        [SerializeField]
        private GameObject m_CoverGroup;

        public Player thePlayer;
        private bool isTransitioning;
        [SerializeField]
        private float fillUpdatePeriod = 0.02f;
        
        private void Awake()
        {
            circularSilder.fillAmount = 0f;
            m_ImagePanel.alpha = 0f;
            showProgress(false);

            // The dialog is used on the next line and again once Init completes, so a missing
            // reference fails here at once.
            if (m_EVLEDEXFundingDialog == null) { throw new System.Exception("evledex funding dialog is null"); }
            m_EVLEDEXFundingDialog.gameObject.SetActive(false);

            m_AudioGroup.SetActive(false);
            m_CoverGroup.SetActive(false);

            // Callback handed to Main.Init. When it runs, it sets the fill to 1 and the text to
            // "0%", and Update then drains the fill back to 0.
            IObservable<Unit> mockCallback = Observable.ReturnUnit()
                .Do(_ =>
                {
                    circularSilder.fillAmount = 1f;
                    m_ProgressPercentage.text = "0%";
                });

            IObservable<Unit> dwuInit = Main.Init(true, mockCallback);

            dwuInit.Subscribe(_ =>
            {
                thePlayer = new Player();
                // The save is passed by reference, so the settings code can read it or assign the
                // field itself.
                m_SettingsPrefab.GetComponent<FE_Settings>().initialisePlayerData(ref Main.ActiveSave);

                // Alpha is zeroed so each group fades in from transparent when EnterGameTransition
                // activates it.
                m_AudioGroup.GetComponent<CanvasGroup>().alpha = 0f;
                m_CoverGroup.GetComponent<CanvasGroup>().alpha = 0f;

                // An Unknown language means none has been chosen. The settings panel opens on its
                // language step, and selectLanguage continues the chain from there.
                if (Main.ActiveSave.language == LanguageCodes.Country.Unknown)
                {
                    m_SettingsPrefab.gameObject.SetActive(true);
                    m_SettingsPrefab.GetComponent<FE_Settings>().ShowSettingsControlPanel("language_save_and_exit", false);
                }
                else
                {
                    showEVLEDEXFundingDialog();
                }

            });
        }

        private void Update()
        {
            if (circularSilder.fillAmount > 0)
            {
                // With the default period of 0.02, the fill drops by 0.005 per frame, so it takes
                // 200 frames to empty. The text shows the drained part, rising from 0% to 100%.
                circularSilder.fillAmount -= fillUpdatePeriod / 4;
                m_ProgressPercentage.text = Mathf.RoundToInt((1f - circularSilder.fillAmount) * 100f).ToString() + "%";
            }
        }

        public void onClickStartButton()
        {
            // The flag is never cleared here, so after the first click further clicks do nothing
            // until the scene changes.
            if (isTransitioning == false)
            {
                isTransitioning = true;
                StartCoroutine(EnterGameTransition());
            }
        }


        public void onClickPrivacyButton()
        {
            if (isTransitioning)
            {
                return;
            }

            // This only plays the click sound, and it is skipped once the transition has begun.
            FE_FabricEventManager.Post("buttonClick");
        }

        private void endScene()
        {
            m_ImagePanel.gameObject.SetActive(false);

            m_SettingsPrefab.gameObject.SetActive(false);
            // Audio is stopped before the scene load so sounds from this screen don't carry over.
            FE_FabricEventManager.PostEvent("Stop/ALL");
            SceneManager.LoadScene(FE_Constants.FE_StartingPanoply);
        }
        
        #region language / subtitle

        /// <summary>
        /// The FE_Settings events are static, so the handlers are removed in OnDisable. Otherwise
        /// they would still be called after this screen is disabled or destroyed.
        /// </summary>
        private void OnEnable()
        {
            FE_Settings.languageChanged += selectLanguage;
            FE_Settings.subtitleChanged += askSubtitleVisible;
        }

        private void OnDisable()
        {
            FE_Settings.languageChanged -= selectLanguage;
            FE_Settings.subtitleChanged -= askSubtitleVisible;
        }
        
        public void selectLanguage(LanguageCodes.Country CountryCode)
        {
            // The locale table is updated only on a real change. Either way, the flow moves on to
            // the subtitle step.
            if (Main.ActiveSave.language != CountryCode)
            {
                Main.ActiveSave.language = CountryCode;
                LocaleTable.GetInstance().SetLanguageCountry(CountryCode);
            }
            m_SettingsPrefab.GetComponent<FE_Settings>().HideSettingsControlPanel();
            m_SettingsPrefab.GetComponent<FE_Settings>().ShowSettingsControlPanel("subtitle");
        }

        public void askSubtitleVisible(bool visible)
        {
            if (Main.ActiveSave.subtitleVisibled != visible)
            {
                Main.ActiveSave.subtitleVisibled = visible;                
            }

            // The active save is written even when the subtitle value is unchanged, and then the
            // flow continues to the funding dialog.
            SaveManager.RxSaveActive().Subscribe();
            m_SettingsPrefab.GetComponent<FE_Settings>().HideSettings();
            showEVLEDEXFundingDialog();
        }

        public void showEVLEDEXFundingDialog()
        {
            // The dialog appears only until its one-time flag is set. The flag is set only when
            // its button is pressed, and that also fades the dialog out. Both branches end in
            // showInfinityLogo.
            if(m_EVLEDEXFundingDialog != null && !Main.DidDoOnetimeEvent(Main.OneTimeSettings.ShowEVLEDEXFundingDialog))
            {
                CanvasGroup cg = m_EVLEDEXFundingDialog.GetComponent<CanvasGroup>();

                // The title, text and button callback are filled in when the appear observable is
                // subscribed.
                GalriVo.DWU.UI.CanvasGroupUtil.Appear(cg).DoOnSubscribe(() =>
                {
                    m_EVLEDEXFundingDialog.setupSingleButton(LocaleTable.GetInstance().LanguageForced("id_fe_evledex_funding_title"),
                        LocaleTable.GetInstance().LanguageForced("id_fe_evledex_funding_text"), () =>
                    {
                        Main.SetOnetimeEvent(Main.OneTimeSettings.ShowEVLEDEXFundingDialog);
                        GalriVo.DWU.UI.CanvasGroupUtil.Disappear(cg).Subscribe();
                        showInfinityLogo();
                    });
                }).Subscribe();

                m_EVLEDEXFundingDialog.gameObject.SetActive(true);

            }
            else
            {
                showInfinityLogo();
            }
        }
        #endregion
        private void showProgress(bool visible)
        {
            circularSilder.gameObject.SetActive(visible);
            m_ProgressPercentage.gameObject.SetActive(visible);
        }

        private void showInfinityLogo()
        {
            StartCoroutine(General.FadeIn(m_ImagePanel.GetComponent<CanvasGroup>()));
            FE_FabricEventManager.Post("splashInfinityLogo");
        }

        /// <summary>
        /// Timeline from the click: the audio group fades in over 1 s, "splashAudio" plays at 1 s,
        /// the cover group starts fading in at 4.5 s, and endScene runs at 7.5 s.
        /// </summary>
        private IEnumerator EnterGameTransition()
        {

            m_AudioGroup.SetActive(true);
            StartCoroutine(General.FadeCanvasGroup(m_AudioGroup.GetComponent<CanvasGroup>(), FadeDirection.In, 1f));
            yield return new WaitForSeconds(1f);
            FE_FabricEventManager.Post("splashAudio");
            yield return new WaitForSeconds(3.5f);
            m_CoverGroup.SetActive(true);
            StartCoroutine(General.FadeCanvasGroup(m_CoverGroup.GetComponent<CanvasGroup>(), FadeDirection.In, 1f,2f));


            yield return new WaitForSeconds(3f);
            endScene();
        }

	}
}
