/*
 * Shows the start screen: Awake localizes the start button's text, using the existing text as the
 * lookup key, and fades in the image panel; endScene replaces the scene with the audio screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GalriVo.DWU;
using GalriVo.Utility;

namespace FrontEnd.DWU
{
    public class FE_StartScreen : MonoBehaviour
    {
        [SerializeField] private Text m_StartButtonText;
        [SerializeField] private CanvasGroup m_ImagePanel;

        private void Awake()
        {
            m_StartButtonText.text = LocaleTable.GetInstance().LanguageForced(m_StartButtonText.text);
            StartCoroutine(General.FadeIn(m_ImagePanel.GetComponent<CanvasGroup>()));
        }

        void Start()
        {
            
        }

        public void endScene()
        {
            SceneManager.LoadScene(FE_Constants.FE_AudioScreen);
        }
    }
}
