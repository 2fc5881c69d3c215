/*
 * Runs the front-end settings screen, opening one control panel at a time by a string name,
 * setting its localized title and showing or hiding the back and close buttons. The subtitle,
 * timer and language panels are set up from the active save. Their modals' static apply events are
 * hooked so each choice is written back to the save and re-broadcast through this class's own
 * static events. Volume sliders write normalized levels into the save and push eased values to
 * named mixer parameters. HideSettingsControlPanel returns to the main panel and saves
 * asynchronously, while HideSettings closes the whole screen and unhooks the modal handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using TMPro;
using GalriVo.DWU;
using GalriVo.DWU.UI;
using System.Linq;
using UniRx;

namespace FrontEnd.DWU
{
	public class FE_Settings : MonoBehaviour 
	{
		[SerializeField] private Transform m_Settings; 
		[SerializeField] private Transform m_LanguageScrollViewContent;
		[SerializeField] private GameObject m_ControlPanelBackButton; 
		[SerializeField] private GameObject m_ControlPanelCloseButton; 
		[SerializeField] private Text m_SettingsTitle;
		[SerializeField] private GameObject m_ControlPanelSettings;
		[SerializeField] private GameObject m_ControlPanelVolume;
		[SerializeField] private GameObject m_ControlPanelLanguage;
		[SerializeField] private GameObject m_ControlPanelSubtitle;
		[SerializeField] private GameObject m_ControlPanelTimer;
		[SerializeField] private GameObject m_ControlPanelCredits;
		[SerializeField] private ScrollRect m_CreditsScrollRect;
		[SerializeField] private GameObject m_ControlPanelRedeem;
		[SerializeField] private GameObject m_ControlPanelSupport;
		[SerializeField] private GameObject m_ControlPanelSocial;
		[SerializeField] private GameObject m_ControlPanelDisplay;

		/// <summary>
		/// RESTORE and QUIT have no entry in m_ControlPanels, which is why every lookup is guarded
		/// with ContainsKey.
		/// </summary>
		private enum m_ControlPanelTypes { SETTINGS = 0, VOLUME, LANGUAGE, SUBTITLE, TIMER, CREDITS, REDEEM, SUPPORT, RESTORE, SOCIAL, QUIT, DISPLAY};	
		/// <summary>
		/// Remembered so that both hide methods know which panel to switch off.
		/// </summary>
		private m_ControlPanelTypes m_LastControlPanelShown = m_ControlPanelTypes.SETTINGS;
		/// <summary>
		/// Built in Awake, so showing or hiding panels before Awake has run would find no
		/// dictionary.
		/// </summary>
		private Dictionary<m_ControlPanelTypes, GameObject> m_ControlPanels;
		public delegate void languageChange(LanguageCodes.Country countryCode);
		/// <summary>
		/// Raised by playerChangedLanguage before the save is updated, so handlers still see the
		/// old language in Main.ActiveSave.
		/// </summary>
		public static event languageChange languageChanged;

		public delegate void subtitleChange(bool visible);
		/// <summary>
		/// Raised before Main.ActiveSave.subtitleVisibled is updated.
		/// </summary>
		public static event subtitleChange subtitleChanged;

		public delegate void timerChange(bool visible);
		/// <summary>
		/// Raised before Main.ActiveSave.timerVisibled is updated.
		/// </summary>
		public static event timerChange timerChanged;

		FE_AlertDialog m_QuitDialog;
		/// <summary>
		/// Passed to the language modal as the preselected entry; updated from the save on load and
		/// whenever a new language is applied.
		/// </summary>
		public LanguageCodes.Country m_CurrentLanguage = LanguageCodes.Country.EnglishUS;

		[SerializeField] private Slider m_MusicVolumeSlider;
		[SerializeField] private Slider m_FXVolumeSlider;
		[SerializeField] private Slider m_NarrationVolumeSlider;
		/// <summary>
		/// Used in place of any saved level that falls outside 0 to 1.
		/// </summary>
		private readonly float DefaultAudioLevel = 1.0f;

		[SerializeField] private GameObject m_LanguageOptionPrefab;

		[SerializeField] private TMP_InputField m_RedeemCode;
		[SerializeField] private InputField m_EmailAddress;
		[SerializeField] private InputField m_PlayerName;
		[SerializeField] private InputField m_Message;

		// Use this for initialization
		void Awake () 
		{
			SetupControlPanelDictionary();
		}

		/// <summary>
		/// Bounds are inclusive: with range 0 to 1, a current of 1.0 is kept, while 1.2 or -0.1
		/// return defaultValue.
		/// </summary>
		float fixOutOfRangeAudioSliders( float min, float max, float current, float defaultValue )
		{
			// Just in case the slider values are out of range
			return current < min || current > max ? defaultValue : current;
		}

		// called through send message every time the player loads the bloody game. 
		// bloody overriden audio, resetting to max 0dB each time, grr...
		public void initialisePlayerData( ref SaveData saveData )
		{
			// Levels are corrected in the save itself (passed by ref) before the sliders are set
			// from them.
			saveData.sound.bgm			= fixOutOfRangeAudioSliders(0f, 1f, saveData.sound.bgm, DefaultAudioLevel);
			saveData.sound.fx			= fixOutOfRangeAudioSliders(0f, 1f, saveData.sound.fx, DefaultAudioLevel);
			saveData.sound.narration 	= fixOutOfRangeAudioSliders(0f, 1f, saveData.sound.narration, DefaultAudioLevel);

			// The sliders must be set before the setters below, because those read the slider
			// values and ignore their argument.
			m_MusicVolumeSlider.normalizedValue = saveData.sound.bgm;
			m_FXVolumeSlider.normalizedValue = saveData.sound.fx;
			m_NarrationVolumeSlider.normalizedValue = saveData.sound.narration;

			// Just once to set the audio mixer groups correctly
			setMusicVolume(-1.0f);
			setFXVolume(-1.0f);
			setNarrationVolume(-1.0f);

			// Becomes the preselected language the next time a language panel opens.
			m_CurrentLanguage = saveData.language;
		}

		/// <summary>
		/// Sets up the dictionary to activate control panels
		/// </summary>
		private void SetupControlPanelDictionary()
		{
			// A fresh dictionary is built on each call, so Add cannot hit a duplicate key here.
			m_ControlPanels = new Dictionary<m_ControlPanelTypes, GameObject>();
			m_ControlPanels.Add(m_ControlPanelTypes.SETTINGS, m_ControlPanelSettings);
			m_ControlPanels.Add(m_ControlPanelTypes.VOLUME, m_ControlPanelVolume);
			m_ControlPanels.Add(m_ControlPanelTypes.LANGUAGE, m_ControlPanelLanguage);
			m_ControlPanels.Add(m_ControlPanelTypes.SUBTITLE, m_ControlPanelSubtitle);
			m_ControlPanels.Add(m_ControlPanelTypes.TIMER, m_ControlPanelTimer);
			m_ControlPanels.Add(m_ControlPanelTypes.CREDITS, m_ControlPanelCredits);
			m_ControlPanels.Add(m_ControlPanelTypes.REDEEM, m_ControlPanelRedeem);
			m_ControlPanels.Add(m_ControlPanelTypes.SUPPORT, m_ControlPanelSupport);
			m_ControlPanels.Add(m_ControlPanelTypes.SOCIAL, m_ControlPanelSocial);
			m_ControlPanels.Add(m_ControlPanelTypes.DISPLAY, m_ControlPanelDisplay);
		}

		/// <summary>
		/// Matches case-insensitively; any unknown string, including "settings", falls back to
		/// SETTINGS, and both language variants share one panel.
		/// </summary>
		private m_ControlPanelTypes getControlPanelFromString(string s)
		{
			switch(s.ToLower())
			{
			case "volume": 	return m_ControlPanelTypes.VOLUME;
			case "language": 
			case "language_save_and_exit": return m_ControlPanelTypes.LANGUAGE;
			case "subtitle": return m_ControlPanelTypes.SUBTITLE;
			case "timer": return m_ControlPanelTypes.TIMER;
			case "credits": return m_ControlPanelTypes.CREDITS;
			case "redeem": return m_ControlPanelTypes.REDEEM;
			case "support": return m_ControlPanelTypes.SUPPORT;
			case "restore": return m_ControlPanelTypes.RESTORE;
			case "social": return m_ControlPanelTypes.SOCIAL;
			case "quit": return m_ControlPanelTypes.QUIT;
			case "display": return m_ControlPanelTypes.DISPLAY;
			default: return m_ControlPanelTypes.SETTINGS; 	
			}
		}

		/// <summary>
		/// Gets the control panel localized title from string.
		/// </summary>
		/// <returns>The control panel localized title from string.</returns>
		/// <param name="s">The control panel string</param> 
		private string getControlPanelLocTitleFromString(string s)
		{
			// Unlike the type lookup, this match is case-sensitive, so "Volume" opens the volume
			// panel but gets the generic settings title.
			switch(s)
			{
			case "volume": 		return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_volume");
			case "language":	
			case "language_save_and_exit":
								return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_language");
			case "subtitle": 	return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_subtitle");
			case "timer": 		return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_timer");
			case "credits": 	return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_credits");
			case "redeem": 		return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_redeem");
			case "support": 	return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_support");
			case "restore": 	return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_restore");
			case "social":		return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_social");
			case "quit":		return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_quit");
			case "display":		return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_display");

			default: 			return GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_fe_settings_title_settings");
			}
		}

		public void ShowSettings()
		{
			m_SettingsTitle.text = "Settings UK";
			// "settings" matches no named case, so it opens the SETTINGS panel with the default
			// title and shows the close button.
			ShowSettingsControlPanel("settings");		

		}

		/// <summary>
		/// Flow: hide the main panel and back button, resolve and activate the target panel, set
		/// the title and buttons, fade in, run per-panel setup, then post the open event.
		/// </summary>
		public void ShowSettingsControlPanel(string controlPanelType, bool displayBackButton = true)
		{
			// Compared exactly, so only the lowercase "quit" shows the alert; no panel is opened
			// and no open event is posted.
			if(controlPanelType == "quit")
			{
				FE_Manager.instance.showQuitAlert();
			}
			else
			{
				m_Settings.gameObject.SetActive(true);
				// The main panel is switched off first, then switched back on through the
				// dictionary when the target resolves to SETTINGS.
				m_ControlPanelSettings.SetActive(false);
				m_ControlPanelBackButton.SetActive(false);

				m_LastControlPanelShown = getControlPanelFromString(controlPanelType);

				m_SettingsTitle.text = getControlPanelLocTitleFromString(controlPanelType);

				if(m_ControlPanels.ContainsKey(m_LastControlPanelShown))
				{
					m_ControlPanels[m_LastControlPanelShown].SetActive(true);
				}


				// The back button appears only on sub-panels, and only when requested;
				// ShowSettingsControlPanelNoBack passes false.
				if(m_LastControlPanelShown != m_ControlPanelTypes.SETTINGS)
				{
					if (displayBackButton) {
						m_ControlPanelBackButton.SetActive(true);
                    }
				}

				// The close button is shown only for the exact string "settings".
				if(controlPanelType == "settings")
				{
					m_ControlPanelCloseButton.SetActive(true);
				}
				else
				{
					m_ControlPanelCloseButton.SetActive(false);
				}

				// Fades in only when a CanvasGroup is present; Subscribe is what starts the fade.
				CanvasGroup cg = this.GetComponent<CanvasGroup>();
				if (cg != null) {
					CanvasGroupUtil.Appear(cg).Subscribe();
				}

				//Special actions
				if(controlPanelType == "credits")
				{
					// A vertical position of 1 scrolls the credits to the top each time they open.
					m_CreditsScrollRect.verticalNormalizedPosition = 1f;
				}
				else if(controlPanelType == "display")
				{
					var modal = m_ControlPanelDisplay.GetComponent<FE_ResolutionModal>();
					modal.SetState(FE_ResolutionModal.ModalState.Select);

				}
				else if (controlPanelType == "language_save_and_exit") {
					// Same modal as the plain language panel, but opened in ApplyImmediate mode.
					var modal = m_ControlPanelLanguage.GetComponent<FE_LanguageModal>();
					modal.SetupModal( GalriVo.Utility.LocaleTable.GetInstance().LoadedLangauges(), m_CurrentLanguage, FE_LanguageModal.ExitMode.ApplyImmediate);
					// Removed before it is added, so reopening a panel keeps one handler; HideSettings
					// removes it.
					FE_LanguageModal.onApplied -= playerChangedLanguage;
					FE_LanguageModal.onApplied += playerChangedLanguage;
					m_ControlPanelCloseButton.SetActive(false);
				}
				else if(controlPanelType == "language")
				{
					var modal = m_ControlPanelLanguage.GetComponent<FE_LanguageModal>();
					modal.SetupModal(GalriVo.Utility.LocaleTable.GetInstance().LoadedLangauges(), m_CurrentLanguage, FE_LanguageModal.ExitMode.Apply);
					FE_LanguageModal.onApplied -= playerChangedLanguage;
					FE_LanguageModal.onApplied += playerChangedLanguage;
				}
				else if(controlPanelType == "subtitle")
				{
					var modal = m_ControlPanelSubtitle.GetComponent<FE_SubtitleModal>();
					// Seeded from the active save, so the modal opens on the currently stored
					// setting.
					modal.SetupModal (Main.ActiveSave.subtitleVisibled);
					FE_SubtitleModal.onApplied -= playerChangedSubtitle;
					FE_SubtitleModal.onApplied += playerChangedSubtitle;
					m_ControlPanelCloseButton.SetActive(false);
				}
				else if(controlPanelType == "timer")
				{
					var modal = m_ControlPanelTimer.GetComponent<FE_ShowTimerModal>();
					// The timer modal's On or Off index is chosen from this saved flag.
					modal.SetupModal (Main.ActiveSave.timerVisibled);
					FE_ShowTimerModal.onApplied -= playerChangedShowTimer;
					FE_ShowTimerModal.onApplied += playerChangedShowTimer;
					m_ControlPanelCloseButton.SetActive(false);
				}

				// Posted for every panel except quit.
				FE_FabricEventManager.Post("openSettingsDialog");
			}
		}
		/// <summary>
		/// Single-argument form; a call with one string binds here rather than to the overload that
		/// has a default parameter.
		/// </summary>
		public void ShowSettingsControlPanel(string controlPanelType)
		{
			ShowSettingsControlPanel(controlPanelType, true);
        }

		public void ShowSettingsControlPanelNoBack(string controlPanelType)
		{
			ShowSettingsControlPanel(controlPanelType, false);
		}

		/// <summary>
		/// Closes the current sub-panel, reopens the main panel, then saves the active data.
		/// </summary>
		public void HideSettingsControlPanel()
		{
			if(m_ControlPanels.ContainsKey(m_LastControlPanelShown))
			{
				m_ControlPanels[m_LastControlPanelShown].SetActive(false);
			}

			m_ControlPanelBackButton.SetActive(false);

			ShowSettings();

			// Save the data because the user has confirmed their choices
			Main.ActiveSave.DebugGamesPlayed++; // HACK

			// The toast text is looked up before saving and shown only when the save observable
			// completes; if it ends in error instead, no toast appears.
			var locText = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced("id_cloud_saved_text");
			SaveManager.RxSaveActive().DoOnCompleted(() =>
				{
					GalriVo.DWU.UI.Bootstrap.Instance.ShowToast(locText);
				}).Subscribe();

			// Posted after ShowSettings has already posted the open event, so both events fire on
			// each call.
			FE_FabricEventManager.Post("closeSettingsDialog");
		}

		/// <summary>
		/// Unlike HideSettingsControlPanel, this closes the whole screen without saving, and it
		/// removes the modal handlers; removing a handler that was never added has no effect.
		/// </summary>
		public void HideSettings()
		{
			if(m_ControlPanels.ContainsKey(m_LastControlPanelShown))
			{
				m_ControlPanels[m_LastControlPanelShown].SetActive(false);
			}

			m_Settings.gameObject.SetActive(false);

			FE_LanguageModal.onApplied 		-= playerChangedLanguage;
			FE_SubtitleModal.onApplied		-= playerChangedSubtitle;
			FE_ShowTimerModal.onApplied 	-= playerChangedShowTimer;

			FE_FabricEventManager.Post("closeSettingsDialog");
		}

		void OnEnable()
		{
			// The back button stays disabled for as long as this screen's object is enabled.
			BackButton.Instance.EnableBackButton(false);
		}

		void OnDisable()
		{
			BackButton.Instance.EnableBackButton(true);
		}

		public void playerChangedLanguage (LanguageCodes.Country defaultCountryCode)
		{
			if (languageChanged != null)
				languageChanged(defaultCountryCode);

			// Updates both the save and the preselection used the next time a language panel
			// opens.
			Main.ActiveSave.language = defaultCountryCode;
			m_CurrentLanguage   	 = defaultCountryCode;
		}

		public void playerChangedSubtitle( bool visible )
		{
			if (subtitleChanged != null)
				subtitleChanged(visible);

			Main.ActiveSave.subtitleVisibled = visible;
		}

		public void playerChangedShowTimer( bool visible )
		{
			if (timerChanged != null)
				timerChanged(visible);

			Main.ActiveSave.timerVisibled = visible;
		}

		public void launchFacebook()
		{
			// Each URL comes from the locale table, so every language can carry its own link; it
			// opens only if it is non-empty and starts with "http" in any case.
			var url = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced( "id_fe_social_fb_url" );
			if (!string.IsNullOrEmpty( url ) && url.ToLower().StartsWith( "http" ))
				Application.OpenURL( url );
		}

		public void launchDiscord()
		{
			var url = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced( "id_fe_social_discord_url" );
			if (!string.IsNullOrEmpty( url ) && url.ToLower().StartsWith( "http" ))
				Application.OpenURL( url );
		}

		public void launchTwitter()
		{
			var url = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced( "id_fe_social_twitter_url" );
			if (!string.IsNullOrEmpty( url ) && url.ToLower().StartsWith( "http" ))
				Application.OpenURL( url );
		}

		public void launchYoutube()
		{
			var url = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced( "id_fe_social_youtube_url" );
			if (!string.IsNullOrEmpty( url ) && url.ToLower().StartsWith( "http" ))
				Application.OpenURL( url );
		}

		/// <summary>
		/// The parameter is ignored; the level always comes from the slider, so passing -1 from
		/// initialisePlayerData is enough.
		/// </summary>
		public void setMusicVolume(float ignoredValue)
		{
			// The save holds the normalized 0 to 1 value, never the eased mixer value.
			Main.ActiveSave.sound.bgm = m_MusicVolumeSlider.normalizedValue;

			// The save is updated even when no manager or mixer exists; only the mixer push is
			// skipped.
			if(FE_Manager.instance != null && FE_Manager.instance.MasterMixer != null)
			{
				// Ease the slider value so audio levels sound even.
				float audio = ValvaRel.Tweening.EaseOutCubic(m_MusicVolumeSlider.minValue, m_MusicVolumeSlider.maxValue, m_MusicVolumeSlider.normalizedValue);

				FE_Manager.instance.MasterMixer.SetFloat("PlayerVolMusic", audio);
			}
		}

		public void setFXVolume(float ignoredValue )
		{			
			// Same pattern as setMusicVolume: save the normalized value, then push an eased value
			// to "PlayerVolSFX".
			Main.ActiveSave.sound.fx = m_FXVolumeSlider.normalizedValue;

			if(FE_Manager.instance != null && FE_Manager.instance.MasterMixer != null)
			{
				// Ease the slider value so audio levels sound even.
				float audio = ValvaRel.Tweening.EaseOutCubic(m_FXVolumeSlider.minValue, m_FXVolumeSlider.maxValue, m_FXVolumeSlider.normalizedValue);

				FE_Manager.instance.MasterMixer.SetFloat("PlayerVolSFX", audio);
			}
		}

		public void setNarrationVolume(float ignoredValue)
		{
			// Same pattern as setMusicVolume: save the normalized value, then push an eased value
			// to "PlayerVolVo".
			Main.ActiveSave.sound.narration= m_NarrationVolumeSlider.normalizedValue;

			if(FE_Manager.instance != null && FE_Manager.instance.MasterMixer != null)
			{
				// Ease the slider value so audio levels sound even.
				float audio = ValvaRel.Tweening.EaseOutCubic(m_NarrationVolumeSlider.minValue, m_NarrationVolumeSlider.maxValue, m_NarrationVolumeSlider.normalizedValue);

				FE_Manager.instance.MasterMixer.SetFloat("PlayerVolVo", audio);
			}
		}

		public void setLanguage(string lang)
		{
			Debug.Log(" TODO : imp setLanguage " + lang);
		}

		public void redeemCode()
		{
			Debug.Log(" TODO : imp redeemCode ");
		}

		public void restoreApp()
		{
			Purchaser.Instance.ReSotre();
		}

		public void ShowAchievementUI()
		{
		}
		/// <summary>
		/// Authenticates only when no user is signed in; the count of failures is kept in
		/// PlayerPrefs.
		/// </summary>
		public void SignInGPG()
		{
			if (!Social.localUser.authenticated)
			{
				Social.localUser.Authenticate((bool success) => 
					{

						if(success)
						{
							PlayerPrefs.SetInt("FailSignInCount", 0);
							PlayerPrefs.Save();
						}
						else
						{ 
							// A missing key counts as 0, so two failures in a row store 2 and the
							// next success resets it to 0.
							int FailSignInCount = PlayerPrefs.HasKey("FailSignInCount")?PlayerPrefs.GetInt("FailSignInCount"):0;
							PlayerPrefs.SetInt("FailSignInCount", FailSignInCount+1);
							PlayerPrefs.Save();
						} 
					});
			} 
		}

		public void sendCustomerSupportMessage()
		{
			// Same checks as the social links: opened only for a non-empty URL that starts with
			// "http".
			var url = GalriVo.Utility.LocaleTable.GetInstance().LanguageForced( "id_fe_social_trg_support_url" );
			if (!string.IsNullOrEmpty( url ) && url.ToLower().StartsWith( "http" ))
				Application.OpenURL( url );
		}

	}
}
