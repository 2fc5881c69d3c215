/*
 * Updates the desk screen's difficulty stars and story title and fades both in, and turns the left
 * and right navigation arrows on or off for touch and pointer input together.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace FrontEnd.DWU
{
    public class FE_DeskUI : MonoBehaviour
    {
        [SerializeField] private CanvasGroup m_DeskCG;
        [SerializeField] private GameObject m_Title;
        [SerializeField] private Text m_TitleText;
        [SerializeField] private CanvasGroup m_TitleTextCG;

        [SerializeField] private CanvasGroup m_DifficultyFCG;
        [SerializeField] private Image[] m_DifficultyStars;
        [SerializeField] private Sprite m_DifficultyEmpty;
        [SerializeField] private Sprite m_DifficultyCompleted;

        [SerializeField] [Tooltip("For Mobile Touch Devices")]
        private Image m_LeftSwipeArrow;
        [SerializeField] [Tooltip("For Mobile Touch Devices")]
        private Image m_RightSwipeArrow;

        [SerializeField] [Tooltip("For PC/Mac Devices")]
        private Image m_LeftClickArrorw;
        [SerializeField] [Tooltip("For PC/Mac Devices")]
        private Image m_RightClickArrow;

        public void updateDeskUI(int storyPackIndex, int playerLevel, string storyTitle)
        {
            // Star i shows the completed sprite only while playerLevel is greater than i. With
            // three stars and playerLevel 2, stars 0 and 1 show and star 2 is hidden; 0 or less
            // hides all stars, and any value at or above the array length shows all of them.
            for (int i = 0; i < m_DifficultyStars.Length; i++)
            {
                if (playerLevel > i)
                {
                    m_DifficultyStars[i].gameObject.SetActive(true);
                    m_DifficultyStars[i].sprite = m_DifficultyCompleted;
                }
                else
                {
                    m_DifficultyStars[i].gameObject.SetActive(false);
                }
            };
            m_DifficultyFCG.gameObject.SetActive(true);
            // FadeIn resets alpha to 0 first, so each call replays the fade from fully
            // transparent.
            StartCoroutine(General.FadeIn(m_DifficultyFCG));

            m_Title.SetActive(true);
            m_TitleText.text = storyTitle;
            StartCoroutine(General.FadeIn(m_TitleTextCG));

        }

        /// <summary>
        /// The touch arrow and the pointer arrow are set together regardless of platform;
        /// setRightArrow does the same for the right side.
        /// </summary>
        public void setLeftArrow(bool active)
        {
            m_LeftSwipeArrow.transform.gameObject.SetActive(active);
            m_LeftClickArrorw.transform.gameObject.SetActive(active);
        }

        public void setRightArrow(bool active)
        {
            m_RightSwipeArrow.transform.gameObject.SetActive(active);
            m_RightClickArrow.transform.gameObject.SetActive(active);
        }
    }
}
