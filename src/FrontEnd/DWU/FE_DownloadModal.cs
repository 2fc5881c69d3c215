/*
 * Drives the first-launch download progress modal through three display states. Start puts it in
 * Starting, applies any static start texture, picks a mobile or PC body text, caches the two
 * progress format strings and hides two scene objects by name. The downloader then calls
 * UpdateProgress repeatedly, and its first call switches the modal to InProgress.
 * SetState(Downloaded) hides both progress groups.
 */
using UnityEngine;
using UnityEngine.UI;

using GalriVo.Utility;

namespace FrontEnd.DWU
{
	/// <summary>
	/// Download modal shows progress of our initial asset downloads 
	///  when the app is first launched.
	/// </summary>
	public class FE_DownloadModal : MonoBehaviour {

		public enum State {
			Starting,
			InProgress,
			Downloaded
		}

		[SerializeField]
		private RawImage m_Modal;

		[SerializeField]
		private Text m_Title;

		[SerializeField]
		private Text m_Body;

		[SerializeField]
		private Text m_TotalFiles;

		[SerializeField]
		private Text m_CurrentFile;

		[SerializeField]
		private Image m_TotalFillBar;

		[SerializeField]
		private Image m_FileFillBar;

		[SerializeField]
		private GameObject m_CurrentFileProgress;

		[SerializeField]
		private GameObject m_TotalFileProgress;

		/// <summary>
		/// Static so it can be assigned before this modal exists; when it is null, Start keeps the
		/// texture already set on m_Modal.
		/// </summary>
		public static Texture2D TextureOnStart;

		private string totalFileFmt;
		private string currentFileFmt;
		/// <summary>
		/// UpdateProgress compares against this so that SetState(InProgress) runs once per
		/// download, not on every progress tick.
		/// </summary>
		public State m_CurrentState;

		// Use this for initialization
		void Start () 
		{
			SetState(State.Starting);

            if (TextureOnStart != null)
            {
                m_Modal.texture = TextureOnStart;
            }

			string id;
			if(Application.isMobilePlatform)
			{
				id = "id_fe_download_modal_body_mobile";
			}
			else
			{
				id = "id_fe_download_modal_body_pc";
			}

			m_Body.text = LocaleTable.GetInstance().LanguageForced(id);                      
			// The two format strings are loaded only here, so UpdateProgress must not run before
			// Start, or string.Format receives a null format and throws.
			totalFileFmt = LocaleTable.GetInstance().LanguageForced("id_fe_download_modal_total_progress");
			currentFileFmt = LocaleTable.GetInstance().LanguageForced("id_fe_download_modal_file_progress");

            //Hide debug buttons from download modal. 
            GameObject.Find("FE_ButtonCancel").SetActive(false);
            GameObject.Find("Debug").SetActive(false);
        }

        // Update is called once per frame
        void Update () {
			
		}


		public void UpdateProgress(int totalfiles, int currentfile, float pct)
		{
			if(m_CurrentState != State.InProgress) 
			{
				SetState (State.InProgress);
			}

			// currentfile is zero-based and is shown one-based: for 4 files with currentfile 2,
			// the format gets 3 and 4.
			m_TotalFiles.text = string.Format (totalFileFmt, currentfile+1, totalfiles);
			// pct is a 0..1 fraction shown as a percentage, so 0.42 becomes 42.
			m_CurrentFile.text = string.Format (currentFileFmt, pct*100);

			if (totalfiles == 1) 
			{ 
				//avoid division by 0; a single file fills the total bar
				m_TotalFillBar.fillAmount = totalfiles;
			} 
			else 
			{
				// Dividing by totalfiles - 1 makes the bar full on the last file: with 4 files,
				// currentfile 0, 1, 2 and 3 give 0, 0.33, 0.67 and 1.
				m_TotalFillBar.fillAmount = (float)currentfile/(totalfiles - 1);
			}

			m_FileFillBar.fillAmount = pct;
		}

		public void SetState(State newState)
		{
			switch (newState) 
			{
			case State.Starting:
				m_TotalFileProgress.SetActive (true);
				// Starting shows the total-progress group but deactivates its children, leaving
				// the preparing text set on the next line.
				SetActiveChildren (m_TotalFileProgress, false);
				m_TotalFiles.text = LocaleTable.GetInstance().LanguageForced("id_fe_download_modal_preparing_text");
				m_CurrentFileProgress.gameObject.SetActive(false);
				break;
			case State.InProgress:
				m_TotalFileProgress.gameObject.SetActive(true);
				// Re-activates the children that Starting deactivated.
				SetActiveChildren(m_TotalFileProgress.gameObject, true);
				m_CurrentFile.gameObject.SetActive(true);
				m_CurrentFileProgress.gameObject.SetActive(true);
				m_TotalFileProgress.gameObject.SetActive(true);
				break;
			case State.Downloaded:
				m_CurrentFileProgress.gameObject.SetActive(false);
				m_TotalFileProgress.gameObject.SetActive(false);
				break;
			}
			m_CurrentState = newState;
		}

		private void SetActiveChildren(GameObject go, bool active)
		{
			for (int i = 0; i < go.transform.childCount; i++) 
			{
				go.transform.GetChild (i).gameObject.SetActive (active);
			}
		}
	}
}
