/*
 * Lets the player pick a screen resolution, window mode and quality level, try them for a timed
 * test, and then keep them, revert or restart. Start builds the option lists and records the
 * current screen size, fullscreen flag and quality as the baseline. The arrow handlers step
 * wrapping indices over the lists. EnterTestState applies the chosen settings and starts a
 * countdown in Update, which calls RevertChange to restore the baseline when time runs out.
 * SetState shows exactly one of the select, test and restart panels, or none of them when Hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using GalriVo.Utility;

namespace FrontEnd.DWU
{
	public class FE_ResolutionModal : MonoBehaviour {

		public enum ModalState{
			Select,
			Test,
			Restart,
			Hidden
		};

		#region WindowSelection
		/// <summary>
		/// The enum values double as indices into m_AvailableWindowModes, so Start must add the
		/// fullscreen label first and the windowed label second.
		/// </summary>
		private enum WindowStyle
		{
			FullScreen,
			Windowed
		};
		#endregion

		[SerializeField]
		private GameObject m_selectModal;
		[SerializeField]
		private GameObject m_testModal;
		[SerializeField]
		private GameObject m_restartModal;

		[SerializeField, Tooltip("Select resolution body UI Text Object")]
		private Text m_selectBodyText;

		[SerializeField, Tooltip("Select resolution UI Text Object")]
		private Text m_SelectedResolution;

		[SerializeField]
		private Text m_SelectedQuality;

		[SerializeField]
		private Text m_SelectedFullScreen;

		[SerializeField,Tooltip("Display Time remaining UI Text Object")]
		private Text m_TimeRemainingText;

		[SerializeField, Tooltip("Left arrow GameObject")]
		private GameObject m_selectLeftArrow;

		[SerializeField, Tooltip("Right arrow GameObject")]
		private GameObject m_selectRightArrow;

		[SerializeField]
		private GameObject m_selectQualityLeftArrow;

		[SerializeField]
		private GameObject m_selectQualityRightArrow;

		[SerializeField]
		private GameObject m_selectFullScreenLeftArrow;

		[SerializeField]
		private GameObject m_selectFullScreenRightArrow;

		[SerializeField, Tooltip("Apply Resolution Button")]
		private Button m_selectApplyButton;

		/// <summary>
		/// If this is zero or less, the countdown in Update never runs and a test is never reverted
		/// automatically.
		/// </summary>
		[SerializeField, Tooltip("Number of seconds to test new resolution")]
		private float m_DefaultTestTime = 15.0f;

		/// <summary>
		/// Holds "WxH" strings; EnterTestState splits them back into width and height, so the
		/// format must stay as Start builds it.
		/// </summary>
		private List<string> m_AvailableResolutions = new List<string>();
		private List<string> m_AvailableWindowModes = new List<string> ();
		private List<string> m_AvailableQualitySettings = new List <string>();
        	
		private int m_ResolutionIndex = 0;
		private int m_WindowModeIndex = 0;
		private int m_QualityIndex = 0;

		private ModalState m_CurrentState = ModalState.Select;
		/// <summary>
		/// The baseline is captured once in Start and restored by RevertChange; keeping a test does
		/// not update it.
		/// </summary>
		private int m_CurrentResWidth, m_CurrentresHeight;
		private int m_CurrentQuality;
		private bool m_CurrentIsFullscreen;
		private float m_TestTimeRemaining = 0.0f;

		/// <summary>
		/// The quality range shown in the modal. Start builds one label per level from 0 to 5, so
		/// the list index and the quality level are the same number.
		/// </summary>
		private const int LowestQuality = 0;
		private const int HighestQuality = 5;


		// Use this for initialization
		void Start () 
		{
			Resolution[] resolutions = Screen.resolutions;
			m_AvailableResolutions = new List<string> (); 

			List<int> resHashes = new List<int> ();
			for (int i = 0; i < resolutions.Length; ++i) 
			{
				// Only common aspect ratios are kept. 1920x1080 gives 1.7778 and matches 16/9,
				// while 1366x768 gives 1.7786, which Mathf.Approximately treats as different, so
				// that size is dropped.
				float ratio = (float)resolutions[i].width / resolutions[i].height;

				if (Mathf.Approximately (ratio, 16f / 9) || 
					Mathf.Approximately (ratio, 16f / 10) ||
					Mathf.Approximately (ratio, 3f / 2) ||
					Mathf.Approximately (ratio, 4f / 3)) 
				{
					string res = string.Format ("{0}x{1}", resolutions [i].width, resolutions [i].height);
					m_AvailableResolutions.Add (res);
					// Each string's hash is stored at the same index as the string, so the match
					// below yields the list position.
					resHashes.Add (res.GetHashCode ());
				}
			}

			m_CurrentResWidth = Screen.width;
			m_CurrentresHeight = Screen.height;

			// Sizes with the same width and height give identical strings, so the first matching
			// entry wins. If the current size was filtered out, the index stays 0.
			int currentHash = string.Format("{0}x{1}", m_CurrentResWidth, m_CurrentresHeight).GetHashCode();

			for(int i = 0; i < resHashes.Count; ++i)
			{
				if (resHashes [i] == currentHash)
				{ 
					m_ResolutionIndex = i;
					break;
				}
			}

			m_CurrentQuality = QualitySettings.GetQualityLevel();
			// Values outside 0..5 are replaced by 3 so the index stays within the quality labels.
			if( m_CurrentQuality < LowestQuality || m_CurrentQuality > HighestQuality)
			{
				// if the SDK is set to some weird value that we don't represent, default to the middle setting
				m_CurrentQuality = 3;
			}
			m_QualityIndex = m_CurrentQuality;      
			                                         
			m_CurrentIsFullscreen = Screen.fullScreen;
			// Cast from WindowStyle so the index matches the label order in
			// m_AvailableWindowModes.
			m_WindowModeIndex = m_CurrentIsFullscreen ? (int)WindowStyle.FullScreen : (int)WindowStyle.Windowed;

			for( int i=LowestQuality; i<=HighestQuality; ++i)
			{
				// Builds six keys, ending in _option_0 to _option_5, one for each quality level.
				m_AvailableQualitySettings.Add(LocaleTable.GetInstance().LanguageForced("id_fe_settings_render_quality_option_" +i));
			}

			m_AvailableWindowModes.Add (LocaleTable.GetInstance().LanguageForced("id_fe_settings_windowtype_fullscreen"));
			m_AvailableWindowModes.Add (LocaleTable.GetInstance().LanguageForced("id_fe_settings_windowtype_window"));

			SetResolutionText (m_ResolutionIndex);
			SetQualitySettingText (m_QualityIndex);
			SetWindowModeText (m_WindowModeIndex);
		}	

		
		// Update is called once per frame
		void Update () 
		{
			// In Select, the arrows and Apply button are refreshed every frame from whether any
			// resolution passed the filter, and the body text shows the live screen size.
			if (m_CurrentState == ModalState.Select) 
			{
				if(m_AvailableResolutions == null || m_AvailableResolutions.Count == 0)
				{
					m_selectLeftArrow.SetActive (false);
					m_selectRightArrow.SetActive (false);
					m_selectApplyButton.interactable = false;
				}
				else
				{
					m_selectLeftArrow.SetActive (true);
					m_selectRightArrow.SetActive (true);
					m_selectApplyButton.interactable = true;
				}

				string message = LocaleTable.GetInstance ().LanguageForced ("id_fe_settings_select_current_resolution_body");
				m_selectBodyText.text = string.Format (message, Screen.width + "x" + Screen.height);
			}
			else
			if (m_CurrentState == ModalState.Test && m_TestTimeRemaining>0.0f) 
			{
				// Counts down by frame time; the seconds shown are truncated, so 14.7 shows as 14.
				m_TestTimeRemaining -= Time.deltaTime;

				if (m_TestTimeRemaining <= 0.0f) {
					// Reaching zero reverts the test and returns to Select, which stops this
					// branch from running.
					RevertChange ();
				} else {
					UpdateTestTimeRemainingText ((int)m_TestTimeRemaining);
				}
			}
		}
		#region Resolution_Selection_New

		public void SetState(ModalState state)
		{
			m_CurrentState = state;

			switch (m_CurrentState) 
			{
			case ModalState.Select:
				m_selectModal.SetActive (true);
				m_testModal.SetActive (false);
				m_restartModal.SetActive (false);
                break;

			case ModalState.Test:
				m_selectModal.SetActive (false);
				m_testModal.SetActive (true);
				m_restartModal.SetActive (false);

				// Entering Test always restarts the countdown from the full test time.
				m_TestTimeRemaining = m_DefaultTestTime;
				UpdateTestTimeRemainingText ((int)m_TestTimeRemaining);
				break;

			case ModalState.Restart:
				m_selectModal.SetActive (false);
				m_testModal.SetActive (false);
				m_restartModal.SetActive (true);
                break;

			case ModalState.Hidden:
				m_selectModal.SetActive (false);
				m_testModal.SetActive (false);
				m_restartModal.SetActive (false);
				break;
			}
		}

		public void SelectNextResolution()
		{
			m_ResolutionIndex++;
			if (m_ResolutionIndex >= m_AvailableResolutions.Count) 
			{
				m_ResolutionIndex = 0;
			}   

			SetResolutionText (m_ResolutionIndex);
		}

		public void SelectPreviousResolution()
		{
			m_ResolutionIndex--;
			if (m_ResolutionIndex < 0) 
			{
				m_ResolutionIndex = m_AvailableResolutions.Count - 1;
			}           

			SetResolutionText (m_ResolutionIndex);
		}

		private void SetResolutionText(int index)
		{
			// Emptiness is checked before indexing, because the step methods leave the index at 0
			// or -1 when the list is empty.
			if( m_AvailableResolutions == null || m_AvailableResolutions.Count == 0)
			{
				m_SelectedResolution.text = LocaleTable.GetInstance().LanguageForced("id_fe_settings_no_resolutions");
			}
			else
			{
			    m_SelectedResolution.text = m_AvailableResolutions[index];
			}
		}
		#endregion

		#region Window_type_selection

		public void SetNextWindowMode()
		{
			m_WindowModeIndex++;
			if (m_WindowModeIndex >= m_AvailableWindowModes.Count) 
			{
				m_WindowModeIndex = 0;
			}   

			SetWindowModeText (m_WindowModeIndex);
		}

		public void SetPreviousWindowMode()
		{
			m_WindowModeIndex--;
			if (m_WindowModeIndex < 0) 
			{
				m_WindowModeIndex = m_AvailableWindowModes.Count - 1;
			}           

			SetWindowModeText (m_WindowModeIndex);
		}

		private void SetWindowModeText(int index)
		{
			// An out-of-range index leaves the previous label in place rather than throwing.
			if(m_AvailableWindowModes == null || 
				m_AvailableWindowModes.Count == 0 ||
				index < 0 || 
				index >= m_AvailableWindowModes.Count)
			{
				// don't do anything
				return;
			}
			else
			{
				m_SelectedFullScreen.text = m_AvailableWindowModes[index];
			}
		}
		#endregion

		#region Quality_Selection
		public void SetNextQualitySetting()
		{
			m_QualityIndex ++;
			if(m_QualityIndex >= m_AvailableQualitySettings.Count)
			{
				m_QualityIndex = 0;
			}

			SetQualitySettingText(m_QualityIndex);
		}

		public void SetPreviousQualitySetting()
		{
			m_QualityIndex --;
			if(m_QualityIndex < 0)
			{
				m_QualityIndex = m_AvailableQualitySettings.Count -1;
			}

			SetQualitySettingText(m_QualityIndex);
		}

		private void SetQualitySettingText(int index)
		{
			if(m_AvailableQualitySettings == null || 
				m_AvailableQualitySettings.Count == 0 ||
				index < 0 || 
				index >= m_AvailableQualitySettings.Count)
			{
				// don't do anything
				return;
			}
			else
			{			
				m_SelectedQuality.text = m_AvailableQualitySettings[index];
			}
		}
		#endregion

		#region Resolution Test/Revert Code

		private void UpdateTestTimeRemainingText(int time)
		{
			string message = LocaleTable.GetInstance().LanguageForced("id_fe_settings_apply_resolution_body");
			m_TimeRemainingText.text = string.Format (message, time);
		}

		public void EnterTestState()
		{
			// The state is switched first, so the countdown and its text start before the new
			// resolution and quality are applied.
			SetState (ModalState.Test);

			if (m_AvailableResolutions.Count > 0)
			{
				string[] size = m_AvailableResolutions[m_ResolutionIndex].Split('x');
				// Fullscreen is requested when the window-mode index equals FullScreen (0); any
				// other index gives a windowed screen.
				Screen.SetResolution (int.Parse(size[0]), int.Parse(size[1]), m_WindowModeIndex == (int)WindowStyle.FullScreen);
			}
			// Quality is applied even when no resolution is available, because m_QualityIndex does
			// not depend on the resolution list.
			QualitySettings.SetQualityLevel (m_QualityIndex);
		}
			
		public void RevertChange()
		{
			SetState (ModalState.Select);

			// Restores the baseline from Start; SetState above has already returned the modal to
			// Select.
			Screen.SetResolution (m_CurrentResWidth, m_CurrentresHeight, m_CurrentIsFullscreen);
			QualitySettings.SetQualityLevel (m_CurrentQuality);
		}

		public void EnterRestartState()
		{
			SetState (ModalState.Restart);
		}

		public void DoRestartNow()
		{
			// The restart action quits the application; nothing here launches it again.
			Application.Quit ();
		}
		#endregion
	}
}
