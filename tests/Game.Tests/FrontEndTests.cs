using System.Collections.Generic;
using FrontEnd.DWU;
using GalriVo.DWU;
using GalriVo.DWU.UI;
using GalriVo.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start and the front end, run as the host runs them: its scene registry, FE_LoadingScreen first.</summary>
    public class FrontEndTests : EngineTest
    {
        protected readonly List<string> Scenes = new List<string>();

        /// <summary>Starts the program as a fresh process would (the persistent data stays).</summary>
        protected void StartGame(string firstScene = "FE_LoadingScreen")
        {
            Engine.Reset();
            ResetGameStatics();
            Program.RegisterScenes();
            SceneManager.sceneLoaded += (scene, mode) => Scenes.Add(scene.name);
            Application.logMessageReceived += (condition, stack, type) => Log.Add(type + ": " + condition);
            SceneManager.LoadScene(firstScene);
        }

        protected static GameObject Active(string path) { return GameObject.Find(path); }

        const string Settings = "FE_LoadingScreen/m_SettingsPrefab/";

        /// <summary>The first run's prompts: a language (the next one after English), then subtitles.</summary>
        void ChooseLanguageAndSubtitles()
        {
            RunUntil(() => Active(Settings + "m_ControlPanelLanguage") != null);
            FE_LanguageModal language = Active(Settings + "m_ControlPanelLanguage").GetComponent<FE_LanguageModal>();
            language.SelectNextLang(true);
            language.OnClickApply();
            RunUntil(() => Active(Settings + "m_ControlPanelSubtitle") != null);
            FE_SubtitleModal subtitles = Active(Settings + "m_ControlPanelSubtitle").GetComponent<FE_SubtitleModal>();
            subtitles.SelectNextOption(true);
            subtitles.Apply();
        }

        /// <summary>A save written before the start, through the game's own save code.</summary>
        protected void SaveBeforeStart(System.Action<SaveData> edit)
        {
            SaveData save = SaveData.CreateNewSave();
            save.language = LanguageCodes.Country.EnglishUS;
            edit(save);
            bool saved = false;
            SaveManager.SaveToPlayerPrefs(save).Subscribe(_ => saved = true);
            RunUntil(() => saved);
            Main.SetOnetimeEvent(Main.OneTimeSettings.ShowEVLEDEXFundingDialog);
            Main.SetOnetimeEvent(Main.OneTimeSettings.ViewedMissyOpeningScene);
        }

        protected void StartAtHome(System.Action<SaveData> edit)
        {
            SaveBeforeStart(edit);
            StartGame("FE_HomeView");
            RunUntil(() => FE_Manager.instance != null && Main.ActiveSave != null && Log.Contains("Warning: could not find front-end event 'startFEMusic'. Please check fe_events.json"));
        }

        [Fact]
        public void StartChainLoadsEverythingAndAsksForALanguageOnTheFirstRun()
        {
            StartGame();
            RunUntil(() => Active(Settings + "m_ControlPanelLanguage") != null);

            Assert.Equal(LanguageCodes.Country.Unknown, Main.ActiveSave.language);
            Assert.Equal(new[] { "story_pack_001", "story_pack_002" }, StoryPackManager.GetDisplayablePackNames());
            Assert.Equal(new[] { "en-us", "fr" }, LocaleTable.GetInstance().LoadedLangauges());
            Assert.NotEmpty(StageManager.GetInstance().GetStageListByPathForced("Stages/Story1Level"));
            Assert.NotNull(Purchaser.Instance);
            Assert.NotNull(Active("DevConsole"));
            Assert.True(Social.localUser.authenticated);
        }

        [Fact]
        public void FirstRunChoicesAreSavedAndAppliedOnTheNextStart()
        {
            StartGame();
            ChooseLanguageAndSubtitles();
            RunUntil(() => Active("FE_LoadingScreen/m_EVLEDEXFundingDialog") != null);
            Assert.Equal("fr", LocaleTable.GetInstance().code);

            StartGame();
            RunUntil(() => Main.ActiveSave != null && Active("FE_LoadingScreen/m_EVLEDEXFundingDialog") != null);
            Assert.Equal(LanguageCodes.Country.French, Main.ActiveSave.language);
            Assert.False(Main.ActiveSave.subtitleVisibled);
            Assert.Equal("fr", LocaleTable.GetInstance().code);
            Assert.Empty(Active(Settings + "m_ControlPanelLanguage").GetComponents<FE_LanguageModal>());
        }

        [Fact]
        public void FundingNoticeAndOpeningComicComeOnceThenStartGoesHome()
        {
            StartGame();
            ChooseLanguageAndSubtitles();
            RunUntil(() => Active("FE_LoadingScreen/m_EVLEDEXFundingDialog/m_SingleDismissButton") != null);
            Active("FE_LoadingScreen/m_EVLEDEXFundingDialog/m_SingleDismissButton").GetComponent<Button>().onClick.Invoke();
            Object.FindObjectOfType<FE_LoadingScreen>().onClickStartButton();
            RunUntil(() => FE_Manager.instance != null);
            Assert.Equal(new[] { "FE_LoadingScreen", "FE_StartingPanoply", "FE_OpeningPanoply", "FE_HomeView" }, Scenes);

            Scenes.Clear();
            StartGame();
            RunUntil(() => Main.ActiveSave != null);
            Engine.Run(120);
            Assert.Null(Active("FE_LoadingScreen/m_EVLEDEXFundingDialog"));
            Object.FindObjectOfType<FE_LoadingScreen>().onClickStartButton();
            RunUntil(() => FE_Manager.instance != null);
            Assert.Equal(new[] { "FE_LoadingScreen", "FE_StartingPanoply", "FE_HomeView" }, Scenes);
        }
    }
}
