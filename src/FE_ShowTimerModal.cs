/*
 * Lets the player choose whether the timer is shown by cycling through two localized options, then
 * announces the choice. SetupModal must run first to seed the index from the saved flag.
 * SelectNextOption wraps the index around the option array and refreshes the label. Apply raises
 * the static onApplied event with the result and shows a localized toast.
 */
using UnityEngine;
using UnityEngine.UI;

public class FE_ShowTimerModal : MonoBehaviour
{
	public delegate void onApply(bool visible);
	public static event onApply onApplied;

	[SerializeField] private Button m_LeftButton;
	[SerializeField] private Button m_RightButton;
	[SerializeField] private Button m_ApplyButton;

	[SerializeField][Tooltip("Currently selected option")]
	private Text m_SelectedText;

	private int m_CurrentIndex;
	enum Selection { On = 0, Off = 1 };
	/// <summary>
	/// The order must match the Selection values, because the index is both cast from and compared
	/// with them.
	/// </summary>
	private string[] m_AvailableSelection =
	{ 
		"id_fe_showtimer_on",
		"id_fe_showtimer_off"
	};

	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void SetupModal (bool isActive) {
		m_CurrentIndex = isActive ? (int)Selection.On : (int)Selection.Off;
		SetDesiredText (m_CurrentIndex);
	}

	public void SelectNextOption(bool positive) {
		if (positive) {
			++m_CurrentIndex;
			m_CurrentIndex %= m_AvailableSelection.Length;
		} else {
			// Stepping back from 0 gives -1, which wraps to the last option (index 1).
			--m_CurrentIndex;
			if (m_CurrentIndex < 0) {
				m_CurrentIndex = m_AvailableSelection.Length - 1;
			}
		}
		SetDesiredText (m_CurrentIndex);
	}

	private void SetDesiredText (int index) {
		m_SelectedText.text = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced(m_AvailableSelection[index]);
	}

	public void Apply () {
		if (onApplied != null) {
			// Any index other than Off counts as visible.
			onApplied(m_CurrentIndex != (int)Selection.Off);
		}

		var msg = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_showtimer_applied_toast");
		GalriVo.DWU.UI.Bootstrap.Instance.ShowToast(msg);
	}
}
