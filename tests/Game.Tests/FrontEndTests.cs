/*
 * Drives the game's start and front end through the engine frame by frame. Each test starts the
 * program at a scene, sometimes after writing a save through the game's own save code, then waits
 * on conditions with RunUntil. It then checks the scenes loaded, UI text, the save and the log.
 * StartGame resets the engine and the game statics, runs an optional setup hook, then registers
 * scenes and hooks the Scenes and Log recorders before the first load. StartAtHome puts
 * SaveBeforeStart and StartGame at FE_HomeView together and waits for the home music. StartGame
 * never empties Scenes, so a test that restarts clears it itself.
 */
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
        /// <summary>
        /// Scene names in load order, appended by the sceneLoaded handler that StartGame adds.
        /// Tests compare the list whole, e.g. FE_LoadingScreen, FE_StartingPanoply,
        /// FE_OpeningPanoply, FE_HomeView on a first run.
        /// </summary>
        protected readonly List<string> Scenes = new List<string>();

        /// <summary>Starts the program as a fresh process would (the persistent data stays).</summary>
        protected void StartGame(string firstScene = "FE_LoadingScreen", System.Action setUp = null)
        {
            // The reset comes first, so a second StartGame in the same test begins from a fresh
            // engine while the first run's saved choices can still be read back.
            Engine.Reset();
            ResetGameStatics();
            // The hook runs after the statics are reset and before any scene loads. Values it puts
            // on FE_Model, such as m_Completed or m_LastStageNode, are therefore what the front
            // end reads on its first frames.
            if (setUp != null) setUp();
            // The log is emptied before the handler below is added, so StartAtHome's Log.Exists
            // check sees only this start's messages.
            Log.Clear();
            Program.RegisterScenes();
            // Both handlers are added before LoadScene, so the first scene's load and its messages
            // are recorded too.
            SceneManager.sceneLoaded += (scene, mode) => Scenes.Add(scene.name);
            // Each entry reads as the log type, a colon and the message, e.g. "Log: Fabric event
            // PlaySound: ..." or "Exception: ...". These are the prefixes the tests match with
            // StartsWith.
            Application.logMessageReceived += (condition, stack, type) => Log.Add(type + ": " + condition);
            SceneManager.LoadScene(firstScene);
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so this is null for an inactive or missing
        /// object; tests poll it to wait for a panel to appear.
        /// </summary>
        protected static GameObject Active(string path) { return GameObject.Find(path); }

        /// <summary>
        /// Path prefix of the settings prefab under the loading screen, where the language,
        /// subtitle and timer panels sit.
        /// </summary>
        const string Settings = "FE_LoadingScreen/m_SettingsPrefab/";

        /// <summary>The first run's prompts: a language (the next one after English), then subtitles.</summary>
        void ChooseLanguageAndSubtitles()
        {
            // The language panel appears only once the start chain has finished, so this wait also
            // waits for loading.
            RunUntil(() => Active(Settings + "m_ControlPanelLanguage") != null);
            FE_LanguageModal language = Active(Settings + "m_ControlPanelLanguage").GetComponent<FE_LanguageModal>();
            // With en-us and fr loaded, the next language is French, which the next-start test
            // reads back as code "fr".
            language.SelectNextLang(true);
            language.OnClickApply();
            // The subtitle panel opens only after the language is applied, so this wait keeps the
            // two prompts in order.
            RunUntil(() => Active(Settings + "m_ControlPanelSubtitle") != null);
            FE_SubtitleModal subtitles = Active(Settings + "m_ControlPanelSubtitle").GetComponent<FE_SubtitleModal>();
            // The next option turns subtitles off, which the next-start test reads back as
            // subtitleVisibled false.
            subtitles.SelectNextOption(true);
            subtitles.Apply();
        }

        /// <summary>A save written before the start, through the game's own save code.</summary>
        protected void SaveBeforeStart(System.Action<SaveData> edit)
        {
            // Unlike a first run's save, whose language is Unknown, this one gets US English. edit
            // runs afterwards and may still change it.
            SaveData save = SaveData.CreateNewSave();
            save.language = LanguageCodes.Country.EnglishUS;
            edit(save);
            // Saving completes asynchronously; the flag set by the subscription lets RunUntil step
            // the engine until the write has finished, before any start reads it.
            bool saved = false;
            SaveManager.SaveToPlayerPrefs(save).Subscribe(_ => saved = true);
            RunUntil(() => saved);
            // Both one-time events are marked as seen, so a start from this save skips the funding
            // dialog and the opening comic.
            Main.SetOnetimeEvent(Main.OneTimeSettings.ShowEVLEDEXFundingDialog);
            Main.SetOnetimeEvent(Main.OneTimeSettings.ViewedMissyOpeningScene);
        }

        /// <summary>
        /// Writes a save, starts straight at FE_HomeView, and waits until the front-end manager and
        /// the active save exist and the home music's PlaySound event has been logged. The tests
        /// treat that point as the home view being up.
        /// </summary>
        protected void StartAtHome(System.Action<SaveData> edit, System.Action setUp = null)
        {
            SaveBeforeStart(edit);
            StartGame("FE_HomeView", setUp);
            RunUntil(() => FE_Manager.instance != null && Main.ActiveSave != null && Log.Exists(l => l.StartsWith("Log: Fabric event PlaySound: mus/fe/default")));
        }

        /// <summary>
        /// A fresh first run has no save language (Unknown), so the language panel opens. By then
        /// the two story packs, both locales, the Story1Level stages, the purchaser, the dev
        /// console and the social login are all in place.
        /// </summary>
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

        /// <summary>
        /// Runs the first-run prompts, then starts again: the French and subtitles-off choices come
        /// back from the save. The language panel carries no FE_LanguageModal, so the prompt is not
        /// asked a second time.
        /// </summary>
        [Fact]
        public void FirstRunChoicesAreSavedAndAppliedOnTheNextStart()
        {
            StartGame();
            ChooseLanguageAndSubtitles();
            // The funding dialog opens after the prompts, so waiting for it means both choices
            // have been applied.
            RunUntil(() => Active("FE_LoadingScreen/m_EVLEDEXFundingDialog") != null);
            Assert.Equal("fr", LocaleTable.GetInstance().code);
            // The timer's choice leaves the subtitles' as it is.
            Object.FindObjectOfType<FE_Settings>().ShowSettingsControlPanel("timer");
            Active(Settings + "m_ControlPanelTimer").GetComponent<FE_ShowTimerModal>().Apply();
            Assert.False(Main.ActiveSave.subtitleVisibled);

            // A second start in the same test: the statics are reset, but the saved choices
            // remain.
            StartGame();
            // Waits for both the active save and the dialog before reading them.
            RunUntil(() => Main.ActiveSave != null && Active("FE_LoadingScreen/m_EVLEDEXFundingDialog") != null);
            Assert.Equal(LanguageCodes.Country.French, Main.ActiveSave.language);
            Assert.False(Main.ActiveSave.subtitleVisibled);
            Assert.Equal("fr", LocaleTable.GetInstance().code);
            Assert.Empty(Active(Settings + "m_ControlPanelLanguage").GetComponents<FE_LanguageModal>());
        }

        /// <summary>
        /// The first start from a fresh save shows the funding notice and, after Start, the opening
        /// comic with its skip button. The second start shows neither and goes from the starting
        /// scene straight home.
        /// </summary>
        [Fact]
        public void FundingNoticeAndOpeningComicComeOnceThenStartGoesHome()
        {
            StartGame();
            ChooseLanguageAndSubtitles();
            RunUntil(() => Active("FE_LoadingScreen/m_EVLEDEXFundingDialog/m_SingleDismissButton") != null);
            Active("FE_LoadingScreen/m_EVLEDEXFundingDialog/m_SingleDismissButton").GetComponent<Button>().onClick.Invoke();
            Object.FindObjectOfType<FE_LoadingScreen>().onClickStartButton();
            RunUntil(() => Scenes.Contains("FE_OpeningPanoply"));
            // One frame after the scene load lets its components set up before the skip button is
            // checked.
            Engine.Frame();
            Assert.True(Object.FindObjectOfType<FE_StartingPanoply>().skipBtn.gameObject.activeInHierarchy);
            // The comic takes longer than the default wait, so this wait is given a limit of 6000.
            RunUntil(() => FE_Manager.instance != null, 6000);
            Assert.Equal(new[] { "FE_LoadingScreen", "FE_StartingPanoply", "FE_OpeningPanoply", "FE_HomeView" }, Scenes);

            // Cleared so that the second start's sequence is compared on its own.
            Scenes.Clear();
            StartGame();
            RunUntil(() => Main.ActiveSave != null);
            // 120 frames give the funding dialog time to appear if it were going to, so its
            // absence below means something.
            Engine.Run(120);
            Assert.Null(Active("FE_LoadingScreen/m_EVLEDEXFundingDialog"));
            Object.FindObjectOfType<FE_LoadingScreen>().onClickStartButton();
            RunUntil(() => FE_Manager.instance != null);
            // FE_OpeningPanoply is missing here because the comic plays only once.
            Assert.Equal(new[] { "FE_LoadingScreen", "FE_StartingPanoply", "FE_HomeView" }, Scenes);
        }
    
        /// <summary>
        /// Text component at a path, or null when no active object is there. Waits can therefore
        /// test for null before reading the text.
        /// </summary>
        static Text Label(string path)
        {
            GameObject go = Active(path);
            return go == null ? null : go.GetComponent<Text>();
        }

        /// <summary>
        /// Path prefix of the alert dialog instantiated under the front-end manager's canvas; its
        /// error code, message and dismiss button are looked up under it.
        /// </summary>
        const string IapAlert = "FE_Manager/m_Canvas/m_DialogAlertPrefab(Clone)/";

        /// <summary>
        /// Before the tutorial is passed, only one cover shows and it opens by itself. After that,
        /// both pack covers show with the first selected, and each right arrow pages on. At the
        /// last pack a further press stays at index 1 without an exception.
        /// </summary>
        [Fact]
        public void HomeDeskShowsACoverPerDisplayablePackOnlyTheTutorialBeforeItIsPassedAndTheArrowKeysPageThem()
        {
            StartAtHome(save => { });
            Assert.Single(Object.FindObjectsOfType<FE_StoryCover>());
            RunUntil(() => FE_Manager.instance.CoverOpened);

            // Moving the persistent data path to a fresh subdirectory keeps the second start apart
            // from whatever the first one stored.
            Application.persistentDataPath = System.IO.Path.Combine(DataDir, "passed");
            StartAtHome(save => save.IsPassTutorial = true);
            Assert.Equal(2, Object.FindObjectsOfType<FE_StoryCover>().Length);
            Assert.False(FE_Manager.instance.CoverOpened);
            Text title = Label("FE_Manager/m_StaticDeskUI/m_TitleText");
            Assert.Equal("The First Story", title.text);
            // The first key press waits until no desk move is in progress.
            RunUntil(() => !FE_Manager.instance.MoveInProgress);
            Input.QueueKeys(KeyCode.RightArrow);
            // Two frames let the key be read and the title update.
            Engine.Run(2);
            Assert.Equal("The Second Story", title.text);
            Input.QueueKeys(KeyCode.RightArrow);
            Engine.Run(2);
            // Two packs give indexes 0 and 1; the second right arrow, pressed at the last pack,
            // leaves the index at 1.
            Assert.Equal(1, FE_Model.m_SelectedStoryPackScrollSnapIndex);
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }

        /// <summary>
        /// With progress saved in the unpurchased second pack, Continue brings up the "Continue the
        /// story" alert instead of loading. The first pack loads through FE_GameLoadingScreen into
        /// its Story1 scene.
        /// </summary>
        [Fact]
        public void PlayOnAFreeLevelLoadsTheGameAndOnAPaidLevelAsksToPay()
        {
            StartAtHome(save => { save.IsPassTutorial = true; save.SetProgress("story_pack_002", "Story2Level", "Story2_02"); });
            FE_Manager.instance.selectStory(1);
            FE_Manager.instance.continueGame();
            RunUntil(() => Label("BootStrapCanvas/m_alert/m_Title") != null && Label("BootStrapCanvas/m_alert/m_Title").text == "Continue the story");
            // No loading scene, so the paid pack never began to load.
            Assert.DoesNotContain("FE_GameLoadingScreen", Scenes);

            FE_Manager.instance.selectStory(0);
            FE_Manager.instance.continueGame();
            RunUntil(() => Scenes.Contains("Story1"));
            Assert.Equal(new[] { "FE_HomeView", "FE_GameLoadingScreen", "Story1" }, Scenes);
        }

        /// <summary>
        /// Without a ledger record, buying fails with PUR-001 and the pack stays NotPurchased. Once
        /// the ledger records the product, the same purchase completes and the pack becomes
        /// Downloaded. After the alert is dismissed, the open pay window swaps its buy button for
        /// continue.
        /// </summary>
        [Fact]
        public void BuyingFailsWithTheUnpaidStoreAndSucceedsAfterATestPurchase()
        {
            StartAtHome(save => save.IsPassTutorial = true);
            FE_Manager.instance.selectStory(1);
            FE_Manager.instance.purchaseStoryPack(1);
            RunUntil(() => Label(IapAlert + "m_ErrorCode") != null);
            Assert.Equal("Code (PUR-001)", Label(IapAlert + "m_ErrorCode").text);
            Assert.Equal(Purchaser.DLCState.NotPurchased, Purchaser.Instance.IsPurchased("story_pack_002"));

            // An index past the last pack is refused with the PUR-003 alert, for a purchase and a download alike.
            FE_Manager.instance.purchaseStoryPack(2);
            // No wait before this check: the out-of-range index is refused at once.
            Assert.Equal("Code (PUR-003)", Label(IapAlert + "m_ErrorCode").text);
            FE_Manager.instance.hideAlertDialog();
            // The alert is hidden and gone before the download call, so the PUR-003 read next
            // comes from a new alert.
            RunUntil(() => Active(IapAlert) == null);
            FE_Manager.instance.downloadStoryPack(2);
            Assert.Equal("Code (PUR-003)", Label(IapAlert + "m_ErrorCode").text);

            // The pay window is opened before the purchase so the test can watch it change
            // afterwards.
            FE_Manager.instance.showPayModal("story_pack_002");
            FE_PayModal window = Object.FindObjectOfType<FE_PayModal>();
            Assert.True(window.transform.Find("m_BuyButton").gameObject.activeSelf);
            Assert.False(window.transform.Find("m_ContinueButton").gameObject.activeSelf);

            // Recording the product in the store ledger is what lets the next purchase of it
            // succeed.
            UnityEngine.Purchasing.StoreLedger.Record("story_pack_002");
            FE_Manager.instance.purchaseStoryPack(1);
            RunUntil(() => Label(IapAlert + "m_Message").text == "Purchase complete. Thank you!");
            Assert.Equal(Purchaser.DLCState.Downloaded, Purchaser.Instance.IsPurchased("story_pack_002"));
            // The window's buttons are checked only after the success alert is dismissed.
            Active(IapAlert + "m_SingleDismissButton").GetComponent<Button>().onClick.Invoke();
            Assert.False(window.transform.Find("m_BuyButton").gameObject.activeSelf);
            Assert.True(window.transform.Find("m_ContinueButton").gameObject.activeSelf);
        }

        /// <summary>
        /// After Main.Restart the loading screen returns and Start goes home a second time. A
        /// purchase then shows exactly one success alert and logs no exception.
        /// </summary>
        [Fact]
        public void APurchaseAfterTheHomeViewLoadsAgainShowsItsSuccessOnce()
        {
            StartAtHome(save => save.IsPassTutorial = true);
            Main.Restart();
            RunUntil(() => Object.FindObjectOfType<FE_LoadingScreen>() != null);
            Object.FindObjectOfType<FE_LoadingScreen>().onClickStartButton();
            // The home music event is logged once per home view, and Restart does not empty Log,
            // so a count of 2 means the second home view is up.
            RunUntil(() => Log.FindAll(l => l.StartsWith("Log: Fabric event PlaySound: mus/fe/default")).Count == 2, 1200);

            UnityEngine.Purchasing.StoreLedger.Record("story_pack_002");
            FE_Manager.instance.selectStory(1);
            FE_Manager.instance.purchaseStoryPack(1);
            RunUntil(() => Label(IapAlert + "m_Message") != null && Label(IapAlert + "m_Message").text == "Purchase complete. Thank you!");
            // Only one alert named as the prefab clone exists, so the success was not shown twice.
            Assert.Single(Object.FindObjectsOfType<FE_AlertDialog>(), d => d.name == "m_DialogAlertPrefab(Clone)");
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }

        /// <summary>
        /// The details for index 1 show the second pack even while pack 0 is the selected one.
        /// </summary>
        [Fact]
        public void StoryDetailsShowTheAskedPack()
        {
            StartAtHome(save => save.IsPassTutorial = true);
            FE_Manager.instance.selectStory(0);
            FE_Manager.instance.showStoryDetails(1);
            RunUntil(() => Object.FindObjectOfType<FE_StoryDetails_Header>() != null);
            Assert.Equal("The Second Story",
                Object.FindObjectOfType<FE_StoryDetails_Header>().transform.Find("m_Title").GetComponent<Text>().text);
            // The price is the billing stand-in's catalogue price for the pack's product.
            Assert.Equal("$2.99", Object.FindObjectOfType<FE_StoryDetails_Header>().transform.Find("m_BuyButtonLabel").GetComponent<Text>().text);
        }

        /// <summary>
        /// Debug.LogException reaches the bootstrap's alert at once. The checks run with no frame
        /// in between, and the message starts with the exception type and text.
        /// </summary>
        [Fact]
        public void AnExceptionLoggedAnywhereIsShownInTheAlert()
        {
            StartAtHome(save => save.IsPassTutorial = true);
            UnityEngine.Debug.LogException(new System.InvalidOperationException("boom"));
            Assert.Equal("EXCEPTION THROWN", Label("BootStrapCanvas/m_alert/m_Title").text);
            Assert.StartsWith("InvalidOperationException: boom", Label("BootStrapCanvas/m_alert/m_Message").text);
        }

        /// <summary>
        /// Two toasts queued together show in turn. Each observable fires once its toast is gone,
        /// and each sees its own text still on the label.
        /// </summary>
        [Fact]
        public void ToastsShowOneAtATimeAndTellTheirCallerOnceGone()
        {
            StartAtHome(save => save.IsPassTutorial = true);
            Text text = Bootstrap.Instance.transform.Find("m_toast/m_Text").GetComponent<Text>();
            // Times come from Time.time, which the engine advances per frame; zero marks a
            // callback that has not run yet.
            float start = Time.time, first = 0f, second = 0f;
            string firstText = null, secondText = null;
            Bootstrap.Instance.RxShowToast("first", 1f).Subscribe(_ => { first = Time.time; firstText = text.text; });
            Bootstrap.Instance.RxShowToast("second", 1f).Subscribe(_ => { second = Time.time; secondText = text.text; });
            RunUntil(() => second > 0f);
            Assert.Equal("first", firstText);
            Assert.Equal("second", secondText);
            // Up 0.35 s, held 1 s, down 0.35 s, each in turn.
            Assert.InRange(first - start, 1.7f, 1.8f);
            Assert.InRange(second - first, 1.7f, 1.8f);
        }
    
        /// <summary>The home view's settings, opened at a panel.</summary>
        FE_Settings SettingsPanel(string panel)
        {
            // Each call starts the game anew at home with the tutorial passed, so it must be a
            // test's first step.
            StartAtHome(save => save.IsPassTutorial = true);
            FE_Manager.instance.ShowSettings();
            FE_Settings settings = Object.FindObjectOfType<FE_Settings>();
            settings.ShowSettingsControlPanel(panel);
            return settings;
        }

        /// <summary>
        /// Setting music volume to 0.5 writes the mixer's PlayerVolMusic and, once the panel is
        /// hidden, the saved bgm value.
        /// </summary>
        [Fact]
        public void SettingsVolumeGoesToTheMixerAndTheSave()
        {
            FE_Settings settings = SettingsPanel("volume");
            settings.transform.Find("m_MusicVolumeSlider").GetComponent<Slider>().value = 0.5f;
            settings.setMusicVolume(0.5f);
            float volume;
            Assert.True(FE_Manager.instance.MasterMixer.GetFloat("PlayerVolMusic", out volume));
            // Half volume reads back as 0.875 from the mixer, compared to 3 decimal places.
            Assert.Equal(0.875f, volume, 3);

            settings.HideSettingsControlPanel();
            // The save is read back as the game stores it: base64 under the savegame PlayerPrefs
            // key, decoded by SaveManager. The wait covers a write that finishes after hiding.
            RunUntil(() => SaveManager.Decode(System.Convert.FromBase64String(PlayerPrefs.GetString("savegame"))).sound.bgm == 0.5f);
        }

        /// <summary>
        /// The display panel lists nine distinct resolutions, and two quality steps show Ultra. The
        /// test state applies 1200 rows and quality 5, holds them through 14 * 60 frames, then,
        /// unconfirmed, returns to 1080 rows and quality 3.
        /// </summary>
        [Fact]
        public void DisplayModeListsKnownAspectRatiosAndEveryQualityAndRevertsAnUnconfirmedTest()
        {
            SettingsPanel("display");
            // One frame lets the modal fill its labels.
            Engine.Frame();
            FE_ResolutionModal modal = Object.FindObjectOfType<FE_ResolutionModal>();
            Text resolution = modal.transform.Find("m_SelectedResolution").GetComponent<Text>();
            List<string> listed = new List<string>();
            // Stops at the first text already listed, meaning the cycle has wrapped; 12 bounds the
            // loop if it never does.
            for (int i = 0; i < 12 && !listed.Contains(resolution.text); i++)
            {
                listed.Add(resolution.text);
                modal.SelectNextResolution();
            }
            // Sorted as strings, so 800x600 comes last.
            listed.Sort();
            Assert.Equal(new[] { "1024x768", "1280x720", "1280x800", "1600x900", "1680x1050", "1920x1080", "1920x1200", "2560x1440", "800x600" }, listed);

            modal.SetNextQualitySetting();
            modal.SetNextQualitySetting();
            Assert.Equal("Ultra", modal.transform.Find("m_SelectedQuality").GetComponent<Text>().text);

            // One step on from the wrapped position gives a resolution with 1200 rows, as the next
            // assert checks.
            modal.SelectNextResolution();
            modal.EnterTestState();
            Assert.Equal(1200, Screen.height);
            Assert.Equal(5, QualitySettings.GetQualityLevel());
            Engine.Run(14 * 60);
            Assert.Equal(1200, Screen.height);
            // Within 70 more frames the unconfirmed change reverts to 1080 rows and quality level
            // 3.
            RunUntil(() => Screen.height == 1080, 70);
            Assert.Equal(3, QualitySettings.GetQualityLevel());
        }

        /// <summary>
        /// With one Story1_01 achievement saved, level select shows its two achievements and a 1/5
        /// title count. Picking Level 2 changes the description and items, and entering loads
        /// Story1 in direct mode at the Story1_02 stage file.
        /// </summary>
        [Fact]
        public void LevelSelectListsThePacksLevelsWithTheirAchievementsAndEntersThePickedOne()
        {
            StartAtHome(save => { save.IsPassTutorial = true; save.SetAchievementStatus("Story1Level/Story1_01/1", true); });
            FE_Manager.instance.selectStory(0);
            FE_Manager.instance.ShowLevelSelect();
            AchievementDetailView view = Object.FindObjectOfType<AchievementDetailView>();
            Transform items = view.transform.Find("m_AchievementItemTarget");
            Assert.Equal(2, items.childCount);
            Assert.Equal("Clear the gems before time runs out.", view.transform.Find("m_LevelDescription").GetComponent<Text>().text);
            // The title ends with two spaces and unlocked/total for the pack: 1 of 5.
            Assert.EndsWith("  1/5", Object.FindObjectOfType<LevelAchievementManager>().transform.Find("m_LevelSelectTitle").GetComponent<Text>().text);
            // The page name is spelled as the scene object is named.
            const string Page = "FE_Manager/m_LevelSelsetPage/";
            Assert.Equal("Level 1", Label(Page + "LevelItem1/m_LevelName").text);
            Assert.Equal("Level 2", Label(Page + "LevelItem2/m_LevelName").text);
            Assert.Equal("Level 3", Label(Page + "LevelItem3/m_LevelName").text);

            Active(Page + "LevelItem2").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Defuse the bomb.", view.transform.Find("m_LevelDescription").GetComponent<Text>().text);
            Assert.Equal("Win without losing a marked gem", items.GetChild(1).GetComponentInChildren<Text>().text);
            view.OnClickeEnterLevel();
            RunUntil(() => Scenes.Contains("Story1"));
            // Direct mode: the stage path comes from level select, not from the pack's saved
            // progress.
            Assert.True(StageManager.GetInstance().IsDirectMode());
            RunUntil(() => StageManager.GetInstance().CurrentPath.Value == "Stages/Story1Level/Story1_02.json");
        }

        /// <summary>
        /// The setup marks a finished level with Story1_02 as the last node before home loads. The
        /// front end then opens level select at Level 2 and clears m_LastStageNode, which the wait
        /// below uses as its signal.
        /// </summary>
        [Fact]
        public void BackFromALevelEnteredThereLevelSelectOpensAtThatLevel()
        {
            StartAtHome(save => save.IsPassTutorial = true, () =>
            {
                FE_Model.m_FinishedLevel = true;
                FE_Model.m_LastStageNode = new StageNode { path = "Stages/Story1Level/Story1_02", name = "Story1_02" };
            });
            RunUntil(() => FE_Model.m_LastStageNode == null);
            Assert.Equal("Defuse the bomb.", Object.FindObjectOfType<AchievementDetailView>().transform.Find("m_LevelDescription").GetComponent<Text>().text);
            Assert.Equal("Level 2", Label("FE_Manager/m_LevelSelsetPage/LevelItem2/m_LevelName").text);
        }
    
        /// <summary>
        /// m_Completed is set before the start, so the completed dialog is up on arrival.
        /// </summary>
        [Fact]
        public void AFinishedPackShowsTheCompletedDialogOnce()
        {
            StartAtHome(save => save.IsPassTutorial = true, () => FE_Model.m_Completed = true);
            FE_UnlockedDialog dialog = Object.FindObjectOfType<FE_UnlockedDialog>();
            Assert.Equal("Story complete!", dialog.transform.Find("m_Title").GetComponent<Text>().text);
            // The flag is cleared once the dialog is shown, so it is not shown again.
            Assert.False(FE_Model.m_Completed);
        }
    }
}
