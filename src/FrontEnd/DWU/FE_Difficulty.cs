/*
 * Runs the difficulty-selection modal for the selected story pack. OnEnable reads how many levels
 * the player has unlocked for that pack and dims the covers of locked levels. setup then swaps in
 * cover sprites only for unlocked levels, so it relies on OnEnable having run first; before that,
 * m_UnlockedLevels is 0. launchLevel gates play on the same count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FrontEnd.DWU
{
    public class FE_Difficulty : MonoBehaviour
    {
        [SerializeField] private Transform m_Cover1;
        [SerializeField] private Transform m_Cover2;
        [SerializeField] private Transform m_Cover3;
        [SerializeField] private TextMeshProUGUI m_Title;

        private string m_StoryPackLocName;
        private int m_UnlockedLevels;

        void Awake()
        {
        }

        public void setup(StoryPackItem storyPackItem)
        {
            m_Title.text = "Loc_Select_Difficulty";
            m_Cover1.GetComponent<Image>().sprite = storyPackItem.m_Cover_1;

            if (m_UnlockedLevels > 1)
            {
                m_Cover2.GetComponent<Image>().sprite = storyPackItem.m_Cover_2;
                m_Cover2.GetComponent<Image>().color = Color.red;
            }

            if (m_UnlockedLevels > 2)
            {
                m_Cover3.GetComponent<Image>().sprite = storyPackItem.m_Cover_3;
                m_Cover3.GetComponent<Image>().color = Color.blue;
            }

        }

        private void OnEnable()
        {
            
            m_StoryPackLocName = FE_Manager.instance.selectedStoryPackLocName();
            // Reading the progress dictionary by indexer throws KeyNotFoundException if the pack's
            // loc name has no entry.
            m_UnlockedLevels = FE_Manager.instance.thePlayer.storyPackProgress[m_StoryPackLocName];

            // Locked covers are dimmed to 30% alpha; unlocked ones are shown in full.
            if (m_UnlockedLevels < 2)
            {
                m_Cover2.GetComponent<CanvasGroup>().alpha = 0.30f;
            }
            else
            {
                m_Cover2.GetComponent<CanvasGroup>().alpha = 1f;
            }

            if (m_UnlockedLevels < 3)
            {
                m_Cover3.GetComponent<CanvasGroup>().alpha = 0.30f;
            }
            else
            {
                m_Cover3.GetComponent<CanvasGroup>().alpha = 1f;
            }
        }

        /// <summary>
        /// Logs the request, then compares level with the unlocked count and with the player's
        /// current level for this pack, both read through the m_StoryPackLocName set in OnEnable.
        /// </summary>
        public void launchLevel(int level)
        {
            Debug.Log("Launch level " + level + " current user level " + FE_Manager.instance.thePlayer.storyPackCurrentLevel[m_StoryPackLocName]);
            // Example with 2 unlocked levels and current level 2: level 3 is refused here, level 1
            // raises the new-game alert, and level 2 restarts the game.
            if (level > m_UnlockedLevels)
            {
                // Level is not unlocked
                Debug.Log("Can't play level higher than currently locked " + m_UnlockedLevels);
                return;
            }

            // Check to throw popup warning that level being played is lower than current player level (they will lose progress level if new game chosen);
            if (level < FE_Manager.instance.thePlayer.storyPackCurrentLevel[m_StoryPackLocName])
            {
                Debug.Log("level less than current, alert player");
                FE_Manager.instance.showNewGameAlert();
            }
            else
            {
                FE_Manager.instance.restartGame();
            }
        }

        public void closeModal()
        {
            FE_Manager.instance.hideDifficultyModal();
        }
    }
}
