/*
 * Shows one story pack's levels as a paged list, next to a detail panel for one chosen level. Init
 * asks for the stage list asynchronously, and SetUpUI runs only once that list arrives. SetUpUI
 * then writes the title with the unlocked and total achievement counts, picks the level to detail
 * (the first stage, or the recorded last-played node), and opens the page that holds it. Each page
 * fills the fixed item pool from the stage list, and clicking an item routes back to
 * SetAchievementDetail.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GalriVo.DWU
{
	public class LevelAchievementManager : MonoBehaviour
	{
		[SerializeField]
		private AchievementLevelItem m_AchievementLevelItemTemplate;

		[SerializeField]
		private List<AchievementLevelItem> m_LevelItemList = new List<AchievementLevelItem>();

		[SerializeField]
		private GameObject m_UpButton;

		[SerializeField]
		private GameObject m_DownButton;

		[SerializeField]
		private AchievementDetailView m_AchievementDetailView;

		[SerializeField]
		private Text m_LevelSelectTitle;

		/// <summary>
		/// OnUpButtonClick and OnDownButtonClick step this by one with no bounds check, so they
		/// rely on each button being visible only when that neighbouring page has stages.
		/// </summary>
		private int m_CurrentPageIndex;

		private List<StageNode> m_StageList;

		private FrontEnd.DWU.StoryPackItem m_StoryPack;

		public void Init( FrontEnd.DWU.StoryPackItem storyPack )
		{
			m_StoryPack = storyPack;

			StageManager.GetInstance().GetStageListByPath( "Stages/" + storyPack.m_Stage )
				.Do(
					levels =>
					{
						m_StageList = levels;
						SetUpUI();
					}
				)
				.Subscribe();
		}

		private void SetUpUI()
		{
			if( m_LevelSelectTitle != null )
			{
				int unlockedAchievementAmount;
				int achievementAmount;
				LevelAndAchievementSystem.Instance.TryGetAchievementAmountByStoryPackName( m_StoryPack.m_Stage, out unlockedAchievementAmount, out achievementAmount );
				m_LevelSelectTitle.text = string.Format( "{0}  {1}/{2}", GalriVo.Utility.LocaleTable.GetInstance().LanguageForced( m_StoryPack.m_LocName ), unlockedAchievementAmount, achievementAmount );
			}

			if( FrontEnd.DWU.FE_Model.m_LastStageNode == null )
			{
				// Index 0 is used directly, so the stage list must hold at least one stage here.
				SetAchievementDetail( LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName( m_StoryPack.m_Stage, m_StageList[ 0 ].name ), m_StageList[ 0 ] );
				SetUpLevelItem( 0 );
			}
			else
			{
				// Path segment 1 is taken as the pack name and segment 2 as the level name, so
				// "Stages/PackA/Level3" gives "PackA" and "Level3".
				string[] lastStageNodePath = FrontEnd.DWU.FE_Model.m_LastStageNode.path.Split( '/' );
				SetAchievementDetail( LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName( lastStageNodePath[ 1 ], lastStageNodePath[ 2 ] ), FrontEnd.DWU.FE_Model.m_LastStageNode );

				int lastIndex = 0;
				for( int i = 0; i < m_StageList.Count; i++ )
				{
					if( m_StageList[ i ].path == FrontEnd.DWU.FE_Model.m_LastStageNode.path )
					{
						lastIndex = i;
						break;
					}
				}

				// Integer division gives the page: index 7 with 3 items per page opens page 2. An
				// unmatched path leaves the index at 0, which opens page 0.
				SetUpLevelItem( lastIndex / m_LevelItemList.Count );

				// Clearing it makes the next SetUpUI start from the first stage.
				FrontEnd.DWU.FE_Model.m_LastStageNode = null;
			}
		}

		public void SetAchievementDetail( LevelInfo info, StageNode stageNode )
		{
			if( m_AchievementDetailView != null )
			{
				m_AchievementDetailView.Init( m_StoryPack, info, stageNode );
			}
		}

		private void SetUpLevelItem( int pageIndex )
		{
			m_CurrentPageIndex = pageIndex;

			for( int i = 0; i < m_LevelItemList.Count; i++ )
			{
				// Page 1 with 4 items and 6 stages maps items 0 and 1 to stages 4 and 5 and hides
				// items 2 and 3.
				if( ( pageIndex * m_LevelItemList.Count + i ) < m_StageList.Count )
				{
					m_LevelItemList[ i ].gameObject.SetActive( true );
					LevelInfo levelInfo = LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName( m_StoryPack.m_Stage, m_StageList[ pageIndex * m_LevelItemList.Count + i ].name );
					m_LevelItemList[ i ].Init( m_StoryPack, levelInfo, m_StageList[ pageIndex * m_LevelItemList.Count + i ] );

					// Init has cleared the item's earlier handlers, so a reused item calls
					// SetAchievementDetail once per click.
					m_LevelItemList[ i ].LevelItemClickHandler += SetAchievementDetail;
				}
				else
				{
					m_LevelItemList[ i ].gameObject.SetActive( false );
				}
			}

			m_UpButton.SetActive( pageIndex > 0 );
			// The next page's first index is tested here: on page 1 with 4 items, 8 < 6 is false,
			// so Down is hidden.
			m_DownButton.SetActive( ( pageIndex * m_LevelItemList.Count + m_LevelItemList.Count ) < m_StageList.Count );
		}

		public void OnUpButtonClick()
		{
			SetUpLevelItem( m_CurrentPageIndex - 1 );
		}

		public void OnDownButtonClick()
		{
			SetUpLevelItem( m_CurrentPageIndex + 1 );
		}
	}
}
