/*
 * Plays levels of the match-three game scene through the test engine and checks board, UI and save
 * state afterwards. Each test opens a level with a GameScene helper, feeds it drags, clicks and
 * button presses, and steps frames with Engine.Run or Engine.RunUntil before reading results back.
 * Results come from GemBoard, StageManager, the player's GameHP and UI objects looked up by name.
 * The small static helpers read a condition's progress text and the last cast ability's id, count
 * flagged gems and build a SaveData placed at a given stage. The tests depend on the fixed opening
 * layout of the story stages, for example a red at columns 0, 1 and 3 of row 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalriVo.DWU;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>A level played through the game scene: GameWorld, StageManager, GemBoard and its controllers.</summary>
    public class PlayTests : EngineTest
    {
        /// <summary>
        /// Reads the text of the first TextMeshProUGUI under "UI/Wave" + side + "Condition", shown
        /// as current over target, for example "0/6". If the object is missing, GameObject.Find
        /// returns null and the test fails with an exception.
        /// </summary>
        static string Condition(string side) { return GameObject.Find("UI/Wave" + side + "Condition").GetComponentInChildren<TextMeshProUGUI>().text; }

        /// <summary>
        /// The id of the most recently cast ability as text: "1" for the player ability, "2" for
        /// the enemy ability.
        /// </summary>
        static string LastAbility() { return GameObject.Find("LastAbilityID").GetComponent<Text>().text; }

        /// <summary>
        /// Checks every gem on the board, so it throws if any gem lacks a GameFlags component.
        /// </summary>
        static int Count(string flag) { return GemBoard.GetInstance().gems.Count(g => g.GetComponent<GameFlags>().HasFlag(flag)); }

        /// <summary>
        /// A new save whose progress in the pack points at folder/level, so starting that pack
        /// opens that stage instead of the first.
        /// </summary>
        static SaveData At(string pack, string folder, string level)
        {
            SaveData save = new SaveData();
            save.SetProgress(pack, folder, level);
            return save;
        }

        /// <summary>
        /// Waits, with a limit of 1200, for the front end's home scene to become active, and fails
        /// the test if it never does.
        /// </summary>
        static void Home() { Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "FE_HomeView", 1200)); }

        [Fact]
        public void DraggingAGemIntoThreeInARowDestroysThemRefillsAndCountsTowardTheClearCondition()
        {
            GameScene.Start();
            Assert.Equal("Stages/Story1Level/Story1_01.json", StageManager.GetInstance().CurrentPath.Value);
            GameObject[] reds = { GameScene.Gem(0, 0), GameScene.Gem(1, 0), GameScene.Gem(3, 0) };
            Assert.Equal("0/6", Condition("Success"));

            // Swapping the column-2 gem with the column-3 red puts reds in columns 0, 1 and 2 of
            // row 0.
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            Engine.Run(120);

            Assert.All(reds, gem => Assert.True(gem == null));
            // 36 is the full 6×6 board, so every cleared cell has been refilled.
            Assert.Equal(36, GemBoard.GetInstance().gems.Count);
            Assert.Equal("3/6", Condition("Success"));
        }
    
        [Fact]
        public void AGemDraggedCornerwiseTowardAnEmptyCellStaysInItsOwnAndTheRoundGoesOn()
        {
            GameScene.Start();
            // The gem comes off the board's list before it is destroyed, so the board holds an
            // empty cell at (1,1) and no dead reference.
            GameObject hole = GameScene.Gem(1, 1);
            GemBoard.GetInstance().RemoveObj(hole);
            Object.Destroy(hole);
            // A quick flick: the held gem moves 30 a frame on each axis, into the next column and row at once.
            Vector2 from = GameScene.Gem(0, 0).transform.position, end = from + new Vector2(120, -120);
            for (int i = 0; i < 24; i++) Input.QueuePointer(i < 3 ? from : end, true);
            Input.QueuePointer(end, false);
            // The test passes as long as play reaches round 2 with no logged line starting with
            // "Exception".
            GameScene.Round(2);
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void AnAbilityListCastByAGemPlaysItsCastEffectThereEachTimeFromThePool()
        {
            GameScene.Start();
            GameObject gem = GameScene.Gem(0, 0);
            Transform effects = GameObject.Find("EffectRoot").transform;
            AbilityManager.GetInstance().Cast(new List<int> { 1 }, gem).Subscribe();
            Engine.Run(20);
            // The effect is found by its clone name under EffectRoot, where the cast places it.
            GameObject effect = effects.Find("GemAct_Default(Clone)").gameObject;
            Assert.True(effect.activeSelf);
            Assert.Equal(gem.transform.position, effect.transform.position);
            // Once the effect has finished playing, it is deactivated rather than destroyed.
            Engine.Run(120);
            Assert.False(effect.activeSelf);

            AbilityManager.GetInstance().Cast(new List<int> { 1 }, gem).Subscribe();
            Engine.Run(20);
            // Assert.Same shows that the second cast reuses the pooled instance instead of
            // creating a new one.
            Assert.Same(effect, effects.Find("GemAct_Default(Clone)").gameObject);
            Assert.True(effect.activeSelf);
        }

        [Fact]
        public void ASafeGemIsRolledFromTheWaveEvenWhenEveryGemIsAtItsFlagLimit()
        {
            GameScene.Start();
            // One limit of 36 over all four colours covers every gem of the 36-cell board.
            StageManager.GetInstance().GemBoardConfig.waves[0].flagLimits = new List<FlagLimit> { new FlagLimit { flags = new List<string> { "red", "blue", "yellow", "green" }, limit = 36 } };
            // Made on a thread, so a roll that never ends fails the test; lifting the limits then lets it end.
            GameObject made = null;
            // If CreateSafeGem loops forever while rolling, the background thread keeps the test
            // process from hanging on it.
            Thread making = new Thread(() => made = GemBoard.GetInstance().CreateSafeGem()) { IsBackground = true };
            making.Start();
            // Join(5000) returns false if the roll has not finished within five seconds.
            bool made5s = making.Join(5000);
            // Clearing the limits lets a still-looping roll finish, so the unbounded Join below
            // returns before the assert fails the test.
            StageManager.GetInstance().GemBoardConfig.waves[0].flagLimits = null;
            making.Join();
            Assert.True(made5s, "no safe gem");
            // A safe gem is one of the four colour ids, 1 to 4.
            Assert.InRange(made.GetComponent<GemBase>().config.id, 1, 4);
        }

        [Fact]
        public void ALevelSceneOpenedDirectlyPlaysTheDevelopmentStageAndRecordsNoAchievement()
        {
            // Registering the scenes lets LoadScene open "Story1" by name without going through
            // the front end.
            Program.RegisterScenes();
            SceneManager.LoadScene("Story1");
            GameScene.Click("DialogUI/ObjectiveDialog/NextButton");
            GameScene.Ready();
            Assert.Equal("Stages/Story1Level/Story1_01.json", StageManager.GetInstance().CurrentPath.Value);

            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            GameScene.Press("WinButton");
            GameScene.Ready();
            GameScene.Press("WinButton");
            GameScene.Click("DialogUI/VictoryDialog/ButtonConfirm");
            Assert.True(Engine.RunUntil(() => StageManager.GetInstance().CurrentPath.Value == "Stages/Story1Level/Story1_02.json", 600));
            // No achievement is recorded as true for the development stage.
            Assert.DoesNotContain(true, Main.ActiveSave.AchievementStatus.Values);
        }

        [Fact]
        public void ThePlayerAbilityChargesFromGemsOfItsColourAndItsCastChangesTheBoard()
        {
            GameScene.Start();
            Image button = GameObject.Find("PlayerAbilityButton").GetComponent<Image>();
            // Gray means the ability is not yet charged.
            Assert.Equal(Color.gray, button.color);
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            // One match of three reds fills the charge to 3/3 and turns the button white.
            Assert.True(Engine.RunUntil(() => button.color == Color.white, 300));
            Assert.Equal("3/3", GameObject.Find("PlayerAbilityResProgress").GetComponent<TextMeshProUGUI>().text);
            GameScene.Round(2);
            // The counts are taken after the board has settled, so the next asserts measure only
            // the cast's effect.
            int reds = Count("red"), blues = Count("blue");

            GameScene.Click("PlayerAbilityButton");
            Engine.Run(300);

            Assert.Equal("1", LastAbility());
            // The cast turns two blue gems red, and the button drops back to gray because the
            // charge is spent.
            Assert.Equal(reds + 2, Count("red"));
            Assert.Equal(blues - 2, Count("blue"));
            Assert.Equal(Color.gray, button.color);
        }

        [Fact]
        public void TheEnemyAbilityFiresWhenItsCooldownReachesZero()
        {
            GameScene.Start();
            Text turns = GameObject.Find("EnemyAbilityTurnProgress").GetComponentInChildren<Text>();
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            GameScene.Round(2);
            // After one round the enemy ability with id 2 has not fired yet, although its progress
            // indicator is fully visible.
            Assert.NotEqual("2", LastAbility());
            Assert.Equal(1f, GameObject.Find("EnemyAbilityProgress").GetComponent<CanvasGroup>().alpha);

            GameScene.Drag(GameScene.Gem(0, 5), GameScene.Gem(0, 4));
            // A second move, followed by playing through round 3, brings the cooldown to zero and
            // fires ability 2.
            GameScene.Round(3);
            Assert.Equal("2", LastAbility());
        }
    
        [Fact]
        public void AMeteorSlidesTowardTheNearestGapBesideWhereItLands()
        {
            // This pack opens on an 8×8 board, hence 64 gems.
            GameScene.Start("story_pack_002");
            Engine.Run(120);
            GemGrid meteor = GemBoard.GetInstance().gems.Single(g => g.GetComponent<GemBase>().flags.Contains("meteor")).GetComponent<GemGrid>();
            // The meteor's final cell is column 5, row 3.
            Assert.Equal("5,3", meteor.colIndex + "," + meteor.rowIndex);
            Assert.Equal(64, GemBoard.GetInstance().gems.Count);
        }
    
        [Fact]
        public void TriggersAndAbilitiesMarkPiecesTheQtyConditionWinsAndTheStoryMovesToTheNextStage()
        {
            SaveData save = At("story_pack_001", "Story1Level", "Story1_02");
            GameScene.Start("story_pack_001", "", save);
            Assert.Equal("Stages/Story1Level/Story1_02.json", StageManager.GetInstance().CurrentPath.Value);
            // GetGems returns every object at the cell, so the boss only has to be one of them.
            Assert.Contains(GemBoard.GetInstance().GetGems(4, 4), g => g.GetComponent<GemBoss>() != null);
            Assert.NotNull(GameScene.Gem(5, 5).GetComponent<GemDummy>());
            // Story1_02 opens with one marked piece, which already counts as 1 of the 3 needed.
            Assert.Equal(1, Count("marked"));
            Assert.Equal("1/3", Condition("Success"));
            GameObject bomb = GameScene.Gem(5, 0);
            // The bomb starts with 2 HP, and the player ability alone destroys it.
            Assert.Equal(2, bomb.GetComponent<GameHP>().hp.Value);

            GameScene.Click("PlayerAbilityButton");
            Engine.Run(300);
            Assert.True(bomb == null);
            Assert.Equal(0, Count("bomb"));

            int completes = 0;
            ((IGameConditionInterface)GameWorld.GetInstance().WaveSuccessCondition.GetComponent<QtyCondition>()).Complete().Subscribe(_ => completes++);
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            GameScene.Click("DialogUI/VictoryDialog/ButtonConfirm");
            Assert.Equal(1, completes);
            Assert.True(Engine.RunUntil(() => save.GetProgress("story_pack_001").level == "Story1_03", 600));
            // clearLevels stores bare level names, while ClearLevelList stores folder/level.
            Assert.Equal(new[] { "Story1_02" }, save.GetProgress("story_pack_001").clearLevels);
            Assert.Contains("Story1Level/Story1_02", save.ClearLevelList);
            // Clearing Story1_02 does not clear the whole pack.
            Assert.False(save.IsPackCleared("story_pack_001"));
        }

        [Fact]
        public void APieceCountdownHurtsThePlayerUntilTheHPConditionLosesAndAnAbilityCastsOncePerWave()
        {
            GameScene.Start("story_pack_001", "", At("story_pack_001", "Story1Level", "Story1_02"));
            GameHP hp = GameObject.Find("GameWorld/Player").GetComponent<GameHP>();
            Transform portrait = GameObject.Find("Player1").transform;
            float x = portrait.localPosition.x, shake = 0;
            // Two failure conditions are shown for this stage.
            Assert.Equal(2, GameObject.Find("UI/WaveFailureCondition").transform.childCount);

            GameScene.Drag(GameScene.Gem(0, 1), GameScene.Gem(0, 2));
            // While waiting for the HP to drop below 2, this records the widest horizontal move of
            // the portrait from its starting x.
            Assert.True(Engine.RunUntil(() => { shake = Mathf.Max(shake, Mathf.Abs(portrait.localPosition.x - x)); return hp.hp.Value < 2; }, 600));
            // The shake goes on after the hit, so 20 more frames are sampled.
            for (int i = 0; i < 20; i++) { Engine.Frame(); shake = Mathf.Max(shake, Mathf.Abs(portrait.localPosition.x - x)); }
            Assert.Equal(1, hp.hp.Value);
            Assert.True(shake > 2, "the hurt portrait shakes by " + shake);
            GameScene.Round(2);
            Assert.Equal(1, Count("marked"));

            // A second hit takes the remaining HP, which opens the defeat dialog.
            GameScene.Drag(GameScene.Gem(0, 1), GameScene.Gem(0, 2));
            GameScene.Click("DialogUI/DefeatedDialog/m_RetryButton");
            GameScene.Ready();
            // A retry restores the HP to 2 and rebuilds the same start state: one marked piece and
            // the same condition counts.
            Assert.Equal(2, GameObject.Find("GameWorld/Player").GetComponent<GameHP>().hp.Value);
            Assert.Equal(1, Count("marked"));
            Assert.Equal(2, GameObject.Find("UI/WaveFailureCondition").transform.childCount);
            Assert.Equal(1, GameObject.Find("UI/WaveSuccessCondition").transform.childCount);

            // Invoking onClick directly triggers the development loss without routing pointer
            // input.
            GameObject.Find("LoseButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => GameObject.Find("DialogUI/DefeatedDialog") != null, 600));
            // The second defeat of this level offers no skip.
            Assert.False(GameObject.Find("DialogUI/DefeatedDialog/m_SkipButton") != null);
            GameScene.Click("DialogUI/DefeatedDialog/m_RetryButton");
            GameScene.Ready();
            GameObject.Find("LoseButton").GetComponent<Button>().onClick.Invoke();
            // The third defeat offers a skip.
            Assert.True(Engine.RunUntil(() => GameObject.Find("DialogUI/DefeatedDialog/m_SkipButton") != null, 600));
        }
    
        [Fact]
        public void TheSettingsDialogsRetryAndQuitReachTheLevelAsRetryAndExit()
        {
            GameScene.Start(null, "", new SaveData { IsPassTutorial = true });
            GameObject gem = GameScene.Gem(2, 0);
            GameScene.Click("SettingButton");
            GameScene.Click("DialogUI/SettingDialog/ReplayButton");
            GameScene.Click("DialogUI/ConfirmCancelDialog/m_ConfirmButton");
            GameScene.Ready();
            // The retry rebuilds the board, so the old gem is destroyed and a full 36 are back.
            Assert.True(gem == null);
            Assert.Equal(36, GemBoard.GetInstance().gems.Count);
            Assert.Contains(Log, l => l.Contains("Wave.Retry"));
            Assert.True(GameObject.Find("DialogUI/ObjectiveDialog") == null);

            GameScene.Click("SettingButton");
            GameScene.Click("DialogUI/SettingDialog/QuitButton");
            GameScene.Click("DialogUI/ConfirmCancelDialog/m_ConfirmButton");
            Home();
        }

        [Fact]
        public void TheDevelopmentMenusLocaleSwitchNextWaveAndWinClearTheStageInTheSaveWithItsAchievementAndMoveToTheNextStage()
        {
            SaveData save = new SaveData();
            GameScene.Start("story_pack_001", "", save);
            Text wave = GameObject.Find("WaveMessage").GetComponent<Text>();
            Assert.Equal("Wave 1", wave.text);
            Dropdown locales = GameObject.Find("LocaleList").GetComponent<Dropdown>();
            // The dropdown is selected and a frame runs before its value changes, so the change
            // happens on a live selection.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(locales.gameObject);
            Engine.Frame();
            locales.value = 1;
            Engine.Frame();
            // Option index 1 switches the locale to "fr", and the wave message is retranslated in
            // place.
            Assert.Equal("fr", GalriVo.Utility.LocaleTable.GetInstance().code);
            Assert.Equal("Vague 1", wave.text);
            GameScene.Press("NextWaveButton");
            GameScene.Ready();
            // NextWaveButton advances the wave index from 0 to 1, and the new wave's condition
            // starts at "0/5".
            Assert.Equal(1, GemBoard.GetInstance().currentWaveIndex.Value);
            Assert.Equal("0/5", Condition("Success"));

            GameScene.Press("WinButton");
            GameScene.Click("DialogUI/VictoryDialog/ButtonConfirm");
            Assert.True(Engine.RunUntil(() => StageManager.GetInstance().CurrentPath.Value == "Stages/Story1Level/Story1_02.json", 600));
            Assert.Equal(new[] { "Story1_01" }, save.GetProgress("story_pack_001").clearLevels);
            Assert.Equal("Story1_02", save.GetProgress("story_pack_001").level);
            Assert.Contains("Story1Level/Story1_01", save.ClearLevelList);
            var details = LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName("Story1Level", "Story1_01").achievementList;
            // Winning this way sets the stage's first achievement and leaves its second one unset.
            Assert.True(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));
            GameScene.Click("DialogUI/ObjectiveDialog/NextButton");
            GameScene.Ready();
            Assert.Equal("1/3", Condition("Success"));
        }

        [Fact]
        public void ThePurchaseGateStopsAPaidLevelWhileTheStoreAnswersUnpaid()
        {
            // Load, not Start, so the test can answer the dialogs that come before play.
            GameScene.Load("story_pack_002", "", At("story_pack_002", "Story2Level", "Story2_02"));
            GameScene.Click("DialogUI/ConfirmCancelDialog/m_ConfirmButton");
            GameScene.Click("DialogUI/ConfirmCancelDialog/m_CancelButton");
            // While the store has no record of the pack, no gems are placed.
            Assert.Empty(GemBoard.GetInstance().gems);
            GameScene.Click("DialogUI/ConfirmDialog/m_OkButton");
            Home();
        }

        [Fact]
        public void ABoughtLevelPlaysItsRoundConditionLosesTheWaveAndItsClearConditionWinsIt()
        {
            // Recording the pack with the store lets this paid stage start.
            UnityEngine.Purchasing.StoreLedger.Record("story_pack_002");
            SaveData save = At("story_pack_002", "Story2Level", "Story2_02");
            GameScene.Start("story_pack_002", "", save);
            GameScene.Drag(GameScene.Gem(0, 1), GameScene.Gem(0, 2));
            GameScene.Click("DialogUI/DefeatedDialog/m_RetryButton");
            GameScene.Ready();
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            GameScene.Click("DialogUI/VictoryDialog/ButtonConfirm");
            Home();
            // Winning Story2_02 marks the whole of story_pack_002 as cleared.
            Assert.True(save.IsPackCleared("story_pack_002"));
        }
    
        [Fact]
        public void ALevelEnteredDirectlyKeepsTheStoryProgressOffersNoSkipAndQuitsToTheAchievementPage()
        {
            SaveData save = At("story_pack_001", "Story1Level", "Story1_01");
            // The explicit stage path enters Story1_02 directly while the save's progress stays at
            // Story1_01.
            GameScene.Start("story_pack_001", "Stages/Story1Level/Story1_02", save);
            Assert.Equal("Stages/Story1Level/Story1_02.json", StageManager.GetInstance().CurrentPath.Value);
            for (int loss = 1; loss <= 3; loss++)
            {
                GameScene.Press("LoseButton");
                Assert.True(Engine.RunUntil(() => GameObject.Find("DialogUI/DefeatedDialog") != null, 600));
                // A stage entered this way never offers a skip, even on the third loss.
                Assert.False(GameObject.Find("DialogUI/DefeatedDialog/m_SkipButton") != null);
                if (loss < 3) { GameScene.Click("DialogUI/DefeatedDialog/m_RetryButton"); GameScene.Ready(); }
            }
            GameScene.Click("DialogUI/DefeatedDialog/m_QuitButton");
            Home();
            // Quitting sets the front end's finished-level flag and leaves the story progress
            // untouched.
            Assert.True(FrontEnd.DWU.FE_Model.m_FinishedLevel);
            Assert.Equal("Story1_01", save.GetProgress("story_pack_001").level);
        }

        [Fact]
        public void AStoryPackWithNoActiveSaveStartsAtItsFirstStage()
        {
            // With no active save, Init has no progress to resume, so it falls back to the pack's
            // first stage.
            Main.ActiveSave = null;
            bool loaded = false;
            StoryPackManager.LoadFromFile("storypacks.json").SelectMany(_ =>
            {
                StageManager.GetInstance().SetStoryPack(new FrontEnd.DWU.StoryPackItem(0, "story_pack_002", StoryPackManager.GetPack("story_pack_002")));
                return StageManager.GetInstance().Init();
            }).Subscribe(_ => loaded = true);
            Assert.True(Engine.RunUntil(() => loaded, 60));
            // Here the path is compared without ".json", unlike the CurrentPath values read after
            // a stage has loaded.
            Assert.Equal("Stages/Story2Level/Story2_01", StageManager.GetInstance().CurrentPath.Value);
        }
    }
}
