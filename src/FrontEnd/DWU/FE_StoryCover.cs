/*
 * Shows one story pack's cover. Setup stores the pack index and assigns the outer and inner cover
 * sprites, using the alternate outer cover once the story is finished. Pressing the cover asks
 * FE_Manager to open that pack, and closing flips the page back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FrontEnd.DWU
{
	public class FE_StoryCover : MonoBehaviour 
	{
		public Transform m_Cover;
		public Transform m_CoverInner1;
		public Transform m_CoverInner2;
		public AutoFlip m_AutoFlipScript;
		public CanvasGroup m_CanvasGroup;

		/// <summary>
		/// Stays -1 until Setup runs.
		/// </summary>
		private int m_StoryPackIndex = -1;
		public void Setup( int storyPackIndex, StoryPackItem storyPackItem, bool isFinishStory)
		{
			m_StoryPackIndex = storyPackIndex;

			// GetComponentInParent checks the transform's own object first, then its ancestors.
			m_Cover.GetComponentInParent<Image>().sprite = isFinishStory ? storyPackItem.m_Cover_2 :storyPackItem.m_Cover_1;
			m_CoverInner1.GetComponentInParent<Image>().sprite = storyPackItem.m_CoverInner1;
			m_CoverInner2.GetComponentInParent<Image>().sprite = storyPackItem.m_CoverInner2;

		}
			
		public void coverPressed()
		{
			FE_Manager.instance.openCover(m_StoryPackIndex);
		}

		public void closeCover()
		{
			m_AutoFlipScript.FlipLeftPage();
		}
	}
}
