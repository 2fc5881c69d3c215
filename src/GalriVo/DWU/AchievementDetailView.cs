/*
 * Fills a level detail panel from a LevelInfo. It loads the level image from Resources, localizes
 * the description, and shows one AchievementItem per achievement: it reuses children already under
 * the target, clones the template for any extra ones, and hides the rest. With a null LevelInfo it
 * clears the image and text and hides every child. Init also stores the story pack and stage node,
 * and OnClickeEnterLevel later hands them to StageManager, so Init must run before the click can
 * do anything.
 */
using FrontEnd.DWU;
using GalriVo;
using GalriVo.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace GalriVo.DWU
{
    public class AchievementDetailView : MonoBehaviour
    {
        [SerializeField]
        private Image m_LevelImage;

        [SerializeField]
        private Text m_LevelDescription;

        [SerializeField]
        private AchievementItem m_AchievementItemTemplate;

        [SerializeField]
        private Transform m_AchievementItemTarget;

        [SerializeField]
        private RectTransform ViewRectTransform;

        StoryPackItem m_StoryPackItem;

        LevelInfo m_LevelInfo;

        StageNode m_StageNode;

        public void Init(StoryPackItem storyPack ,LevelInfo info, StageNode stageNode)
        {
            m_StoryPackItem = storyPack;
            m_LevelInfo = info;
            m_StageNode = stageNode;
            if (info != null)
            {
                Sprite _sprite = Resources.Load<Sprite>(info.levelImagePath);
                m_LevelImage.sprite = _sprite != null ? _sprite : null;
                m_LevelDescription.text = LocaleTable.GetInstance().LanguageForced(info.levelDescription);
                for (int i = 0; i < info.achievementList.Count; i++)
                {
                    // True when child i does not exist yet. For example, with 2 children and 4
                    // achievements, i = 2 and 3 clone the template, and each clone raises
                    // childCount.
                    if (i > m_AchievementItemTarget.childCount - 1)
                    {
                        AchievementItem _item = GameObject.Instantiate(m_AchievementItemTemplate);
                        _item.transform.SetParent(m_AchievementItemTarget, false);
                        _item.Init(info.achievementList[i]);
                    }
                    else
                    {
                        // Reused children must carry an AchievementItem component.
                        AchievementItem _item = m_AchievementItemTarget.GetChild(i).GetComponent<AchievementItem>();
                        _item.gameObject.SetActive(true);
                        _item.Init(info.achievementList[i]);
                    }
                }
                // Leftover children are hidden rather than destroyed so a later level can reuse
                // them. For example, 5 children and 3 achievements hides indices 3 and 4.
                for (int i = info.achievementList.Count; i < m_AchievementItemTarget.childCount; i++)
                {
                    m_AchievementItemTarget.GetChild(i).gameObject.SetActive(false);
                }
            }
            else//不选择关卡
            {
                m_LevelImage.sprite = null;
                m_LevelDescription.text = string.Empty;
                for (int i = 0; i < m_AchievementItemTarget.childCount; i++)
                {
                    m_AchievementItemTarget.GetChild(i).gameObject.SetActive(false);
                }
            }
            // Resets the view's anchored position to zero each time Init runs.
            ViewRectTransform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            // Rebuilds the item list first and then the view, so both sizes reflect the new
            // children in this frame instead of waiting for the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_AchievementItemTarget as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(ViewRectTransform);
        }

        public void OnClickeEnterLevel()
        {
            // If no stage node was given, or Init has not run, the click does nothing.
            if (m_StageNode != null)
            {
                // The node is recorded on FE_Model before the scene change.
                FE_Model.m_LastStageNode = m_StageNode;
                StageManager.GetInstance().SetStoryPack(m_StoryPackItem, m_StageNode.path);
                SceneManager.LoadScene("FE_GameLoadingScreen");
            }
        }
    }
}
