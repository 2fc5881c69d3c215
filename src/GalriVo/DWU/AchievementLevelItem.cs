/*
 * A list row for one stage. It shows the level name, a "no achievements" marker when there is no
 * level info or the achievement list is empty, and one plain Image icon per achievement, set to
 * the finished or unfinished sprite. Icons reuse existing children under the target, new 100x100
 * objects are created when more are needed, and extras are hidden. Init clears
 * LevelItemClickHandler, so subscribers must attach after every Init; OnLevelItemClick then passes
 * them the stored LevelInfo and StageNode.
 */
using GalriVo;
using GalriVo.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
    public class AchievementLevelItem : MonoBehaviour
    {
        [SerializeField]
        private Text m_LevelName;

        [SerializeField]
        private GameObject m_NonLevelText;

        [SerializeField]
        private Transform m_AchievementItemTarget;

        [SerializeField]
        private Sprite m_FinishedSprite;

        [SerializeField]
        private Sprite m_UnfinishedSprite;

        #region 关卡点击事件处理

        /// <summary>
        /// 关卡点击的事件处理
        /// </summary>
        public Action<LevelInfo, StageNode> LevelItemClickHandler;

        #endregion

        private FrontEnd.DWU.StoryPackItem m_StoryPackItem;

        private LevelInfo m_LevelInfo;

        private StageNode m_StageNode;

        /// <summary>
        /// 初始化关卡项目
        /// </summary>
        /// <param name="storyPack">所属剧本包</param>
        /// <param name="levelInfo">关卡集成信息</param>
        /// <param name="stageNode">节点信息</param>
        public void Init(FrontEnd.DWU.StoryPackItem storyPack ,LevelInfo levelInfo, StageNode stageNode)
        {
            //先解除了所有绑定事件
            LevelItemClickHandler = null;
            m_StoryPackItem = storyPack;
            m_LevelInfo = levelInfo;
            m_StageNode = stageNode;
            //无关卡信息则显示暂无成就
            m_NonLevelText.SetActive(levelInfo == null || levelInfo.achievementList.Count == 0);
            // Without level info, the name is the third '/'-separated segment of stageNode.path,
            // so "a/b/c/d" shows "c". This path needs stageNode to be set and its path to have at
            // least three segments.
            if (m_LevelName != null) m_LevelName.text = levelInfo == null ? stageNode.path.Split('/')[2] : LocaleTable.GetInstance().LanguageForced(levelInfo.levelName);
            if (levelInfo != null)
            {
                for (int i = 0; i < levelInfo.achievementList.Count; i++)
                {
                    Image _image = null;
                    if (i > m_AchievementItemTarget.childCount - 1)
                    {
                        // Adding an Image also adds a RectTransform, which the sizeDelta line
                        // relies on.
                        GameObject _gameObject = new GameObject();
                        _image = _gameObject.AddComponent<Image>();
                        _gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
                        // Passing false keeps the new icon's local position and size relative to
                        // the parent.
                        _gameObject.transform.SetParent(m_AchievementItemTarget, false);
                    }
                    else
                    {
                        // Reused children must carry an Image component.
                        _image = m_AchievementItemTarget.GetChild(i).GetComponent<Image>();
                        _image.gameObject.SetActive(true);
                    }
                    _image.sprite = LevelAndAchievementSystem.Instance.GetAchievementStatus(levelInfo.achievementList[i]) ? m_FinishedSprite : m_UnfinishedSprite;
                }
                // Hides icons beyond the achievement count. For example, 4 children and 2
                // achievements hides indices 2 and 3.
                for (int i = levelInfo.achievementList.Count; i < m_AchievementItemTarget.childCount; i++)
                {
                    m_AchievementItemTarget.GetChild(i).gameObject.SetActive(false);
                }
            }
            else
            {

                // With no level info, every icon is hidden.
                for (int i = 0; i < m_AchievementItemTarget.childCount; i++)
                {
                    m_AchievementItemTarget.GetChild(i).gameObject.SetActive(false);
                }
            }

        }

        /// <summary>
        /// 点击按键的事件处理时点击了该关卡
        /// </summary>
        public void OnLevelItemClick()
        {
            // The handler is null from Init until someone subscribes, so an earlier click does
            // nothing.
            if (LevelItemClickHandler != null)
            {
                LevelItemClickHandler(m_LevelInfo, m_StageNode);
            }
        }


    }
}
