/*
 * Lets the player cycle through a supplied set of languages and apply one. SetupModal turns
 * language codes into a map from display name to country, skips unknown codes, and selects the
 * default. The next and previous handlers step a wrapping index over that map's keys and refresh
 * the label. Applying sets the locale, raises the static onApplied event and shows a toast.
 * SetupModal must run before the other methods, because they all read the map it fills.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GalriVo.Utility;
using GalriVo.DWU.UI;

namespace FrontEnd.DWU
{
	public class FE_LanguageModal : MonoBehaviour
	{
		[SerializeField, Tooltip("Select language body UI Text Object")]
		private Text m_selectBodyText;

		[SerializeField, Tooltip("Select language UI Text Object")]
		private Text m_selectedLanguage;

		[SerializeField, Tooltip("Left arrow GameObject")]
		private GameObject m_selectLeftArrow;

		[SerializeField, Tooltip("Right arrow GameObject")]
		private GameObject m_selectRightArrow;

		[SerializeField, Tooltip("Apply Language Button")]
		private Button m_selectApplyButton;

		/// <summary>
		/// The map is keyed by display name, so two countries with the same displayable name make
		/// Add throw an ArgumentException during SetupModal.
		/// </summary>
		private Dictionary<string, LanguageCodes.Country> m_AvailableLanguages = new Dictionary<string, LanguageCodes.Country>();

		private int m_CurrentIndex;

		private ExitMode m_ExitMode;

        public delegate void onApply(LanguageCodes.Country country);
        /// <summary>
        /// Static, so subscribers receive applies from every instance of this modal and stay
        /// attached until they unsubscribe.
        /// </summary>
        public static event onApply onApplied;

        void Start() {
		}
		
		void Update() {
		}


		public enum ExitMode{
			Apply,
			ApplyImmediate
		}

		public void SetupModal(string[] languages, LanguageCodes.Country defaultLang, ExitMode mode)
		{
			m_AvailableLanguages.Clear ();
			m_CurrentIndex = 0;

			for(int i=0; i<languages.Length; ++i)
			{
				string code = languages[i];
				// Codes that map to Unknown are skipped rather than shown.
				LanguageCodes.Country country = LanguageCodes.ToCountry(code);
				if(country == LanguageCodes.Country.Unknown)
				{
					continue;
				}

				m_AvailableLanguages.Add(LanguageCodes.GetDefinition(country).Displayable, country);

				// The index points at the default's position among the accepted entries, not at
				// its position in the input array. If the default is absent, the first entry is
				// selected.
				if(country == defaultLang)
				{
					m_CurrentIndex = m_AvailableLanguages.Count-1;
				}
			}           
            SetSelectedLanguageText(m_CurrentIndex);
        }

        public void SelectNextLang(bool positive)
		{
			List<string> values = Enumerable.ToList(m_AvailableLanguages.Keys);

			// The index wraps at both ends: with three languages, 2 goes forward to 0 and 0 goes
			// back to 2. With an empty map the label still shows the no-languages text, because
			// SetSelectedLanguageText checks for an empty map before it checks the range.
			m_CurrentIndex += positive ? 1 : -1;
			if (m_CurrentIndex >= values.Count) 
			{
				m_CurrentIndex = 0;
			} 
			else if(m_CurrentIndex < 0)
			{
				m_CurrentIndex = values.Count-1;
			}

			SetSelectedLanguageText(m_CurrentIndex);
		}

		private void SetSelectedLanguageText(int index)
		{	
			List<string> values = Enumerable.ToList(m_AvailableLanguages.Keys);
			if(values == null || values.Count == 0)
			{
				m_selectedLanguage.text = LocaleTable.GetInstance().LanguageForced("id_fe_settings_no_languages");
				return;
			}

			// SetupModal and SelectNextLang keep the index inside a non-empty map, so this throw
			// is reached only by an index that comes from elsewhere.
			if (index < 0 || index >= values.Count) 
			{
				throw new System.Exception ("desired language index out of range: " + index);
			}

			m_selectedLanguage.text = values[index];
		}

		public void ApplySelectedLanguage()
		{
			List<string> values = Enumerable.ToList(m_AvailableLanguages.Keys);
			// The stored index is turned back into a key through the same key list used for
			// display, and then into the country that is applied and passed to onApplied.
			LocaleTable.GetInstance ().SetLanguageCountry (m_AvailableLanguages [values [m_CurrentIndex]]);
            if (onApplied != null)
            {
                onApplied(m_AvailableLanguages[values[m_CurrentIndex]]);
            }

			string toast = LocaleTable.GetInstance ().LanguageForced ("id_fe_settings_language_applied_toast");
			Bootstrap.Instance.ShowToast (toast);
		}

		public void OnClickNext()
		{
			SelectNextLang (true);
			// The click sound event is posted after the selection has changed.
			FE_FabricEventManager.Post ("arrowSelectClick");

		}

		public void OnClickPrev()
		{
			SelectNextLang (false);
			FE_FabricEventManager.Post ("arrowSelectClick");
		}

		public void OnClickApply()
		{
			ApplySelectedLanguage ();
			FE_FabricEventManager.Post ("buttonClick");
		}
	}
}
