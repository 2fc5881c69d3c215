/*
 * Drives a two-option subtitle picker. The arrows cycle an index through localised On/Off labels,
 * and Apply broadcasts the choice through a static event and shows a confirmation toast.
 * SetupModal should run first to seed the index from the current setting.
 */
using GalriVo.DWU.UI;
using GalriVo.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace FrontEnd.DWU
{
	public class FE_SubtitleModal : MonoBehaviour
	{
		[SerializeField] private Button m_LeftButton = null;
		[SerializeField] private Button m_RightButton = null;
		[SerializeField] private Button m_ApplyButton = null;

		[Tooltip("Currently selected option")]
		[SerializeField] private Text m_SelectedText = null;

		/// <summary>
		/// These values double as indexes into m_AvailableSelection, so On is 0 and Off is 1, and
		/// the two must stay in the same order.
		/// </summary>
		private enum Selection
		{
			On,
			Off
		}

		private int m_CurrentIndex;

		private string[] m_AvailableSelection = { "id_fe_subtitle_on", "id_fe_subtitle_off" };

		public delegate void onApply(bool visible);

		public static event onApply onApplied;

		private void Start() { }

		private void Update() { }

		public void SetupModal(bool isActive)
		{
			m_CurrentIndex = isActive
				? (int) Selection.On
				: (int) Selection.Off;
			SetDesiredText(m_CurrentIndex);
		}

		public void SelectNextOption(bool positive)
		{
			if (positive)
			{
				m_CurrentIndex++;
				// Wraps forward: from index 1, 2 % 2 gives 0.
				m_CurrentIndex %= m_AvailableSelection.Length;
			}
			else
			{
				m_CurrentIndex--;
				// Wraps backward: from index 0 the decrement gives -1, which becomes 1.
				if (m_CurrentIndex < 0)
				{
					m_CurrentIndex = m_AvailableSelection.Length - 1;
				}
			}
			SetDesiredText(m_CurrentIndex);
		}

		private void SetDesiredText(int index)
		{
			m_SelectedText.text = LocaleTable.GetInstance().LanguageForced(m_AvailableSelection[index]);
		}

		public void Apply()
		{
			// Sends true for any index other than Off, so selecting On reports subtitles as
			// visible.
			if (onApplied != null) onApplied((m_CurrentIndex == (int) Selection.Off) == false);

			var content = LocaleTable.GetInstance().LanguageForced("id_fe_settings_subtitles_applied_toast");
			Bootstrap.Instance.ShowToast(content);
		}
	}
}
