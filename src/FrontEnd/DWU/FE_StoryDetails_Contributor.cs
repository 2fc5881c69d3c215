/*
 * Fills one contributor row. It sets the photo and binds each of the three text fields to its
 * localized string stream. TakeUntilDestroy ends each subscription when its Text is destroyed, so
 * rows removed by a rebuild stop receiving updates.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace FrontEnd.DWU
{
	public class FE_StoryDetails_Contributor : MonoBehaviour 
	{
		[SerializeField] private Image m_Photo;
		[SerializeField] private Text m_ContributorTitle;
		[SerializeField] private Text m_ContributorName;
		[SerializeField] private Text m_ContributorSynopsis;

		public void setup(StoryDetailContributor storyContributor)
		{
			m_Photo.sprite = storyContributor.m_Photo;

			// Every update from the stream rewrites the text, not only the first one.
			GalriVo.Utility.LocaleTable.GetInstance().Language(storyContributor.m_LocTitle).TakeUntilDestroy(m_ContributorTitle).Subscribe( t => {
				m_ContributorTitle.text = t;
			});

			GalriVo.Utility.LocaleTable.GetInstance().Language(storyContributor.m_LocName).TakeUntilDestroy(m_ContributorName).Subscribe( t => {
				m_ContributorName.text = t;
			});

			GalriVo.Utility.LocaleTable.GetInstance().Language(storyContributor.m_LocDescription).TakeUntilDestroy(m_ContributorSynopsis).Subscribe( t => {
				m_ContributorSynopsis.text = t;
			});
		}
	}
}
