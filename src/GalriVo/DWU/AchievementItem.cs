/*
 * Shows one achievement. It picks the finished or unfinished sprite from the status
 * LevelAndAchievementSystem reports, sets the localized description, and rebuilds the text's
 * layout at once so the parent list measures it correctly.
 */
using GalriVo.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
    public class AchievementItem : MonoBehaviour
    {

        [SerializeField]
        private Image m_AchievementImage;

        [SerializeField]
        private Text m_AchievementDesText;

        [SerializeField]
        private Sprite m_FinishedSprit;

        [SerializeField]
        private Sprite m_UnfinishedSprite;



        public void Init(AchievementDetail detail)
        {
            // Each serialized reference is optional, and a missing one only skips its part.
            if (m_AchievementImage != null) m_AchievementImage.sprite = LevelAndAchievementSystem.Instance.GetAchievementStatus(detail) ? m_FinishedSprit : m_UnfinishedSprite;
            if (m_AchievementDesText != null)
            {
                m_AchievementDesText.text = LocaleTable.GetInstance().LanguageForced(detail.achievementDescription);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_AchievementDesText.rectTransform);
            }
        }
    }
}
