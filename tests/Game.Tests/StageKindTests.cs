using System.Linq;
using GalriVo.DWU;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tutorial's last stage and the developer test stage played: each ability, cast, trigger and piece
    /// attribute the test stage names does its part (its waves 1, 2 and 3); the eliminate and keep-gem achievements.</summary>
    public class StageKindTests : EngineTest
    {
        static GameObject Hint(string name) { return GameObject.Find("HintUI/HINT#" + name); }

        /// <summary>The names of the hints shown, in order.</summary>
        static string Hints() { return string.Join(" ", GameObject.Find("HintUI").transform.Cast<Transform>().Select(t => t.name.Substring(5)).OrderBy(n => n)); }

        static bool Has(int col, int row, string flag)
        {
            GameObject gem = GameScene.Gem(col, row);
            return gem != null && gem.GetComponent<GameFlags>().HasFlag(flag);
        }

        static bool Touched(int col)
        {
            GameFlags flags = GameObject.Find("GridRoot/#GRID#" + col + "#0").GetComponent<GameFlags>();
            return flags != null && flags.HasFlag("touched");
        }

        static string Boss()
        {
            GemBoss boss = GemBoard.GetInstance().gems.Select(g => g.GetComponent<GemBoss>()).Single(b => b != null);
            return boss.colIndex + "," + boss.rowIndex;
        }

        static string[] Effects() { return GameObject.Find("EffectRoot").transform.Cast<Transform>().Select(t => t.name).ToArray(); }

        /// <summary>The overlay's skip button, hidden until a script runs.</summary>
        static GameObject SkipButton() { return GameObject.Find("OverlayUI").transform.Find("SkipButton").gameObject; }

        /// <summary>Plays the development stage, then picks the test stage's wave in the development menu's stage
        /// browser (from the stage's folder up to the stage folders, the Test folder, the stage, the wave).</summary>
        static void TestStage(int wave, SaveData save = null)
        {
            GameScene.Start(null, "", save);
            foreach (string item in new[] { "..", "Test", "john-test", "Wave:" + wave })
            {
                Transform list = GameObject.Find("StageContent").transform;
                Button entry = null;
                Assert.True(Engine.RunUntil(() => (entry = list.gameObject.GetComponentsInChildren<Button>().FirstOrDefault(b => b.GetComponentInChildren<Text>().text == item)) != null, 60), "no entry " + item);
                entry.onClick.Invoke();
            }
            Assert.True(Engine.RunUntil(() => GemBoard.GetInstance().GetComponent<CanvasGroup>().alpha == 0f, 60));
            if (wave == 1) GameScene.Click("DialogUI/ObjectiveDialog/NextButton");
            GameScene.Ready();
            Assert.Equal("Stages/Test/john-test.json", StageManager.GetInstance().CurrentPath.Value);
        }

        [Fact]
        public void TheTutorialsLastStageTellsItsStoryAndItsClearPassesTheTutorialInTheSave()
        {
            SaveData save = new SaveData();
            save.SetProgress("story_pack_001", "Story1Level", "Story1_03");
            GameScene.Load("story_pack_001", "", save);
            GameObject skip = SkipButton();
            RunUntil(() => SdeScene.Find("stage/actor/alice") != null);
            Assert.True(skip.activeSelf);
            Assert.True(GameObject.Find("DialogUI/ObjectiveDialog") == null);
            GameScene.Click("DialogUI/ObjectiveDialog/NextButton");
            Assert.False(skip.activeSelf);
            Assert.Equal("And so the story begins.", SdeScene.Find("Resources").transform.Find("global-dialog-box/text").GetComponent<Text>().text);
            GameScene.Ready();

            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            GameScene.Click("DialogUI/VictoryDialog/ButtonConfirm");
            RunUntil(() => GameObject.Find("DialogUI/ConfirmDialog") != null);
            Assert.Equal("Tutorial complete!", GameObject.Find("DialogUI/ConfirmDialog/Message").GetComponent<Text>().text);
            GameScene.Click("DialogUI/ConfirmDialog/m_OkButton");
            RunUntil(() => SceneManager.GetActiveScene().name == "FE_HomeView");
            SaveData saved = null;
            SaveManager.LoadLocalSaveData(s => saved = s);
            Assert.True(saved.IsPassTutorial);
            Assert.False(saved.HasPassTutorialHint);
            Assert.Equal(new[] { "Story1_03" }, saved.GetProgress("story_pack_001").clearLevels);
            Assert.True(saved.IsPackCleared("story_pack_001"));
            Assert.True(FrontEnd.DWU.FE_Model.m_Completed);
        }

        [Fact]
        public void TheTestStagesFirstWaveCastsEachKindOfAbilityOneAfterAnother()
        {
            TestStage(1);
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            GameScene.Round(2);
            Image enemy = GameObject.Find("Enemy1").GetComponent<Image>();
            Assert.False(Has(0, 0, "runner"));

            GameScene.Click("PlayerAbilityButton");
            // AcAbilityAll casts its list in turn. AcScreenHint: a hint with its sprite and scale.
            RunUntil(() => Hint("cast") != null);
            float shown = Time.time;
            Assert.Equal("cast", Hint("cast").GetComponent<Image>().sprite.name);
            Assert.Equal(new Vector3(2, 2, 1), Hint("cast").transform.localScale);
            // AcWait holds the rest a second; AcModifyAbilityLimit lifts the -1 limit of the AcFill that lays a runner
            // at (0,0); AcAbilitySet casts its AbCustomAbility configs: AcCharacterDamagedFX flashes the enemy red,
            // AcSummon puts a skinned object on the enemy's phase.
            RunUntil(() => enemy.color == Color.red, 300);
            Assert.True(Time.time - shown >= 1f);
            Assert.True(Has(0, 0, "runner"));
            Transform summoned = GameObject.Find("GameWorld/GemBoard/SummonRoot/#PHASE#ENEMY#turret").transform;
            Assert.Equal("AttachObject", summoned.gameObject.tag);
            Assert.NotNull(summoned.Find("SKIN#turret"));
            // AbAbilityAssign has the runner cast AbFollow: it walks to (2,0), each cell it enters touched
            // (TriggerOnTouchGrid flags the cell), then casts AcWin.
            RunUntil(() => Touched(2));
            Assert.True(Has(2, 0, "runner"));
            Assert.True(Touched(1));
            Assert.False(Touched(3));
            RunUntil(() => GemBoard.GetInstance().currentWaveIndex.Value == 1);
        }

        [Fact]
        public void TheTestStagesSecondWaveFiresEachTriggerOfATurnOnItsEvent()
        {
            TestStage(2, new SaveData { timerVisibled = true });
            Assert.Equal("story", Hints());

            GameScene.Drag(GameScene.Gem(0, 5), GameScene.Gem(1, 5));
            GameScene.Round(2);
            Assert.Equal("enemy filled neutral nomatch story", Hints());

            // The fuse (TriggerOnDestroy) and two reds match (three reds: TriggerOnTagDestroy); the watcher does not
            // (TriggerOnGemNoMatch); they charge the player's ability (TriggerOnFullCharged at the next turn).
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            GameScene.Round(3);
            Assert.Equal("charged destroyed enemy filled neutral nomatch story tag unmatched", Hints());

            // A gem held across a cell for five seconds (TriggerOnMoveGemTimeout).
            Vector2 from = GameScene.Gem(0, 5).transform.position, to = GameScene.Gem(1, 5).transform.position;
            for (int i = 0; i < 330; i++) Input.QueuePointer(Vector2.Lerp(from, to, Mathf.Clamp01((i - 3) / 10f)), true);
            Engine.Run(280);
            Assert.Null(Hint("timeout"));
            RunUntil(() => Hint("timeout") != null, 60);
        }

        [Fact]
        public void TheTestStagesSecondWaveCastsOnAButtonsSecondClickOnALossAndAtItsEnd()
        {
            TestStage(2);
            GameObject skip = SkipButton();

            // TriggerOnButtonClicked counts two clicks; AcDialog runs the script until its skip button is pressed.
            GameScene.Press("PlayerAbilityButton");
            Engine.Run(30);
            Assert.False(skip.activeSelf);
            GameScene.Press("PlayerAbilityButton");
            RunUntil(() => SdeScene.Find("stage/actor/alice") != null);
            Assert.True(skip.activeSelf);
            skip.GetComponent<Button>().onClick.Invoke();
            Engine.Run(2);
            Assert.False(skip.activeSelf);
            Assert.Null(SdeScene.Find("stage/actor/alice"));

            // TriggerOnLose at the first loss; AcPanoply plays the comic scene over the level until it is skipped.
            GameScene.Press("LoseButton");
            RunUntil(() => skip.activeSelf);
            Assert.True(SceneManager.GetSceneByName("FE_OpeningPanoply").isLoaded);
            Assert.True(GameObject.Find("DialogUI/DefeatedDialog") == null);
            skip.GetComponent<Button>().onClick.Invoke();
            GameScene.Click("DialogUI/DefeatedDialog/m_RetryButton");
            Assert.False(SceneManager.GetSceneByName("FE_OpeningPanoply").isLoaded);
            Assert.Contains(Log, l => l.Contains("PlaySound: Stop/ALL"));
            GameScene.Ready();

            // TriggerOnWin and TriggerOnWaveFinish when the wave is won, TriggerOnWaveFinishForStory as it finishes.
            GameScene.Press("WinButton");
            RunUntil(() => Hint("storyfinish") != null, 120);
            Assert.NotNull(Hint("won"));
            Assert.NotNull(Hint("finish"));
        }

        [Fact]
        public void TheTestStagesThirdWaveShowsEachPieceAttributeDoingItsPart()
        {
            TestStage(3);
            Assert.Equal("skin", GameScene.Gem(3, 2).transform.Find("SKIN#skin").GetComponent<Image>().sprite.name);
            Assert.NotNull(GameScene.Gem(3, 2).GetComponent<GameColors>());
            GameObject lamp = GameScene.Gem(3, 0), shield = GameScene.Gem(1, 0);
            Assert.NotNull(lamp.GetComponent<GameCastEffect>());
            Assert.NotNull(lamp.GetComponent<GameDamagedEffect>());
            Assert.NotNull(lamp.GetComponent<GameDestroyEffect>());
            Assert.NotNull(lamp.GetComponent<GemMatchEffect>());
            Assert.Equal("4,4", Boss());
            Assert.NotNull(Hint("first"));
            Assert.Null(Hint("second"));

            // The sparkle, the shield and the lamp match: the sparkle and the lamp (its Config/effect.json set) play their
            // match effects, the shield its damaged effect as it takes the match, and the enemy's (GemDamagedToCharacter).
            Image enemy = GameObject.Find("Enemy1").GetComponent<Image>();
            GameScene.Drag(GameScene.Gem(2, 0), GameScene.Gem(3, 0));
            RunUntil(() => enemy.color == Color.red, 60);
            // The boss answers the third neutral phase (GameNeutralPhase): the second's hint finds it unmoved.
            RunUntil(() => Hint("neutral") != null);
            Assert.Equal("4,4", Boss());
            GameScene.Round(2);
            Assert.Contains("Sparkle(Clone)", Effects());
            Assert.Contains("ShieldHit(Clone)", Effects());
            Assert.Contains("GemMatch_Destroy(Clone)", Effects());
            Assert.Contains(Log, l => l.Contains("PlaySound: game/test/Sparkle"));
            Assert.InRange(shield.GetComponent<GameHP>().hp.Value, 1, 2);
            // On the neutral phase the boss casts its effect and walks a cell toward the prey, breaking the crates.
            Assert.Contains("BossCast(Clone)", Effects());
            Assert.Equal(2, Effects().Count(e => e == "CrateBreak(Clone)"));
            Assert.Equal("4,3", Boss());
            Assert.NotNull(Hint("second"));

            // A boss takes an empty area, but no cell held by another piece's dummy.
            GemBoard board = GemBoard.GetInstance();
            GemBoss boss = board.gems.Select(g => g.GetComponent<GemBoss>()).Single(b => b != null);
            foreach (int col in new[] { 0, 1 }) foreach (int row in new[] { 4, 5 }) foreach (GameObject gem in board.GetGems(col, row)) board.RemoveObj(gem);
            Assert.True(boss.IsValid(0, 4));
            foreach (GameObject gem in board.GetGems(3, 5)) board.RemoveObj(gem);
            board.CreateDummyGem(3, 5, new GameObject("other")).Subscribe();
            Assert.False(boss.IsValid(2, 4));
        }

        [Fact]
        public void TheEliminateAndKeepGemAchievementsUnlockOnAWinOnlyWhenEarned()
        {
            // Story1Level/Story1_02: destroy a bomb (eliminate); lose no marked piece (without losing a gem).
            Main.ActiveSave = new SaveData();
            GemBoard board = new GameObject("GemBoard").AddComponent<GemBoard>();
            Assert.Equal("Stages/Story1Level/Story1_01.json", StageManager.GetInstance().CurrentPath.Value);
            StageManager.GetInstance().LoadStage("Stages/Story1Level/Story1_02");
            board.currentWaveIndex.Value = 0;
            InGameAchievementController controller = board.gameObject.AddComponent<InGameAchievementController>();
            ((IGemBoardControllerInterface)controller).Run().Subscribe();
            ((IGameStatusAtWaveBeginForStory)controller).Trigger().Subscribe();
            var details = LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName("Story1Level", "Story1_02").achievementList;
            System.Action<string> destroy = flag =>
            {
                GameObject piece = new GameObject(flag);
                piece.AddComponent<GameFlags>().AddFlag(flag);
                ((IGameStatusAtDestroy)controller).Trigger(piece).Subscribe();
            };

            ((IGameStatusAtWaveBegin)controller).Trigger().Subscribe();
            destroy("marked");
            board.NotifyWin();
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.False(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));

            ((IGameStatusAtWaveBeginForStory)controller).Trigger().Subscribe();
            ((IGameStatusAtWaveBegin)controller).Trigger().Subscribe();
            destroy("bomb");
            destroy("blue");
            board.NotifyWin();
            Assert.True(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[0]));
            Assert.True(LevelAndAchievementSystem.Instance.GetAchievementStatus(details[1]));
        }
    }
}
