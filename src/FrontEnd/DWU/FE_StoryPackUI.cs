/*
 * Shows and hides the story pack screen's action buttons for three states: first play, continue
 * and tutorial. Each configure method sets the whole visible set by itself, so callers choose one
 * per state change rather than combining them. The level select button is toggled separately and
 * may not be assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using GalriVo.DWU.UI;
using GalriVo.Utility;
namespace FrontEnd.DWU
{
	public class FE_StoryPackUI: MonoBehaviour {

		[SerializeField] private Button m_DetailsButton;
		[SerializeField] private Button m_NewButton;
		[SerializeField] private Button m_ContinueButton;
		[SerializeField] private Button m_PlayButton;
		[SerializeField] private Button m_LevelSelectButton;
		[SerializeField] private Button m_BackButton;
		[SerializeField] private Button m_ContinueTutorialButton;
		[SerializeField] private Button m_PlayTutorialButton;
		
		public void Start () {
		}

		/// <summary>
		/// Only Play stays visible, but New and Continue get the same interactable flag, so they
		/// already match if a later call shows them.
		/// </summary>
		public void configureButtonsForPlayFirstTime(bool isPlayable){
			m_NewButton.gameObject.SetActive(false);
			m_ContinueButton.gameObject.SetActive(false);
			m_ContinueTutorialButton.gameObject.SetActive(false);

			m_PlayButton.gameObject.SetActive(true);
			m_PlayTutorialButton.gameObject.SetActive(false);
			
			m_NewButton.interactable = isPlayable;
			m_ContinueButton.interactable = isPlayable;
			m_PlayButton.interactable = isPlayable;
		}
		public void configureButtonsForContinue(bool isPlayable){
			m_NewButton.gameObject.SetActive(true);
			m_ContinueButton.gameObject.SetActive(true);
			m_ContinueTutorialButton.gameObject.SetActive(false);

			m_PlayButton.gameObject.SetActive(false);
			m_PlayTutorialButton.gameObject.SetActive(false);
			
			m_NewButton.interactable = isPlayable;
			m_ContinueButton.interactable = isPlayable;
			m_PlayButton.interactable = isPlayable;
		}

		/// <summary>
		/// Exactly one tutorial button is shown, picked by isContinue, and Back is hidden. The
		/// other configure methods never touch Back, so it stays hidden after them. Interactable
		/// flags are left as they were.
		/// </summary>
		public void configureButtonsForTutorial(bool isContinue){
			m_NewButton.gameObject.SetActive(false);
			m_ContinueButton.gameObject.SetActive(false);

			m_PlayButton.gameObject.SetActive(false);

			if (isContinue) {
				m_ContinueTutorialButton.gameObject.SetActive(true);
				m_PlayTutorialButton.gameObject.SetActive(false);
			}
			else {
				m_ContinueTutorialButton.gameObject.SetActive(false);
				m_PlayTutorialButton.gameObject.SetActive(true);
			}
			
			m_BackButton.gameObject.SetActive(false);
		}

		public void SetLevelSelectButtonActive(bool active)
		{
			if (m_LevelSelectButton != null)
			{
				m_LevelSelectButton.gameObject.SetActive(active);
			}
		}
	}
}
